/*
 * Tracks upgrades to the player's owned cards of one configured card type and completes when
 * enough cards meet the upgrade rule. Initialize loads any stored counter and maps each distinct
 * owned-card record of that type to its level at the start. It then subscribes to every record's
 * level change and runs the handler once with no record, so a goal that is already met completes
 * immediately. In OverTime mode, progress is a persisted counter bumped on qualifying level
 * changes; in other modes it is recomputed from the start and current levels through isSatisfied.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UpgradeAnyIdleCardGoal : Goal
{
    [SerializeField]
    private int _numberOfCards = 1;
    [SerializeField]
    private CardType _cardType;
    [SerializeField, Tooltip("Absolute: Target level of card.")]
    private int _upgrades = 1;
    [SerializeField]
    private UpgradeGoalType _upgradeType;

    private string _userDataKey {
        get {
            // The key combines the card type and card count only, leaving out the target level and
            // the mode.
            return "UpgradeIdleCard_" + _cardType.ToString() + "_" + _numberOfCards;
        }
    }

    private int _progress;

    /// <summary>
    /// The keys are owned-card records, and the values are the levels captured at Initialize, which
    /// serve as start levels in the non-OverTime check.
    /// </summary>
    private Dictionary<UserCardRecord, int> _levelDatas;

    protected override void Initialize()
    {
        LoadProgress();

        DataCollection dataCollection = CdDatabaseDataProvider.Instance.GetAllCards(_cardType);
        _levelDatas = dataCollection.Values.Select(x => {
            return CdGameManager.Instance.userData.ownedCards.GetData(x.name);
            }).Distinct().ToDictionary(x => x, x => x.level);
        foreach(UserCardRecord record in _levelDatas.Keys)
        {
            record.onLevelChanged += HandleLevelChanged;
        }
        
        // Passing level 0 skips the increment and runs only the completion check.
        HandleLevelChanged(null, 0);
    }

    private void HandleLevelChanged(UserCardRecord levelData, int level)
    {
        // Any change to a level above 1 adds one, whatever _upgrades is; for example, 1→2 and then
        // 2→3 add 2.
        if(level > 1)
        {
            _progress ++;
            SaveProgress ();
        }   
        
        if(GetCurrentProgress() >= _numberOfCards)
        {
            foreach(UserCardRecord record in _levelDatas.Keys)
            {
                record.onLevelChanged -= HandleLevelChanged;
            }
            Complete();
        }
    }

    public override int GetCurrentProgress()
    {
        if(_upgradeType == UpgradeGoalType.OverTime)
        {
            return _progress;
        }

        // Take caps the count at the required number, so 5 qualifying cards with _numberOfCards
        // set to 3 report 3.
        return _levelDatas.Where(x => _upgradeType.isSatisfied(_upgrades, x.Value, x.Key.level)).Take(_numberOfCards).Count();
    }

    public override int GetRequiredProgress()
    {
        return _numberOfCards;
    }

    public override void SaveProgress ()
    {
        // Only OverTime keeps a counter worth storing, because the other modes derive progress
        // from live card levels.
        if(_upgradeType == UpgradeGoalType.OverTime)
        {
            for(int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++)
            {
                if(CdGameManager.Instance.userData.currentQuestProgress[i].Name == _userDataKey)
                {
                    CdGameManager.Instance.userData.currentQuestProgress[i].Progress = _progress;
                    return;
                }
            }

            CdGameManager.Instance.userData.AddQuestProgress (new QuestProgressRecord (_userDataKey, _progress));
        }
    }

    public override void LoadProgress ()
    {
        if (_upgradeType == UpgradeGoalType.OverTime)
        {
            for (int i = 0; i < CdGameManager.Instance.userData.currentQuestProgress.Count; i++)
            {
                if (CdGameManager.Instance.userData.currentQuestProgress[i].Name == _userDataKey)
                {
                    _progress = CdGameManager.Instance.userData.currentQuestProgress[i].Progress;
                    return;
                }
            }
            
            // With no stored record, the counter starts at zero and a record is created so later
            // saves update it in place.
            _progress = 0;
            CdGameManager.Instance.userData.AddQuestProgress(new QuestProgressRecord(_userDataKey, _progress));
        }
    }
}
