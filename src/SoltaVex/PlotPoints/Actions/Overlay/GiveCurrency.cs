/*
 * A plot point action that sets or adds to the player's balance of one currency in the wallet,
 * then yields one frame.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Give currency")]
    public class GiveCurrency : PlotPointAction
    {
        public enum ModificationType
        {
            Absolute,
            Relative
        }

        [UnityEngine.SerializeField]
        public CurrencyType _currencyType;

        [UnityEngine.SerializeField]
        private int _amount;

        [UnityEngine.SerializeField]
        private ModificationType _modificationType;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // Absolute calls SetAmount, so an _amount of 100 leaves exactly 100; Relative calls
            // AddAmount, so 100 is added to whatever is held. Both calls pass null as the third
            // argument.
            switch (_modificationType)
            {
                case ModificationType.Absolute: CdGameManager.instance.userData.wallet.SetAmount(_currencyType, _amount, null); break;
                case ModificationType.Relative: CdGameManager.instance.userData.wallet.AddAmount(_currencyType, _amount, null); break;
            }

            yield return null;
        }
    }
}
