/*
 * Completes when a configured number of plant controllers each satisfy the upgrade rule.
 * Initialize first tests each controller's current progression against itself as the start level,
 * which can pass for Absolute targets already reached. Otherwise it records every controller's
 * starting progression and subscribes to upgrades. On each qualifying upgrade it recounts all
 * controllers, and when enough match it unsubscribes, drops the map and completes. Nothing is
 * persisted.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UpgradeNonSpecificIdleSourceGoal : Goal
{
    [SerializeField]
    private int _numberToMatch = 1;
    [SerializeField]
    private int _upgrades = 1;
    [SerializeField]
    private UpgradeGoalType _upgradeType;

    private Dictionary<PlantController, IdleSourceLevelData> _idleSourceDatas;

    protected override void Initialize()
    {
        IEnumerable<PlantController> controllers = CdGameManager.Instance.plantControllers;
        
        // Take caps the count, so equality means at least _numberToMatch controllers pass; in
        // Relative mode with positive _upgrades, none can pass here because start equals current.
        bool isCompleted = controllers.Where(x => _upgradeType.isSatisfied(_upgrades, x.plantData.progression, x.plantData.progression)).Take(_numberToMatch).Count() == _numberToMatch;
        if(isCompleted)
        {
            Complete();
        }
        else
        {
            // The map is built only on the path that does not complete, so after immediate
            // completion it stays null.
            _idleSourceDatas = controllers.Select(x => {
                return new IdleSourceLevelData()
                {
                    controller = x,
                    startLevel = x.plantData.progression,
                };
            }).ToDictionary(x => x.controller, x => x);
            
            foreach(PlantController controller in _idleSourceDatas.Keys)
            {
                controller.onUpgrade += this.HandleUpgrade;
            }
        }
    }

    private void HandleUpgrade(PlantController controller, int newProgression)
    {
        // This check covers only the upgraded controller; the full recount in CheckComplete
        // decides whether the goal is done.
        if(_upgradeType.isSatisfied(_upgrades, _idleSourceDatas[controller].startLevel, newProgression))
        {
            CheckComplete();
        }
    }

    private void CheckComplete()
    {
        int currentComplete = _idleSourceDatas.Values.Where(x => _upgradeType.isSatisfied(_upgrades, x.startLevel, x.controller.plantData.progression)).Take(_numberToMatch).Count();

        bool complete = (currentComplete == _numberToMatch);
        if(complete)
        {
            foreach(PlantController controller in _idleSourceDatas.Keys)
            {
                controller.onUpgrade -= HandleUpgrade;
            }
            // After the map is dropped, GetCurrentProgress reports the full required count, as it
            // does when the goal completed in Initialize.
            _idleSourceDatas = null;
            Complete();
        }
    }

    public override int GetCurrentProgress()
    {
        if(_idleSourceDatas == null)
        {
            return _numberToMatch;
        }
        // For example, 2 passing controllers out of 3 required returns 2.
        return _idleSourceDatas.Values.Where(x => _upgradeType.isSatisfied(_upgrades, x.startLevel, x.controller.plantData.progression)).Take(_numberToMatch).Count();
    }

    public override int GetRequiredProgress()
    {
        return _numberToMatch;
    }

    public override void SaveProgress ()
    {
        
    }

    public override void LoadProgress ()
    {
        
    }

    /// <summary>
    /// Holds each controller's progression as captured at Initialize, which serves as the start
    /// level for Relative checks.
    /// </summary>
    private class IdleSourceLevelData
    {
        public PlantController controller;
        public int startLevel;
    }
}
