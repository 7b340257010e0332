/*
 * Dialogue is a plot-point action that shows one character's line through the plot-point delegate,
 * waits for input and then hides that character's bubble. Its preview methods split the same show
 * and hide across two calls without waiting. DialogueSet groups Dialogue lines, exposes them as
 * its sub-actions and starts with a single line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using SoltaVex.PlotPoints;
using SoltaVex.PlotPoints.Attributes;
using SoltaVex.PlotPoints.Actions;

namespace SoltaVex.PlotPoints.Actions
{
    // For testing out composite actions
    public class Dialogue : PlotPointAction
    {
        [SerializeField]
        [ContextCharacter]
        private string _character;

        [SerializeField]
        private string _text;

        public string character
        {
            get { return _character; }
        }

        public string text
        {
            get { return _text; }
        }

        #region PlotPointAction Abstract Method Implementations

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            plotPoint.SetDialogueText(_character, _text);

            // Perform does not go on to hide the bubble until whatever WaitForInput returns has
            // completed.
            yield return plotPoint.WaitForInput();

            plotPoint.ShowCharacterBubble(_character, false);
        }

        public override void PreviewPerform(IPlotPointDelegate plotPoint)
        {
            plotPoint.SetDialogueText(_character, _text);
        }

        public override void CompletePreviewPerform(IPlotPointDelegate plotPoint)
        {
            plotPoint.ShowCharacterBubble(_character, false);
        }

        #endregion
    }

    [PlotPointListedAction()]
    public class DialogueSet : PlotPointGroupAction
    {

        [SerializeField]
        private List<Dialogue> _lines = new List<Dialogue>();

        /// <summary>
        /// Cast wraps the live list, so lines added later appear in subActions too.
        /// </summary>
        public override IEnumerable<PlotPointAction> subActions
        {
            get { return _lines.Cast<PlotPointAction>(); }
        }

        protected override void InitializeSubActions (PlotPointSequenceData owningData)
        {
            Dialogue line = Create(typeof(Dialogue), owningData) as Dialogue;
            _lines.Add (line);
        }

        /// <summary>
        /// Empty override with no base call, so no base OnDestroy logic runs for this set.
        /// </summary>
        protected override void OnDestroy ()
        {
        }
    }
}
