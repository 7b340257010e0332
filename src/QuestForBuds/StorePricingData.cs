/*
 * Maps each Rarety to a shelf row edited in the inspector, and turns that row into a starting
 * stock count and a price that grows as stock sells. StorePricingData builds a Rarety-keyed
 * dictionary from the serialized list on the first lookup, and both public methods go through it.
 * The price math is handed to the private RarityShelfData, which returns a new StorePrice on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestForBuds
{
    [Serializable]
    public class StorePrice
    {
        public StorePrice( CurrencyType currency, int cost )
        {
            this.currency = currency;
            this.cost = cost;
        }

        public CurrencyType currency
        {
            get
            {
                return _currency;
            }

            set
            {
                _currency = value;
            }
        }
        [SerializeField]
        private CurrencyType _currency;

        public int cost
        {
            get
            {
                return _cost;
            }

            set
            {
                _cost = value;
            }
        }
        [SerializeField]
        private int _cost;
    }

    [CreateAssetMenu]
    public class StorePricingData : ScriptableObject
    {
        [SerializeField]
        private List< RarityShelfData > _rarityShelves;

        private Dictionary< Rarety, RarityShelfData > _rarityLookupCache;
        /// <summary>
        /// Built on first access and then kept, so edits to _rarityShelves after that are not seen.
        /// ToDictionary throws ArgumentException if two shelves share a Rarety.
        /// </summary>
        private Dictionary< Rarety, RarityShelfData > _rarityLookup
        {
            get
            {
                if ( _rarityLookupCache == null )
                {
                    _rarityLookupCache = _rarityShelves.ToDictionary( x => x.rarity, x => x );
                }
                return _rarityLookupCache;
            }
        }

        /// <summary>
        /// A rarity with no shelf yields 0 rather than an error.
        /// </summary>
        public int GetInitialStockForRarity( Rarety rarity )
        {
            if ( _rarityLookup.ContainsKey( rarity ) )
            {
                return _rarityLookup[ rarity ].initialStock;
            }

            return 0;
        }

        /// <summary>
        /// Returns null when no shelf exists for the rarity, so callers must check before reading
        /// currency or cost.
        /// </summary>
        public StorePrice GetPriceForRarity( Rarety rarity, int remainingStock )
        {
            if ( _rarityLookup.ContainsKey( rarity ) )
            {
                var rarityShelf = _rarityLookup[ rarity ];
                return rarityShelf.GetStorePrice( remainingStock );
            }

            return null;
        }

        [Serializable]
        private class RarityShelfData
        {
            [SerializeField]
            private Rarety _rarity;
            [SerializeField]
            private CurrencyType _purchaseCurrency;
            [SerializeField]
            private int _cost;
            [Tooltip( "Cost in store = cost * multiplierPerPurchase^(startingStock - currentStock)" )]
            [SerializeField]
            private float _multiplier;
            [SerializeField]
            private int _initialStock;

            public Rarety rarity
            {
                get
                {
                    return _rarity;
                }
            }

            public int initialStock
            {
                get
                {
                    return _initialStock;
                }
            }

            public StorePrice GetStorePrice( int remainingStock )
            {
                // Example: cost 100, multiplier 1.5, initial stock 5 and remaining 3 give 100 *
                // 1.5^2 = 225. Remaining equal to initial gives the base cost. Remaining above
                // initial makes the exponent negative, so the price falls below the base.
                // FloorToInt drops any fraction.
                return new StorePrice( _purchaseCurrency, Mathf.FloorToInt( _cost * Mathf.Pow( _multiplier, ( _initialStock - remainingStock ) ) ) );
            }
        }
    }
}
