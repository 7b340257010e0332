/*
 * Gives typed access to a serialized Database of ScriptableObject collections, each looked up by
 * name, as a scene singleton. Card lookups turn a CardType into an index into the database's name
 * arrays, and the resulting name into a collection. Card getters share GetCardCategoryName and
 * GetItem, and signal a miss with null, false, zero or an empty string. GetCardsProgression
 * differs, logging an error for each failed step before returning null.
 */
using System;
using System.Security;
using ElriNix;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuestForBuds
{
	public class CdDatabaseDataProvider : EtSingletonComponent<CdDatabaseDataProvider>
	{
		
		[SerializeField]
		private Database _database;
		public Database Database => _database;

		/// <summary>
		/// Single-asset settings are read as the first value of the collection named by the
		/// matching database field; the `as` cast gives null if that asset has another type.
		/// </summary>
		public PlantProgressionBreakpointCollection BreakpointCollection =>
			_database[_database.BreakpointCollection].Values[0] as PlantProgressionBreakpointCollection;

		public CurrenciesData CurrenciesData => _database[_database.CurrenciesData].Values[0] as CurrenciesData;
		public CrateGoalProgressionData LevelProgression => _database[_database.LevelProgression].Values[0] as CrateGoalProgressionData;
		public StorePricingData StoreCostData => _database[_database.StoreCostData].Values[0] as StorePricingData;
		public PlayerProgressData PlayerProgression => _database[_database.PlayerProgression].Values[0] as PlayerProgressData;

		/// <summary>
		/// Resolves in three steps: the enum's integer value indexes CardsProgressionByType, that
		/// entry names an asset, and the asset is fetched from the CardsProgression collection.
		/// </summary>
		public CdRaretyCardUpgradeData GetCardsProgression(CardType cardType)
        {
			CdRaretyCardUpgradeData retVal = null;
			DataCollection cardsProgressions = _database[_database.CardsProgression];
			if (cardsProgressions != null)
			{
				int index = (int)cardType;
				// Both bounds are checked here, so an enum value with no matching entry only logs
				// an error.
				if (index >= 0 && index < _database.CardsProgressionByType.Length)
				{
					string cardUpgradeName = _database.CardsProgressionByType[index];
					if (!string.IsNullOrEmpty(cardUpgradeName))
					{
						if (cardsProgressions.ContainsKey(cardUpgradeName))
						{
							retVal = cardsProgressions[cardUpgradeName] as CdRaretyCardUpgradeData;
						}
						else
						{
							// The asset name is present but the collection lacks it, so the result
							// stays null.
							Debug.LogError("CdDatabaseDataProvider.GetCardsProgression: asset [" + cardUpgradeName + "] is not found in [" + _database.CardsProgression + "]");
						}
					}
					else
					{
						Debug.LogError("CdDatabaseDataProvider.GetCardsProgression: card upgrade asset name is null or empty for card type [" + cardType.ToString() + "]");
					}
				}
				else
				{
					Debug.LogError("CdDatabaseDataProvider.GetCardsProgression: card type [" + cardType.ToString() + "] index=" + index + " is not available in CardsProgressionByType (length=" + _database.CardsProgressionByType.Length + ")");
				}
			}
			else
            {
				Debug.LogError("CdDatabaseDataProvider.GetCardsProgression: CardsProgression is not available.");
			}
			return retVal;
        }

		public string GetCardCategoryName(CardType pCardType)
		{
			int index = (int) pCardType;
			// For example, with three category names, index 3 or higher yields an empty name,
			// which callers treat as "no such category".
			if (index < _database.CardsCategory.Length)
			{
				return _database.CardsCategory[index];
			}

			return string.Empty;
		}
		
		public CardData GetCard(CardType pCardType, int pIndex)
		{
			string categoryName = GetCardCategoryName(pCardType);
			if (string.IsNullOrEmpty(categoryName))
			{
				return null;
			}
			
			var cats = _database[categoryName];
			// The index is by position in the collection's Values, not by asset name.
			if (pIndex < cats.Count)
			{
				return cats.Values[pIndex] as CardData;
			}

			return null;
		}

		public int GetCardsCount(CardType pCardType, int pIndex)
		{
			string categoryName = GetCardCategoryName(pCardType);
			return GetItemsCount(categoryName);
		}


		/// <summary>
		/// Returns zero for an empty name or a category the database does not have.
		/// </summary>
		public int GetItemsCount(string pCategory)
		{
			if (string.IsNullOrEmpty(pCategory))
			{
				return 0;
			}
			
			var cats = _database[pCategory];
			if (cats == null)
			{
				return 0;
			}

			return _database[pCategory].Count;
		}

		public ScriptableObject GetItem(string pCategory, string pName)
		{
			// Checking Data first means an unknown category returns null here instead of reaching
			// the indexer.
			if (_database.Data.ContainsKey(pCategory))
			{
				var cat = _database[pCategory];
				if (cat.ContainsKey(pName))
				{
					return cat[pName];
				}
			}

			return null;
		}

		public CardData GetCard(CardType pCardType, string pName)
		{
			string categoryName = GetCardCategoryName(pCardType);
			if (string.IsNullOrEmpty(categoryName))
			{
				return null;
			}

			return GetItem(categoryName, pName) as CardData;
		}

		public bool ContainsItem(string pCategory, string pName)
		{
			var cats = _database[pCategory];
			if (cats == null)
			{
				return false;
			}

			return _database[pCategory].ContainsKey(pName);
		}

		public bool ContainsCard(CardType pCardType, string pName)
		{
			string categoryName = GetCardCategoryName(pCardType);
			if (string.IsNullOrEmpty(categoryName))
			{
				return false;
			}

			return ContainsItem(categoryName, pName);
		}

		public CardData GetCard(string cardName)
		{
			// Tries every CardType except Undefined in enum order; the first category containing
			// the name wins, so a name used in two categories resolves to the earlier type.
			foreach (CardType val in Enum.GetValues(typeof(CardType)))
			{
				if (val != CardType.Undefined && EtSingletonComponent<CdDatabaseDataProvider>.Instance.ContainsCard(val, cardName))
				{
					return EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCard(val, cardName);
				}
			}
			return null;
		}


		public DataCollection GetAllData(string pCategory)
		{

			return _database[pCategory];
		}

		/// <summary>
		/// Returns null when the type has no category name, otherwise whatever the database holds
		/// for that name.
		/// </summary>
		public DataCollection GetAllCards(CardType pCardType)
		{
			string categoryName = GetCardCategoryName(pCardType);
			if (string.IsNullOrEmpty(categoryName))
			{
				return null;
			}

			return GetAllData(categoryName);
		}

	}
}
