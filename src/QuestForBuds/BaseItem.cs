using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// Something the player can be given: currency, a card, a crate or a random card pack. The
    /// amount given is rolled between QuantityMin and QuantityMax, both included.
    /// </summary>
    public abstract class BaseItem : ScriptableObject
    {
        #region Fields

        [SerializeField]
        private int _quantityMin = 1;

        [SerializeField]
        private int _quantityMax = 1;

        #endregion

        #region Accessors

        public abstract ItemType ItemType { get; }

        public virtual string Name
        {
            get { return name; }
        }

        public virtual Sprite Sprite
        {
            get { return null; }
        }

        public virtual int QuantityMin
        {
            get { return _quantityMin; }
            set { _quantityMin = value; }
        }

        public virtual int QuantityMax
        {
            get { return _quantityMax; }
            set { _quantityMax = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives the item to the player and returns the amount actually given, which is what gets
        /// shown and reported.
        /// </summary>
        public abstract int GiveToPlayer(string itemSource = null, string itemSubSource = null, string itemName = null);

        /// <summary>
        /// The items this one stands for when given; a plain item stands for itself.
        /// </summary>
        public virtual List<BaseItem> GetItems()
        {
            return new List<BaseItem> { this };
        }

        /// <summary>
        /// A random amount between QuantityMin and QuantityMax, both included, read through the
        /// (possibly overridden) quantity getters.
        /// </summary>
        public int ComputeAmountGivenToPlayer()
        {
            return Random.Range(QuantityMin, QuantityMax + 1);
        }

        #endregion
    }
}
