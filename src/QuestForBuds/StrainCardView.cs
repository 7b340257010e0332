/*
 * Adds a current-deck marker to an upgradable card tile, driven by the card manager's deck-changed
 * event. Its subscriptions extend the base ones. SetData refreshes the markers once right away, so
 * the tile is correct before any event arrives.
 */
using System;
using ElriNix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using SoltaVex;

namespace QuestForBuds
{
	public class StrainCardView : UpgradableCardView
	{
		[SerializeField]
		protected GameObject _currentDeckLabel = null;

		/// <summary>
		/// Records whether the handler is attached to the card manager, so repeated enable or
		/// SetData calls never attach it twice and a remove without an add does nothing.
		/// </summary>
		private bool _subscribed = false;


		public override void SetData(CardScreen pController, CardData pCardData, UserCardRecord pCardLevelData)
		{
			base.SetData(pController, pCardData, pCardLevelData);

			OnCurrentDeckChangedHandler();
		}

		protected override void AddSubscriptions()
		{
			base.AddSubscriptions();

			if (CardData == null)
			{
				return;
			}

			if (EtSingletonComponent<CardManager>.instance == null)
			{
				return;
			}

			try
			{
				if (!_subscribed)
				{
					EtSingletonComponent<CardManager>.instance.onCurrentDeckChanged += OnCurrentDeckChangedHandler;
					_subscribed = true;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("StrainCardView.AddSubscriptions throw an exception: " + e.ToString());
			}
		}

		protected override void RemoveSubscriptions()
		{
			base.RemoveSubscriptions();

			if (CardData == null)
			{
				return;
			}

			if (EtSingletonComponent<CardManager>.instance == null)
			{
				return;
			}

			try
			{
				if (_subscribed)
				{
					EtSingletonComponent<CardManager>.instance.onCurrentDeckChanged -= OnCurrentDeckChangedHandler;
					_subscribed = false;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("StrainCardView.RemoveSubscriptions throw an exception: " + e.ToString());
			}
		}

		private void OnCurrentDeckChangedHandler()
		{
			if (CardData == null)
			{
				return;
			}

			if (CardLevelData == null)
			{
				return;
			}

			// Deck membership takes priority over the new flag, so a card in the deck hides the
			// new label. When the card is neither in the deck nor new, only the deck label is
			// hidden and the new label keeps its state.
			bool bActive = EtSingletonComponent<CardManager>.instance.IsCardInCurrentRegistered(CardData.name);
			if (bActive)
			{
				if (_newCardLabel != null)
				{
					_newCardLabel.SetActive(false);
				}

				if (_currentDeckLabel != null)
				{
					_currentDeckLabel.SetActive(true);
				}
			}
			else if (CardLevelData.isNewLabelActive)
			{
				if (_newCardLabel != null)
				{
					_newCardLabel.SetActive(true);
				}

				if (_currentDeckLabel != null)
				{
					_currentDeckLabel.SetActive(false);
				}
			}
			else if (_currentDeckLabel != null)
			{
				_currentDeckLabel.SetActive(false);
			}
		}
	}
}
