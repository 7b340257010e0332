/*
 * Completes when the grow-op reports that a named character's completed ascensions have reached a
 * target. Progress is read live from the grow-op data, so there is nothing to save.
 */
using UnityEngine;
using ElriNix;
using QuestForBuds;

public class CompletedGrowOpAscensionGoal : Goal {

    [SerializeField] string _characterName = null;
    [SerializeField] int _absoluteAscensionsTarget = 1;

    protected override void Initialize() {
        CdGameManager.instance.userData.growop.onCompletedAscensionsChanged += OnCompletedAscensionsChangedHandler;
    }

    /// <summary>
    /// Events for other characters are ignored; with a target of 2, an event carrying 2 for the
    /// configured name completes the goal.
    /// </summary>
    void OnCompletedAscensionsChangedHandler(string characterName, float amount) {
        if (characterName != _characterName)
            return;

        if (amount >= _absoluteAscensionsTarget) {
            CdGameManager.instance.userData.growop.onCompletedAscensionsChanged -= OnCompletedAscensionsChangedHandler;
            Complete();
        }
    }

    public override int GetCurrentProgress() {
        // An empty name gives 0 progress, so IsCompleted stays false for any positive target.
        if (string.IsNullOrEmpty(_characterName))
            return 0;
        return (int)CdGameManager.instance.userData.growop.GetCompletedAscensions(_characterName);
    }

    public override int GetRequiredProgress() {
        return _absoluteAscensionsTarget;
    }

    public override void SaveProgress() {}
    public override void LoadProgress() {}
}
