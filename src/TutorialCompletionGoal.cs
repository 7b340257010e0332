/*
 * Completion is read from the game manager's tutorial flag rather than tracked here, so nothing is
 * saved or loaded and progress is simply 0 or 1. The property-change subscription is made only
 * while the tutorial is unfinished, and it is removed as soon as it fires with the flag set.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;
using System.ComponentModel;

/// <summary>
/// Completes when the tutorial finishes; checked on initialization and when the "currentTutorial" property changes.
/// </summary>
public class TutorialCompletionGoal : Goal
{
    protected override void Initialize()
    {
        if (CdGameManager.instance.isTutorialComplete)
        {
            Complete();
            return;
        }
        CdGameManager.instance.userData.onPropertyChanged += OnUserDataPropertyChangedHandler;
    }

    private void OnUserDataPropertyChangedHandler (object sender, PropertyChangedEventArgs e)
    {
        // Other property names, and currentTutorial changes made before the flag is set, leave the
        // handler attached.
        if(e.PropertyName == "currentTutorial" && CdGameManager.instance.isTutorialComplete)
        {
            CdGameManager.instance.userData.onPropertyChanged -= OnUserDataPropertyChangedHandler;
            Complete();
        }
    }

    public override int GetCurrentProgress()
    {
        return CdGameManager.instance.isTutorialComplete ? 1 : 0;
    }

    public override int GetRequiredProgress()
    {
        return 1;
    }

    public override void SaveProgress ()
    {
        
    }

    public override void LoadProgress ()
    {
        
    }
}
