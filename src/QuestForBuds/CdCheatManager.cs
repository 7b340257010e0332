using System.Linq;
using UnityEngine;
using ElriNix;
using SoltaVex.Services.Mentor;

namespace QuestForBuds
{
	/// <summary>
	/// Backs the debug panel's crate and progress commands, with the crate assets assigned in the
	/// inspector.
	/// </summary>
	public class CdCheatManager : EtSingletonComponent<CdCheatManager>
	{
		[SerializeField] private CdCrateData _freeCrate;
		[SerializeField] private CdCrateData _cardboardCrate;
		[SerializeField] private CdCrateData _woodenCrate;
		[SerializeField] private CdCrateData _silverCrate;
		[SerializeField] private CdCrateData _goldCreate;

		//------------------------------------------------------------
		private void GiveCrate(CdCrateData pCrate)
		{
			// Runs the normal crate-opening flow, tagging the source as "CheatMenu" so these
			// rewards can be told apart from earned ones.
			CrateManager.instance.StartOpenCrate(pCrate, "CheatMenu", false, false, false);
		}

		//------------------------------------------------------------
		public void GiveFreeCrate()
		{
			GiveCrate(_freeCrate);
		}

		//------------------------------------------------------------
		public void GiveCardboardCrate()
		{
			GiveCrate(_cardboardCrate);
		}

		//------------------------------------------------------------
		public void GiveWoodenCrate()
		{
			GiveCrate(_woodenCrate);
		}

		//------------------------------------------------------------
		public void GiveSilverCrate()
		{
			GiveCrate(_silverCrate);
		}

		//------------------------------------------------------------
		public void GiveGoldCrate()
		{
			GiveCrate(_goldCreate);
		}

		//------------------------------------------------------------
		public void FakeOpenFreeCrate(int times, bool autoIncrementAscensionLevel)
		{
			FakeOpenCrate(_freeCrate, times, autoIncrementAscensionLevel);
		}

		public void FakeOpenCardboardCrate(int times, bool autoIncrementAscensionLevel)
		{			
			FakeOpenCrate(_cardboardCrate, times, autoIncrementAscensionLevel);
		}

		public void FakeOpenWoodCrate(int times, bool autoIncrementAscensionLevel)
		{			
			FakeOpenCrate(_woodenCrate, times, autoIncrementAscensionLevel);
		}
		public void FakeOpenSilverCrate(int times, bool autoIncrementAscensionLevel)
		{
			FakeOpenCrate(_silverCrate, times, autoIncrementAscensionLevel);
		}

		public void FakeOpenGoldCrate(int times, bool autoIncrementAscensionLevel)
		{
			FakeOpenCrate(_goldCreate, times, autoIncrementAscensionLevel);
		}

		//------------------------------------------------------------
		private void FakeOpenCrate(CdCrateData crate, int times, bool autoIncrementAscensionLevel)
		{
			// Zero or a negative count opens nothing. Each pass reads the ascension level again,
			// so a level raised at the end of one pass changes the rewards rolled in the next.
			for (int i = 0; i < times; i++) {
				int playerLevel = (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.AscensionLevel);
				// Rolls the rewards once into an array, so every item handed out comes from that
				// single roll.
				BaseItem[] items = crate.GetRewardItems(playerLevel).ToArray();
				foreach (BaseItem item in items) {
					// Grants each item straight to the player without showing the crate, tagged
					// with the crate asset name for tracking.
					item.GiveToPlayer("cheatCrate", "CheatMenu", crate.name);
				}

				// Raising the level after granting means the first crate uses the starting level.
				// For example, three crates from level 5 roll at 5, 6 and 7 and leave the level at
				// 8.
				if (autoIncrementAscensionLevel) {
					CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.AscensionLevel, 1);
				}
			}
		}

		//------------------------------------------------------------
		public void ResetUserData()
		{
			// Wipes saved progress and quits, so nothing after this call in the same action can
			// rely on the current user data.
			CdGameManager.instance.ResetUserDataAndQuit();
		}
		
		//------------------------------------------------------------
		public void ForceAscensionReset()
		{
			CdGameManager.instance.Ascend(string.Empty);
		} 
	}
}
