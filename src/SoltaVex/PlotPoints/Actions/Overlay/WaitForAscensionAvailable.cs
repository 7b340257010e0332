/*
 * Waits, with taps ignored, until invested cash reaches the goal of one chosen crate at the
 * player's current ascension level and the Plants screen is showing. The goal is read once at the
 * start, and cash is re-read every frame. The screen check only begins once the cash condition
 * holds.
 */
using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until the invested cash reaches the goal of the selected ascension crate
	/// and the Plants screen is active
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait For Ascension Crate Available")]
	public class WaitForAscensionAvailable : PlotPointAction {
        /// <summary>
        /// The member's numeric value (0, 1 or 2) is passed straight to the goal lookup as the goal
        /// index, so member order must match the order of goals in the crate goal data.
        /// </summary>
        public enum AscensionCrateType
        {
            WOODEN,
            SILVER,
            GOLD
        }
		[SerializeField] private AscensionCrateType _crate;

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

            int ascensionLevel = (int) QuestForBuds.CdGameManager.instance.userData.wallet.GetAmount(QuestForBuds.CurrencyType.AscensionLevel);
            QuestForBuds.CrateGoalData crateGoalData = ElriNix.EtSingletonComponent<QuestForBuds.CdDatabaseDataProvider>.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);

			// With no goal data for the level, the action ends before taps are touched.
			if (crateGoalData == null)
				yield break;

            float targetCrateGoal = crateGoalData.GetGoal((int) _crate);

			plotPoint.ignoreTaps = true;

            float currentInvestedCash = EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.GetCurrencyAmount(QuestForBuds.CurrencyType.InvestedCash);

            // Cash is first read before the loop, so cash already at the goal skips the loop
            // without yielding a frame.
            while (currentInvestedCash < targetCrateGoal) {
                currentInvestedCash = EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.GetCurrencyAmount(QuestForBuds.CurrencyType.InvestedCash);
				yield return null;
			}

			while (EtSingletonComponent<ScreenManager>.instance.currentScreenID != ScreenID.Plants) {
				yield return null;
			}

			plotPoint.ignoreTaps = false;
		}
	}
}
