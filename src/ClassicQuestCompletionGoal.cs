/*
 * Completes once the user's quest index has moved past a configured index and no quest rewards are
 * waiting. It listens to user-data property changes and keeps no state of its own.
 */
using UnityEngine;
using System.ComponentModel;
using ElriNix;
using QuestForBuds;

public class ClassicQuestCompletionGoal : Goal {
    [SerializeField] int _classicQuestIndex = 0;

    protected override void Initialize() {
        CdGameManager.instance.userData.onPropertyChanged += OnUserDataPropertyChangedHandler;
    }

    void OnUserDataPropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
        // Only these two properties affect the condition, so changes to any other property are
        // ignored.
        if (e.PropertyName == "currentQuestIndex" || e.PropertyName == "questRewardsAvailable") {
            if (CdGameManager.instance.userData.currentQuestIndex > _classicQuestIndex && !CdGameManager.instance.userData.questRewardsAvailable) {
                CdGameManager.instance.userData.onPropertyChanged -= OnUserDataPropertyChangedHandler;
                Complete();
            }
        }
    }

    public override int GetCurrentProgress() {
        // Pending rewards are ignored here, so progress can read 1/1 before the handler completes
        // the goal.
        return CdGameManager.instance.userData.currentQuestIndex > _classicQuestIndex ? 1 : 0;
    }

    public override int GetRequiredProgress() {
        return 1;
    }

    public override void SaveProgress() {}
    public override void LoadProgress() {}
}
