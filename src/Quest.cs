/*
 * Holds a serialized quest made up of a display name, goals, a reward description and reward
 * items. Initialize must run before completion is tracked; it starts every goal with a shared
 * callback that records each finished goal. When every goal has been recorded, the completion
 * callback fires once and is cleared, and the stored quest progress in user data is cleared.
 * GetProgress pairs each goal's current and required values for display.
 */
using ElriNix;
using QuestForBuds;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Quest
{
    [Header("Quest")]
    [SerializeField]
    private string _displayName;
    public string displayName
    {
        get{
            return _displayName;
        }
    }

    [Header("Goals")]
    [SerializeField]
    private List<Goal> _goals;
    public IEnumerable<Goal> goals
    {
        get{
            return _goals.AsEnumerable();
        }
    }

    [Header("Rewards")]
    [SerializeField]
    private string _rewardDescription;
    public string rewardDescription
    {
        get
        {
            return _rewardDescription;
        }
    }

    [SerializeField]
    private List<BaseItem> _rewards;
    public IEnumerable<BaseItem> rewards
    {
        get
        {
            return _rewards.AsEnumerable();
        }
    }

    private System.Action<Quest> _onComplete;

    List<Goal> _completedGoals;

    public void Initialize(System.Action<Quest> onComplete)
    {
        // A new list on each Initialize keeps completions from an earlier start from counting
        // toward this one.
        _completedGoals = new List<Goal>();
        _onComplete = onComplete;
        foreach(Goal goal in _goals)
        {
            goal.StartGoal(HandleCompleteGoal);
        }
    }

    private void HandleCompleteGoal(Goal goal)
    {
        _completedGoals.Add(goal);
        CheckComplete();
    }

    private void CheckComplete()
    {
        // This is a set difference: the test passes only when every goal in _goals appears in
        // _completedGoals, and duplicate entries make no difference.
        if(!_goals.Except(_completedGoals).Any() && _onComplete != null)
        {
            if(_onComplete != null)
            {
                _onComplete(this);
                // Clearing the callback means that later goal completions cannot fire it again.
                _onComplete = null;
            }
            CdGameManager.Instance.userData.ClearQuestProgress();
        }
    }
    
    /// <summary>
    /// An immutable pair of current and required values, since both setters are private.
    /// </summary>
    public class Progress
    {
        public Progress(int current, int total)
        {
            this.current = current;
            this.total = total;
        }

        public int current { get; private set; }
        public int total { get; private set; }
    }
    
    public List<Progress> GetProgress()
    {
        List<Progress> progressList = new List<Progress>();
        
        foreach(Goal goal in goals)
        {
            progressList.Add(new Progress(goal.GetCurrentProgress(), goal.GetRequiredProgress()));
        }

        return progressList;
    }
}
