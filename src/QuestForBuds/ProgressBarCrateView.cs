/*
 * Shows a crate slot on the ascension progress bar with free and buy buttons. Each button passes
 * this view to the readout's FreeCrate or BuyCrate. Initialize wires the buttons and subscribes
 * Refresh to gem changes with both buttons hidden. ShowBuy sets the cost, after which gem changes
 * keep the buy button enabled only while the premium balance covers it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNix;
using SoltaVex.Services.Time;

namespace QuestForBuds
{
    public class ProgressBarCrateView : ProgressBarItemView
    {
        [Header("Crate View Settings")]
        [SerializeField] private Button _freeButton;
        [SerializeField] private Button _buyButton;
        [SerializeField] CdCrateData _crate;
        [SerializeField] private TextMeshProUGUI _buyCostLabel;

        public CdCrateData Crate { get { return _crate; } }
        public int RealCost { private set; get; }

        void OnDestroy()
        {
            // Both manager and user data are checked before unsubscribing, because either may
            // already be gone when this view is destroyed.
            if (CdGameManager.Instance != null && CdGameManager.Instance.userData != null)
            {
                CdGameManager.Instance.userData.wallet.onGemsChanged -= Refresh;
            }
        }

        public override void Initialize(AscensionProgressReadout ascensionProgressReadout)
        {
            base.Initialize(ascensionProgressReadout);

            _freeButton.onClick.AddListener(delegate ()
            {
                AudioManager.instance.PlaySound("ButtonTapped");
                _ascensionProgressReadout.FreeCrate(this);
            });
            _buyButton.onClick.AddListener(delegate ()
            {
                AudioManager.instance.PlaySound("ButtonTapped");
                _ascensionProgressReadout.BuyCrate(this);
            });
            CdGameManager.Instance.userData.wallet.onGemsChanged += Refresh;
            HideButtons();
        }

        public void HideButtons()
        {
            _freeButton.gameObject.SetActive(false);
            _buyButton.gameObject.SetActive(false);
        }

        public void ShowFree()
        {
            _freeButton.gameObject.SetActive(true);
        }

        public void ShowBuy(float pPercentage)
        {
            if (_crate == null)
            {
                return;
            }

            // The cost is the crate's ascension cost times the percentage, rounded up and never
            // below 1. For example, 7 × 0.3 = 2.1 gives 3, and a percentage of 0 gives 0, which is
            // raised to 1.
            RealCost = Mathf.CeilToInt(_crate.AscensionCost * pPercentage);
            if (RealCost < 1)
            {
                RealCost = 1;
            }

            _buyButton.gameObject.SetActive(true);
            _buyCostLabel.text = RealCost.ToString();
            Refresh(CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.Premium));
        }

        /// <summary>
        /// Runs on every gem change, and ShowBuy calls it with the current premium balance. A
        /// RealCost below 1, such as 0 before ShowBuy has ever run, is raised to 1, so a balance of
        /// 0 never enables the buy button.
        /// </summary>
        void Refresh(float pAmount)
        {
            if (RealCost < 1)
            {
                RealCost = 1;
            }

            _buyButton.interactable = pAmount >= RealCost;
        }
    }
}
