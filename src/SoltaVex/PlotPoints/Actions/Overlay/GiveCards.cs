/*
 * A plot point action that changes how many copies of one card the player owns, either by setting
 * the count outright or by adding to it. It stops without a change when no card is assigned, when
 * the owned-card data has no record for the card's name, or when that record is not unlocked.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Give cards")]
    public class GiveCards : PlotPointAction
    {
        public enum ModificationType
        {
            Absolute,
            Relative
        }

        [UnityEngine.SerializeField, UnityEngine.Tooltip("Identify the card")]
        public CardData _card;

        [UnityEngine.SerializeField]
        private int _count;

        [UnityEngine.SerializeField]
        private ModificationType _type;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            if (_card == null)
                yield break;

            // The record is looked up by the card asset's name.
            var cardRecord = CdGameManager.instance.userData.ownedCards.GetData(_card.name);
            if (cardRecord == null)
                yield break;

            if (!cardRecord.isUnlocked)
                yield break;

            switch (_type)
            {
                // With _count 3, Absolute leaves a count of 3, and Relative turns 5 into 8; a
                // negative _count lowers the count.
                case ModificationType.Absolute: cardRecord.count = _count; break;
                case ModificationType.Relative: cardRecord.count += _count; break;
            }

            yield return null;
        }
    }
}
