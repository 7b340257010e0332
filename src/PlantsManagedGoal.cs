/*
 * Completes when every plant controller has auto-collect. Initialize counts the controllers,
 * subscribes to each one's trimmer-hired event and to the ascend message, and subtracts the
 * controllers that already auto-collect; if none remain, it unsubscribes and completes at once.
 * Each hire triggers a full recount. An ascension unsubscribes everything and reruns Initialize,
 * so the totals match the controllers present at that moment. Progress is not persisted and is
 * rebuilt from plant data each time.
 */
using ElriNix;
using QuestForBuds;
using System.Collections.Generic;

public class PlantsManagedGoal : Goal
{
    private int _total;
    private int _remaining;

    protected override void Initialize()
    {
        // Both counters are reset because Initialize is also reached again through
        // HandleAscension.
        _total = 0;
        _remaining = 0;
        IEnumerable<PlantController> plantControllers = CdGameManager.Instance.plantControllers;

        foreach(PlantController controller in plantControllers)
        {
            _total++;
            _remaining++;
            controller.onTrimmerHired += this.HandleManagerHired;
            
            if(controller.plantData.hasAutoCollect)
            {
                _remaining--;
            }
        }

        EtMessenger.AddListener(E_CdEventType.OnAscend.ToString(), HandleAscension);

        if(_remaining <= 0)
        {
            CleanUp();
            Complete();
        }
    }

    private void HandleManagerHired(PlantController controller)
    {
        CheckComplete();
    }

    private void HandleAscension()
    {
        // Unsubscribing before Initialize keeps the handlers from being attached twice to the same
        // controllers.
        CleanUp();
        Initialize();
    }

    private void CheckComplete()
    {
        // The recount starts from the stored total rather than decrementing _remaining. For
        // example, a total of 4 with 3 controllers auto-collecting gives 1.
        int remaining = _total;
        IEnumerable<PlantController> plantControllers = CdGameManager.Instance.plantControllers;

        foreach(PlantController controller in plantControllers)
        {
            if(controller.plantData.hasAutoCollect)
            {
                remaining--;
            }
        }

        _remaining = remaining;

        if(_remaining <= 0)
        {
            CleanUp();
            Complete();
        }
    }

    private void CleanUp()
    {
        IEnumerable<PlantController> plantControllers = CdGameManager.Instance.plantControllers;
        
        foreach(PlantController controller in plantControllers)
        {
            controller.onTrimmerHired -= this.HandleManagerHired;
        }

        EtMessenger.RemoveListener(E_CdEventType.OnAscend.ToString(), HandleAscension);
    }

    public override int GetCurrentProgress()
    {
        return _total - _remaining;
    }

    public override int GetRequiredProgress()
    {
        return _total;
    }

    public override void SaveProgress ()
    {
        
    }

    public override void LoadProgress ()
    {
        
    }
}
