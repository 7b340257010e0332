/*
 * Runs the actions stored in a serialized actions data asset one after another, in list order,
 * inside this action's own coroutine, so the caller sees the nested sequence as one action.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Plays another Plot Point Action file
	/// </summary>
	[PlotPointListedAction("Overlay Actions/PlayActions")]
	public class PlayActions : PlotPointAction {
		[Tooltip("The Plot Point Actions Data to play")] [SerializeField]
		private PlotPointActionsData _actionsData;

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			if (this._actionsData == null) {
				yield break;
			}

			foreach (PlotPointAction action in this._actionsData.actions) {
				IEnumerator actionEnumerator = action.Perform(plotPoint);
				// Driving each nested enumerator by hand forwards every value it yields, so a
				// nested wait pauses this coroutine before the next action starts.
				while (actionEnumerator.MoveNext()) {
					yield return actionEnumerator.Current;
				}
			}
		}
	}
}
