/*
 * Base toolbar button. Once subscribed to a toolbar, it plays a tap sound and asks the toolbar to
 * select it, and it listens to its screen's notification count event if the screen is a card,
 * store or quest screen. The count handlers drive a badge and a counter label. Card and store
 * badges also obey a visibility override that can be turned off, while quest badges depend on
 * whether quest rewards are available.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNix;
using TMPro;

namespace QuestForBuds
{
    public class ToolbarButton : MonoBehaviour
    {
        [SerializeField] protected Button _button;
        [SerializeField] protected AnimatedToggleUI _animatedToggle;
        [SerializeField] protected NavigationScreen _screen;
        [SerializeField] protected ScreenID _screenID;
        [SerializeField] protected GameObject _notification;
        [SerializeField] protected TextMeshProUGUI _notificationCounter;

        /// <summary>
        /// Read only by the card and store handlers; false hides their badge whatever the count.
        /// </summary>
        private bool _visibilityOverrideState = true;

        public Button Button { get { return _button; } }
        public AnimatedToggleUI AnimatedToggle { get { return _animatedToggle; } }
        public NavigationScreen Screen { get { return _screen; } }
        public ScreenID ScreenID { get { return _screenID; } }

        /// <summary>
        /// The screen is tested against each of the three types, so a screen of any other type gets
        /// no handler and its button never shows a count.
        /// </summary>
        public void Subscribe(ToolbarView pToolbar)
        {
            _button.onClick.AddListener(() =>
            {
                EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped", -1, 1f);
                pToolbar.Select(this);
            });

            var cardScreen = _screen as CardScreen;
            if (cardScreen != null)
            {
                cardScreen.onNotificationsChanged += RefreshCardNotifications;
            }
            
            var storeScreen = _screen as StoreScreen;
            if (storeScreen != null)
            {
                storeScreen.onNotificationsChanged += RefreshStoreNotifications;
            }
            
            var questScreen = _screen as QuestScreen;
            if (questScreen != null)
            {
                questScreen.onNotificationsChanged += RefreshQuestNotifications;
            }
        }

        /// <summary>
        /// Without a badge object, the call is ignored and the override keeps its old value.
        /// </summary>
        public void ModifyNotificationVisibility(bool visibility)
        {
            // only act if button has notification UI
            if (_notification != null)
            {
                _visibilityOverrideState = visibility;
                // forcing recheck of visibility
                Screen.ForceNotificationsRefresh();
            }
        }

        /// <summary>
        /// The badge shows only when the override is on and the count is above zero. The counter
        /// text is updated only in that case, so a hidden badge may keep an older number.
        /// </summary>
        protected virtual void RefreshCardNotifications(int count)
        {
            if (_notification == null || _notificationCounter == null)
            {
                return;
            }

            if (_visibilityOverrideState)
            {
                if (count > 0)
                {
                    _notificationCounter.text = count.ToString();
                    _notification.SetActive(true);
                }
                else
                {
                    _notification.SetActive(false);
                }
            }
            else
            {
                _notification.SetActive(false);
            }
        }

        /// <summary>
        /// Same rule as the card handler, applied to store counts.
        /// </summary>
        protected virtual void RefreshStoreNotifications(int count)
        {
            if (_notification == null || _notificationCounter == null)
            {
                return;
            }

            if (_visibilityOverrideState)
            {
                if (count > 0)
                {
                    _notificationCounter.text = count.ToString();
                    _notification.SetActive(true);
                }
                else
                {
                    _notification.SetActive(false);
                }
            }
            else
            {
                _notification.SetActive(false);
            }
        }
		
        /// <summary>
        /// Visibility depends only on the quest rewards flag, not on the count or the override. The
        /// counter text is set every time, including zero.
        /// </summary>
        protected virtual void RefreshQuestNotifications(int count)
        {
            if (_notification == null || _notificationCounter == null)
            {
                return;
            }
			
			// We want to show notifications only if in rewarded condition.
			if (EtSingletonComponent<CdGameManager>.Instance.userData.questRewardsAvailable == false)
			{
				// Show nothing
				_notification.SetActive(false);
			}
			else
			{
				_notification.SetActive(true);
			}

			_notificationCounter.text = count.ToString();
        }
    }
}
