/*
 * Shows a hire button for a plant's next available trimmer only while the player's game cash
 * covers its cost. SetData binds a PlantController and lazily runs Initialize, which subscribes to
 * wallet cash changes and wires the click. Both the cash event and the controller's trimmer-hired
 * event funnel into HandleCashChanged, which re-picks the next trimmer and toggles the button.
 * OnDisable drops both subscriptions and clears the flag, so OnEnable's SetData call subscribes
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class TrimmerHiringButtonForPlants : MonoBehaviour
    {
        #region Members
        [SerializeField] protected Button _button;
        [SerializeField] protected Image _icon;
        private bool _isInitialized;        
        private PlantController _plantController;
        private PlantManagerData _nextTrimmer;
        #endregion

        #region Methods
        /// <summary>
        /// Leaves _isInitialized false when the game manager is missing, so SetData bails out and a
        /// later call retries. Clearing click listeners first keeps re-initialization from adding
        /// the handler twice.
        /// </summary>
        private void Initialize()
        {
            _isInitialized = false;

            if (CdGameManager.instance == null)
            {
                return;
            }

            CdGameManager.instance.userData.wallet.onCashChanged += HandleCashChanged;

            if (_button != null)
            {
                _button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(OnHireButtonClickedHandler);
            }

            _isInitialized = true;
        }

        void OnEnable()
        {
            // On the first enable _plantController is still null, so nothing happens until SetData
            // is called from outside.
            SetData(_plantController);
        }

        void OnDisable()
        {
            if (_isInitialized)
            {
                if (CdGameManager.instance != null && CdGameManager.instance.userData != null && CdGameManager.instance.userData.wallet != null)
                {
                    CdGameManager.instance.userData.wallet.onCashChanged -= HandleCashChanged;
                }
                if (_plantController != null)
                {
                    _plantController.onTrimmerHired -= OnTrimmerHiredHandler;
                }
                _isInitialized = false;
            }
        }

        public void SetData(PlantController plantController)
        {
            if (plantController == null)
            {
                return;
            }

            if (!_isInitialized)
            {
                Initialize();
            }

            if (!_isInitialized)
            {
                return;
            }

            _plantController = plantController;

            // Removing before adding means repeated SetData calls with the same controller
            // register the handler once.
            _plantController.onTrimmerHired -= OnTrimmerHiredHandler;
            _plantController.onTrimmerHired += OnTrimmerHiredHandler;

            float cashValue = CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Game);
            HandleCashChanged(cashValue);
        }

        private void OnTrimmerHiredHandler(PlantController plantController)
        {
            float cashValue = CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Game);
            HandleCashChanged(cashValue);
        }

        /// <summary>
        /// Hidden unless a controller is bound, its plant's progression is above zero, a next
        /// trimmer exists and cash reaches its HiringCost; e.g. 250 cash against a cost of 300
        /// hides it, 300 shows it.
        /// </summary>
        private void HandleCashChanged(float availableCash)
        {
            if (_button == null)
            {
                return;
            }

            if (_plantController != null)
            {
                if (_plantController.plantData.progression > 0)
                {
                    PlantManagerData nextTrimmer = CardManager.instance.GetNextAvailableTrimmer(_plantController.plantData);
                    // The sprite is reassigned only when the next trimmer changes.
                    if (_nextTrimmer != nextTrimmer)
                    {
                        _nextTrimmer = nextTrimmer;
                        if (_icon != null && _nextTrimmer != null)
                        {
                            _icon.sprite = _nextTrimmer.Icon;
                        }
                    }

                    if (_nextTrimmer != null)
                    {
                        _button.gameObject.SetActive(availableCash >= _nextTrimmer.HiringCost());
                    }
                    else
                    {
                        _button.gameObject.SetActive(false);
                    }                    
                }
                else
                {
                    _button.gameObject.SetActive(false);
                }
            }
            else
            {
                _button.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Stops when there is no trimmer or record, or it is already hired or unavailable. This
        /// handler doesn't refresh the button itself.
        /// </summary>
        void OnHireButtonClickedHandler()
        {
            if (_nextTrimmer == null)
            {
                return;
            }

            if (_nextTrimmer.record == null)
            {
                return;
            }

            if (_nextTrimmer.isHired())
            {
                return;
            }

            if (!_nextTrimmer.isAvailable())
            {
                return;
            }

            _nextTrimmer.Hire();
        }
        #endregion
    }
}
