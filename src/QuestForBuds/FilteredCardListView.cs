/*
 * Builds and keeps up to date a set of card views under this object, one for each card the player
 * can put into a contraption input. Initialize destroys views left from an earlier input, stores
 * the new input and click callback, then calls Refresh. Refresh first gathers candidates: either
 * only the explicit card, or database cards filtered by type, rarety and strain. It drops cards
 * the player has not unlocked or owns fewer than requiredAmount of. It then reconciles
 * _filteredCardsDictionary against the result, building views only for new cards and destroying
 * views for cards that dropped out. This lets Refresh run repeatedly without rebuilding views that
 * stay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace QuestForBuds
{
    public class FilteredCardListView : MonoBehaviour
    {
        /// <summary>
        /// Maps each displayed card to its view; its key set is what Refresh compares against the
        /// fresh card list.
        /// </summary>
        private Dictionary<CardData, CardView> _filteredCardsDictionary = new Dictionary<CardData, CardView>();
        private Action<UpgradableCardView, CardData> _onCardClickedAction;
		private ContraptionBaseInputData _contraptionInput;
        [SerializeField]
        private GameObject _availableCardQuantityPrefab;


		public void Initialize(ContraptionBaseInputData contraptionInput, Action<UpgradableCardView, CardData> onCardClickedAction)
		{
			// Views already parented under this object are destroyed before the dictionary is
			// cleared.
			foreach (CardView view in _filteredCardsDictionary.Values)
				GameObject.Destroy(view.gameObject);
			_filteredCardsDictionary.Clear();

			this._contraptionInput = contraptionInput;
            this._onCardClickedAction = onCardClickedAction;

			Refresh();
		}

		public void Refresh()
		{
			// Before Initialize has supplied an input, Refresh does nothing.
			if (_contraptionInput == null)
				return;

            List<CardData> sourceList = new List<CardData>();
			
            // ++++ If theres is an explicit card required in the input, show only that card ++++
			var explicitCardInput = _contraptionInput as ContraptionExplicitCardInputData;
			// An explicit input whose explicitCard is null leaves the list empty, so every
			// existing view is destroyed further down.
			if (explicitCardInput != null)
			{
				if (explicitCardInput.explicitCard != null)
					sourceList.Add(explicitCardInput.explicitCard);
			}
			else
			{
				// ++++ Retrieve all cards associated with the input by card type, if it is defined ++++
                var cardInput = _contraptionInput as ContraptionCardInputData;
                // An input that is neither explicit nor a card input returns here, which leaves
                // existing views untouched instead of clearing them.
                if (cardInput == null)
                    return;

                // An Undefined card type means every card type except Undefined is gathered.
                if (cardInput.cardType != CardType.Undefined)
                    sourceList.AddRange(CdDatabaseDataProvider.Instance.GetAllCards(cardInput.cardType).Values.ConvertAll(x => { return x as CardData; }));
                else
                {
                    foreach (CardType type in Enum.GetValues(typeof(CardType)))
                        if (type != CardType.Undefined)
                            sourceList.AddRange(CdDatabaseDataProvider.Instance.GetAllCards(type).Values.ConvertAll(x => { return x as CardData; }));
                }

                // Rarety and strain each narrow the list only when they are defined.
                if (cardInput.rarety != Rarety.Undefined)
                    sourceList.RemoveAll(x => x.Rarety != cardInput.rarety);

                if (cardInput.strainType != StrainType.Undefined)
                    sourceList.RemoveAll(x => x.Strain != cardInput.strainType);
			}

            // ++++ Get all cards that the player own ++++
            sourceList.RemoveAll(x => CdGameManager.Instance.userData.ownedCards.GetCardCount(x.name) < _contraptionInput.requiredAmount
                                    || !CdGameManager.Instance.userData.ownedCards.GetData(x.name).isUnlocked);
            // Survivors are sorted by owned count, most first (owned 5, 2, 9 gives 9, 5, 2). Views
            // that already exist keep their place under this object, so the order only decides the
            // order in which new views are appended.
            sourceList = sourceList.OrderByDescending(x => CdGameManager.Instance.userData.ownedCards.GetCardCount(x.name)).ToList();

            // ++++ List all cards and instantiate a view for each of them ++++
			foreach(CardData data in sourceList)
            {
                // A card that already has a view keeps it, including its quantity label; only
                // cards not yet shown get a new view.
                if (!_filteredCardsDictionary.ContainsKey(data))
                {
                    var card = CardManager.BuildCardView(data, _onCardClickedAction);
                    
                    if (card != null)
                    {
                        var upgradableCardView = card as UpgradableCardView;
                        
                        // In this list, upgradable views have their upgrade button unset.
                        if (upgradableCardView != null)
                            upgradableCardView.UnsetUpgradeButton();

                        card.transform.SetParent(gameObject.transform);
                        // SetParent keeps world scale by default, so local scale is reset to one
                        // to match the parent layout.
                        card.transform.localScale = Vector3.one;

						if (_availableCardQuantityPrefab != null)
						{
							// Add an additional information on top of the card....
							GameObject availableQuantityInformation = UnityEngine.GameObject.Instantiate(_availableCardQuantityPrefab, Vector3.zero, Quaternion.identity);

							if (availableQuantityInformation != null)
							{
								// ... that contains the amount of cards that the player own...
								var availableQuantityLabel = availableQuantityInformation.GetComponentInChildren<TMPro.TextMeshProUGUI>();

								// If the prefab has no TextMeshProUGUI child, the instance is
								// destroyed and the card shows no count.
								if (availableQuantityLabel != null)
								{
									int currentQuantityAvailable = CdGameManager.Instance.userData.ownedCards.GetCardCount(data.name);

									// Owning 4 copies shows "*4".
									availableQuantityLabel.text = ("*" + currentQuantityAvailable.ToString());

									availableQuantityInformation.transform.SetParent(card.transform);
									// Offset and scale are relative to the card the label is now
									// parented under.
									availableQuantityInformation.transform.localPosition = new Vector3(0, 25, 0);
									availableQuantityInformation.transform.localScale = 0.6f * Vector3.one;
								}
								else
									GameObject.Destroy(availableQuantityInformation.gameObject);
							}
						}

                        // Only views that were built get recorded; a card whose view came back
                        // null is tried again on the next Refresh.
                        _filteredCardsDictionary.Add(data, card);
                    }
                }
            }

            // ++++ Hide all cards we don't want to show anymore ++++
            List<CardData> keysWeDontWantAnymore = new List<CardData>();
			// Keys are collected here and removed afterwards, because removing from a Dictionary
			// while enumerating its Keys throws InvalidOperationException.
			foreach(CardData key in _filteredCardsDictionary.Keys)
			{
                if (!sourceList.Contains(key))
                {
                    CardView cardView;
                    if (_filteredCardsDictionary.TryGetValue(key, out cardView))
                        GameObject.Destroy(cardView.gameObject);

                    keysWeDontWantAnymore.Add(key);
                }
                    
            }

            // Clean up keys that needs to be deleted...
            foreach (CardData key in keysWeDontWantAnymore)
                _filteredCardsDictionary.Remove(key);
        }
    }
}
