/*
 * Composite action whose children come from subActions, which subclasses supply along with
 * InitializeSubActions. Initialize, Perform and both preview methods are sealed, so every group
 * runs its children in enumeration order.
 */
using System.Collections;
using System.Collections.Generic;

namespace SoltaVex.PlotPoints.Actions
{
    public abstract class PlotPointGroupAction : PlotPointAction
    {
        private PlotPointAction _endAction;

        public abstract IEnumerable<PlotPointAction> subActions { get; }

        protected PlotPointGroupAction()
        {}

		protected sealed override void Initialize(PlotPointSequenceData owningData)
		{
            base.Initialize(owningData);
            InitializeSubActions(owningData);
		}

        protected virtual void InitializeSubActions(PlotPointSequenceData owningData)
        {}

        /// <summary>
        /// Each child's iterator is stepped to its end, with its yields passed up, before the next
        /// child starts.
        /// </summary>
        public sealed override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            foreach (var action in subActions)
            {
                var itr = action.Perform(plotPoint);

                while (itr.MoveNext()) yield return itr.Current;
            }
        }

        /// <summary>
        /// Each child is completed just before the next one previews. The last child is kept in
        /// _endAction and is completed only by CompletePreviewPerform, e.g. A,B,C gives A.Preview,
        /// A.Complete, B.Preview, B.Complete, C.Preview.
        /// </summary>
        public sealed override void PreviewPerform(IPlotPointDelegate plotPoint)
        {
            PlotPointAction previousAction = null;

            foreach (var action in subActions)
            {
                if (previousAction != null)
                {
                    previousAction.CompletePreviewPerform(plotPoint);
                }

                action.PreviewPerform(plotPoint);

                previousAction = action;
            }

            _endAction = previousAction;
        }

        public sealed override void CompletePreviewPerform(IPlotPointDelegate plotPoint)
        {
            if (_endAction != null)
            {
                _endAction.CompletePreviewPerform(plotPoint);
            }
        }
    }
}
