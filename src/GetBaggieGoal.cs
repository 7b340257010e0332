/*
 * Counts down baggie openings from a target and stores the remaining count in the user's
 * quest-progress list under a key built from the target. Initialize loads or creates the record
 * before it listens for the open-baggie message. Each opening decrements the count and saves it,
 * and the goal completes at zero or below.
 */
using UnityEngine;
using System;
using ElriNix;
using QuestForBuds;

public class GetBaggieGoal : Goal {

    [SerializeField] int _numberToGet = 0;

    int _numberRemaining;
	string _userDataKey {
		get { 
			return "GetBaggieGoal_" + _numberToGet;
		}
	}

    protected override void Initialize() {
		LoadProgress ();
        EtMessenger.AddListener<PlantData, BaseItem[]>(E_CdEventType.OnOpenBaggie.ToString(), HandleOpenBaggie);
    }

    void HandleOpenBaggie(PlantData plantData, BaseItem[] rewardItems) {
        // Every opening counts; the plant data and reward items are not inspected.
        _numberRemaining--;
		SaveProgress ();

        if (_numberRemaining <= 0) {
            EtMessenger.RemoveListener<PlantData, BaseItem[]>(E_CdEventType.OnOpenBaggie.ToString(), HandleOpenBaggie);
            Complete();
        }
    }

    public override int GetCurrentProgress() {
        // Progress is derived from the remaining count; a target of 5 with 2 remaining reports 3.
        return _numberToGet - _numberRemaining;
    }

    public override int GetRequiredProgress() {
        return _numberToGet;
    }

	public override void SaveProgress() {
		for (int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++) {
			if (CdGameManager.Instance.userData.currentQuestProgress [i].Name == _userDataKey) {
				CdGameManager.Instance.userData.currentQuestProgress[i].Progress = _numberRemaining;
				return;
			}
		}

		CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _numberRemaining));
	}

	public override void LoadProgress() {
		for (int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++) {
			if (CdGameManager.Instance.userData.currentQuestProgress [i].Name == _userDataKey) {
				_numberRemaining = CdGameManager.Instance.userData.currentQuestProgress[i].Progress;
				return;
			}
		}

		// With no stored record, counting starts fresh at the full target, and the record is
		// written at once.
		_numberRemaining = _numberToGet;

		CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _numberRemaining));
	}
}
