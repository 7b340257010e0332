/*
 * A quest with a description and a reward sprite. Its progress text joins each goal's label with
 * no separator, so "2/5" and "1/1" give "2/51/1".
 */
using UnityEngine;
using System;

[Serializable]
public class CharacterQuest : BaseQuest {
    [SerializeField] string _questDescription = null;
    [SerializeField] Sprite _rewardPreview = null;

    public string questDescription { get { return _questDescription; } }
    public Sprite rewardPreview { get { return _rewardPreview; } }

    public string GetProgressText () {
		string retVal = "";

		foreach (Goal goal in _goals) {
			retVal += goal.GetProgressLabel ();
		}

		return retVal;
	}
}
