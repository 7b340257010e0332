using System.Collections.Generic;

namespace QuestForBuds
{
    public class CardComparer : IComparer<CardData>
	{
		public CardComparer()
		{
		}

		/// <summary>
		/// Null cards sort after non-null ones. Order: rarity, then unlock level, then unlock state
		/// and name.
		/// </summary>
		public int Compare(CardData pFirst, CardData pSecond)
		{
			if(pSecond == null)
			{
				return 1;
			}

			if(pFirst == null)
			{
				return -1;
			}

			// Unlock state is used only when both rarity and unlock level tie and both records
			// exist.
			if(pFirst.Rarety == pSecond.Rarety)
			{
				// Lower unlock level has higher priority
				if(pFirst.UnlockLevel == pSecond.UnlockLevel)
				{
					var firstRecord = ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(pFirst.name);
					var secondRecord = ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(pSecond.name);

					if(firstRecord != null && secondRecord != null)
					{
						if(!firstRecord.isUnlocked && !secondRecord.isUnlocked) {
							// None is unlocked. Sort by name (normally sorterd by strain priority)
							return pFirst.name.CompareTo(pSecond.name);
						} else if (firstRecord.isUnlocked && secondRecord.isUnlocked) {
							// Both are unlocked. Sort by name (normally sorted by strain priority)
							return pFirst.name.CompareTo(pSecond.name);
						}

						// Unlocked goes first. Break tie by number of cards we have
						return (firstRecord.count > secondRecord.count) ? -1 : 1;
					}
				}
				
				// An equal unlock level without records returns 1, which is not symmetric.
				return pFirst.UnlockLevel < pSecond.UnlockLevel ? -1 : 1;
			}

			// Higher rarity has higher priority
			return pFirst.Rarety.CompareTo(pSecond.Rarety);
		}
	}
}
