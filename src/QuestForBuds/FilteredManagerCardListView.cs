/*
 * Shows the plant manager cards that can apply to one strain, using the same keep, build and
 * destroy reconciliation as the contraption card list. Initialize destroys previous views, stores
 * the strain and an optional click callback, then calls Refresh. Refresh takes every PlantManager
 * card from the database and drops those that are not unlocked or whose UnlockLevel is above the
 * player level. It keeps managers whose Strain is All or equals the managed strain, and whose
 * managed rarety is either absent or equal to the strain's Rarety.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
    public class FilteredManagerCardListView : MonoBehaviour
    {
        private Dictionary<CardData, CardView> _filteredCardsDictionary = new Dictionary<CardData, CardView>();
        private Action<UpgradableCardView, CardData> _onCardClickedAction;
        private StrainData _strainDataToManage;

        /// <summary>
        /// Refresh reads _strainDataToManage without a null check, so Initialize has to run before
        /// any Refresh call.
        /// </summary>
        public void Initialize(StrainData strainData, Action<UpgradableCardView, CardData> onCardClickedAction = null)
        {
            foreach (CardView cardView in _filteredCardsDictionary.Values)
                GameObject.Destroy(cardView.gameObject);
            _filteredCardsDictionary.Clear();
            _strainDataToManage = strainData;
            _onCardClickedAction = onCardClickedAction;

            Refresh();
        }

        public void Refresh()
        {
            List<PlantManagerData> sourceList = new List<PlantManagerData>();
            
            // ++++ Retrieve all plant managers cards ++++
            List<PlantManagerData> plantManagers = CdDatabaseDataProvider.Instance.GetAllCards(CardType.PlantManager).Values.ConvertAll(x => { return x as PlantManagerData; });

            // ++++ Don't add managers that are locked or above the player level ++++
            plantManagers.RemoveAll(x => (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel) < x.UnlockLevel
                                            || !CdGameManager.Instance.userData.ownedCards.GetData(x.name).isUnlocked);

            // Managers reaching this loop are unlocked and within level: at player level 5,
            // UnlockLevel 5 stays and UnlockLevel 6 is dropped.
            foreach (var manager in plantManagers)
            {
                if (manager.Strain == StrainType.All || manager.Strain == _strainDataToManage.Strain)
                {
                    // A manager with no managed rarety applies to every rarety of a matching
                    // strain; one tied to a rarety is listed only when it equals the strain's
                    // Rarety.
                    Rarety? rarety = manager.GetManagedPlantRarety();
                    if (!rarety.HasValue)
                        sourceList.Add(manager);
                    else if (_strainDataToManage.Rarety == rarety.Value)
                        sourceList.Add(manager);
                }
            }

            // ++++ List all cards and instantiate a view for each of them ++++
            foreach (PlantManagerData data in sourceList)
            {
                // Existing views are kept; only managers without a view get one built and parented
                // here.
                if (!_filteredCardsDictionary.ContainsKey(data))
                {
                    var card = CardManager.BuildCardView(data, _onCardClickedAction);

                    if (card != null)
                    {
                        card.transform.SetParent(gameObject.transform);
                        card.transform.localScale = Vector3.one;

                        _filteredCardsDictionary.Add(data, card);
                    }
                }
            }

            // ++++ Hide all cards we don't want to show anymore ++++
            List<PlantManagerData> keysWeDontWantAnymore = new List<PlantManagerData>();
            // Removal is deferred to the loop below so the dictionary is not modified while its
            // keys are enumerated.
            foreach (PlantManagerData key in _filteredCardsDictionary.Keys)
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
