/*
 * Stores the player's currency balances and temporary offsets, and raises change events.
 * UserWallet keeps each balance as a float property keyed by the CurrencyType name. SetAmount
 * writes a balance, and only when the write reports a change does it fire the generic event, an
 * optional mentor currency event and the per-currency event; AddAmount goes through SetAmount.
 * Pending offsets are kept separately, grouped by an integer id and pooled for reuse, and they add
 * to a balance only in GetAmountWithOffset. VideoAdRecord stores an ad type and start time on the
 * same GSObject base.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using ElriNix;
using SoltaVex;
using SoltaVex.GenericStore;

namespace QuestForBuds
{        
    public class UserWallet : GSObject
    {
        #region Events

        public event System.Action<float> onCashChanged;
        public event System.Action<float> onGuanoChanged;     
        public event System.Action<float> onGemsChanged;     
        public event System.Action<float> onPuffPuffChanged; 
        public event System.Action<float> onPlayerXpChanged;
        public event System.Action<float> onPlayerLevelChanged;
        public event System.Action<float> onInvestedCashChanged;
        public event System.Action<float> onAscensionLevelChanged;

        public event System.Action<CurrencyType, float> onAmountChanged;

        #endregion
        
        #region Currency
        
        /// <summary>
        /// Reads the property named after the enum member, e.g. CurrencyType.Premium under
        /// "Premium", with 0 returned when it is unset.
        /// </summary>
        public float GetAmount(CurrencyType currencyType)
        {
            return GetProperty<float>(0, currencyType.ToString());
        }

        public void SetAmount(CurrencyType currencyType, float amount, SoltaVex.Services.Mentor.MentorInfo mentorInfo = null)
        {
            // Computed before the write so it holds the change rather than the total, e.g. going
            // from 120 to 150 gives 30.
            float amountDifference = amount - GetAmount(currencyType);

            // Everything below runs only on a true result, so setting an amount equal to the
            // stored one fires no event and sends no mentor info.
            if (SetProperty(amount, currencyType.ToString()))
            {
                // Value changed
                if(onAmountChanged != null)
                {
                    // Listeners receive the new total, not the difference.
                    onAmountChanged(currencyType, amount);
                }

                if (mentorInfo != null)
                {
                    // Overwrites the amount on the caller's object before sending, so a reused
                    // MentorInfo carries the latest difference.
                    mentorInfo.amount = amountDifference;
                    Singleton<SoltaVex.Services.Mentor.CurrencyEventManager>.instance.SendCurrencyEvent(mentorInfo);
                }

                // Each currency's own event also receives the new total; the generic event has
                // already fired by this point.
                switch (currencyType)
                {
                    case CurrencyType.Game:
                        if (onCashChanged != null)
                        {
                            onCashChanged(amount);
                        }
                        break;
                    case CurrencyType.Soft:
                        if (onGuanoChanged != null)
                        {
                            onGuanoChanged(amount);
                        }
                        break;
                    case CurrencyType.Premium:
                        if (onGemsChanged != null)
                        {
                            onGemsChanged(amount);
                        }
                        break;
                    case CurrencyType.Ascension:
                        if (onPuffPuffChanged != null)
                        {
                            onPuffPuffChanged(amount);
                        }
                        break;
                    case CurrencyType.PlayerXp:
                        if (onPlayerXpChanged != null)
                        {
                            onPlayerXpChanged(amount);
                        }
                        break;
                    case CurrencyType.PlayerLevel:
                        if (onPlayerLevelChanged != null)
                        {
                            onPlayerLevelChanged(amount);
                        }
                        // Notify the Mentor that level changed
                        var mentorEvent = new SoltaVex.Services.Mentor.ActionEvent("levelUp", null);
                        // These two mentor events are sent on any level change, a decrease
                        // included, whatever the mentorInfo argument is.
                        SoltaVex.Services.Mentor.Mentor.Instance.SendEvent(mentorEvent);
                        
                        // The new level is cast to int for the award, so any fraction is
                        // truncated.
                        var mentorAward = new SoltaVex.Services.Mentor.AwardEvent("levelUp", string.Empty, "levelUp", string.Empty, (int)amount, 0, string.Empty, string.Empty);
                        SoltaVex.Services.Mentor.Mentor.Instance.SendEvent(mentorAward);

                        break;
                    case CurrencyType.InvestedCash:
                        if (onInvestedCashChanged != null)
                        {
                            onInvestedCashChanged(amount);
                        }
                        break;

                    case CurrencyType.AscensionLevel:
                        if (onAscensionLevelChanged != null)
                        {
                            onAscensionLevelChanged(amount);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        public void AddAmount(CurrencyType currencyType, float amount, SoltaVex.Services.Mentor.MentorInfo mentorInfo = null)
        {
            // Read then write, e.g. 100 plus -30 stores 70; a negative amount is how a charge is
            // made.
            float newAmount = GetAmount(currencyType);

            SetAmount(currencyType, newAmount + amount, mentorInfo);
        }
        
        #endregion

        #region Currency Offset
        
        /// <summary>
        /// Next id for a new group. It starts at 0 and is reset to MIN_GROUP_ID once it reaches
        /// MAX_GROUP_ID.
        /// </summary>
        private int _currencyOffsetsGroupId;
        /// <summary>
        /// Live offsets keyed by group id; each entry's groupId equals its key.
        /// </summary>
        private Dictionary<int, CurrencyOffset> _currencyOffsets = new Dictionary<int, CurrencyOffset>();
        /// <summary>
        /// Recycled offset objects that SpawnCurrencyOffsetObject reuses before allocating new
        /// ones.
        /// </summary>
        private Queue<CurrencyOffset> _currencyOffsetPool = new Queue<CurrencyOffset>();

        private CurrencyOffset SpawnCurrencyOffsetObject(CurrencyType currencyType, float amount, int existingGroupId = CurrencyOffset.NO_GROUP_ID)
        {
            CurrencyOffset offset = null;

            // All three fields of a pooled object are overwritten, so nothing from its earlier use
            // carries over.
            if (_currencyOffsetPool.Count > 0)
            {
                offset = _currencyOffsetPool.Dequeue();

                offset.currencyType = currencyType;
                offset.amount = amount;
                offset.groupId = existingGroupId;
            }
            else
            {
                offset = new CurrencyOffset(currencyType, amount, existingGroupId);
            }

            return offset;
        }

        private void RecycleCurrencyOffsetObject(CurrencyOffset offset)
        {
            // The currency type is left as it is, because SpawnCurrencyOffsetObject sets it again
            // on reuse.
            offset.amount = 0f;
            offset.groupId = CurrencyOffset.NO_GROUP_ID;

            _currencyOffsetPool.Enqueue(offset);
        }

        public event System.Action<CurrencyType> onCurrencyOffsetChanged;

        /// <summary>
        /// Returns the id of the group it touched. A known id adds to that group, e.g. 10 then 5
        /// gives 15. An unknown id creates a group under that id. NO_GROUP_ID creates a group under
        /// the next counter value.
        /// </summary>
        public int AddCurrencyOffset(CurrencyType currencyType, float amount, int existingGroupId = CurrencyOffset.NO_GROUP_ID)
        {
            CurrencyOffset offset = null;
            if (existingGroupId != CurrencyOffset.NO_GROUP_ID)
            {
                // Modify existing CurrencyOffset amount
                if (_currencyOffsets.ContainsKey(existingGroupId))
                {
                    // When adding to an existing group, the group keeps its original currency type
                    // and the currencyType argument is only passed to the event.
                    _currencyOffsets[existingGroupId].amount += amount;
                    offset = _currencyOffsets[existingGroupId];
                }
                else
                {
                    // Create new CurrencyOffset
                    offset = SpawnCurrencyOffsetObject(currencyType, amount, existingGroupId);
                    _currencyOffsets.Add(existingGroupId, offset);
                }
            }
            else
            {
                // Create new CurrencyOffset
                offset = SpawnCurrencyOffsetObject(currencyType, amount, _currencyOffsetsGroupId);
                _currencyOffsets.Add(_currencyOffsetsGroupId, offset);

                _currencyOffsetsGroupId++;

                // Once the counter reaches MAX_GROUP_ID, the next id handed out is MIN_GROUP_ID.
                if (_currencyOffsetsGroupId >= CurrencyOffset.MAX_GROUP_ID)
                {
                    _currencyOffsetsGroupId = CurrencyOffset.MIN_GROUP_ID;
                }
            }

            // Fires for the argument's currency type, whether a group was created or updated.
            if (onCurrencyOffsetChanged != null)
            {
                onCurrencyOffsetChanged(currencyType);
            }

            return offset.groupId;
        }

        /// <summary>
        /// Clears one group. An unknown id does nothing and fires no event; currencyType only sets
        /// the event argument.
        /// </summary>
        public void ClearCurrencyOffset(CurrencyType currencyType, int groupId)
        {
            if (_currencyOffsets.ContainsKey(groupId))
            {
                RecycleCurrencyOffsetObject(_currencyOffsets[groupId]);

                _currencyOffsets.Remove(groupId);

                if (onCurrencyOffsetChanged != null)
                {
                    onCurrencyOffsetChanged(currencyType);
                }
            }
        }

        public void ClearCurrencyOffset(CurrencyType currencyType)
        {
            // Ids are collected first because removing entries from the dictionary while
            // enumerating its Values would throw.
            var groupIds = new List<int>();
            foreach (var offset in _currencyOffsets.Values)
            {
                if (offset.currencyType == currencyType)
                {
                    groupIds.Add(offset.groupId);
                }
            }

            for (int i = 0; i < groupIds.Count; ++i)
            {
                if (_currencyOffsets.ContainsKey(groupIds[i]))
                {
                    RecycleCurrencyOffsetObject(_currencyOffsets[groupIds[i]]);
                    _currencyOffsets.Remove(groupIds[i]);
                }
            }

            // Unlike the single-group overload, this fires even when no offset matched.
            if (onCurrencyOffsetChanged != null)
            {
                onCurrencyOffsetChanged(currencyType);
            }
        }

        /// <summary>
        /// Removes the listed ids whatever their currency. Unknown ids are skipped, and the event
        /// fires once at the end.
        /// </summary>
        public void ClearCurrencyOffset(CurrencyType currencyType, List<int> groupIds)
        {
            for (int i = 0; i < groupIds.Count; ++i)
            {
                if (_currencyOffsets.ContainsKey(groupIds[i]))
                {
                    RecycleCurrencyOffsetObject(_currencyOffsets[groupIds[i]]);
                    _currencyOffsets.Remove(groupIds[i]);
                }
            }

            if (onCurrencyOffsetChanged != null)
            {
                onCurrencyOffsetChanged(currencyType);
            }
        }

        /// <summary>
        /// Returns 0 for an unknown id.
        /// </summary>
        public float GetCurrencyOffset(int groupId)
        {
            float amount = 0.0f;
            if (_currencyOffsets.ContainsKey(groupId))
            {
                amount = _currencyOffsets[groupId].amount;
            }
            return amount;
        }

        /// <summary>
        /// Sums every group of this type, e.g. offsets of 20 and -5 give 15. Returns 0 when there
        /// are none.
        /// </summary>
        public float GetCurrencyOffset(CurrencyType currencyType)
        {
            var amount = 0.0f;
            foreach (var offset in _currencyOffsets.Values)
            {
                if (offset.currencyType == currencyType)
                {
                    amount += offset.amount;
                }
            }
            return amount;
        }

        /// <summary>
        /// Stored balance plus pending offsets, e.g. 100 with offsets totalling 15 gives 115; the
        /// stored amount itself is not changed.
        /// </summary>
        public float GetAmountWithOffset(CurrencyType currencyType)
        {
            return GetAmount(currencyType) + GetCurrencyOffset(currencyType);
        }
        
        #endregion
    }

    public class VideoAdRecord : GSObject
    {
        /// <summary>
        /// The parameterless constructor leaves both properties unset.
        /// </summary>
        public VideoAdRecord() { }
        public VideoAdRecord(string type, System.DateTime startTime)
        {
            this.type = type;
            this.startTime = startTime;
        }

        public string type
        {
            get { return GetProperty<string>("type"); }
            set { SetProperty(value, "type"); }
        }

        public System.DateTime startTime
        {
            // Stored as a SerializableDateTime; when the property is unset, DateTime.MinValue is
            // returned.
            get { return GetProperty<ElriNix.SerializableDateTime>(new ElriNix.SerializableDateTime(System.DateTime.MinValue), "startTime").ToDateTime(); }
            set { SetProperty(new ElriNix.SerializableDateTime(value), "startTime"); }
        }

        public override string ToString()
        {
            return string.Format("[VideoAdRecord: type={0}, startTime={1}]", type, startTime);
        }
    }
}
