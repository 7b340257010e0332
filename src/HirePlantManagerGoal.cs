/*
 * Counts down trimmer hires across all plant controllers and keeps the remaining count in user
 * quest progress under a key built from the target. Initialize loads progress and then subscribes
 * to each controller present at that moment. Reaching zero unsubscribes from all of them and
 * completes the goal.
 */
using UnityEngine;
using System;
using ElriNix;
using QuestForBuds;

public class HirePlantManagerGoal : Goal {

    [SerializeField] int _numberToGet = 0;

    int _numberRemaining;

	string _userDataKey {
		get { 
			return "HirePlantManagerGoal_" + _numberToGet;
		}
	}

    protected override void Initialize() {
		LoadProgress ();
        // Only the controllers in this list now are subscribed; controllers added later are not
        // watched.
        var plantControllers = CdGameManager.Instance.plantControllers;
        foreach (PlantController plantController in plantControllers) {
            plantController.onTrimmerHired += HandleManagerHired;
        }
    }

    void HandleManagerHired(PlantController controller) {
        // A hire on any controller counts, whichever one fired.
        _numberRemaining--;
		SaveProgress ();

        if (_numberRemaining <= 0) {
            // Unsubscribing first means a later hire cannot decrement or save the count again
            // after completion.
            CleanUp();
            Complete();
        }
    }

    void CleanUp() {
        var plantControllers = CdGameManager.Instance.plantControllers;
        foreach (PlantController plantController in plantControllers) {
            plantController.onTrimmerHired -= HandleManagerHired;
        }
    }

    public override int GetCurrentProgress() {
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

		// On a fresh start the full target remains, and it is recorded so later saves find the
		// entry.
		_numberRemaining = _numberToGet;

		CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _numberRemaining));
	}
}
