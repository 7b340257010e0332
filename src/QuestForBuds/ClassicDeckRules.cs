using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestForBuds
{
    [CreateAssetMenu( menuName = "Quest For Buds/Decks/Historical Rules" )]
    public class ClassicDeckRules : DeckRulesData
    {
        /// <summary>
        /// Slot5 takes the top entry overall, then each of Sativa, Hybrid and Indica takes its best
        /// remaining entry; Slot1 takes the last of what is left. Returns null if any of the three
        /// types has no entry or no card is left for Slot1.
        /// </summary>
        public override List<KeyValuePair<DeckSlot, CardData>> SelectCardsForDeck()
        {
            List<KeyValuePair<DeckSlot, CardData>> cardsForDeck = new List<KeyValuePair<DeckSlot, CardData>>();

            // Sorted by type name descending, then rarity, then production at level-based rate, so
            // the first entry is the highest rarity and production of the last type name
            // alphabetically.
            var collection =
                ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards( CardType.Strain )
                    .Values.Cast<StrainData>().Where( x => ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData( x.name ).isUnlocked )
                    .Select( card => new
                        {
                            card = card,
                            eps = card.GetEps( 1, ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData( card.name ).level )
                        } )
                    .OrderByDescending( x => x.card.StrainAsString ).ThenByDescending( x => x.card.Rarety ).ThenByDescending( x => x.eps ).AsEnumerable();


            // First throws if no unlocked strain is owned.
            StrainData stealthStrainCandidate = collection.First().card;
            cardsForDeck.Add( new KeyValuePair<DeckSlot, CardData>( DeckSlot.Slot5, stealthStrainCandidate ) );

            // The Slot5 card is removed before grouping so it cannot also fill a type slot.
            collection = collection.Skip( 1 );

            // Each group keeps its first entry under the same ordering, i.e. the best card of that
            // type.
            var dictionary = collection.GroupBy( entry => entry.card.StrainAsString )
                .ToDictionary( grp => grp.Key, grp => grp.OrderByDescending( x => x.card.StrainAsString ).ThenByDescending( x => x.card.Rarety ).ThenByDescending( x => x.eps ).First() );

            // Except compares entries by value, so only the type winners are dropped; what remains
            // is still in the original order.
            collection = collection.Except( dictionary.Values );

            // Last is the lowest-ranked leftover; there is none when the other picks used up every
            // card, e.g. with exactly four unlocked strains, and then no deck is built.
            var versatileStrainEntry = collection.LastOrDefault();
            if( versatileStrainEntry == null )
            {
                return null;
            }
            StrainData versatileStrainCandidate = versatileStrainEntry.card;
            cardsForDeck.Add( new KeyValuePair<DeckSlot, CardData>( DeckSlot.Slot1, versatileStrainCandidate ) );

            // The type checks run after Slot1 is chosen, so a missing type can still end selection
            // at the Slot1 check first.
            if( dictionary.ContainsKey( "Hybrid" ) == false )
            {
                LogDeckError( "Hybrid" );
                return null;
            }
            if( dictionary.ContainsKey( "Sativa" ) == false )
            {
                LogDeckError( "Sativa" );
                return null;
            }
            if( dictionary.ContainsKey( "Indica" ) == false )
            {
                LogDeckError( "Indica" );
                return null;
            }
            cardsForDeck.Add( new KeyValuePair<DeckSlot, CardData>( DeckSlot.Slot2, dictionary["Sativa"].card ) );
            cardsForDeck.Add( new KeyValuePair<DeckSlot, CardData>( DeckSlot.Slot3, dictionary["Hybrid"].card ) );
            cardsForDeck.Add( new KeyValuePair<DeckSlot, CardData>( DeckSlot.Slot4, dictionary["Indica"].card ) );

            return cardsForDeck;
        }
    }
}
