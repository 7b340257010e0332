/*
 * Waits, with taps ignored, until a chosen unlocked card's level changes. It finds the player's
 * record for the card by the card asset's name, subscribes to the record's level-change event, and
 * polls a flag that the handler or Stop sets.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	[PlotPointListedAction("Overlay Actions/Wait For Card LevelUp")]
	public class WaitForCardLeveledUp : PlotPointAction {

		[SerializeField] private CardData _card;
		private UserCardRecord _cardRecord;
		private bool _completed;
		private IPlotPointDelegate _plotPoint;

		public override IEnumerator Perform( IPlotPointDelegate plotPoint ) {

			if (_card == null)
				yield break;

			_cardRecord = CdGameManager.instance.userData.ownedCards.GetData(_card.name);

			// A missing card, a card the player doesn't own, or a locked card ends the action at
			// once, before taps are ignored.
			if(_cardRecord == null)
				yield break;

			if (!_cardRecord.isUnlocked)
				yield break;

			this._completed = false;
			this._plotPoint = plotPoint;

			_cardRecord.onLevelChanged += OnCardLevelChangedHandler;

			_plotPoint.ignoreTaps = true;

			while (!this._completed) {
				yield return null;
			}
		}

		public override void Stop() {
			_completed = true;
		}

		/// <summary>
		/// Any level change counts, and the handler unsubscribes itself so later changes don't
		/// touch this action.
		/// </summary>
		private void OnCardLevelChangedHandler(UserCardRecord cardRecord, int lvl){
			if (this._plotPoint != null)
				this._plotPoint.ignoreTaps = false;

			this._completed = true;

			if (_cardRecord != null)
				this._cardRecord.onLevelChanged -= OnCardLevelChangedHandler;
		}
	}
}
