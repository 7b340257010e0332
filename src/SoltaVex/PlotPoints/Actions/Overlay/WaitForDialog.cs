/*
 * Waits, with taps ignored, until the dialog container holds a child whose name contains the
 * configured prefab's name. The container is scanned once per end of frame, and a match at any
 * position ends the wait.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	[PlotPointListedAction("Overlay Actions/Wait For Screen Activation")]
	public class WaitForDialog : PlotPointAction {
		[SerializeField] private GameObject _dialogPrefab;

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			if (EtSingletonComponent<ScreenManager>.instance.dialogContainer == null)
				yield break;
			if (_dialogPrefab == null)
				yield break;

			plotPoint.ignoreTaps = true;

			bool targetPrefabInstanciated = false;
			Transform currentChild = null;

			while (!targetPrefabInstanciated) {

				for (int i = 0; i < EtSingletonComponent<ScreenManager>.instance.dialogContainer.childCount; ++i) {
					currentChild = EtSingletonComponent<ScreenManager>.instance.dialogContainer.GetChild(i);
					// Matching by substring lets an instantiated copy still match, since Unity
					// adds a "(Clone)" suffix to its name.
					if (currentChild.gameObject.name.Contains(_dialogPrefab.name)) {
						targetPrefabInstanciated = true;
						break;
					}
				}

				// The yield also follows a successful scan, so one more frame passes before taps
				// are restored.
				yield return new WaitForEndOfFrame();
			}

			plotPoint.ignoreTaps = false;
			yield break;
		}
	}
}
