/*
 * Adds an active icon to an upgradable card view and shows it when the card's manager data is
 * hired. The icon is refreshed after SetData and whenever any plant controller raises its
 * trimmer-hired event. A flag makes repeated subscribe or unsubscribe calls add or remove the
 * handler only once.
 */
using System;
using ElriNix;
using UnityEngine;

namespace QuestForBuds
{
	public class TrimmerCardView : UpgradableCardView
    {
		[SerializeField]
		protected GameObject _activeIcon;


		/// <summary>
		/// Set only after every controller has been subscribed, and cleared only after every
		/// controller has been unsubscribed.
		/// </summary>
		private bool _subscribed;

		public override void SetData (CardScreen pController, CardData pCardData, UserCardRecord pCardLevelData)
		{
			base.SetData (pController, pCardData, pCardLevelData);

			// The handler never reads its controller argument, so null is passed here to apply the
			// initial icon state.
			OnManagerHiredHandler (null);
		}

		protected override void AddSubscriptions()
		{
			base.AddSubscriptions ();

			if (CardData == null)
				return;

			if (CdGameManager.instance == null)
				return;

			try
			{
				if (!_subscribed)
				{
					foreach (var controller in CdGameManager.instance.plantControllers)
						controller.onTrimmerHired += OnManagerHiredHandler;
					_subscribed = true;
				}
			}
			catch(Exception exception)
			{
				Debug.LogError("TrimmerCardView.AddSubscriptions throw an exception: " + exception);
			}
		}

		protected override void RemoveSubscriptions ()
		{
			base.RemoveSubscriptions ();

			if (CardData == null)
				return;

			if (CdGameManager.instance == null)
				return;

			try
			{
				if (_subscribed)
				{
					foreach (var controller in CdGameManager.Instance.plantControllers)
						controller.onTrimmerHired -= OnManagerHiredHandler;
					_subscribed = false;
				}
			}
			catch(Exception exception)
			{
				Debug.LogError("TrimmerCardView.RemoveSubscriptions throw an exception: " + exception);
			}
		}

		private void OnManagerHiredHandler (PlantController plantController)
		{
			if (CardData == null)
				return;

			if (_activeIcon == null)
				return;

			// Cards that are not PlantManagerData leave the icon unchanged.
			var managerData = CardData as PlantManagerData;

			if (managerData == null)
				return;

			_activeIcon.SetActive (managerData.isHired());
		}
    }
}
