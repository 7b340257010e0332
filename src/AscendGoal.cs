/*
 * Counts ascension messages toward a target and keeps the count in the user's quest-progress list
 * under a key built from the target, so it survives reloads. Initialize loads before it
 * subscribes, and each ascension saves before the completion check.
 */
using UnityEngine;
using System;
using ElriNix;
using QuestForBuds;

public class AscendGoal : Goal {

    [SerializeField] int _timesToAscend = 1;

    int _timesAscended = 0;

	/// <summary>
	/// The key depends only on the target, so AscendGoal assets with the same target share one
	/// stored count; a target of 3 gives "AscendGoal_3".
	/// </summary>
	string _userDataKey {
		get { 
			return "AscendGoal_" + _timesToAscend;
		}
	}

    protected override void Initialize() {
		LoadProgress ();
        EtMessenger.AddListener(E_CdEventType.OnAscend.ToString(), HandleAscension);
    }

    void HandleAscension() {
        _timesAscended++;
		SaveProgress ();
        if (_timesAscended >= _timesToAscend) {
            EtMessenger.RemoveListener(E_CdEventType.OnAscend.ToString(), HandleAscension);
            Complete();
        }
    }

    public override int GetCurrentProgress() {
        return _timesAscended;
    }

    public override int GetRequiredProgress() {
        return _timesToAscend;
    }

	public override void SaveProgress() {
		for (int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++) {
			if (CdGameManager.Instance.userData.currentQuestProgress [i].Name == _userDataKey) {
				CdGameManager.Instance.userData.currentQuestProgress[i].Progress = _timesAscended;
				return;
			}
		}

		CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _timesAscended));
	}

	public override void LoadProgress() {
		for (int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++) {
			if (CdGameManager.Instance.userData.currentQuestProgress [i].Name == _userDataKey) {
				_timesAscended = CdGameManager.Instance.userData.currentQuestProgress[i].Progress;
				return;
			}
		}

		// With no record found, counting starts at zero and a record is added, so later saves
		// update it in place.
		_timesAscended = 0;

		CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _timesAscended));

	}
}
