/*
 * Completes when the player reaches a configured absolute level. Initialize completes at once if
 * current XP already meets the summed XP requirement. Otherwise it waits for wallet level-change
 * events and completes on the first reported level at or above the target. Progress and the label
 * are expressed in XP, and nothing is persisted.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;

public class PlayerLevelGoal : Goal
{
    [SerializeField]
    private int _absolutePlayerLevelRequired;
    
    protected override void Initialize()
    {
        if (GetCurrentProgress() >= GetRequiredProgress())
        {
            Complete();
            return;
        }
        CdGameManager.instance.userData.wallet.onPlayerLevelChanged += OnPlayerLevelChangedHandler;
    }

    private void OnPlayerLevelChangedHandler(float updatedPlayerLevel)
    {
        if (updatedPlayerLevel >= _absolutePlayerLevelRequired)
        {
            CdGameManager.instance.userData.wallet.onPlayerLevelChanged -= OnPlayerLevelChangedHandler;
            Complete();
        }
    }

    public override int GetCurrentProgress()
    {
        return (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.PlayerXp);
    }

    public override int GetRequiredProgress()
    {
        // Sums the XP needed for each level from 2 through the target. A target of 3 adds the
        // requirements for levels 2 and 3, and a target below 2 gives 0.
        int currentPlayerLevel = 2;
        int xpRequired = 0;
        while(currentPlayerLevel <= _absolutePlayerLevelRequired)
        {
            xpRequired += CdDatabaseDataProvider.Instance.PlayerProgression.GetExperienceRequired(currentPlayerLevel);
            currentPlayerLevel++;
        }

        return xpRequired;
    }

    public override string GetProgressLabel()
    {
        int progress = GetCurrentProgress();
        int target = GetRequiredProgress();
        int diff = target - progress;
        
        // A zero or negative difference means the XP already meets or exceeds the requirement.
        if(diff <= 0)
            return "Completed!";

        return "Earn " + diff + " more XP";
    }

    public override void SaveProgress ()
    {
        
    }

    public override void LoadProgress ()
    {
        
    }
}
