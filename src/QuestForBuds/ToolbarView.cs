/*
 * Singleton toolbar that subscribes every button in its array on Awake and tracks which one is
 * selected. Selecting a button shows its screen; tapping the selected button again while its
 * screen is current deselects it and returns to the Plants screen. The other public methods look
 * up buttons by screen ID to change their visibility, interactivity or badge visibility, for one
 * ID or for every ID. They can also show or hide a backing object.
 */
using System;
using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
    public class ToolbarView : EtSingletonComponent<ToolbarView>
    {
        [SerializeField] private ToolbarButton[] _toolbarButtons;

        [Header("UI references for FTUE actions")]
        [SerializeField] private GameObject _backing = null;

        private ToolbarButton _selectedItem;

        protected override void Awake()
        {
            base.Awake();

            // Every array entry is dereferenced here, so the array must have no empty slots.
            for (int i = 0; i < _toolbarButtons.Length; ++i)
            {
                _toolbarButtons[i].Subscribe(this);
            }
        }

        /// <summary>
        /// For example, with a button selected and its screen showing, tapping that button again
        /// untoggles it and shows Plants. Tapping a different button untoggles the old one and
        /// shows the new button's screen. A null argument clears the selection without showing a
        /// screen.
        /// </summary>
        public void Select(ToolbarButton pToolbarButton)
        {
            // Unselect the old selection
            if (_selectedItem != null)
            {
                if (_selectedItem == pToolbarButton && _selectedItem.ScreenID == ScreenManager.Instance.currentScreenID)
                {
                    Unselect(); // unselect the current button
                    ScreenManager.Instance.ShowScreen(ScreenID.Plants, ScreenManager.ScreenTransitionType.None); // putting the focus back to middle screen
                    return; // we're done!
                }

                Unselect();
            }

            // Select the new selection
            _selectedItem = pToolbarButton;
            if (_selectedItem != null)
            {
                ScreenManager.Instance.ShowScreen(_selectedItem.ScreenID, ScreenManager.ScreenTransitionType.None);
            }
        }

        /// <summary>
        /// The selection is cleared only when the button has an AnimatedToggle; otherwise
        /// _selectedItem stays set.
        /// </summary>
        public void Unselect()
        {
            if (_selectedItem != null && _selectedItem.AnimatedToggle != null)
            {
                _selectedItem.AnimatedToggle.Untoggle();
                _selectedItem = null;
            }
        }

        /// <summary>
        /// Returns the first button in array order whose ScreenID matches, or null when none
        /// matches.
        /// </summary>
        public ToolbarButton GetButton(ScreenID screenId)
        {
            foreach (var toolbarButton in _toolbarButtons)
            {
                if (toolbarButton.ScreenID == screenId)
                {
                    return toolbarButton;
                }
            }

            return null;
        }

        public void ModifyButtonVisibility(ScreenID screenId, bool visibility)
        {
            ToolbarButton button = GetButton(screenId);

            if (button != null)
            {
                button.gameObject.SetActive(visibility);
            }
        }

        public void ModifyBackingVisibility(bool visibility)
        {
            if (_backing != null)
            {
                _backing.SetActive(visibility);
            }
        }

        public void ModifyNotificationsVisibility(ScreenID screenId, bool visibility)
        {
             ToolbarButton button = GetButton(screenId);

            if (button != null)
            {
                button.ModifyNotificationVisibility(visibility);
            }
        }

        /// <summary>
        /// Loops over every ScreenID value; IDs without a button are skipped because GetButton
        /// returns null.
        /// </summary>
        public void ModifyAllButtonNotificationsVisibility(bool visibility)
        {
            Array arrayScreenIds = Enum.GetValues(typeof(ScreenID));

            foreach(ScreenID screenId in arrayScreenIds)
            {
                ModifyNotificationsVisibility(screenId, visibility);
            }
        }

        public void ModifyButtonInteractivity(ScreenID screenId, bool interactivity)
        {
            ToolbarButton button = GetButton(screenId);

            if (button != null)
            {
                button.Button.interactable = interactivity;
            }
        }

        /// <summary>
        /// Same loop as for notifications, setting each button's interactable flag.
        /// </summary>
        public void ModifyAllButtonsInteractivity(bool interactivity)
        {
            Array arrayScreenIds = Enum.GetValues(typeof(ScreenID));

            foreach(ScreenID screenId in arrayScreenIds)
            {
                ModifyButtonInteractivity(screenId, interactivity);
            }
        }
    }

} // !------------------------------------------------------------------------------ QuestForBuds ----! End of namespace
