/*
 * Strain card asset holding growth, cost and payout tuning, plus the sprite and colors used to
 * draw the plant. Payout and harvest duration scale geometrically, payout with the plant's
 * progression level and duration with the card level, and GetEps divides one by the other.
 * GetBasePayout and GetTotalCost also read live game state: the ascension multiplier, the hydro
 * bonus for this strain and, for cost, the plant-manager multiplier from the first plant
 * controller growing this strain.
 */
using UnityEngine;
using ElriNix;

namespace QuestForBuds{
	[CreateAssetMenu(menuName = "Quest For Buds/Strain Card")]
	public class StrainData : CardData 
	{

		#region Properties
        
		[SerializeField] protected float			_payoutMultiplier;
		[SerializeField] protected float			_baseCost;
		[SerializeField] protected float			_costMultiplier;
		[SerializeField] protected float			_baseSpeed;
		/// <summary>
		/// Defaults to 0.8, so each card level past 1 cuts the harvest duration by 20% unless the
		/// Inspector value is changed.
		/// </summary>
		[SerializeField] protected float 			_speedMultiplier = 0.8f;
		[SerializeField] Sprite 					_budSprite;
		[SerializeField] Color 						_stemColor = Color.green;
		[SerializeField] Color 						_branchColor = Color.green;
		[SerializeField] Color[] 					_leavesColors;
		[SerializeField] Color 						_dotsColor = Color.gray;
        [SerializeField] bool                       _displayDotsLayer = false;

        /// <summary>
        /// Cached after the first non-null lookup; a null result is looked up again on the next
        /// read.
        /// </summary>
        private UserCardRecord		_cardRecord = null;

        #endregion

        #region Accessors

        public float PayoutMultiplier
		{
			get { return _payoutMultiplier; }
		}

		public float BaseCost
		{
			get { return _baseCost; }
		}

		public float CostMultiplier
		{
			get { return _costMultiplier; }
		}

		public float BaseSpeed
		{
			get { return _baseSpeed; }
		}

		public float SpeedMultiplier
		{
			get { return _speedMultiplier; }
		}

		public Sprite BudSprite
		{
			get { return _budSprite; }
		}

		public Color StemColor
		{
			get { return _stemColor; }
		}

		public Color BranchColor
		{
			get { return _branchColor; }
		}

		public Color[] LeavesColors
		{
			get { return _leavesColors; }
		}
        
        public bool displayDotsLayer
        {
            get { return _displayDotsLayer; }
        }

        public Color DotsColor
		{
			get { return _dotsColor; }
		}
        
        public UserCardRecord cardRecord 
		{
			get 
			{
				if (_cardRecord == null)
				{
					_cardRecord = EtSingletonComponent<CdGameManager>.instance.userData.ownedCards.GetData(name);
				}

				return _cardRecord;
			}
		}
        
        #endregion Accessors
        
        #region Operations

		public float GetBasePayout()
		{
            // The two terms are each scaled from BaseValue and then added, e.g. BaseValue 10 with
            // ascension multiplier 2 and hydro multiplier 0.5 gives 20 + 5 = 25.
            var ascensionPayout = BaseValue * CdGameManager.Instance.AscensionPowerMultiplier;

			var hydroPayout = BaseValue * CardManager.instance.GetGlobalHydroBonusMultiplier(Strain);

			return ascensionPayout + hydroPayout;
		}

        public float GetPayout(int plantProgressLevel)
		{
			// Level 1 or below pays the base payout. Level 3 with a multiplier of 1.5 pays base ×
			// 2.25.
			return GetBasePayout() * Mathf.Pow(_payoutMultiplier, Mathf.Max(0, plantProgressLevel - 1));
		}

		private float GetCost(int plantProgressLevel)
		{
			// Levels 1 and below, 0 included, cost the base amount.
			if(plantProgressLevel <= 1)
			{
				return _baseCost;
			}

			return _baseCost * Mathf.Pow(_costMultiplier, Mathf.Max(0, plantProgressLevel - 1));
		}

        /// <summary>
        /// The cost for a given interval of levels
        /// </summary>
        /// <returns>The total cost.</returns>
        /// <param name="pCurrentCount">P current count.</param>
        /// <param name="pDestinationCount">P destination count.</param>
		public float GetTotalCost(int pCurrentCount, int pDestinationCount)
		{
			// Adds the cost of every level from pCurrentCount through pDestinationCount, e.g. base
			// 10 and multiplier 2 from 1 to 3 gives 10 + 20 + 40 = 70. A destination at or below
			// the start costs just the start level.
			float totalCost = GetCost(pCurrentCount);
            
            float levelCost = totalCost;
			for(int i = pCurrentCount + 1; i <= pDestinationCount; ++i)
            {
                // Each step multiplies the previous level's cost rather than calling GetCost
                // again.
                levelCost *= _costMultiplier;
                totalCost += levelCost;
            }

            float managerCostMultiplier = 1f;
            // The first controller whose plant uses this strain supplies the manager multiplier;
            // if none does, the multiplier stays 1.
            var plantControllers = System.Linq.Enumerable.ToList(CdGameManager.instance.plantControllers);
            for(int i=0; i<plantControllers.Count; i++)
            {
                PlantController plantController = plantControllers[i];
                if(plantController.plantData.strainCardData == this)
                {
                    managerCostMultiplier = plantController.plantData.GetManagerPlantUpgradeCostMultiplier();
                    break;
                }
            }

			return totalCost * managerCostMultiplier;
		}

        /// <summary>
        /// Time a single harvest takes based on the card level
        /// </summary>
        /// <returns></returns>
        public float GetDurationPerLevel(int cardLevel)
        {
            // With no record, or while the card is locked, the base duration is returned whatever
            // cardLevel is.
            if (cardRecord == null)
            {
                return _baseSpeed;
            }

            if (!cardRecord.isUnlocked)
            {
                return _baseSpeed;
            }

            // e.g. base 10 with multiplier 0.8 at level 3 gives 10 × 0.64 = 6.4.
            return _baseSpeed * Mathf.Pow(_speedMultiplier, Mathf.Max(0, cardLevel - 1));
        }

        /// <summary>
        /// Eps this strain produce at the given card/plant progression levels.
        /// </summary>
        /// <returns>The ep.</returns>
		public float GetEps(int plantProgressLevel, int cardLevel)
		{
			// e.g. a payout of 25 over a duration of 6.4 gives about 3.9.
			return GetPayout(plantProgressLevel) / GetDurationPerLevel(cardLevel);
		}

        #endregion Operations
    }
}
