/*
 * A UI panel that shows the touch upgrade's level, damage and spin price, and enables its two
 * buttons only when credits cover the price and the tutorial counter has reached 3. Start scales
 * the panel width to the screen aspect, wires both buttons to open the slots for the touch
 * upgrade, then Init subscribes to stat, booster and currency events and paints the initial state.
 * Holding the button repeats the click, and while the touch booster runs a coroutine hosted on
 * BallsController writes its remaining seconds into _textSpeed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace idleemoji
{
    public class TouchPanel : MonoBehaviour
    {
        [SerializeField] Text _textLevel;
        [SerializeField] Text _textDamage;
        [SerializeField] Text _textPrice;
        [SerializeField] Button _btnUpgrade;
        [SerializeField] Button _btnRect;

        [SerializeField] GameObject _imgSpeed;
        [SerializeField] GameObject _imgSize;
        [SerializeField] GameObject _imgPower;

        private TouchUpgradeable _touchAssigned;

        [SerializeField] Text _textSize;
        [SerializeField] Text _textPower;
        [SerializeField] Text _textSpeed;
        [SerializeField] RectTransform _rect;

        [SerializeField] float _widthNormal = 270f;
        [SerializeField] float _widthExpanded = 420f;

         bool _isPressed;
         float _pressedTime;
         bool _isSpeed;
         bool _isSize;
         bool _isPower;
         bool _isTouch;

        [SerializeField] string _prefixDamage = "Power: ";

        /// <summary>
        /// Owning exactly the price counts as enough money.
        /// </summary>
        private bool _isEnoughMoney { get => _touchAssigned.spinPrice <= CurrencyController.instance.credits.count; }
        /// <summary>
        /// Screen aspect (width/height) relative to 0.5625: 1080×1920 gives 1, while 1080×2340
        /// gives about 0.4615/0.5625 ≈ 0.82, so the widths shrink on taller screens.
        /// </summary>
        private float _scaleCoefficient => (float)Screen.width / Screen.height / 0.5625f;
        private void SetScale()
        {
            var coef = _scaleCoefficient;
            Debug.Log("SCALE " + coef);

            // Scales the serialized widths in place, so a second call would compound the factor;
            // only Start calls this.
            _widthNormal *= coef;
            _widthExpanded *= coef;
            UpdateRectSize();
        }
        /// <summary>
        /// Only the width changes; the height is carried over from the current sizeDelta.
        /// </summary>
        private void UpdateRectSize()
        {
            if (_rect == null) _rect = GetComponent<RectTransform>();
            var size = _rect.sizeDelta;
            size.x = _widthNormal;
            _rect.sizeDelta = size;
        }
        private void Start()
        {
            SetScale();
            _btnUpgrade.onClick.AddListener(OnClickUpgrade);
            _btnRect.onClick.AddListener(OnClickUpgrade);

            Init(InputController.instance.touchStats);
        }
        /// <summary>
        /// On the first enable Init has not run yet, so this is skipped; later re-enables refresh
        /// the booster flags.
        /// </summary>
        private void OnEnable()
        {
            if(_touchAssigned != null)
            {
                OnBonusesChanged();
            }
        }
        /// <summary>
        /// Each press stamps Time.time and starts its own repeat coroutine.
        /// </summary>
        public void OnPointerDown()
        {
            _isPressed = true;
            _pressedTime = Time.time;
            StartCoroutine(PressedHandler(_pressedTime));
        }
        public void OnPointerUp()
        {
            _isPressed = false;
        }
        private IEnumerator PressedHandler(float timeStamp)
        {
            // Hold half a second before repeating, then repeat every 0.1 s while held. The time
            // stamp ends this loop when a newer press has started its own; like the click, it needs
            // an enabled button.
            yield return new WaitForSeconds(0.5f);
            while(_isPressed && timeStamp == _pressedTime && _btnUpgrade.interactable)
            {
                yield return new WaitForSeconds(0.1f);
                OnClickUpgrade();
            }
        }
        /// <summary>
        /// Removes exactly the handlers Init added, plus the button listeners added in Start.
        /// </summary>
        private void Dispose()
        {
            _btnUpgrade.onClick.RemoveAllListeners();
            _btnRect.onClick.RemoveAllListeners();

            _touchAssigned.onStatsChanged -= ReadParameters;
            _touchAssigned.boosterSpeed.onStatusChanged -= OnBonusesChanged;
            _touchAssigned.boosterSize.onStatusChanged -= OnBonusesChanged;
            _touchAssigned.boosterPower.onStatusChanged -= OnBonusesChanged;
            BallsController.instance.touchBooster.onStatusChanged -= ReadParameters;
            BallsController.instance.touchBooster.onStatusChanged -= OnBonusesChanged;
            CurrencyController.instance.credits.onChanged -= OnCurrencyChanged;
        }
        public void OnClickUpgrade()
        {
            SlotsController.instance.OpenSlots(_touchAssigned, true);
        }
        /// <summary>
        /// Handlers are added with +=, so calling Init twice would run each handler twice per
        /// event. The direct OnCurrencyChanged call sets the buttons before any credit change
        /// arrives.
        /// </summary>
        public void Init(TouchUpgradeable touch)
        {
            _touchAssigned = touch;

            _touchAssigned.onStatsChanged += ReadParameters;
            _touchAssigned.boosterSpeed.onStatusChanged += OnBonusesChanged;
            _touchAssigned.boosterSize.onStatusChanged += OnBonusesChanged;
            _touchAssigned.boosterPower.onStatusChanged += OnBonusesChanged;
            BallsController.instance.touchBooster.onStatusChanged += ReadParameters;
            BallsController.instance.touchBooster.onStatusChanged += OnBonusesChanged;

            CurrencyController.instance.credits.onChanged += OnCurrencyChanged;
            OnCurrencyChanged(CurrencyController.instance.credits.count);

            ReadParameters();
            OnBonusesChanged();
        }

        private void ReadParameters()
        {
            // The stored level is zero-based, so level 0 is shown as "lvl 1".
            _textLevel.text = "lvl " + (_touchAssigned.level + 1);
            _textDamage.text = _prefixDamage + _touchAssigned.damageCurrent.ToStringShorten();
            _textPrice.text = _touchAssigned.spinPrice.ToStringShorten();
        }
        bool isAnyBonusActive => _touchAssigned.boosterSpeed.isActiveNow ||
            _touchAssigned.boosterSize.isActiveNow ||
            _touchAssigned.boosterPower.isActiveNow;
        /// <summary>
        /// Starts a countdown only when the touch booster goes from inactive to active. _isTouch
        /// remembers the last state, so repeated events while it stays active start no extra
        /// coroutines. The coroutine runs on BallsController so it keeps going while this panel is
        /// disabled.
        /// </summary>
        private void OnBonusesChanged()
        {
            var touchBooster = BallsController.instance.touchBooster;
            if(_isTouch != touchBooster.isActiveNow && touchBooster.isActiveNow)
            {
                BallsController.instance.StartCoroutine(BonusChecking(touchBooster, _textSpeed));
            }

            _isTouch = touchBooster.isActiveNow;

            _isSpeed = _touchAssigned.boosterSpeed.isActiveNow;
            _isSize = _touchAssigned.boosterSize.isActiveNow;
            _isPower = _touchAssigned.boosterPower.isActiveNow;
        }
        private void OnCurrencyChanged(double value)
        {
            _btnUpgrade.interactable = _isEnoughMoney;
            _btnRect.interactable = _isEnoughMoney;

            // Applied after the money check so that, during the first tutorial steps, the buttons
            // stay locked even with enough credits.
            if(SlotsController.instance.tutorialCounter < 3)
            {
                _btnUpgrade.interactable = false;
                _btnRect.interactable = false;
            }
        }
        /// <summary>
        /// Refreshes the countdown every 0.5 s, formatted as a whole number of seconds.
        /// </summary>
        private IEnumerator BonusChecking(TimeBonus toCheck, Text text)
        {
            var delay = new WaitForSeconds(0.5f);
            while (toCheck.isActiveNow)
            {
                text.text = toCheck.secondsRemaining.ToString("#.");
                yield return delay;
            }
            // After expiry it waits one frame, then re-reads the boosters so _isTouch turns false
            // and the next activation starts a new countdown; the texts are also refreshed.
            yield return null;

            OnBonusesChanged();
            ReadParameters();
        }
    }
}
