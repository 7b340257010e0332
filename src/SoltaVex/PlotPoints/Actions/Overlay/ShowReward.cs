/*
 * Shows a card view inside a named slot of the running sequence, optionally with dialogue, and
 * removes it after player input. Perform quits without showing anything when no sequence is
 * running, the slot name is empty, the slot or its root is missing, or no card is set.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;


namespace SoltaVex.PlotPoints.Actions.Overlay
{
	public class ShowReward : PlotPointAction
	{
	    [SerializeField, ContextCharacter]
		private string _slot;

		[SerializeField]
		public CardData _card;

        [SerializeField, ContextCharacter]
        private string _character;

		[SerializeField]
		private string _text;


		public ShowReward()
		{}

		public override IEnumerator Perform(IPlotPointDelegate plotPoint)
		{
			if(!PlotPointDialog.isPlotPointSequenceRunning)
			{
				yield break;
			}

			if(string.IsNullOrEmpty(_slot))
			{
				yield break;
			}
				PlotPointTemplate.Slot slot = plotPoint.LookupSlot(_slot);
				if (slot == null)
				{
				    yield break;
				}

				if (slot.gameObjectRoot == null)
				{
				    yield break;
				}

                GameObject displayedItem = null;
				if(_card != null)
				{
				    displayedItem = CardManager.BuildCardView(_card).gameObject;
				}

				if(displayedItem == null)
				{
                    yield break;
				}

				// set up item view
				displayedItem.transform.SetParent(slot.gameObjectRoot, false);
				// SetParent with false keeps the view's local values, and the scale is then forced
				// to one.
				displayedItem.transform.localScale = Vector3.one;
                slot.gameObjectRoot.gameObject.SetActive(true);

				// Dialogue is set only when both character and text are filled in; the matching
				// test below limits the bubble call to that same case.
				if(!string.IsNullOrEmpty(_character) && !string.IsNullOrEmpty(_text))
				{
					plotPoint.SetDialogueText(_character, _text);
				}


                yield return plotPoint.WaitForInput();


				if(!string.IsNullOrEmpty(_character) && !string.IsNullOrEmpty(_text))
				{
					plotPoint.ShowCharacterBubble(_character, false);
				}

				slot.gameObjectRoot.gameObject.SetActive(false);
                if (displayedItem != null)
                {
				    Object.Destroy(displayedItem);
                }
		}

	}
}
