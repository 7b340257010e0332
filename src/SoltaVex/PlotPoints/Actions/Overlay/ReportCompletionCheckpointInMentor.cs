/*
 * A plot point action that reports a finished tutorial task to the Mentor service as a quest end
 * event in the tutorial_tasks group.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;
using SoltaVex.Services.Mentor;
using SoltaVex.Services;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Report Mentor completion event")]
    public class ReportCompletionCheckpointInMentor : PlotPointAction
    {
        [UnityEngine.SerializeField]
        private string _taskName;

        [UnityEngine.SerializeField]
        private int _taskId;

        [UnityEngine.SerializeField]
        private int _taskTotal;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // No event is sent when the task name is null or empty.
            if(string.IsNullOrEmpty(_taskName))
                yield break;

            // The tutorial index is shown counting from one: with currentTutorial 0 and _taskName
            // "Plant", the name becomes Tuto_1_Plant.
            string name = "Tuto_" + (CdGameManager.instance.userData.currentTutorial + 1).ToString() + "_" + _taskName;
            // Task id and total come from the serialized fields, and every report passes true as
            // the last argument.
            QuestEndEvent questEnd = new QuestEndEvent(name, "tutorial_tasks", _taskId, _taskTotal, true);

            Mentor.Instance.SendEvent(questEnd);

            yield return null;
        }
    }
}
