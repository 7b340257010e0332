/*
 * Tints a branch image with the strain's branch colour. A missing image or strain leaves it
 * unchanged. It is one of the plant-part views configured through PlantPartBaseView.Setup.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649     //Never assigned to, and will alway have it's default value

namespace QuestForBuds
{
    public class BranchView : PlantPartBaseView
    {
        [SerializeField]
        protected Image _branch;
        
        public override void Setup(StrainData strainData)
        {
            if (_branch == null)
                return;
			
			if (strainData == null)
				return;
			
			_branch.color = strainData.BranchColor;
        }
    }
}
