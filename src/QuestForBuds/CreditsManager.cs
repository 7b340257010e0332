using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ElriNix;

namespace QuestForBuds
{
	/// <summary>
	/// Handle display of items credited
	/// </summary>
	public class CreditsManager : EtSingletonComponent<CreditsManager>
	{
		#region Inner classes
		public class CreditBatch
		{
			public long id { get; private set; }
			public string message { get; private set; }
            private List<BaseItem> _itemList = new List<BaseItem>();

            public CreditBatch(long id, string message)
			{
				this.id = id;
				this.message = message;
			}

			public void AddItem(BaseItem item)
			{
				if (item == null)
					return;

				_itemList.Add(item);
			}

			public List<BaseItem> GetItemList()
			{
				return _itemList;
			}
		}
		#endregion

		#region Members
		/// <summary>
		/// Keyed by credit id. A null value marks a credit that was already claimed and only still
		/// needs the backend to be told.
		/// </summary>
		private Dictionary<long, CreditBatch> _pendingsCredits = new Dictionary<long, CreditBatch>();
		/// <summary>
		/// Index into _currentCreditItemList of the next item to show. It is reset for each popup,
		/// so only one batch's item sequence is tracked at a time.
		/// </summary>
		private int _displayedCreditItemCount;
		private List<BaseItem> _currentCreditItemList;
		#endregion

		#region Public API
		/// <summary>
		/// Queues a batch once per id. It is ignored when the batch is null, when the game manager
		/// or user data is missing, or when the id is already pending.
		/// </summary>
		public void RegisterCreditBatch(CreditBatch creditBatch)
		{
			if (creditBatch == null)
				return;

			// Can't give credits right now
			if (CdGameManager.instance == null)
				return;

			// Can't give credits if no data couldn't be loaded
			if (CdGameManager.instance.userData == null)
				return;

			// Prevent to register 2 times the same creditBatch
			if (_pendingsCredits.ContainsKey(creditBatch.id))
				return;

			// Don't give it again if it's already claimed (and no cloud save restoration)
			if (!CdGameManager.instance.userData.isCreditClaimed(creditBatch.id))
			{
				_pendingsCredits.Add(creditBatch.id, creditBatch);
				Debug.Log("Credit[" + creditBatch.id + "] registered, waiting to be claimed.");
			}
			else
			{
				// A null entry skips handing out the items again but still goes through the claim
				// and notify step.
				_pendingsCredits.Add(creditBatch.id, null);
				Debug.Log("Credit[" + creditBatch.id + "] registered, already claimed. Backend notification required.");
			}

			// Try to give credit if app is already running
			if (CdGameManager.instance.isInitialized && CdGameManager.instance.isTutorialComplete)
			{
				GiveWaitingCreditsIfAny();
			}
		}
		#endregion

		#region Internal Logic
		/// <summary>
		/// Gives items, marks the credit claimed, notifies the backend and starts a popup for every
		/// pending entry. A given entry turns null, so a later pass only reports it again; entries
		/// leave the dictionary only when the backend callback arrives.
		/// </summary>
		public void GiveWaitingCreditsIfAny()
		{
			if (_pendingsCredits.Count == 0)
				return;

			foreach (long creditId in new List<long>(_pendingsCredits.Keys))
			{
				CreditBatch creditBatch = _pendingsCredits[creditId];

				if (creditBatch != null)
				{
					foreach (BaseItem item in creditBatch.GetItemList())
					{
						item.GiveToPlayer("credits", creditId.ToString(), item.Name);
					}
					_pendingsCredits[creditId] = null;
				}

				// A null entry is still marked claimed and reported, so a credit claimed earlier
				// reaches the backend.
				CdGameManager.instance.userData.MarkCreditAsClaimed(creditId);

				// Notify backend credit + removed it on callback
				BackendManager.instance.UpdateClaimedCredits(creditId,
					HandleClaimedCreditsResponse,
					HandleClaimedCreditsError);

				// Try to display a confirmation dialog if credits and yield to items are not empty
				StartCoroutine(DisplayCreditPopup(creditBatch));
			}
		}

		private void HandleClaimedCreditsResponse(long creditId)
		{
			if (_pendingsCredits.ContainsKey(creditId))
			{
				if (!_pendingsCredits.Remove(creditId))
					Debug.LogWarning("Can't remove credit[" + creditId + "] from pending credit list.");
			}
		}

		/// <summary>
		/// On error the entry stays pending as null, so a later pass only notifies again and does
		/// not give the items a second time.
		/// </summary>
		private void HandleClaimedCreditsError(long creditId, string err)
		{
			if (_pendingsCredits.ContainsKey(creditId))
			{
				_pendingsCredits[creditId] = null;
			}
		}
		#endregion

		#region Credit Method
		private IEnumerator DisplayCreditPopup(CreditBatch creditBatch)
		{
			if (creditBatch == null)
				yield break;

			// Waits frame by frame while any of these holds, so the popup opens on a settled
			// screen and after the dialogs before it, another batch's popups among them.
			while (!ScreenManager.instance.isInitialized || ScreenManager.instance.inTransition ||
				ScreenManager.instance.currentScreenID == ScreenID.OpenCrate || ScreenManager.instance.isDialogOpen ||
				PlotPointDialog.isPlotPointSequenceRunning)
			{
				yield return null;
			}

			// Starts the chained display of items: each popup's close callback shows the next
			// item.
			_displayedCreditItemCount = 0;
			_currentCreditItemList = creditBatch.GetItemList();

			BasicDialog confirmationDialog = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
			confirmationDialog.Initialize("Gift", creditBatch.message, null, () => ProcessDisplayAllItems(), true, false);
		}

		/// <summary>
		/// Shows one item. Its dialog's callback calls this method again, and the chain ends when
		/// no items are left.
		/// </summary>
		private void ProcessDisplayAllItems()
		{
			BaseItem item = TryGetNextCreditItem();

			if (item != null)
			{
				DisplayCreditedItem(item);
			}
		}

		private BaseItem TryGetNextCreditItem()
		{
			BaseItem item = null;

			if (_currentCreditItemList != null && _currentCreditItemList.Count > _displayedCreditItemCount)
			{
				item = _currentCreditItemList[_displayedCreditItemCount];
				_displayedCreditItemCount++;
			}

			return item;
		}

		private void DisplayCreditedItem(BaseItem item)
		{
			string title = "Gift";
			string message = "You got {0}x {1}!";

			// Only crate, card and currency items get a popup. For any other type no dialog opens,
			// so the chain stops and later items in the batch are not shown.
			CrateItem crateItem = item as CrateItem;
			if (crateItem != null)
			{
				ImageDialog imageDialog = ScreenManager.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image");
				// Example: QuantityMax 3 and Name "Gem" give "You got 3x Gem!".
				imageDialog.Initialize(title, string.Format(message, item.QuantityMax, item.Name), item.Sprite,
					null,
					() => ProcessDisplayAllItems());
				return;
			}

			CardItem cardItem = item as CardItem;
			if (cardItem != null)
			{
				CardView cardView = CardManager.BuildCardView(cardItem.Card);

				PrefabDialog prefabDialog = ScreenManager.Instance.ShowDialogSync<PrefabDialog>("Prefabs/PopUps/Confirmation Popup with Prefab");
				prefabDialog.Initialize(title, string.Format(message, item.QuantityMax, item.Name), cardView.gameObject,
					null,
					() => ProcessDisplayAllItems(),
					true,
                    false,
                    true);
                return;
			}

			CdCurrencyItem currencyItem = item as CdCurrencyItem;
			if (currencyItem != null)
			{
				ImageDialog imageDialog = ScreenManager.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image");
				imageDialog.Initialize(title, string.Format(message, item.QuantityMax, item.Name), item.Sprite,
					null,
					() => ProcessDisplayAllItems(),
					true,
					false,
                    true);
                return;
			}
		}
		#endregion
	}
}
