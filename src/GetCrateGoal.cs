/*
 * Counts down openings of one crate type by listening for the crate manager's rewards-given event.
 * The remaining count is stored in user quest progress under a key built from the crate and the
 * target. Progress is loaded before subscribing, and each matching crate saves the new count.
 */
using UnityEngine;
using System;
using ElriNix;
using QuestForBuds;

public class GetCrateGoal : Goal {
    [SerializeField] CdCrateData _crateType = null;
    [SerializeField] int _numberToGet = 0;

    int _numberRemaining;

	string _userDataKey {
		get { 
			// The crate's ToString output is part of the key, so the stored record follows both
			// the crate and the target.
			return "GetCrateGoal_" + _crateType.ToString() + "_" + _numberToGet;
		}
	}

    protected override void Initialize() {
		LoadProgress ();
        CrateManager.instance.onCrateRewardsGiven += HandleCrateOpened;
    }

    void HandleCrateOpened(CdCrateData crate) {
        if (crate == _crateType) {
            _numberRemaining--;
			SaveProgress ();
        }

        // This check runs on every crate event, not only matching ones, so unsubscribing and
        // completion happen on the first event after the count reaches zero.
        if (_numberRemaining <= 0) {
            CrateManager.instance.onCrateRewardsGiven -= HandleCrateOpened;
            Complete();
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

		_numberRemaining = _numberToGet;

		CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _numberRemaining));
	}
}
