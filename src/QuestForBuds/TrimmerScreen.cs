/*
 * Trimmer card screen that keeps two displays. The first is an icon for each hired trimmer across
 * the plant controllers, placed in an active container. The second is a fixed row of slots, each
 * showing the featured trimmer for one strain. Initialize creates the slots once, subscribes to
 * each controller's hire event and adds icons for trimmers already hired. Entering the screen
 * refreshes the slots and listens for changes to the available trimmers; exiting stops listening.
 * An ascend event destroys every active icon so that later hires rebuild them.
 */
using System;
using System.Collections.Generic;
using ElriNix;
using UnityEngine;

namespace QuestForBuds
{
	public class TrimmerScreen : CardScreen
    {
		[SerializeField]
		protected Transform _activeTrimmerIconContainer;

		[SerializeField]
		protected Transform _trimmerSlotContainer;


		private AvailableTrimmerView[] _availableTrimmerSlots;

		private bool _isSubscribed;

		private Dictionary<string, TrimmerActiveIconView> _activeTrimmersIcons = new Dictionary<string, TrimmerActiveIconView>();

        public override void Initialize()
        {
            base.Initialize();

			EtMessenger.AddListener(E_CdEventType.OnAscend.ToString(), HandleAscend);

			foreach (var controller in CdGameManager.instance.plantControllers) 
            {
				controller.onTrimmerHired += OnTrimmerHiredHandler;
				// Calling the handler right away adds icons for trimmers hired before Initialize
				// ran.
				OnTrimmerHiredHandler (controller);
			}

			// Slots are built only while the array is null, so calling Initialize again does not
			// duplicate them.
			if (_availableTrimmerSlots == null && _trimmerSlotContainer != null)
			{
				var workerSlotItemPrefab = Singleton<DataManager>.instance.workerSlotItemPrefab;

				if(workerSlotItemPrefab != null)
				{
					_availableTrimmerSlots = new AvailableTrimmerView[4]; // 4 strains

					// create one slot per available strain type
					for (int index = 0; index < _availableTrimmerSlots.Length; ++index)
					{
						var slotInstance = Instantiate (workerSlotItemPrefab, Vector3.zero, Quaternion.identity);

						if(slotInstance != null)
						{
							var slotView = slotInstance.GetComponent<AvailableTrimmerView> ();

							// After reparenting, the local scale is reset to one so the slot
							// matches the container's scale.
							slotView.transform.SetParent(_trimmerSlotContainer);
							slotView.transform.localScale = Vector3.one;

							_availableTrimmerSlots[index] = slotView;
						}
					}
				}
			}
		}

		private void OnTrimmerHiredHandler(PlantController PlantController)
        {
			if (_activeTrimmerIconContainer == null)
				return;

			var activeWorkerIconPrefabPrefab = Singleton<DataManager>.instance.activeWorkerIconPrefab;

			if (activeWorkerIconPrefabPrefab == null)
				return;

			var hiredTrimmers = PlantController.plantData.GetHiredManager ();

			if(hiredTrimmers != null && hiredTrimmers.Count > 0)
			{
				foreach (var hiredTrimmer in hiredTrimmers)
				{
					// Icons are keyed by trimmer name, so a name gets one icon however many hire
					// events arrive. Icons are removed only by HandleAscend.
					if (!_activeTrimmersIcons.ContainsKey (hiredTrimmer.name))
					{
						var iconInstance = Instantiate (activeWorkerIconPrefabPrefab, Vector3.zero, Quaternion.identity);

						if (iconInstance != null)
						{
							var iconView = iconInstance.GetComponent<TrimmerActiveIconView> ();

							if(iconView != null)
							{
								iconView.SetData (hiredTrimmer);

								iconView.transform.SetParent (_activeTrimmerIconContainer);
								iconView.transform.localScale = Vector3.one;

								_activeTrimmersIcons.Add (hiredTrimmer.name, iconView);
							}
						}
					}
				}
			}
		}

		private void RefreshAvailableTrimmersDisplay()
		{
			if (_availableTrimmerSlots == null)
				return;

			int count = _availableTrimmerSlots.Length;

			// Each enum value, cast to int, picks its slot. For example, a strain valued 2 fills
			// slot 2, and values of 4 or more are skipped. A slot is hidden when its strain has no
			// featured trimmer or that trimmer has no record.
			foreach (StrainType strainType in Enum.GetValues (typeof(StrainType)))
			{
				int index = (int)strainType;

				if (index < count)
				{
					var slotView = _availableTrimmerSlots [index];

					if (slotView != null)
					{
						var trimmerCard = CardManager.instance.GetFeaturedTrimmer (strainType);

						if(trimmerCard != null)
						{
							var userCardRecord = trimmerCard.record;

							if (userCardRecord != null)
							{
								slotView.gameObject.SetActive (true);
								slotView.SetData (this, trimmerCard, userCardRecord);
							}
							else
								slotView.gameObject.SetActive (false);
						}
						else
							slotView.gameObject.SetActive (false);
					}
				}
			}
		}

		public override void OnScreenEnter ()
		{
			RefreshAvailableTrimmersDisplay ();

			// The flag stops a second OnScreenEnter from adding the refresh handler twice.
			if (!_isSubscribed)
			{
				CardManager.instance.onAvailableTrimmersChanged += RefreshAvailableTrimmersDisplay;
				_isSubscribed = true;
			}

			base.OnScreenEnter ();
		}

		public override void OnScreenExit ()
		{
			if (_isSubscribed)
			{
				CardManager.instance.onAvailableTrimmersChanged -= RefreshAvailableTrimmersDisplay;
				_isSubscribed = false;
			}

			base.OnScreenExit ();
		}

		protected override void HandleDetailsDialogClosed(DialogBase dialog)
		{
			base.HandleDetailsDialogClosed (dialog);

			// Refreshes the slots so they reflect any change made while the details dialog was
			// open.
			RefreshAvailableTrimmersDisplay ();
		}

		/// <summary>
		/// Returns null when the strain's value is at or beyond the number of slots.
		/// </summary>
		public AvailableTrimmerView GetTrimmerView (StrainType type)
		{
			var index = (int)type;

			if (index < _availableTrimmerSlots.Length)
				return _availableTrimmerSlots [index];

			return null;
		}

		private void HandleAscend ()
		{
			foreach (var pair in _activeTrimmersIcons)
			{
				if (pair.Value != null)
					Destroy(pair.Value.gameObject);
			}
			// Clearing the map lets the next hire event create icons again for the same names.
			_activeTrimmersIcons.Clear();
		}

		private void OnDestroy ()
		{
			EtMessenger.RemoveListener(E_CdEventType.OnAscend.ToString(), HandleAscend);
		}
    }
}
