/*
 * Gives a bud image the strain's bud sprite and does nothing when the image or strain is missing.
 * AnimatedPlantView checks for this type to tell buds from other plant parts when it records,
 * hides and shows them.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649     //Never assigned to, and will alway have it's default value

namespace QuestForBuds
{
    public class BudView : PlantPartBaseView
    {
        [SerializeField]
        protected Image _bud;
        
        public override void Setup(StrainData strainData)
        {
            if (_bud == null)
                return;
            
            if (strainData == null)
                return;
            
            _bud.sprite = strainData.BudSprite;
        }
    }
}
