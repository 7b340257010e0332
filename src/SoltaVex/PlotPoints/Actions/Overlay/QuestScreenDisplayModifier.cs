/*
 * A plot point action that shows or hides one item of the quest screen.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class QuestScreenDisplayModifier : PlotPointAction
    {
        [UnityEngine.SerializeField]
        public QuestScreen.QuestScreenItem _item;

        [UnityEngine.SerializeField]
        public bool _visibility;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // The as-cast gives null both when no quest screen is set and when it is of another
            // type. Either way the action ends with no change.
            QuestScreen questScreen = ScreenManager.instance.questScreen as QuestScreen;
            if (questScreen == null)
                yield break;

			questScreen.ModifyVisibilty(_item, _visibility);
        }
    }
}
