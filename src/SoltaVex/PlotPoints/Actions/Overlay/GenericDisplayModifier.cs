/*
 * Plot-point action that finds a named object under one of the screen manager's screen parts and
 * sets it active or inactive. At each lookup step, an empty name, a missing part or no matching
 * descendant ends the action silently without changing anything.
 */
using ElriNix;
using SoltaVex.Core;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class GenericDisplayModifier : PlotPointAction
    {
        [SerializeField] private ScreenPart _category;
        [SerializeField] private string _targetName;
        [SerializeField] private bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            if (string.IsNullOrEmpty(_targetName))
            {
                yield break;
            }

            Transform category = ScreenManager.instance.GetParentTransform(_category);
            if (category == null)
            {
                yield break;
            }

            Transform target = category.FindDeepChild(_targetName);
            if (target == null)
            {
                yield break;
            }

            target.gameObject.SetActive(_visibility);
            yield break;
        }
    }
}
