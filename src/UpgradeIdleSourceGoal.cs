/*
 * Watches the plant controller in one configured deck slot and completes when its progression
 * satisfies the upgrade rule. Initialize records the starting progression and completes at once if
 * the rule already holds; otherwise it subscribes to the controller's upgrade event until a
 * satisfying upgrade arrives. Nothing is persisted, so a Relative goal measures from whatever
 * level it sees at each Initialize.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;

public class UpgradeIdleSourceGoal : Goal
{
    [SerializeField]
    private int _target = 1;
    [SerializeField]
    private UpgradeGoalType _upgradeType;
    [SerializeField]
    private int _idleSourceIndex;
    private PlantController _controller;
    private int _startLevel;

    protected override void Initialize()
    {
        _controller = PlantController.GetControllerByDeckSlot((DeckSlot)_idleSourceIndex);
        // The start level equals the current level at this point, so a Relative check on the next
        // line passes only when _target is 0 or less.
        _startLevel = _controller.plantData.progression;
        if(_upgradeType.isSatisfied(_target, _startLevel, _controller.plantData.progression))
        {
            Complete();
        }
        else
        {
            _controller.onUpgrade += HandleUpgrade;
        }
    }

    private void HandleUpgrade(PlantController controller, int newProgression)
    {
        if(_upgradeType.isSatisfied(_target, _startLevel, newProgression))
        {
            _controller.onUpgrade -= HandleUpgrade;
            Complete();
        }
    }

    public override int GetCurrentProgress()
    {
        // Progress is read live; Relative mode with start 2 and current 5 reports 3.
        return _upgradeType.getCurrentProgress(_target, _startLevel, _controller.plantData.progression);
    }

    public override int GetRequiredProgress()
    {
        return _target;
    }

    public override void SaveProgress ()
    {
        
    }

    public override void LoadProgress ()
    {
        
    }
}
