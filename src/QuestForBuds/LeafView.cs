/*
 * Colours a leaf's image layers from the strain's leaf colours. Depending on rendering quality and
 * rarity, it also hides the second base layer and shows or hides an extended layer and a dots
 * layer. LeavesColors is read by position: 0 and 1 for the base layers, 2 to 4 for the extended
 * layers.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649     //Never assigned to, and will alway have it's default value

namespace QuestForBuds
{
    public class LeafView : PlantPartBaseView
    {
        [SerializeField]
        protected Image[] _baseColors;
        
        [SerializeField]
        protected Image[] _extendedColors;

        [SerializeField]
        protected GameObject _extendedLayer;

        [SerializeField]
        protected Image _dotsLayer;

        public override void Setup(StrainData strainData)
        {
            if (strainData == null)
                return;
			
		    if (strainData.LeavesColors == null)
				return;
            
            // Fewer than two leaf colours leave every layer as it was, including the extended and
            // dots layers.
            if (strainData.LeavesColors.Length < 2)
                return;
	
			if (_baseColors == null)
                return;
            
            if (_baseColors.Length < 1)
                return;
            
            _baseColors[0].color = strainData.LeavesColors[0];

            // The second base layer takes colour 1 only on high quality; otherwise it is hidden.
            if (_baseColors.Length > 1)
            {
                // High quality plants needed.
                if (EtSingletonComponent<CdGameManager>.instance.userData.plantRenderingQuality == PlantQuality.HIGH)
                {
                    _baseColors[1].color = strainData.LeavesColors[1];
                }
                else
                {
                    _baseColors[1].gameObject.SetActive(false);
                }
            }
            
            if (_extendedLayer != null)
            {
                if (strainData.Rarety == Rarety.Epic ||
			        strainData.Rarety == Rarety.Legendary)
			    {
			        // A null _extendedColors returns from the whole method, so the dots layer is
			        // not set either.
			        if (_extendedColors == null)
			            return;

			        // The extended layer is filled and shown only with exactly five colours and
			        // three extended images. Otherwise it keeps its current active state.
			        if (strainData.LeavesColors.Length == 5 && _extendedColors.Length == 3)
			        {
			            _extendedColors[0].color = strainData.LeavesColors[2];
			            _extendedColors[2].color = strainData.LeavesColors[4];
                        
                        // High quality plants needed.
                        if (EtSingletonComponent<CdGameManager>.instance.userData.plantRenderingQuality == PlantQuality.HIGH)
                        {
			                _extendedColors[1].color = strainData.LeavesColors[3];
                        }
                        else
                        {
                            _extendedColors[1].gameObject.SetActive(false);
                        }
			        
			            _extendedLayer.SetActive(true);
			        }
			    }
			    else
			    {
			        // For rarities other than Epic and Legendary, the extended layer is hidden.
			        _extendedLayer.SetActive(false);
			    }
            }
            
            if (_dotsLayer != null)
            {
                if (strainData.displayDotsLayer)
                {
                    _dotsLayer.color = strainData.DotsColor;
                    _dotsLayer.gameObject.SetActive(true);
                }
                else
                {
                    _dotsLayer.gameObject.SetActive(false);
                }
            }
        }
    }
}
