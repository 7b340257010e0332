/*
 * Groups goals into a quest. Initialize puts goals that are already finished into the completed
 * list and starts the rest. Each goal completion adds to that list until its size matches the goal
 * count, and then the quest callback fires once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuestForBuds;

[Serializable]
public class BaseQuest {
	[Header("Goals")]
	[SerializeField]
	protected List<Goal> _goals = null;

	private List<Goal> _completedGoals = null;
	private Action<BaseQuest> _onComplete;

    public void Initialize(Action<BaseQuest> onComplete) {
        _completedGoals = new List<Goal>();

        foreach (Goal goal in _goals)
        {
            if (goal != null)
            {
                if (goal.IsCompleted())
                {
                    _completedGoals.Add(goal);
                }
                else
                {
                    goal.StartGoal(HandleCompleteGoal);
                }
            }
            else
                Debug.LogWarning("BaseQuest.Initialize: Goals are not correctly defined. Please check data.");
        }

        // A quest that is already complete at initialization keeps no callback, so it is never
        // reported.
        if(!isCompleted)
            _onComplete = onComplete;
    }

    public bool isCompleted { get { 
		if (_goals == null)
			return true;
		if (_completedGoals == null)
			return false;
		// Only the counts are compared; a null goal entry is never started or added, so it keeps
		// the quest incomplete.
		return _goals.Count == _completedGoals.Count; } }

    private void HandleCompleteGoal(Goal goal) {
        _completedGoals.Add(goal);
        if (isCompleted && _onComplete != null) {
			if (_onComplete != null)
				_onComplete(this);
            _onComplete = null;
        }
    }
}
