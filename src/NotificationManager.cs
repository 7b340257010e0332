/*
 * Keeps a registry of tagged true/false conditions and notifies subscribers when a condition's
 * value changes. RegisterNotification stores each tag's evaluator and the triggers that should
 * re-check it, and indexes the tag under each trigger; the card-count-changed event on the user's
 * owned cards then re-evaluates every tag listed under CardChanged. Each item remembers the last
 * value it reported, so callbacks fire only on a change. Initialize runs lazily on the first
 * registration and needs CdGameManager's user data to exist.
 */
using System.Collections.Generic;
using QuestForBuds;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
    public enum NotificationTrigger
    {
        CardChanged,            // a card count changed, due to leveling, card slotting, or purchasing a new card
        ShopChanged             // a change occurred in the shop
    }

    private class NotificationItem
    {
        public List<NotificationTrigger> triggers;
        public System.Func<bool> evaluate;
        public System.Action<bool> callback;
        /// <summary>
        /// Last value passed to the callback; null until the first report, so the first evaluation
        /// seen by a subscriber is always delivered.
        /// </summary>
        public bool? state;
        public NotificationItem(System.Func<bool> evaluate, List<NotificationTrigger> triggers)
        {
            this.evaluate = evaluate;
            this.triggers = triggers;
        }
    }

    private static NotificationManager _instance;

    /// <summary>
    /// Searched for in the scene and cached once found; while no such component exists it returns
    /// null and searches again on the next access.
    /// </summary>
    public static NotificationManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<NotificationManager>();
            }
            return _instance;
        }
    }

    private bool _isInitialized;
    private Dictionary<string, NotificationItem>                    _registeredNotifications = new Dictionary<string, NotificationItem>();
    private Dictionary<NotificationTrigger, List<string>>           _registeredNotificationTriggerMap = new Dictionary<NotificationTrigger, List<string>>();

    public void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }
        var userData = QuestForBuds.CdGameManager.Instance.userData;
        userData.ownedCards.onCardCountChanged += OnCardChangedHandler;
        // Every trigger gets an empty list up front, so lookups by trigger during registration and
        // event handling never miss a key.
        foreach (NotificationTrigger trigger in System.Enum.GetValues(typeof(NotificationTrigger)))
        {
            _registeredNotificationTriggerMap.Add(trigger, new List<string>());
        }
        _isInitialized = true;
    }

    private void OnCardChangedHandler(string cardName, QuestForBuds.UserCardRecord cardData)
    {
        CheckNotifications(_registeredNotificationTriggerMap[NotificationTrigger.CardChanged]);
    }

    private void CheckNotifications(List<string> tagList)
    {
        for (int index = 0; index < tagList.Count; index++)
        {
            var notification = _registeredNotifications[tagList[index]];
            bool evaluatedValue = notification.evaluate();
            // Unchanged values are skipped: with a stored state of true and an evaluation of true,
            // nothing is called.
            if (notification.state != null && evaluatedValue == notification.state.Value)
            {
                continue;
            }
            // State is recorded only when someone is subscribed, so a change seen with no
            // subscriber is still delivered to the first one who subscribes later.
            if (notification.callback != null)
            {
                notification.state = evaluatedValue;
                notification.callback(notification.state.Value);
            }
            
        }
    }

    public void RegisterNotification(System.Func<bool> evaluate, string tag, List<NotificationTrigger> triggers)
    {
        if (!_isInitialized)
        {
            Initialize();
        }
        // A tag already registered keeps its original evaluator and triggers; the new arguments
        // are ignored.
        if (!_registeredNotifications.ContainsKey(tag))
        {
            _registeredNotifications.Add(tag, new NotificationItem(evaluate, triggers));
            for (int index = 0; index < triggers.Count; index++)
            {
                _registeredNotificationTriggerMap[triggers[index]].Add(tag);
            }
        }
    }

    public void UnregisterNotification(string tag)
    {
        if (_registeredNotifications.ContainsKey(tag))
        {
            // The tag is removed from each trigger list before the item itself, because the item's
            // trigger list is what locates those entries.
            for (int index = 0; index < _registeredNotifications[tag].triggers.Count; index++)
            {
                _registeredNotificationTriggerMap[_registeredNotifications[tag].triggers[index]].Remove(tag);
            }
            _registeredNotifications.Remove(tag);
        }
    }

    public void SubscribeNotification(string tag, System.Action<bool> callback)
    {
        if (_registeredNotifications.ContainsKey(tag))
        {
            _registeredNotifications[tag].callback += callback;
            // Evaluates only this tag right away; a subscriber joining after the value was already
            // reported is called only once the value differs from the stored state.
            CheckNotifications(new List<string>() {tag});
        }
    }

    public void UnsubscribeNotification(string tag, System.Action<bool> callback)
    {
        if (_registeredNotifications.ContainsKey(tag))
        {
            _registeredNotifications[tag].callback -= callback;
        }        
    }

    public bool IsNotificationRegistered(string tag)
    {
        return _registeredNotifications.ContainsKey(tag);
    }

    public bool CheckNotificationState(string tag)
    {
        if (_registeredNotifications.ContainsKey(tag))
        {
            // Runs the evaluator directly without updating the stored state or calling any
            // subscriber.
            return _registeredNotifications[tag].evaluate();
        }
        else
        {
            // return false if there's no registered notification for this tag
            return false;
        }
    }
}
