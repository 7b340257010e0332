/*
 * Waits, with taps ignored, until no child of the dialog container has a name containing the
 * configured prefab's name. Each pass first assumes the dialog is gone, lets any match reset that,
 * then waits for the end of the frame.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	[PlotPointListedAction("Overlay Actions/Wait For Dialog Closed")]
	public class WaitForDialogClosed : PlotPointAction {
		[SerializeField] private GameObject _dialogPrefab;

		public override IEnumerator Perform(  IPlotPointDelegate plotPoint ) {

			if (EtSingletonComponent<ScreenManager>.instance.dialogContainer == null)
				yield break;
			if (_dialogPrefab == null)
				yield break;

			plotPoint.ignoreTaps = true;

			bool targetPrefabClosed = false;
			Transform currentChild = null;
			while (!targetPrefabClosed) {

				// The dialog is assumed closed until a match is found, so an empty container
				// counts as closed.
				targetPrefabClosed = true;
				for (int i = 0; i < EtSingletonComponent<ScreenManager>.instance.dialogContainer.childCount; ++i) {
					currentChild = EtSingletonComponent<ScreenManager>.instance.dialogContainer.GetChild(i);
					if (currentChild.gameObject.name.Contains(_dialogPrefab.name)) {
						targetPrefabClosed = false;
						break;
					}
				}

				// Even when the first scan finds nothing, one frame passes before taps are
				// restored.
				yield return new WaitForEndOfFrame();
			}

			plotPoint.ignoreTaps = false;
			yield break;
		}
	}
}
