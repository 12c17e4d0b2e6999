/*
 * Runs the slot machine for whatever OpenSlots last gave it, a ball or the tap power. A spin uses
 * a free spin if there is one, or else the spin price in credits; with neither it does nothing. A
 * paid spin upgrades the target one level, then draws one target symbol and a symbol for each
 * reel. The spin wins only if every reel matches the target. A tutorial counter, kept in saved
 * data, chooses which hint the first ball panel shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace idleemoji
{
    /// <summary>
    /// The slot machine: each spin pays a free spin or the spin price, upgrades what it was opened
    /// for, and three alike on the reels win that reel's booster.
    /// </summary>
    public class SlotsController : SingletonMono<SlotsController>
    {
        private const string KEY_TUTORIAL_COUNTER = "slotsTutorialCounter";

        [SerializeField] private GameObject _panel;
        [SerializeField] private Text _textPrice;
        [SerializeField] private Text[] _reels;
        [SerializeField] private Button _btnSpin;
        [SerializeField] private Button _btnClose;
        /// <summary>The reels' symbols: speed, size and power boosters.</summary>
        [SerializeField] private string[] _symbols = { "Speed", "Size", "Power" };
        /// <summary>
        /// On a tap-power win, this value goes to RenewTime for the touch booster.
        /// </summary>
        [SerializeField] private int _touchBoosterTime = 60;

        /// <summary>
        /// Stays null until OpenSlots runs, so a spin must come after the slots have been opened.
        /// </summary>
        private IUpgradeable _upgradeable;
        private bool _isTouch;

        /// <summary>Spins made while the tutorial runs; it ends at 3.</summary>
        public int tutorialCounter
        {
            // When nothing has been saved yet, GetInt returns 0, so a new game starts at the
            // tutorial's first step.
            get => DataManager.instance.GetInt(KEY_TUTORIAL_COUNTER);
            private set => DataManager.instance.SetInt(KEY_TUTORIAL_COUNTER, value);
        }

        private void Start()
        {
            _btnSpin.onClick.AddListener(Spin);
            _btnClose.onClick.AddListener(CloseSlots);
            // The first ball's hint is set up as soon as the scene starts.
            SetTutorialState();
        }

        public void OpenSlots(IUpgradeable upgradeable, bool isTouch)
        {
            _upgradeable = upgradeable;
            _isTouch = isTouch;
            _panel.SetActive(true);
            ShowPrice();
        }

        public void CloseSlots()
        {
            _panel.SetActive(false);
        }

        private void ShowPrice()
        {
            _textPrice.text = _upgradeable.freeSpins > 0 ? "Free" : _upgradeable.spinPrice.ToStringShorten();
        }

        public void Spin()
        {
            var credits = CurrencyController.instance.credits;
            // A free spin is used before any credits are spent.
            if (_upgradeable.freeSpins > 0) _upgradeable.AddFreeSpin(-1);
            else if (credits.count >= _upgradeable.spinPrice) credits.Consume(_upgradeable.spinPrice);
            else return;

            _upgradeable.SpinAdd();
            _upgradeable.Upgrade(1);

            // Random.Range with ints leaves out its upper bound, so each draw is 0 to 2; three
            // reels all match with chance (1/3)^3 = 1/27.
            var symbol = Random.Range(0, _symbols.Length);
            var isWin = true;
            for (int i = 0; i < _reels.Length; i++)
            {
                var reel = Random.Range(0, _symbols.Length);
                isWin &= reel == symbol;
                _reels[i].text = _symbols[reel];
            }
            if (isWin) Win(symbol);

            // The counter goes up only until it reaches 3, and it is saved each time it changes.
            if (tutorialCounter < 3)
            {
                tutorialCounter++;
                SetTutorialState();
            }
            ShowPrice();
        }

        private void Win(int symbol)
        {
            // A win on tap power always renews the touch booster, whatever symbol came up; for a
            // ball, the symbol index follows _symbols: 0 speed, 1 size, anything else power.
            if (_isTouch) BallsController.instance.touchBooster.RenewTime(_touchBoosterTime);
            else if (symbol == 0) _upgradeable.AddSpeed();
            else if (symbol == 1) _upgradeable.AddSize();
            else _upgradeable.AddPower();
        }

        private void SetTutorialState()
        {
            var ball = BallsController.instance.ballFirst;
            // Counter 0 shows "tap here", 1 or 2 shows "tap to upgrade", and 3 or more shows the
            // default.
            if (tutorialCounter == 0) ball.SetTapHere();
            else if (tutorialCounter < 3) ball.SetTapToUpgrade();
            else ball.SetTapDefault();
        }
    }
}
