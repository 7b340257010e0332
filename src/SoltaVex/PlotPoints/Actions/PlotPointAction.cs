/*
 * Base type for plot point sequence steps, stored as ScriptableObjects tied to the
 * PlotPointSequenceData that owns them. Create instantiates a subtype and passes the owner through
 * Initialize. The default Perform runs PreviewPerform and then CompletePreviewPerform and finishes
 * without waiting, so a subtype that overrides only PreviewPerform acts instantly at run time. The
 * extension method flattens nested group actions into their leaf actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace SoltaVex.PlotPoints.Actions
{
	public abstract class PlotPointAction : ScriptableObject, ISerializationCallbackReceiver
	{
	    /// <summary>
	    /// Serialized but hidden, so the owner link survives saving without showing in the
	    /// inspector.
	    /// </summary>
	    [SerializeField, HideInInspector]
	    private PlotPointSequenceData _owningData;

		protected PlotPointAction()
		{}

        public static PlotPointAction Create(Type type, PlotPointSequenceData owningData)
        {
	        // If type does not derive from PlotPointAction, the as cast gives null and the
	        // Initialize call throws NullReferenceException.
	        PlotPointAction newAction = ScriptableObject.CreateInstance(type) as PlotPointAction;
	        newAction.Initialize(owningData);
            return newAction;
        }

        public PlotPointSequenceData owningData { get { return _owningData; } }

        /// <summary>
        /// Initializes all ScriptableObjects owned by <see cref="PlotPoint"/>
        /// </summary>
        protected virtual void Initialize(PlotPointSequenceData owningData)
        {
	        _owningData = owningData;
        }

		/// <summary>
		/// Do the default initialization of the plot point
		/// </summary>
		public virtual IEnumerator Perform(IPlotPointDelegate plotPoint)
		{
		    PreviewPerform(plotPoint);
            CompletePreviewPerform(plotPoint);

            yield break;
		}

        /// <summary>
        /// Do whatever is required to stop the plot point action
        /// </summary>
        public virtual void Stop()
        {}

        /// <summary>
        /// Do the default initialization of the plot point from within the editor
        /// </summary>
        public virtual void PreviewPerform(IPlotPointDelegate plotPoint)
        {}

        public virtual void CompletePreviewPerform(IPlotPointDelegate plotPoint)
        {}

        public void OnBeforeSerialize() {}
        public void OnAfterDeserialize() {}

        protected virtual void OnDestroy()
        {}
	}

    public static class PlotPointActionExtensions
    {
        /// <summary>
        /// Lazily yields leaves depth-first and never the groups themselves, e.g. [A, G(B, G2(C)),
        /// D] gives A, B, C, D.
        /// </summary>
        public static IEnumerable<PlotPointAction> GetFlatActionList(this IEnumerable<PlotPointAction> self)
        {
            foreach (var action in self)
            {
                PlotPointGroupAction grp = action as PlotPointGroupAction;
                if (grp != null)
                {
                    foreach (var grpAction in GetFlatActionList(grp.subActions))
                    {
                        yield return grpAction;
                    }
                }
                else
                {
                    yield return action;
                }
            }
        }
    }
}
