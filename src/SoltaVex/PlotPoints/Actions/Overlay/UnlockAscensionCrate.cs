/*
 * Tops up the player's invested cash so it reaches the current crate goal for the player's
 * ascension level. It reads the ascension level from the wallet, looks up that level's crate goal
 * data, and adds only the shortfall. When no goal data or no current goal index exists, it ends
 * without changing the wallet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
    [PlotPointListedAction("Overlay Actions/Give cards")]
    public class UnlockAscensionCrate : PlotPointAction {
        public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

            // The ascension level is kept as a wallet currency amount and truncated to int for the
            // level lookup.
            int currentAscensionLevel = (int) EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);

            CrateGoalData crateGoalData = EtSingletonComponent<CdDatabaseDataProvider>.Instance.LevelProgression.GetCrateGoalByLevel(currentAscensionLevel);

            if (crateGoalData == null) {
                yield break;
            }

            if (crateGoalData.currentGoalIndex == null){
                yield break;
            }

            if (crateGoalData.currentGoalIndex != null){

                int nextGoalIndex = crateGoalData.currentGoalIndex.Value;

                float currentInvestedCash = EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.InvestedCash);
                float targetCrateGoal = crateGoalData.GetGoal(nextGoalIndex);
                // Example: a goal of 1000 with 750 invested gives a shortfall of 250, so 250.5 is
                // added; at or above the goal nothing is added.
                float diffQty = targetCrateGoal - currentInvestedCash;

                if(diffQty > 0){
                    try{
                        // The extra half unit on top of the shortfall puts the new total half a
                        // unit past the goal rather than exactly on it.
                        EtSingletonComponent<CdGameManager>.Instance.userData.wallet.AddAmount(CurrencyType.InvestedCash, (diffQty + 0.5f), null);
                    }
                    catch(System.Exception ex){
                        // A failure while adding is logged with the amounts involved instead of
                        // ending the coroutine with an exception.
                        Debug.LogError("UnlockAscensionCrate.Perform: investedCash=" + (int)currentInvestedCash + " target=" + (int)targetCrateGoal + " added=" + ((int)diffQty + 0.5f) + " exception=" + ex);
                    }
                }

            }
            // Yields once after the top-up, so one frame passes before the caller moves on.
            yield return null;
        }
    }
}
