/*
 * A plot point action that shows or hides one interface item of the plants screen's TrickDick
 * dialog.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class TrickDickScreenDisplayModifier : PlotPointAction
    {
        [UnityEngine.SerializeField]
        public TrickDickDialog.InterfaceItem _part;

        [UnityEngine.SerializeField]
        public bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            PlantsScreen plantsScreen = ScreenManager.instance.plantsScreen;
            if (plantsScreen == null)
                yield break;

            // Waits frame by frame, first until the dialog exists and then until it reports
            // isShowing, so the change is made on a dialog that is showing. If either never
            // happens, the action never completes.
            while (plantsScreen.trickDickDialog == null)
                yield return null;

            while (!plantsScreen.trickDickDialog.isShowing)
                yield return null;

            plantsScreen.trickDickDialog.ModifyVisibility(_part, _visibility);
        }
    }
}
