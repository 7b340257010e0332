/*
 * Subclass of UpgradableCardView that declares no members of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class HydroCardView : UpgradableCardView
    {
    }
}
