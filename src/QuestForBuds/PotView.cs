using UnityEngine;
using UnityEngine.UI;
using ElriNix;

namespace QuestForBuds
{
    /// <summary>
    /// Shows the pot layers for a slot based on the current character.
    /// </summary>
    public class PotView : MonoBehaviour
    {
        [SerializeField] protected GameObject _regularPot;
        [SerializeField] protected GameObject _swampExtraLayer;


        /// <summary>
        /// Leaves both layers untouched when either is unassigned.
        /// </summary>
        public void Set(DeckSlot slot)
        {
            if (_regularPot == null || _swampExtraLayer == null)
            {
                return;
            }

            CharacterData character = CdGameManager.instance.userData.growop.GetCharacter();
            if (character != null)
            {
                // For the Sasquatch character the swamp layer is always on and the first (bronze) slot
                // hides its regular pot; other characters and no character use the regular pot
                // alone.
                if (character.characterName == "Sasquatch")
                {
                    if (slot == DeckSlot.Slot1)
                    {
                        _regularPot.SetActive(false);
                        _swampExtraLayer.SetActive(true);
                    }
                    else
                    {
                        _regularPot.SetActive(true);
                        _swampExtraLayer.SetActive(true);
                    }
                }
                else
                {
                    _regularPot.SetActive(true);
                    _swampExtraLayer.SetActive(false);
                }
            }
            else
            {
                _regularPot.SetActive(true);
                _swampExtraLayer.SetActive(false);
            }
        }
    }
}
