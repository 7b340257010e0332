/*
 * Holds one plant's saved state as properties of a generic store object and drives its growth
 * economy. Upgrade charges game currency for newly bought progression levels. When progression
 * crosses a breakpoint threshold, Upgrade opens that breakpoint's crate, pays out the currency
 * rewards and notifies listeners through events and the messenger. Payout, grow duration and
 * earnings per second combine the strain card's base values with multipliers from breakpoints,
 * video ads and hired managers. Hired managers live in an in-memory dictionary that mirrors the
 * persisted managers name list, and Initialize reads that list back into the dictionary after
 * load.
 */
using UnityEngine;
using ElriNix;
using SoltaVex.Services.Mentor;
using System;
using System.Collections.Generic;

namespace QuestForBuds
{
	public class PlantData : SoltaVex.GenericStore.GSObject
	{
		/// <summary>
		/// Cached strain card, looked up on the first read of strainCardData and cleared whenever
		/// strainCardName changes.
		/// </summary>
		private StrainData _strainData = null;
		/// <summary>
		/// Hired managers keyed by card name, each pairing static card data with the player's owned
		/// record, whose level scales the bonuses; the persisted managers list holds only the
		/// names.
		/// </summary>
		private Dictionary<string, KeyValuePair<PlantManagerData, UserCardRecord>> _activeManagers = new Dictionary<string, KeyValuePair<PlantManagerData, UserCardRecord>>();

		public PlantData()
		{

		}

		public bool isUnlock
		{
			get
			{
				return (GetProperty<bool>(false, "isUnlock"));
			}
			set
			{
				SetProperty<bool>(value, "isUnlock");
			}
		}

		public int progression
		{
			get
			{
				return (GetProperty<int>(0, "progression"));
			}
			set
			{
				SetProperty<int>(value, "progression");
			}
		}

		public bool hasAutoCollect
		{
			get
			{
				return (GetProperty<bool>(false, "hasAutoCollect"));
			}
			set
			{
				SetProperty<bool>(value, "hasAutoCollect");
			}
		}

		public bool isHarvestWaiting
		{
			get
			{
				// Derived rather than stored: any positive waitingPayout counts as waiting, so
				// zero or a negative value means there is nothing to collect.
				bool harvestWaiting = waitingPayout > 0;
				return harvestWaiting;
			}
		}

		public float waitingPayout
		{
			get
			{
				return (GetProperty<float>(0, "waitingPayout"));
			}
			set
			{
				SetProperty<float>(value, "waitingPayout");
			}
		}

		public DateTime startTime
		{
			get
			{
				// Stored as a SerializableDateTime; a plant with no stored value reads as
				// DateTime.MinValue, the same value Reset writes.
				return (GetProperty<SerializableDateTime>(new SerializableDateTime(DateTime.MinValue),"startTime").ToDateTime());
			}
			set
			{
				SetProperty<SerializableDateTime>(new SerializableDateTime(value),"startTime");
			}
		}

		public bool isFirstHarvest
		{
			get
			{
				// Defaults to true, so a plant with no stored value counts as not yet harvested.
				return (GetProperty<bool>(true, "isFirstHarvest"));
			}
			set
			{
				SetProperty<bool>(value, "isFirstHarvest");
			}
		}

		public string strainCardName
		{
			get
			{
				return (GetProperty<string>(string.Empty, "strainCardName"));
			}
			set
			{
				SetProperty<string>(value, "strainCardName");
				// Force refresh card data.
				_strainData = null;
			}
		}

		public StrainData strainCardData
		{
			get
			{
				// A failed lookup, or a card that is not StrainData, leaves the cache null, so the
				// lookup repeats on the next read.
				if (_strainData == null)
				{
					_strainData = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCard(CardType.Strain, strainCardName) as StrainData;
				}
				return (_strainData);
			}
		}

		public event Action<PlantData, int> onBreakpointReached;
		public event Action<PlantData, BaseItem[]> onBaggieRewardsReady;
		public event Action<PlantData, int> onPlantsOverallLevelRewardReady;

		/// <summary>
		/// Rebuilds the manager dictionary from the persisted name list. Names whose card data or
		/// owned record cannot be found are skipped but stay in the list. Run it after load and
		/// before reading any manager multiplier.
		/// </summary>
		public void Initialize()
		{
			PlantManagerData managerData = null;
			UserCardRecord managerRecord = null;
			List<string> managerNames = GetListProperty<string>("managers");
			foreach (string name in managerNames)
			{
				managerData = EtSingletonComponent<CdDatabaseDataProvider>.instance.GetCard(CardType.PlantManager, name) as PlantManagerData;
				managerRecord = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(name);

				if (managerData != null && managerRecord != null)
				{
					AddPlantManager(managerData, managerRecord);
				}
			}
		}

		public int Upgrade(int pQuantity, PlantController pSource, DeckSlot deckSlot)
		{
			// Progression at zero or below marks the first purchase: the grow timer starts, the
			// first-harvest flag is set, and the pot slot after deckSlot is unlocked when
			// EtEnumUtility.Next yields one.
			if(progression <= 0)
			{
				startTime = DateTime.Now;
				this.isFirstHarvest = true;

				DeckSlot? deckSlotForNewFarm = EtEnumUtility.Next<DeckSlot>(deckSlot);
				if(deckSlotForNewFarm != null)
				{
					EtSingletonComponent<CdGameManager>.Instance.UnlockPot((DeckSlot)deckSlotForNewFarm);
				}
			}

			// The cost covers only the newly bought levels and must be read before progression
			// changes; e.g. progression 4 with pQuantity 3 prices levels 5 through 7.
			float amount = strainCardData.GetTotalCost(progression + 1, progression + pQuantity);
			// Captured before the increment so that a crossed threshold shows up as a changed
			// index. With thresholds 10, 25 and 50 and progression 8, buying 5 moves
			// NextBreakpoint from 0 to 1, so breakpoint 0's crate is opened and the baggie is
			// named baggie_x10.
			int oldNextBreakpoint = NextBreakpoint;
			progression = progression + pQuantity;

			// The same amount is deducted from game currency and then fed into ascension progress.
			EtSingletonComponent<CdGameManager>.Instance.userData.UpdateCurrencyAmount(CurrencyType.Game, -amount, null);

			EtSingletonComponent<CdGameManager>.Instance.userData.HandleAscensionLevelProgress(amount);

			PlantPurchasedEvent purchaseEvent = new PlantPurchasedEvent(strainCardName, strainCardData.StrainAsString, progression);
			SoltaVex.Services.Mentor.Mentor.Instance.SendEvent(purchaseEvent);

			int newNextBreakpoint = NextBreakpoint;
			// A value of -1 means progression is at or above every threshold, and the branch is
			// then skipped. Rewards come from the crate at the old index, the breakpoint just
			// passed.
			if(newNextBreakpoint != -1 && newNextBreakpoint != oldNextBreakpoint)
			{
				if(onBreakpointReached != null)
				{
					onBreakpointReached(this, newNextBreakpoint);
				}

				CdCrateData crate = EtSingletonComponent<CdDatabaseDataProvider>.Instance.BreakpointCollection.Breakpoint[oldNextBreakpoint].Crate;
				BaseItem[] rewards = EtSingletonComponent<CrateManager>.instance.GetRewardsFromCrate(crate, false);
				// Only currency items are granted here. Soft, Premium and Ascension grants also
				// send an award event, while other currency types are granted without one.
				// Non-currency items are only passed on to the event and the messenger below.
				foreach(BaseItem reward in rewards)
				{
					CdCurrencyItem currencyReward = reward as CdCurrencyItem;
					if(currencyReward != null)
					{
						string currencyName = CurrencyEventManager.GetCurrencyName(currencyReward.CurrencyType);
						string baggieName = "baggie_x"+GetBreakpointThreshold(oldNextBreakpoint);
						switch(currencyReward.CurrencyType)
						{
						case CurrencyType.Soft:
						case CurrencyType.Premium:
						case CurrencyType.Ascension:
							AwardEvent awardEvent = new AwardEvent(baggieName, currencyName, currencyName, string.Empty, 0, 0, this.strainCardName, string.Empty);
							SoltaVex.Services.Mentor.Mentor.Instance.SendEvent(awardEvent);
							break;
						}

						currencyReward.GiveToPlayer(baggieName, string.Empty, currencyName);
					}
				}

				if(onBaggieRewardsReady != null)
				{
					onBaggieRewardsReady(this, rewards);
				}

				EtMessenger.Fire<PlantData, BaseItem[]>(E_CdEventType.OnOpenBaggie.ToString(), this, rewards);

				// Reports the new index and the threshold just passed to the game manager, then
				// shows its popup.
				EtSingletonComponent<CdGameManager>.Instance.UpdateOverallThreshold(newNextBreakpoint, EtSingletonComponent<CdDatabaseDataProvider>.Instance.BreakpointCollection.Breakpoint[oldNextBreakpoint].Threshold);
				EtSingletonComponent<CdGameManager>.Instance.ShowOverallThresholdPopup();
			}

			return newNextBreakpoint;
		}

		public void GiveOverallThresholdReward(int amount)
		{
			// Adds the amount straight to the game currency wallet, then tells listeners.
			EtSingletonComponent<CdGameManager>.Instance.userData.wallet.AddAmount(CurrencyType.Game, amount, null);
			if(onPlantsOverallLevelRewardReady != null)
			{
				onPlantsOverallLevelRewardReady(this, amount);
			}
		}

		/// <summary>
		/// Index of the first breakpoint, in array order, whose threshold is above progression, or
		/// -1 when there is none; e.g. thresholds 10 and 25 with progression 10 give 1.
		/// </summary>
		public int NextBreakpoint
		{
			get
			{
				PlantProgressionBreakpointData[] pBreakpoints = EtSingletonComponent<CdDatabaseDataProvider>.Instance.BreakpointCollection.Breakpoint;
				for(int i = 0; i < pBreakpoints.Length; i++)
				{
					int pThreshold = pBreakpoints[i].Threshold;
					if(progression < pThreshold)
					{
						return i;
					}
				}

				return -1;
			}
		}

		public int GetBreakpointThreshold(int pBreakpoint)
		{
			// A negative index, such as NextBreakpoint's -1, maps to threshold 1 instead of
			// indexing the array.
			return pBreakpoint < 0 ? 1 : EtSingletonComponent<CdDatabaseDataProvider>.Instance.BreakpointCollection.Breakpoint[pBreakpoint].Threshold;
		}

		public float GetBreakpointProgress(int pBreakpoint)
		{
			// Fraction of the way from the previous breakpoint's threshold (0 for the first
			// breakpoint) to this one's; e.g. thresholds 10 and 25, breakpoint 1 and progression
			// 13 give (13-10)/(25-10) = 0.2.
			int previousThreshold = pBreakpoint <= 0 ? 0 : EtSingletonComponent<CdDatabaseDataProvider>.Instance.BreakpointCollection.Breakpoint[pBreakpoint - 1].Threshold;
			int currentThreshold = GetBreakpointThreshold(pBreakpoint);

			return ((float)(progression - previousThreshold) / (float)(currentThreshold - previousThreshold));
		}

		/// <summary>
		/// Strain base payout times the product of the hired-manager bonuses, also multiplied by
		/// the video-ad EPS multiplier when includeAdBonus is set and that boost is active.
		/// </summary>
		public float GetEffectivePayout(int plantProgressLevel, bool includeAdBonus = true)
		{
			float basePayout = strainCardData.GetPayout(plantProgressLevel);
			float managerPayoutBonusMultiplier = GetManagerPayoutBonusMultiplier();
			float adMultiplier = 1f;
			if (includeAdBonus)
			{
				VideoAdData epsAdData = EtSingletonComponent<VideoAdsManager>.Instance.epsMultiplierData;
				if (EtSingletonComponent<VideoAdsManager>.Instance.isEpsMultiplierActive)
				{
					adMultiplier = epsAdData.multiplier;
				}
			}

			return basePayout * managerPayoutBonusMultiplier * adMultiplier;
		}

		/// <summary>
		/// Strain base duration scaled by the breakpoint, manager and optional ad multipliers; a
		/// multiplier below 1 shortens the grow time.
		/// </summary>
		public float GetEffectiveDuration(int cardLevel, bool includeAdBonus = true)
		{
			float baseDuration = strainCardData.GetDurationPerLevel(cardLevel);
			float thresholdSpeedUpMultiplier = GetLevelThresholdGrowDurationSpeedUpMultiplier();
			float hireSpeedUpMultiplier = GetManagerGrowDurationSpeedUpMultiplier();
			float adSpeedUpMultiplier = 1f;
			if (includeAdBonus)
			{
				adSpeedUpMultiplier = GetVideoAdGrowDurationSpeedUpMultiplier();
			}

			return baseDuration * thresholdSpeedUpMultiplier * hireSpeedUpMultiplier * adSpeedUpMultiplier;
		}

		public float GetEffectiveEps(int plantProgressLevel, int cardLevel, bool includeAdBonus = true)
		{
			// Earnings per second. Both parts use the same includeAdBonus, so ad boosts are either
			// fully counted or fully left out.
			return GetEffectivePayout(plantProgressLevel, includeAdBonus) / GetEffectiveDuration(cardLevel, includeAdBonus);
		}

		public float GetLevelThresholdGrowDurationSpeedUpMultiplier()
		{
			// Keyed to the game manager's minPlantProgression rather than to this plant's
			// progression, so every plant gets the same value.
			return EtSingletonComponent<CdDatabaseDataProvider>.Instance.BreakpointCollection.GetGrowDurationMultiplier(EtSingletonComponent<CdGameManager>.Instance.minPlantProgression);
		}

		public float GetVideoAdGrowDurationSpeedUpMultiplier()
		{
			return EtSingletonComponent<VideoAdsManager>.Instance.isGrowDurationMultiplierActive ? EtSingletonComponent<VideoAdsManager>.Instance.growDurationMultiplier : 1f;
		}

		/// <summary>
		/// Accepts only a non-null pair whose record cardName equals the card's name. It then adds
		/// the pair to the dictionary and the name to the persisted list, each only if not already
		/// present, so repeated calls and Initialize replays add no duplicates.
		/// </summary>
		private void AddPlantManager(PlantManagerData managerData, UserCardRecord managerRecord)
		{
			if (managerData == null || managerRecord == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(managerRecord.cardName) || string.IsNullOrEmpty(managerData.name))
			{
				return;
			}

			if (managerRecord.cardName != managerData.name)
			{
				return;
			}

			if (!_activeManagers.ContainsKey(managerData.name))
			{
				_activeManagers.Add(managerData.name, new KeyValuePair<PlantManagerData, UserCardRecord>(managerData, managerRecord));
			}

			if (!ListPropertyContains<string>(managerData.name, "managers"))
			{
				AddItemToListProperty<string>(managerData.name, "managers");
			}
		}

		private void RemovePlantManager(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			if (_activeManagers.ContainsKey(name))
			{
				_activeManagers.Remove(name);
			}

			// The name is removed from the persisted list even when it was not in the dictionary.
			RemoveItemFromListProperty<string>(name, "managers");
		}

		private void ClearAllPlantManagers()
		{
			_activeManagers.Clear();
			ClearListProperty("managers");
		}

		public void RegisterPlantManager(PlantManagerData managerData, UserCardRecord managerRecord)
		{
			AddPlantManager(managerData, managerRecord);
			// Any manager with harvest automation turns hasAutoCollect on, and this method never
			// turns it off; that flag gates every manager multiplier.
			if (managerData.hasHarvestAutomation)
			{
				hasAutoCollect = true;
			}
		}

		public void UnregisterAllPlantManagers()
		{
			ClearAllPlantManagers();
			// Clearing the managers also turns off auto-collect, and with it all manager bonuses.
			hasAutoCollect = false;
		}

		public List<PlantManagerData> GetHiredManager()
		{
			// A new list is built on each call, so changing it does not change the hired managers.
			List<PlantManagerData> hiredManagers = new List<PlantManagerData>();

			foreach (KeyValuePair<PlantManagerData, UserCardRecord> keyValPair in _activeManagers.Values)
			{
				hiredManagers.Add(keyValPair.Key);
			}

			return hiredManagers;
		}

		public bool isManagerHired(PlantManagerData managerData)
		{
			if (managerData == null)
			{
				return false;
			}
			// Matched by card name, so a different data instance with the same name counts as
			// hired.
			return _activeManagers.ContainsKey(managerData.name);
		}

		/// <summary>
		/// Product of each hired manager's value at its owned level, or 1 when auto-collect is off
		/// or no manager is hired; e.g. values 1.5 and 2 give 3.
		/// </summary>
		public float GetManagerPayoutBonusMultiplier()
		{
			if (!hasAutoCollect)
			{
				return 1;
			}

			if (_activeManagers.Count == 0)
			{
				return 1;
			}

			float multiplier = 1;

			PlantManagerData managerData = null;
			UserCardRecord managerRecord = null;
			foreach (KeyValuePair<PlantManagerData, UserCardRecord> keyVal in _activeManagers.Values)
			{
				managerData = keyVal.Key;
				managerRecord = keyVal.Value;

				multiplier *= managerData.GetValue(managerRecord.level);
			}

			return multiplier;
		}

		/// <summary>
		/// Same rule as the payout multiplier, using each manager's grow-speed value.
		/// </summary>
		public float GetManagerGrowDurationSpeedUpMultiplier()
		{
			if (!hasAutoCollect)
			{
				return 1;
			}

			if (_activeManagers.Count == 0)
			{
				return 1;
			}

			float multiplier = 1;

			PlantManagerData managerData = null;
			UserCardRecord managerRecord = null;
			foreach (KeyValuePair<PlantManagerData, UserCardRecord> keyVal in _activeManagers.Values)
			{
				managerData = keyVal.Key;
				managerRecord = keyVal.Value;

				multiplier *= managerData.GetGrowSpeedMultiplier(managerRecord.level);
			}

			return multiplier;
		}

		/// <summary>
		/// Same rule as the payout multiplier, using each manager's upgrade-cost value.
		/// </summary>
		public float GetManagerPlantUpgradeCostMultiplier()
		{
			if (!hasAutoCollect)
			{
				return 1;
			}

			if (_activeManagers.Count == 0)
			{
				return 1;
			}

			float multiplier = 1;

			PlantManagerData managerData = null;
			UserCardRecord managerRecord = null;
			foreach (KeyValuePair<PlantManagerData, UserCardRecord> keyVal in _activeManagers.Values)
			{
				managerData = keyVal.Key;
				managerRecord = keyVal.Value;

				multiplier *= managerData.GetPlantUpgradeCostMultiplier(managerRecord.level);
			}

			return multiplier;
		}

		/// <summary>
		/// Returns the plant to its unpurchased state, hired managers included; isUnlock and
		/// strainCardName are left unchanged.
		/// </summary>
		public void Reset()
		{
			progression = 0;
			hasAutoCollect = false;
			waitingPayout = 0;
			isFirstHarvest = true;
			startTime = DateTime.MinValue;
			ClearAllPlantManagers();
		}
	}
}
