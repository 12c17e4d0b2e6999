/*
 * Shows one ball's row in the ball list: its name, level, power and price. A click or a held press
 * becomes an unlock or upgrade request to the slots controller. Once Init binds a ball, the row
 * redraws itself from events raised by the ball, its three boosters, the game field's level-up and
 * reset, and the credits balance. A sprite state field switches between plain unlock or upgrade
 * art and the tap-here states 2 and 3, which also point the helper hand at this row. The row
 * widens while any booster is active or the ball may buy free spins, and both widths are scaled to
 * the screen's aspect ratio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace idleemoji
{


    public class BallPanel : MonoBehaviour
    {
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textLevel;
        [SerializeField] private Text _textDamage;
        [SerializeField] private Text _textPrice;
        [SerializeField] private Image _imageIcon;
        [SerializeField] private Button _btnUpgrade;
        [SerializeField] private Button _btnRect;
        [SerializeField] private Sprite _spriteUnlock;
        [SerializeField] private Sprite _spriteUnlockOff;
        [SerializeField] private Sprite _spriteUnlockPressed;
        [SerializeField] private Sprite _spriteUpgrade;
        [SerializeField] private Sprite _spriteUpgradeOff;
        [SerializeField] private Sprite _spriteUpgradePressed;
        [SerializeField] private Sprite _spriteTapHere;
        [SerializeField] private Sprite _spriteTapHerePressed;
        [SerializeField] private GameObject _bonusesPanel;
        [SerializeField] private GameObject _imgSpeed;
        [SerializeField] private GameObject _imgSize;
        [SerializeField] private GameObject _imgPower;
        [SerializeField] private Text _textSize;
        [SerializeField] private Text _textPower;
        [SerializeField] private Text _textSpeed;

        [SerializeField] private RectTransform _helperHandPosition;

        /// <summary>
        /// Widths for a 9:16 screen. SetScale multiplies these serialized values in place, so after
        /// Start they hold the scaled widths.
        /// </summary>
        [SerializeField] private float _widthNormal = 270f;
        [SerializeField] private float _widthExpanded = 420f;

        [SerializeField] private string _prefixDamage = "Power: ";
        [SerializeField] private string _strTapToUnlock = "Tap to unlock";
        [SerializeField] private string _strTapToUpgrade = "Tap to upgrade";

        [Space]
        [SerializeField] private Color _colorDamageBoosted = Color.white;

        private BallUpgradeable _ballAssigned;
        /// <summary>
        /// -1 means no art has been applied yet, so the first SetButtonGraphics call never matches
        /// the current state and returns early. Values 2 and 3 are the tap-here states that
        /// OnEnable and OnLevelUp leave untouched.
        /// </summary>
        private int _spriteStateCurrent = -1;

        [SerializeField] private RectTransform _rect;

        [SerializeField] private Color _colorDamageDefault;

        private bool _isLocked
        {
            get { return _ballAssigned.level == 0; }
        }

        private bool _isCanUnlock
        {
            // Unlocking is gated by the field level. A ball with requiredLevel 5 becomes
            // unlockable once levelCurrent reaches 5.
            get { return _ballAssigned.requiredLevel <= GameFieldController.instance.levelCurrent; }
        }

        private bool _isEnoughMoney
        {
            // Compares the spin price against the credits for both unlocking and upgrading.
            get { return _ballAssigned.spinPrice <= CurrencyController.instance.credits.count; }
        }

        private float _scaleCoefficient
        {
            // Width-to-height ratio divided by 9/16. For example, 1080x1920 gives 1.0 and
            // 1080x2400 gives 0.45 / 0.5625 = 0.8.
            get { return (float) Screen.width / Screen.height / 0.5625f; }
        }

        /// <summary>
        /// Start is the only caller. A second call would multiply the already scaled widths again.
        /// </summary>
        private void SetScale()
        {
            var coef = _scaleCoefficient;
            _widthNormal *= coef;
            _widthExpanded *= coef;

            UpdateRectSize();
        }

        private void Start()
        {
            // UpdateRectSize reads the assigned ball, so Init must have run before Start reaches
            // this call. Both the button and the row rectangle route to the same handler.
            SetScale();
            _btnUpgrade.onClick.AddListener(OnClickUpgrade);
            _btnRect.onClick.AddListener(OnClickUpgrade);
        }

        private bool _isPressed;
        private float _pressedTime;

        /// <summary>
        /// Records the press time and starts a repeater. After 0.5 s of holding, the repeater calls
        /// OnClickUpgrade every 0.1 s.
        /// </summary>
        public void OnPointerDown()
        {
            _isPressed = true;
            _pressedTime = Time.time;
            StartCoroutine(PressedHandler(_pressedTime));
        }

        /// <summary>
        /// Clearing the flag stops the repeater at its next check. A release within 0.5 s produces
        /// no repeats.
        /// </summary>
        public void OnPointerUp()
        {
            _isPressed = false;
        }

        IEnumerator PressedHandler(float timeStamp)
        {
            // The loop condition is tested before each 0.1 s wait. A release at 0.75 s still gets
            // the click at 0.8 s, giving clicks at 0.6, 0.7 and 0.8 s.
            yield return new WaitForSeconds(0.5f);
            // The time-stamp check ends this loop when a newer press has started its own
            // coroutine, so a quick release and re-press cannot leave two repeaters running. Like
            // the click, it needs an enabled button, and it repeats only once the ball is bought,
            // so the unlock is counted once.
            while (_isPressed && timeStamp == _pressedTime && _btnUpgrade.interactable && _ballAssigned.spinCount > 0)
            {
                yield return new WaitForSeconds(0.1f);
                OnClickUpgrade();
            }
        }

        /// <summary>
        /// While a tap-here state is shown, re-enabling keeps the tutorial art. Otherwise the art
        /// is resynced with the ball's level.
        /// </summary>
        private void OnEnable()
        {
            if (_spriteStateCurrent >= 2) return;
            CheckSpriteState();
        }

        /// <summary>
        /// Mirrors Init one for one, and also drops the button listeners added in Start. Any
        /// subscription added to Init needs its removal here.
        /// </summary>
        private void Dispose()
        {
            _btnUpgrade.onClick.RemoveAllListeners();
            _btnRect.onClick.RemoveAllListeners();
            _ballAssigned.onStatsChanged -= ReadParameters;
            _ballAssigned.onStatsChanged -= SetFreeSpinPurchaseButtonState;
            _ballAssigned.onStatsChanged -= CheckSpriteState;
            _ballAssigned.boosterSpeed.onStatusChanged -= OnBonusesChanged;
            _ballAssigned.boosterSize.onStatusChanged -= OnBonusesChanged;
            _ballAssigned.boosterPower.onStatusChanged -= OnBonusesChanged;
            _ballAssigned.onSetSprites -= SetButtonGraphics;
            GameFieldController.instance.onLevelUp -= OnLevelUp;
            GameFieldController.instance.onReset -= OnReset;
            CurrencyController.instance.credits.onChanged -= OnCurrencyChanged;
        }

        /// <summary>
        /// A spinCount of 0 marks the ball's first purchase, so the global unlock counter is raised
        /// and reported before the slots open. Unlocks and upgrades both go through the same slots
        /// call.
        /// </summary>
        public void OnClickUpgrade()
        {
            if (_ballAssigned.spinCount == 0)
            {
                Debug.Log("UNLOCK " + _ballAssigned.name);
                GameFieldController.instance.unlocksCount++;
                NetworkStatsSender.instance.SubmitAmount(GameFieldController.instance.unlocksCount, true);
            }

            SlotsController.instance.OpenSlots(_ballAssigned, false);
        }

        public void OnClickShop()
        {
        }


        /// <summary>
        /// Must be called once before any handler fires, since every property and handler
        /// dereferences the assigned ball. Its subscriptions are undone in Dispose.
        /// </summary>
        public void Init(BallUpgradeable ball)
        {
            _ballAssigned = ball;
            _ballAssigned.onStatsChanged += ReadParameters;
            _ballAssigned.onStatsChanged += SetFreeSpinPurchaseButtonState;
            _ballAssigned.onStatsChanged += CheckSpriteState;
            _ballAssigned.boosterSpeed.onStatusChanged += OnBonusesChanged;
            _ballAssigned.boosterSize.onStatusChanged += OnBonusesChanged;
            _ballAssigned.boosterPower.onStatusChanged += OnBonusesChanged;
            _ballAssigned.onSetSprites += SetButtonGraphics;
            _textName.text = _ballAssigned.name;
            _imageIcon.sprite = _ballAssigned.sprite;
            GameFieldController.instance.onLevelUp += OnLevelUp;
            GameFieldController.instance.onReset += OnReset;
            CurrencyController.instance.credits.onChanged += OnCurrencyChanged;
            // Runs the handlers once by hand so the row shows the current state without waiting
            // for a first event.
            OnLevelUp(GameFieldController.instance.levelCurrent);
            ReadParameters();
            CheckSpriteState();
            // Also sets the bonus icons and the width, and starts countdowns for boosters that are
            // already running.
            OnBonusesChanged();
        }


        /// <summary>
        /// Same rule as the end of ReadParameters. Buying needs enough credits and, for a locked
        /// ball, a reached required level; any free spin enables both buttons regardless. For
        /// example, a locked ball with requiredLevel 5 at field level 3 and no free spins stays
        /// disabled however many credits there are.
        /// </summary>
        private void OnCurrencyChanged(double value)
        {
            var enough = (_isEnoughMoney && ((_isLocked && _isCanUnlock) || !_isLocked)) ||
                         _ballAssigned.freeSpins > 0;
            _btnUpgrade.interactable = enough;
            _btnRect.interactable = enough;
        }

        private void ReadParameters()
        {
            // Level 0 shows no level text.
            _textLevel.text = _ballAssigned.level == 0
                ? string.Empty
                : "lvl " + _ballAssigned.level;
            _textDamage.text = _prefixDamage + _ballAssigned.damageCurrentBoosted.ToStringShorten();
            // The required level replaces the price only for a locked ball below that level
            // outside the tap-here states, shown for example as "7 lvl". Otherwise "Free" wins
            // over the price whenever free spins remain.
            if (_isLocked && !_isCanUnlock && _spriteStateCurrent <= 1)
                _textPrice.text = _ballAssigned.requiredLevel + " lvl";
            else if (_ballAssigned.freeSpins > 0)
                _textPrice.text = "Free";
            else
                _textPrice.text = _ballAssigned.spinPrice.ToStringShorten();


            var enough = (_isEnoughMoney && ((_isLocked && _isCanUnlock) || !_isLocked)) ||
                         _ballAssigned.freeSpins > 0;
            _btnUpgrade.interactable = enough;
            _btnRect.interactable = enough;
        }

        /// <summary>
        /// Raised on stat changes. It only refits the width, since canPurchaseFreeSpins is one of
        /// the two reasons to widen.
        /// </summary>
        public void SetFreeSpinPurchaseButtonState()
        {
            UpdateRectSize();
        }

        /// <summary>
        /// Chooses unlock art for level 0 and upgrade art for anything else, which moves the row
        /// out of any tap-here state. OnEnable and OnLevelUp guard against that move, while stat
        /// changes and resets call this directly.
        /// </summary>
        private void CheckSpriteState()
        {
            // Lets OnEnable run before Init has assigned a ball.
            if (_ballAssigned == null) return;
            if (_ballAssigned.level == 0)
                SetButtonGraphics(0);
            else
                SetButtonGraphics(1);

            if (_spriteStateCurrent == 3 || _spriteStateCurrent == 2)
                UIController.instance.SetHelperTo(_helperHandPosition);
        }

        /// <summary>
        /// The new level argument is unused; ReadParameters re-reads levelCurrent itself. Nothing
        /// is refreshed while a tap-here state is shown.
        /// </summary>
        private void OnLevelUp(int lvl)
        {
            if (_spriteStateCurrent >= 2) return;
            ReadParameters();
            CheckSpriteState();
        }

        /// <summary>
        /// A reset refreshes the row unconditionally, leaving any tap-here state.
        /// </summary>
        private void OnReset(bool isReset)
        {
            ReadParameters();
            CheckSpriteState();
        }

        // 0 - Unlock
        // 1 - Upgrade
        // 2 - Tap to unlock
        // 3 - Tap to upgrade
        private void SetButtonGraphics(int state)
        {
            // A negative state asks for the art to be recomputed from the ball's level instead of
            // set to a fixed state.
            if (state < 0)
            {
                CheckSpriteState();
                return;
            }
            // A repeated request does nothing, which also skips ReadParameters for states 0 and 1.
            if (_spriteStateCurrent == state) return;
            // SpriteState is a struct, so the edits below take effect only when the copy is
            // assigned back after the switch.
            var spriteState = _btnUpgrade.spriteState;
            // Leaving a tap-here state for plain art clears the helper hand's target.
            if (_spriteStateCurrent >= 2 && state < 2)
                UIController.instance.SetHelperTo();
            Debug.Log(_textDamage.text + " " + state);
            switch (state)
            {
                case 0: // UNLOCK
                    _btnUpgrade.image.sprite = _spriteUnlock;
                    spriteState.disabledSprite = _spriteUnlockOff;
                    spriteState.pressedSprite = _spriteUnlockPressed;
                    _textPrice.gameObject.SetActive(true);
                    ReadParameters();
                    break;
                case 1: // UPGRADE
                    _btnUpgrade.image.sprite = _spriteUpgrade;
                    spriteState.disabledSprite = _spriteUpgradeOff;
                    spriteState.pressedSprite = _spriteUpgradePressed;
                    _textPrice.gameObject.SetActive(true);
                    ReadParameters();
                    break;
                // Tap-here states show a fixed prompt in place of the price and point the helper
                // hand at this row. They have no disabled sprite.
                case 2: // TAP TO UNLOCK
                    _btnUpgrade.image.sprite = _spriteTapHere;
                    spriteState.disabledSprite = null;
                    spriteState.pressedSprite = _spriteTapHerePressed;
                    _textPrice.gameObject.SetActive(true);
                    _textPrice.text = _strTapToUnlock;
                    UIController.instance.SetHelperTo(_helperHandPosition);
                    break;
                case 3: // TAP TO UPGRADE
                    _btnUpgrade.image.sprite = _spriteTapHere;
                    spriteState.disabledSprite = null;
                    spriteState.pressedSprite = _spriteTapHerePressed;
                    _textPrice.gameObject.SetActive(true);
                    _textPrice.text = _strTapToUpgrade;
                    UIController.instance.SetHelperTo(_helperHandPosition);
                    break;
                // Any state above 3 falls back to upgrade art. The return skips the assignment
                // below, which the recursive call has already made.
                default:
                    SetButtonGraphics(1);
                    return;
            }

            _btnUpgrade.spriteState = spriteState;
            _spriteStateCurrent = state;
        }

        /// <summary>
        /// Booster states seen by the previous OnBonusesChanged call, used to spot an off-to-on
        /// change.
        /// </summary>
        private bool _isSpeed;
        private bool _isSize;
        private bool _isPower;

        private void OnBonusesChanged()
        {
            _imgSpeed.SetActive(_ballAssigned.boosterSpeed.isActiveNow);
            _imgSize.SetActive(_ballAssigned.boosterSize.isActiveNow);
            _imgPower.SetActive(_ballAssigned.boosterPower.isActiveNow);

            // A countdown starts only on an off-to-on change, so repeated events while a booster
            // is active start no duplicates. It runs on UIController, so it continues while this
            // row's object is inactive.
            if (_isSpeed != _ballAssigned.boosterSpeed.isActiveNow && _ballAssigned.boosterSpeed.isActiveNow)
                UIController.instance.StartCoroutine(BonusChecking(_ballAssigned.boosterSpeed, _textSpeed));
            if (_isSize != _ballAssigned.boosterSize.isActiveNow && _ballAssigned.boosterSize.isActiveNow)
                UIController.instance.StartCoroutine(BonusChecking(_ballAssigned.boosterSize, _textSize));
            if (_isPower != _ballAssigned.boosterPower.isActiveNow && _ballAssigned.boosterPower.isActiveNow)
                UIController.instance.StartCoroutine(BonusChecking(_ballAssigned.boosterPower, _textPower));

            _isSpeed = _ballAssigned.boosterSpeed.isActiveNow;
            _isSize = _ballAssigned.boosterSize.isActiveNow;
            _isPower = _ballAssigned.boosterPower.isActiveNow;

            UpdateRectSize();
            // An active power booster tints the damage text.
            _textDamage.color = _isPower ? _colorDamageBoosted : _colorDamageDefault;


            _bonusesPanel.SetActive(_ballAssigned.boosterSpeed.isActiveNow || _ballAssigned.boosterSize.isActiveNow ||
                                    _ballAssigned.boosterPower.isActiveNow);

            // Refreshes the damage text, which shows the boosted damage.
            ReadParameters();
        }

        private void UpdateRectSize()
        {
            // Falls back to this object's RectTransform when none is set in the Inspector. Only
            // the width changes; the height is kept.
            if (_rect == null) _rect = GetComponent<RectTransform>();
            var size = _rect.sizeDelta;
            size.x = hasToEnlargeRect ? _widthExpanded : _widthNormal;
            _rect.sizeDelta = size;
        }

        private bool hasToEnlargeRect
        {
            get { return isAnyBonusActive || _ballAssigned.canPurchaseFreeSpins; }
        }

        private bool isAnyBonusActive
        {
            get
            {
                return _ballAssigned.boosterSpeed.isActiveNow || _ballAssigned.boosterSize.isActiveNow ||
                       _ballAssigned.boosterPower.isActiveNow;
            }
        }

        /// <summary>
        /// Shows the seconds remaining twice a second while the booster is active; the "#." format
        /// gives whole seconds, so 12.6 shows as "13". After the booster ends, it waits a frame and
        /// calls OnBonusesChanged to hide the icon and refit the row.
        /// </summary>
        IEnumerator BonusChecking(TimeBonus toCheck, Text text)
        {
            WaitForSeconds delay = new WaitForSeconds(0.5f);
            while (toCheck.isActiveNow)
            {
                text.text = toCheck.secondsRemaining.ToString("#.");
                yield return delay;
            }

            yield return null;
            OnBonusesChanged();
        }
    }
}
