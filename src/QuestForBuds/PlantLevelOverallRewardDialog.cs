/*
 * A dialog that starts hidden and closes through its button. When shown, it states the level
 * reached by all plants and the reward amount.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class PlantLevelOverallRewardDialog : DialogBase
    {
        [SerializeField] private Text _titleLabel;
        [SerializeField] private Text _rewardValueLabel;
        [SerializeField] private Button _closeButton;

        private void Awake()
        {
            _closeButton.onClick.AddListener(Close);
            gameObject.SetActive(false);
        }

        public void Show(int pBreakpoint, float pTotalQuantity)
        {
            _titleLabel.text = string.Format("YOU REACHED\nLEVEL {0}\nWITH ALL THE PLANTS", pBreakpoint);
            // The cast drops the fraction, so 12.9 shows as 12.
            _rewardValueLabel.text = ((int)pTotalQuantity).ToString();

            gameObject.SetActive(true);
        }
    }
}
