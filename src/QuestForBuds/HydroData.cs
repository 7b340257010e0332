/*
 * Bonus card asset whose impacted strain is the card's own strain, exposed again as an enum value
 * and as a string.
 */
using UnityEngine;

namespace QuestForBuds{

    [CreateAssetMenu(menuName = "Quest For Buds/Hydro Card")]
    public class HydroData : BonusCardData
    {
        public StrainType ImpactedStrain
        {
            get { return Strain; }
        }
        public string ImpactedStrainAsString
        {
            get { return StrainAsString; }
        }
    }
}
