/*
 * Tints the stem image with the strain's stem colour, and does nothing when either the image or
 * the strain data is missing.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
  public class StemView : PlantPartBaseView
  {
    [SerializeField] protected Image _stem = null;
    public override void Setup(StrainData strainData)
    {
      if(_stem == null)
      {
        return;
      }

      if(strainData == null)
      {
        return;
      }

      _stem.color = strainData.StemColor;
    }
  }
}
