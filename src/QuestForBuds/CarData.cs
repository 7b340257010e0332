/*
 * Bonus card asset that adds an ascension upgrade action, set in the Inspector and defaulting to
 * All.
 */
using UnityEngine;

namespace QuestForBuds{

	[CreateAssetMenu(menuName = "Quest For Buds/Car Card")]
    public class CarData : BonusCardData 
	{
        [SerializeField] E_CdAscensionUpgradeAction _action = E_CdAscensionUpgradeAction.All;

        public E_CdAscensionUpgradeAction Action
        {
            get { return _action; }
        }
	}
}
