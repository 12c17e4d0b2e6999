/*
 * A ScriptableObject asset holding one ball's tunable parameters and its saved progress: level,
 * spins bought, free spins and a slot flag, all stored through DataManager under keys built from
 * name. Load must run before the booster properties or damageCurrentBoosted are read, because it
 * creates the three TimeBonus objects. Upgrade, SpinAdd, AddFreeSpin and ResetStats each change
 * state, call Save, then raise onStatsChanged so views can refresh. Damage is computed on read
 * from the level and spin price from the spin count, both through GameFieldController.GetGrowed,
 * and boosters can start only once the level is above zero.
 */
using System;
using UnityEngine;

namespace idleemoji
{
    [CreateAssetMenu(fileName = "EmojiBall", menuName = "BallParameter", order = 1)]
    public class BallUpgradeable : ScriptableObject, IUpgradeable
    {
        [SerializeField] string _name;
        [SerializeField] double _damageBase = 1;
        [SerializeField] double _costSpinBase = 10;
        [SerializeField] float _speed = 10;
        [SerializeField] BallView _ballViewPrefab;
        [SerializeField] float _priceScalingFactor = 1.15f;
        [SerializeField] float _boosterSpeedMultiplier = 2;
        [SerializeField] float _boosterSizeMultiplier = 2;
        [SerializeField] float _boosterPowerMultiplier = 2;
        [SerializeField] int _boosterSpeedTime = 60;
        [SerializeField] int _boosterSizeTime = 60;
        [SerializeField] int _boosterPowerTime = 60;
        [SerializeField] Sprite _spriteBlurredLow;
        [SerializeField] Sprite _spriteBlurredHi;
        [SerializeField] bool _isPrestige;

        private GrowRule[] _priceGrowRulesTmp;
        /// <summary>
        /// Marks that _priceGrowRulesTmp has been built, so the lazy getter below builds the array
        /// once per loaded instance.
        /// </summary>
        private bool _isPriceGrowRulesTmp;

        [SerializeField] private GrowRule[] _damageGrowRules;

        private TimeBonus _boosterSpeed;
        private TimeBonus _boosterSize;
        private TimeBonus _boosterPower;
        [SerializeField] int _levelRequired;

        private const string ID_UPGRADE_LEVEL = "_level";
        private const string ID_SPINS_COUNT = "_spincount";

        private int _level;
        private int _spinCount;
        private bool _canPurchaseFreeSpins;
        private bool _hasToConsumeFreeSpinWonAtSlot;
        private int _freeSpins;

        /// <summary>
        /// Returns the serialized _name instead of the asset's object name, and every save key is
        /// built from it, so two assets with the same _name read and write the same progress.
        /// </summary>
        public string name { get => _name; }
        /// <summary>
        /// Built once on first access from _priceScalingFactor as a single multiplicative rule from
        /// level 0, so changing the factor after first use has no effect on prices. GetGrowed adds
        /// value x growFactor at each step, so the rule's growFactor is the factor less one.
        /// </summary>
        private GrowRule[] _priceGrowRules { get { if (!_isPriceGrowRulesTmp) { _isPriceGrowRulesTmp = true; _priceGrowRulesTmp = new GrowRule[1]; _priceGrowRulesTmp[0].afterLevel = 0; _priceGrowRulesTmp[0].growFactor = _priceScalingFactor - 1; _priceGrowRulesTmp[0].isAdd = false; } return _priceGrowRulesTmp; } }
        public TimeBonus boosterSpeed { get => _boosterSpeed; }
        public TimeBonus boosterSize { get => _boosterSize; }
        public TimeBonus boosterPower { get => _boosterPower; }
        public int requiredLevel { get => _levelRequired; }
        public int level => _level;
        public int spinCount => _spinCount;
        /// <summary>
        /// Neither Load nor Save touches this flag, so its value lives only in memory, unlike the
        /// free spin count.
        /// </summary>
        public bool canPurchaseFreeSpins { get => _canPurchaseFreeSpins; set { _canPurchaseFreeSpins = value; onStatsChanged?.Invoke(); } }
        /// <summary>
        /// Unlike canPurchaseFreeSpins this setter raises no event and does not save; the value
        /// reaches storage on the next Save call.
        /// </summary>
        public bool hasToConsumeFreeSpinWonAtSlot { get => _hasToConsumeFreeSpinWonAtSlot; set => _hasToConsumeFreeSpinWonAtSlot = value; }
        public int freeSpins { get => _freeSpins; }
        public float speed => _speed;
        public bool isPrestige { get => _isPrestige; }
        public double damageBase => _damageBase;
        public event Action onStatsChanged;

        public GameObject prefab => _ballViewPrefab.gameObject;
        public Sprite sprite => _ballViewPrefab.sprite;
        public Sprite spriteBlurredLow => _spriteBlurredLow;
        public Sprite spriteBlurredHi => _spriteBlurredHi;
        /// <summary>
        /// Zero while locked; otherwise 1.35 × damage × speed/10, raised by 1.3 for prestige balls:
        /// damage 2 at speed 10 gives 2.7, or 3.51 for a prestige ball.
        /// </summary>
        public double dps => (level == 0) ? 0 : (1.35f * damageCurrent * (_speed / 10)) * ((!isPrestige) ? 1 : 1.3f);
        public double damageCurrent => GameFieldController.instance.GetGrowed(_damageBase, _damageGrowRules, _level);
        /// <summary>
        /// Reads _boosterPower, which is null until Load has run.
        /// </summary>
        public double damageCurrentBoosted => damageCurrent * _boosterPower.currentMultiplier;
        /// <summary>
        /// Price grows with spins bought, not with level; with base 10 and factor 1.15, the second
        /// spin costs about 11.5 (1.15f less one is 0.14999998 as a float, so GetGrowed rounds it to 11).
        /// </summary>
        public double spinPrice => GameFieldController.instance.GetGrowed(_costSpinBase, _priceGrowRules, _spinCount);

        /// <summary>
        /// Every key is prefixed with name, and missing values default to 0, so a new ball starts
        /// locked with no spins bought.
        /// </summary>
        public void Load()
        {
            _boosterSpeed = new TimeBonus(name + "_ball_boosterSpeed", _boosterSpeedMultiplier);
            _boosterSize = new TimeBonus(name + "_ball_boosterSize", _boosterSizeMultiplier);
            _boosterPower = new TimeBonus(name + "_ball_boosterPower", _boosterPowerMultiplier);
            _level = DataManager.instance.GetInt(name + ID_UPGRADE_LEVEL, 0);
            _spinCount = DataManager.instance.GetInt(name + "_spins", 0);
            _freeSpins = DataManager.instance.GetInt(name + "_freeSpins", 0);
            _hasToConsumeFreeSpinWonAtSlot = DataManager.instance.GetBool(name + "_hasToConsumeFreeSpinWonAtSlot");
        }
        /// <summary>
        /// Called by each mutating method below, so progress is written immediately rather than at
        /// shutdown.
        /// </summary>
        public void Save()
        {
            DataManager.instance.SetInt(name + ID_UPGRADE_LEVEL, _level);
            DataManager.instance.SetInt(name + "_spins", _spinCount);
            DataManager.instance.SetInt(name + "_freeSpins", _freeSpins);
            DataManager.instance.SetBool(name + "_hasToConsumeFreeSpinWonAtSlot", _hasToConsumeFreeSpinWonAtSlot);
        }
        /// <summary>
        /// A negative up lowers the level, which is clamped at zero. Buying the first level of a
        /// prestige ball also resets play and closes the slots after 0.2 s, before the new level is
        /// applied.
        /// </summary>
        public void Upgrade(int up)
        {
            if(_level == 0 && up > 0 && isPrestige)
            {
                Coroutines.ActionDelayed(SlotsController.instance.CloseSlots, 0.2f);
                GameFieldController.instance.ResetPlay();
            }

            _level += up;
            if (_level < 0) _level = 0;

            Save();
            onStatsChanged?.Invoke();

            SoundController.instance.PlaySound(SoundType.CLICK);
            BallsController.instance.TriggerBallUpgrade();
        }
        /// <summary>
        /// No bounds are applied, so a negative amount lowers the count with no floor.
        /// </summary>
        public void AddFreeSpin(int amount)
        {
            _freeSpins += amount;
            Save();

            onStatsChanged?.Invoke();
        }
        /// <summary>
        /// Each call moves spinPrice one growth step up, e.g. from 10 to 11 with the default
        /// settings.
        /// </summary>
        public void SpinAdd()
        {
            _spinCount++;
            Debug.Log(name + "  Spin Add " + _spinCount);

            Save();
            onStatsChanged?.Invoke();
        }
        /// <summary>
        /// The three booster methods refuse to start while the ball is locked (level 0); otherwise
        /// they renew the matching TimeBonus for its configured number of seconds.
        /// </summary>
        public void AddSpeed()
        {
            if(level == 0)
            {
                Debug.Log("Can't activate booster! Locked!");
                return;
            }

            _boosterSpeed.RenewTime(_boosterSpeedTime);
        }
        public void AddPower()
        {
            if (level == 0)
            {
                Debug.Log("Can't activate booster! Locked!");
                return;
            }

            _boosterPower.RenewTime(_boosterPowerTime);
        }
        public void AddSize()
        {
            if (level == 0)
            {
                Debug.Log("Can't activate booster! Locked!");
                return;
            }

            _boosterSize.RenewTime(_boosterSizeTime);
        }
        /// <summary>
        /// Prestige balls keep their progress through a reset. Other balls drop to level 0 with no
        /// spins or free spins, while hasToConsumeFreeSpinWonAtSlot is left as it is.
        /// </summary>
        public void ResetStats()
        {
            if(isPrestige)
            {
                return;
            }
            _freeSpins = 0;
            _level = 0;
            _spinCount = 0;

            Save();
            onStatsChanged?.Invoke();
        }

        /// <summary>
        /// The integer passed to listeners is interpreted by the subscribers, not here.
        /// </summary>
        public event Action<int> onSetSprites;
        public void SetTapHere()
        {
            onSetSprites?.Invoke(2);
        }
        public void SetTapToUpgrade()
        {
            onSetSprites?.Invoke(3);
        }
        public void SetTapDefault()
        {
            onSetSprites?.Invoke(-1);
        }
    }
}
