/*
 * Abstract base for card assets, holding the Inspector-set values every card kind shares: unlock
 * level, rarity, icon, a base value with its per-level multiplier, and a strain that defaults to
 * Undefined. Subclasses read the protected fields directly, and other code uses the read-only
 * accessors.
 */
using UnityEngine;

namespace QuestForBuds{

	public abstract class CardData : ScriptableObject 
	{
        #region Data

        [SerializeField]
        protected int _unlockLevel;

        [SerializeField]
        protected Rarety _rarety;

        [SerializeField]
        protected Sprite _icon;

        [SerializeField]
        protected float _baseValue;

        [SerializeField]
        protected float _valueMultiplier;

        [SerializeField]
        protected StrainType _strainType = StrainType.Undefined;

        #endregion

        #region Accessors

        public int UnlockLevel 
        {
            get { return _unlockLevel; }
        }
		
		public Rarety Rarety
		{
			get { return _rarety; }
        }

        public StrainType Strain
        {
            get { return _strainType; }
        }

        /// <summary>
        /// Gives the enum member's name, so renaming a StrainType member changes this string.
        /// </summary>
        public string StrainAsString
        {
            get { return _strainType.ToString(); }
        }

        public Sprite Icon
        {
            get { return _icon; }
        }
        
        public float BaseValue
        {
            get { return _baseValue; }
        }

        public float ValueMultiplier
        {
            get { return _valueMultiplier; }
        }
        #endregion
    }
}
