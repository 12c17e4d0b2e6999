using UnityEngine;
using UnityEngine.UI;

namespace idleemoji
{
    /// <summary>
    /// The screens: ball panels, the HUD, the collect button, the tutorial panel and helper hand,
    /// and the panel that offers the earnings of the time away.
    /// </summary>
    public class UIController : SingletonMono<UIController>
    {
        [SerializeField] private BallPanel _ballPanelPrefab;
        [SerializeField] private Transform _ballPanelsParent;
        [SerializeField] private RectTransform _helperHand;
        [SerializeField] private GameObject _tutorialPanel;
        [SerializeField] private GameObject _panelReturn;
        [SerializeField] private Text _textReturnCoins;
        [SerializeField] private Button _btnReturnCollect;
        [SerializeField] private Button _btnCollect;
        [SerializeField] private Text _textLevel;
        [SerializeField] private Text _textProgress;
        [SerializeField] private Text _textCredits;
        [SerializeField] private Text _textIncome;
        [SerializeField] private Text _textGems;
        [SerializeField] private string _prefixLevel = "Level ";

        private double _returnCoins;

        public bool isTutorialPanelActive => _tutorialPanel.activeSelf;

        private void Awake()
        {
            GameFieldController.instance.onLevelUp += OnLevelUp;
            GameFieldController.instance.onLevelProgressChanged += OnLevelProgressChanged;
            UpdateTutorialPanel();
        }

        private void Start()
        {
            var currencies = CurrencyController.instance;
            currencies.credits.onChanged += value => _textCredits.text = value.ToStringShorten();
            currencies.income.onChanged += value => _textIncome.text = value.ToStringShorten();
            currencies.gems.onChanged += value => _textGems.text = value.ToStringShorten();
            _textCredits.text = currencies.credits.count.ToStringShorten();
            _textIncome.text = currencies.income.count.ToStringShorten();
            _textGems.text = currencies.gems.count.ToStringShorten();
            _btnCollect.onClick.AddListener(Collect);
            _btnReturnCollect.onClick.AddListener(CollectReturn);
            OnLevelUp(GameFieldController.instance.levelCurrent);
            OnLevelProgressChanged(GameFieldController.instance.levelProgress);
        }

        private void Update()
        {
            UpdateTutorialPanel();
        }

        private void UpdateTutorialPanel()
        {
            _tutorialPanel.SetActive(SlotsController.instance.tutorialCounter < 3);
        }

        private void OnLevelUp(int level)
        {
            _textLevel.text = _prefixLevel + level;
        }

        /// <summary>Progress is the share of the level's health still left on the field.</summary>
        private void OnLevelProgressChanged(float progress)
        {
            _textProgress.text = Mathf.RoundToInt(progress * 100) + "%";
        }

        public void GenerateBallPanel(BallUpgradeable ball)
        {
            var panel = Instantiate(_ballPanelPrefab);
            panel.transform.SetParent(_ballPanelsParent);
            panel.name = ball.name;
            panel.Init(ball);
            panel.gameObject.SetActive(true);
        }

        public void SetHelperTo(RectTransform target = null)
        {
            _helperHand.gameObject.SetActive(target != null);
            if (target != null) _helperHand.position = target.position;
        }

        /// <summary>Moves the income into credits; every third collection asks for an interstitial.</summary>
        public void Collect()
        {
            var currencies = CurrencyController.instance;
            var amount = currencies.income.count;
            currencies.income.Consume(amount);
            currencies.credits.Add(amount);
            GameFieldController.instance.collectCounter++;
        }

        public void ShowPanelReturn(double coins)
        {
            _returnCoins = coins;
            _textReturnCoins.text = coins.ToStringShorten();
            _panelReturn.SetActive(true);
        }

        private void CollectReturn()
        {
            CurrencyController.instance.credits.Add(_returnCoins);
            _panelReturn.SetActive(false);
        }
    }
}
