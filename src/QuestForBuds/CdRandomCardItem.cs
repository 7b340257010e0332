/*
 * Builds the contents of a random card reward from a rarity draw table. GetItems first places the
 * guaranteed distinct cards per rarity, highest rarity first, then fills the remaining slots with
 * randomly drawn rarities, stepping to lower rarities when nothing is available. Each pick goes
 * through the overridable PickUniqueCard, which receives every card picked so far. DrawCard then
 * turns the pick into a CardItem with a random copy count capped by the slots left. The list is
 * sorted with EtRandomComparer before it is returned.
 */
using System.Collections.Generic;
using UnityEngine;
using ElriNix;
using System;
using QuestForBuds;
using ElriNix.CSV;

namespace QuestForBuds {
	[CreateAssetMenu(menuName = "Data/Item/Random Card")]
	public class CdRandomCardItem : BaseItem {

		[SerializeField, EtCSVIgnore]
		private CdRandomRaretyDrawData _randomDraw;

		/// <summary>
		/// The type of item
		/// </summary>
		public override ItemType ItemType { get { return ItemType.RandomCard; } }

		public override string Name { get { return ItemType.ToString (); } }

		public override Sprite Sprite { get { return null; } }

		public int GetGuaranteedDisctinctCardCount(Rarety rarety) {
			int raretyIndex = (int)rarety;
			// Rarities beyond the table's length yield 0.
			if( raretyIndex < _randomDraw.MinimumCards.Length )
				return _randomDraw.MinimumCards[ raretyIndex ];
			return 0;
		}

		public int GetMinimumCardCopyCount(Rarety rarety) {
			int raretyIndex = (int)rarety;
			if( raretyIndex < _randomDraw.NumberOfCardsToGive.Length )
				return _randomDraw.NumberOfCardsToGive[ raretyIndex ].X;
			return 0;
		}

		public override int GiveToPlayer (string itemSource = null, string itemSubSource = null, string itemName = null) {
			// Only reports the slot count; no cards are granted here.
			return ComputeAmountGivenToPlayer();
		}

		public override List<BaseItem> GetItems () {
			List<BaseItem> pickedCards = new List<BaseItem>();
			List<CardData> tmpCards = new List<CardData>();

			int cardSlotsToFill = ComputeAmountGivenToPlayer();

            // First, add all guaranteed cards, from the highest rarity down

            List<int> guaranteedCardCount = new List<int>(_randomDraw.MinimumCards);
            // Indices follow Rarety values, so the loop starts at the highest rarity in the table.
            for(int i = guaranteedCardCount.Count - 1 ; i >= 0 ; i--) {

                Rarety rarety = (Rarety)i;
                // The card type is drawn once per rarity and reused for all of its guaranteed
                // picks.
                CardType? cardType = _randomDraw.PickCardType ( rarety );
                while(guaranteedCardCount[i] > 0 && cardSlotsToFill > 0) {
                    CardData cardData = PickUniqueCard ( tmpCards, rarety, cardType );
                    if (cardData == null) {
                        // A shortfall moves down one rarity: with MinimumCards {2,1,1}, no card
                        // found at index 2 raises index 1's count to 2. At index 0 the remainder
                        // is dropped with an error, and zeroing the count ends the inner loop.
                        if (i > 0)
                            guaranteedCardCount [i - 1] += guaranteedCardCount [i];
                        else {
                            Debug.LogError ("CdRandomCardItem.GetItems: Unable to report guaranteed cards to a lower because it was already common.");
						}
						guaranteedCardCount[ i ] = 0;
						continue;
					}
	                DrawCard (cardData, ref pickedCards, ref cardSlotsToFill);
                    tmpCards.Add ( cardData );
					guaranteedCardCount[ i ] -- ;
                }
                if(cardSlotsToFill <= 0)
                    break;
            }

            // Fill in the slots with random cards

            bool couldNotFindAnymoreCard = false;
            while (cardSlotsToFill > 0 && !couldNotFindAnymoreCard) {
                Rarety rarety = _randomDraw.PickRarity ();
                CardType? cardType = _randomDraw.PickCardType ( rarety );
                CardData cardData = null;
                bool possibleTolowerCardRarety = true;
                // The card type stays the one drawn for the original rarity while the rarity steps
                // down; reaching rarity 0 with no card ends the whole fill.
                while (cardData == null && possibleTolowerCardRarety) {
                    cardData = PickUniqueCard ( tmpCards, rarety, cardType );
                    if (cardData == null) {
                        // Try a lower rarity
                        if (rarety != 0)
                            rarety = (Rarety)(rarety - 1);
                        else
                            possibleTolowerCardRarety = false; // We could not find any cards at all
                    }
                }
                // If this is false, it means we could not find any more cards to pick in the database
                if (cardData != null) {
	                DrawCard (cardData, ref pickedCards, ref cardSlotsToFill);
                    tmpCards.Add ( cardData );
                } else {
                    couldNotFindAnymoreCard = true;
                }
            }
			pickedCards.Sort( new EtRandomComparer<BaseItem>());
			return pickedCards;
		}

		protected virtual CardData PickUniqueCard (List<CardData> pickedCards, Rarety rarety, CardType? cardType) {
			return CdGameManager.Instance.PickUniqueCard ( pickedCards, rarety, cardType );
		}

		void DrawCard(CardData cardData, ref List<BaseItem> pickedCards, ref int cardSlotsToFill) {
			if (cardData == null)
				return;

			// Find if this card was already added.
			CardItem alreadyPickedCardData = pickedCards.Find ( x => ((x as CardItem).Card == cardData )) as CardItem;
					
			EtPoint numberOfCards = _randomDraw.NumberOfCardsToGive[ (int) cardData.Rarety ];
			// Random.Range with ints excludes its upper bound, hence Y + 1. Capping by the
			// remaining slots keeps the total exact: with 5 slots and a roll of 6, only 5 copies
			// are added and the slots reach 0.
			int numberOfCardsAdded = Mathf.Min ( cardSlotsToFill, UnityEngine.Random.Range( numberOfCards.X, numberOfCards.Y + 1 ) );
			// A card already in the list has its quantity raised instead of getting a second
			// entry.
			if (alreadyPickedCardData == null) {
				CardItem newCardData = ScriptableObject.CreateInstance<CardItem> ();
				newCardData.Card = cardData;
				newCardData.QuantityMin = numberOfCardsAdded;
				newCardData.QuantityMax = numberOfCardsAdded;
				pickedCards.Add ( newCardData );
			} else {
				alreadyPickedCardData.QuantityMin += numberOfCardsAdded;
				alreadyPickedCardData.QuantityMax += numberOfCardsAdded;
			}
			cardSlotsToFill = cardSlotsToFill - numberOfCardsAdded;
		}
	}
}
