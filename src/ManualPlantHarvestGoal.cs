/*
 * Counts down manual harvests toward a serialized target and completes once none remain.
 * Initialize restores the remaining count from the user's quest-progress records and then
 * subscribes to the manual-harvest message. Each message decrements the count and writes it back
 * before checking for completion. Progress is stored as the number still remaining, under a key
 * built only from the target, so two such goals with the same target read and write one record.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;

public class ManualPlantHarvestGoal : Goal
{
    [SerializeField]
    private int _numberToGet;
    private int _numberRemaining;

    private string _userDataKey {
        get {
            // For example, a target of 5 gives the key "ManualPlantHarvestGoal_5".
            return "ManualPlantHarvestGoal_" + _numberToGet;
        }
    }

    protected override void Initialize()
    {
        LoadProgress();
        EtMessenger.AddListener(E_CdEventType.OnManualHarvest.ToString(), HandleManualHarvest);
    }

    private void HandleManualHarvest()
    {
        _numberRemaining--;
        SaveProgress();

        // The test is <= rather than ==, so a count that is already at or below zero still
        // completes.
        if(_numberRemaining <= 0)
        {
            EtMessenger.RemoveListener(E_CdEventType.OnManualHarvest.ToString(), HandleManualHarvest);
            Complete();
        }
    }

    public override int GetCurrentProgress()
    {
        // Progress is derived from the remaining count: a target of 5 with 2 remaining reports 3.
        return _numberToGet - _numberRemaining;
    }

    public override int GetRequiredProgress()
    {
        return _numberToGet;
    }

    public override void SaveProgress ()
    {
        // A linear search by key updates a matching record in place and stops; a new record is
        // appended only when no record matches.
        for(int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++)
        {
            if(CdGameManager.Instance.userData.currentQuestProgress[i].Name == _userDataKey)
            {
                CdGameManager.Instance.userData.currentQuestProgress[i].Progress = _numberRemaining;
                return;
            }
        }

        CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _numberRemaining));
    }

    public override void LoadProgress ()
    {
        for(int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++)
        {
            if(CdGameManager.Instance.userData.currentQuestProgress[i].Name == _userDataKey)
            {
                _numberRemaining = CdGameManager.Instance.userData.currentQuestProgress[i].Progress;
                return;
            }
        }
        
        // With no stored record the goal starts fresh at the full target, and the record is
        // created at once so later saves find it.
        _numberRemaining = _numberToGet;
        CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _numberRemaining));
    }
}
