/*
 * Base asset for deck-building rules, whose description and per-slot labels come from serialized
 * inspector data. Each subclass picks cards for the DeckSlot positions in SelectCardsForDeck and
 * returns null when it can't fill the deck. LogDeckError dumps the player's unlocked strains when
 * a selection fails.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestForBuds
{
    public abstract class DeckRulesData : ScriptableObject
    {
        [SerializeField]
        protected string    _description;

        [SerializeField]
        protected string[]  _slotLabel;

        public    string    Description { get { return _description; } }

        public abstract List<KeyValuePair<DeckSlot, CardData> > SelectCardsForDeck();

        /// <summary>
        /// The slot's integer value is the array index, so labels line up with DeckSlot values.
        /// Returns null when no labels are set or the array is too short, e.g. three labels and a
        /// slot valued 3.
        /// </summary>
        public virtual string GetSlotLabel( DeckSlot slot )
        {
            if( _slotLabel == null )
            {
                return null;
            }

            int index = (int)slot;

            if( index >= _slotLabel.Length )
            {
                return null;
            }

            return _slotLabel[index];
        }

        protected void LogDeckError( string missingSlot )
        {
            // Uses the same filter and ranking as ClassicDeckRules: unlocked strains ordered by
            // strain type, rarity, then GetEps at the owned level, all descending.
            var collection =
                ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards( CardType.Strain )
                    .Values.Cast<StrainData>().Where( x => ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData( x.name ).isUnlocked )
                    .Select( card => new
                        {
                            card = card,
                            eps = card.GetEps( 1, ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData( card.name ).level )
                        } )
                    .OrderByDescending( x => x.card.StrainAsString ).ThenByDescending( x => x.card.Rarety ).ThenByDescending( x => x.eps ).AsEnumerable();

            string collectionString = string.Empty;
            foreach( var x in collection )
            {
                collectionString += x.card.name + ","+ x.eps.ToString() + "|";
            }
            Debug.LogError( "DeckRulesData: Can not fill the " + missingSlot + " slot. collection[" + collectionString + "]" );
        }
    }
}
