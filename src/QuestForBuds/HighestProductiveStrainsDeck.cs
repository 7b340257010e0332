/*
 * Builds a deck from the player's unlocked strain cards. They are ranked by rarity, highest first,
 * then by GetEps at the owned level, highest first. Slots are filled from the largest DeckSlot
 * value down, so that slot receives the top-ranked card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestForBuds
{
    [CreateAssetMenu( menuName = "Quest For Buds/Decks/Highest Productive Strains Deck" )]
    public class HighestProductiveStrainsDeck : DeckRulesData
    {
        public override List<KeyValuePair<DeckSlot, CardData>> SelectCardsForDeck()
        {
            List<KeyValuePair<DeckSlot, CardData>> cardsForDeck = new List<KeyValuePair<DeckSlot, CardData>>();

            // Rarity outranks eps, e.g. a rarer card with eps 5 comes before a commoner card with
            // eps 50. The query is deferred and is re-evaluated by each FirstOrDefault below.
            var collection =
                ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards( CardType.Strain )
                    .Values.Cast<StrainData>().Where( x => ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData( x.name ).isUnlocked )
                    .Select( card => new
                        {
                            card = card,
                            eps = card.GetEps( 1, ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData( card.name ).level )
                        } )
                    .OrderByDescending( x => x.card.Rarety ).ThenByDescending( x => x.eps ).AsEnumerable();

            // Enum.GetValues returns values in ascending order; reversing the array makes the loop
            // start at the largest slot.
            Array array = Enum.GetValues( typeof( DeckSlot ) );
            Array.Reverse( array );
            foreach( DeckSlot deckSlot in array )
            {
                // No deck is built once fewer unlocked strains remain than there are slots; each
                // pass skips one more, so no card repeats.
                var entry = collection.FirstOrDefault();
                if( entry == null )
                {
                    return null;
                }
                cardsForDeck.Add( new KeyValuePair<DeckSlot, CardData>( deckSlot, entry.card ) );
                collection = collection.Skip( 1 );
            }
            return cardsForDeck;
        }
    }
}
