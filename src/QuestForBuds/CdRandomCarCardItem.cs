/*
 * Random card reward whose picks are always limited to PuffPuff cards, ignoring the card type
 * drawn per rarity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
	public class CdRandomCarCardItem : CdRandomCardItem {

		protected override CardData PickUniqueCard (List<CardData> pickedCards, Rarety rarety, CardType? cardType) {
			return CdGameManager.Instance.PickUniqueCard (pickedCards, rarety, CardType.PuffPuff);
		}
	}
}
