/*
 * The base for quest goals. StartGoal stores the completion callback and then runs the subclass
 * setup, and Complete invokes that callback at most once before clearing it. Completion status and
 * the progress label both come from the current and required progress counts.
 */
using UnityEngine;
using System;

public abstract class Goal : ScriptableObject {
    private Action<Goal> _onComplete;

    protected abstract void Initialize();
    public abstract int GetCurrentProgress();
	public abstract int GetRequiredProgress ();
	public abstract void SaveProgress ();
	public abstract void LoadProgress ();

    public void StartGoal(Action<Goal> onComplete) {
        _onComplete = onComplete;
        Initialize();
    }

    protected void Complete() {
        if (_onComplete != null) {
            _onComplete(this);
            _onComplete = null;
        }
    }

    public virtual bool IsCompleted() {
        return GetCurrentProgress() >= GetRequiredProgress();
    }

	public virtual string GetProgressLabel () {
		return GetCurrentProgress () + "/" + GetRequiredProgress ();
	}
}
