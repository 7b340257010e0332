/*
 * Base for plant-part views that style themselves from the StrainData passed to Setup.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649     //Never assigned to, and will alway have it's default value

namespace QuestForBuds
{
    public abstract class PlantPartBaseView : MonoBehaviour
    {
        public abstract void Setup(StrainData strainData);
    }
}
