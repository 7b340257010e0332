/*
 * Toolbar button for the quest screen. For quests, it replaces the base badge handling with
 * animator triggers on a character, and it adds a separate counter badge for available
 * contraptions, fed by the QuestManager event. Both displays are refreshed each time the button is
 * enabled, using the cached quest count and the manager's current contraption count.
 */
using ElriNix;
using UnityEngine;
using TMPro;

namespace QuestForBuds
{
    public class QuestButton : ToolbarButton
    {
        #region Serialized member attributes

        [SerializeField] private GameObject _contraptionCounterBadge;
        [SerializeField] private TextMeshProUGUI _contraptionCounterLabel;

        [SerializeField] private Animator _floydAnimator;

        #endregion

        #region Protected and private members

        /// <summary>
        /// The last count passed to RefreshQuestNotifications, replayed in OnEnable.
        /// </summary>
        private int _questsPendingCount;
        private int _availableContraptionsCount;
        /// <summary>
        /// Keeps a re-enable from adding the event handler a second time.
        /// </summary>
        private bool _availableContraptionsSubscribed;

        #endregion

        #region Protected and private members

        /// <summary>
        /// Does not call the base method, so the base notification badge is not touched for quests.
        /// Each trigger resets the opposite one, so a stale pending trigger cannot fire afterwards.
        /// The triggers are skipped while the animator is inactive in the hierarchy, but the count
        /// is still cached for OnEnable.
        /// </summary>
        protected override void RefreshQuestNotifications(int count)
        {
            if (_floydAnimator != null && _floydAnimator.gameObject.activeInHierarchy)
            {
                if (count > 0)
                {
                    _floydAnimator.ResetTrigger("Stop");
                    _floydAnimator.SetTrigger("Notification");
                }
                else
                {
                    _floydAnimator.ResetTrigger("Notification");
                    _floydAnimator.SetTrigger("Stop");
                }
            }

            _questsPendingCount = count;
        }

        private void OnEnable()
        {
            if (!_availableContraptionsSubscribed)
            {
                EtSingletonComponent<QuestManager>.instance.onAvailableContraptionsChanged += OnAvailableContraptionsChangedHandler;
                _availableContraptionsSubscribed = true;
            }
            
            RefreshQuestNotifications(_questsPendingCount);
            OnAvailableContraptionsChangedHandler(EtSingletonComponent<QuestManager>.instance.availableContraptions);
        }

        private void OnAvailableContraptionsChangedHandler(int count)
        {
            // Without both the badge and the label, the badge is hidden if it is present, and
            // nothing else happens.
            if (_contraptionCounterBadge == null || _contraptionCounterLabel == null)
            {
                if (_contraptionCounterBadge != null)
                {
                    _contraptionCounterBadge.SetActive(false);
                }
                
                return;
            }
            
            if (count > 0)
            {
                _contraptionCounterLabel.text = count.ToString();
                _contraptionCounterBadge.SetActive(true);
            }
            else
            {
                _contraptionCounterBadge.SetActive(false);
            }
        }
        #endregion
    } // !-------------------------------------------------------------------------- QuestButton -------! End of class
} // !---------------------------------------------------------------------------- QuestForBuds ----! Namespace 
