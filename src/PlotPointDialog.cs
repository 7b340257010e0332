/*
 * Plays a scripted scene from a PlotPointSequenceData inside a dialog. The static entry points
 * push the sequence on a shared stack and show the dialog through the screen manager, suspending
 * autosave if the data asks for it. They then call Run with a completion that closes the dialog,
 * pops the stack, resumes and saves user data, and calls the caller's callback. Run starts a
 * coroutine that performs each action in order, passing this dialog as the delegate. Actions use
 * it to fill template slots with characters, set task and dialogue text, move the scene between
 * shots and wait for taps. Stop, or an ascension change when the data asks for it, ends the scene
 * early and runs the completion once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ElriNix;
using SoltaVex;
using SoltaVex.Core;
using SoltaVex.PlotPoints;
using SoltaVex.PlotPoints.Actions;
using QuestForBuds;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using SoltaVex.GenericStore;

public class PlotPointDialog : DialogBase, IPlotPointDelegate
{
    /// <summary>
    /// Shared by every dialog instance and created on the first push. Nested scenes stack, so the
    /// innermost one is the one reported as running.
    /// </summary>
    private static Stack<PlotPointSequenceData> _runningPlotPoints = null;
    public static PlotPointSequenceData runningPlotPointSequence
    {
        get
        {
            if (_runningPlotPoints == null)
            {
                return null;
            }

            if (_runningPlotPoints.Count == 0)
            {
                return null;
            }

            // Peek gives the most recently pushed sequence, which is the innermost scene still
            // running.
            return _runningPlotPoints.Peek();
        }
    }

    public static bool isPlotPointSequenceRunning
    {
        get
        {
            if (_runningPlotPoints == null)
            {
                return false;
            }

            return _runningPlotPoints.Count > 0;
        }
    }

    /// <summary>
    /// Must happen before the dialog runs, so the scene already counts as running
    /// (isPlotPointSequenceRunning, runningPlotPointSequence) when its first action starts.
    /// </summary>
    private static void PushStartingPlotPointSequence(PlotPointSequenceData plotPointSequenceData)
    {
        if (_runningPlotPoints == null)
        {
            _runningPlotPoints = new Stack<PlotPointSequenceData>();
        }

        _runningPlotPoints.Push(plotPointSequenceData);
    }

    /// <summary>
    /// Called from each entry point's completion. A stack that is missing or empty makes an extra
    /// pop do nothing.
    /// </summary>
    private static void PopPlotPointSequence()
    {
        if (_runningPlotPoints == null)
        {
            return;
        }

        if (_runningPlotPoints.Count == 0)
        {
            return;
        }

        _runningPlotPoints.Pop();
    }

    private static GameObject _floatingFinger;
    public static GameObject floatingFinger
    {
        get
        {
            if (_floatingFinger == null)
            {
                // Built on first access at the origin with no parent, and kept until
                // RemoveFloatingFinger.
                var fingerPrefab = Resources.Load<GameObject>("Media/FTUE/FloatingFinger");
                _floatingFinger = Instantiate(fingerPrefab, new Vector2(0, 0), Quaternion.identity);
            }

            return _floatingFinger;
        }
    }

    public static void RemoveFloatingFinger()
    {
        if (_floatingFinger == null)
        {
            return;
        }

        Destroy(_floatingFinger);
        // Clearing the field lets the next floatingFinger access build a fresh instance.
        _floatingFinger = null;
    }

    public static GameObject dimScreen;

    [SerializeField]
    private GameObject _topBar;
    [SerializeField]
    private GameObject _bottomBar;

    [SerializeField]
    private TextMeshProUGUI _taskText;
    [SerializeField]
    private CanvasGroup _dialogGroup;

    private PlotPointTemplate _templateInstance;
    [SerializeField]
    private Transform _templateHolder;

    /// <summary>
    /// Set by WaitForInput and cleared by HandlePlayerTap. The waiting loop checks it once per
    /// frame.
    /// </summary>
    private bool _waitingForInput;

    /// <summary>
    /// Maps the character names used by actions to template slot names. SetUpSlot fills it, and
    /// Reset clears it.
    /// </summary>
    private Dictionary<string, string> _slotsCharacterAliases = new Dictionary<string, string>();

    public static void ShowPlotPointSequence( PlotPointSequenceData plotPointSequence, Action onComplete = null, bool showOverlay = true, bool isFullScreen = true)
    {
        // Pushed before the dialog is shown, so the sequence already counts as running when its
        // first action starts.
        PushStartingPlotPointSequence(plotPointSequence);
        PlotPointDialog dialog = EtSingletonComponent<ScreenManager>.instance.ShowDialogSync<PlotPointDialog>("PlotPointDialog", showOverlay, isFullScreen);

        // Autosave stays off for the whole scene. The completion turns it back on and forces one
        // synchronous save.
        if (plotPointSequence.suspendUserDataSave)
        {
            EtSingletonComponent<CdGameManager>.instance.userData.SuspendAutoSave();
        }

        dialog.Run(plotPointSequence, () =>
        {
            // The order is close, pop, save, then the caller's callback, so the callback runs
            // after this sequence is popped and the data is saved.
            dialog.Close();
            PopPlotPointSequence();

            if (plotPointSequence.suspendUserDataSave)
            {
                EtSingletonComponent<CdGameManager>.instance.userData.ResumeAutoSave();
                GenericStore.instance.SetDirty(EtSingletonComponent<CdGameManager>.instance.userData);
                GenericStore.instance.SaveSync();
            }

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    public static void ShowOverlaySequence(PlotPointSequenceData plotPointSequence, Action onComplete = null)
    {
        PushStartingPlotPointSequence(plotPointSequence);
        // Same flow as ShowPlotPointSequence, but it loads a different prefab path with no overlay
        // and not full screen. It runs with isOverlay true, which hides the top and bottom bars.
        PlotPointDialog dialog = EtSingletonComponent<ScreenManager>.instance.ShowDialogSync<PlotPointDialog>("Prefabs/Dialogs/Plot Point Dialog", false, false);

        if (plotPointSequence.suspendUserDataSave)
        {
            EtSingletonComponent<CdGameManager>.instance.userData.SuspendAutoSave();
        }

        dialog.Run(plotPointSequence, () =>
        {
            dialog.Close();
            PopPlotPointSequence();

            if (plotPointSequence.suspendUserDataSave)
            {
                EtSingletonComponent<CdGameManager>.instance.userData.ResumeAutoSave();
                GenericStore.instance.SetDirty(EtSingletonComponent<CdGameManager>.instance.userData);
                GenericStore.instance.SaveSync();
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }, true);
    }

    public void OnEnable()
    {
        // Each enable clears the task text, the template and the aliases left over from a previous
        // scene.
        Reset();
    }

    public bool ignoreTaps
    {
        get
        {
            // Taps count as ignored only when the group is neither interactable nor blocking
            // raycasts. The setter changes both flags together.
            return !(_dialogGroup.interactable || _dialogGroup.blocksRaycasts);
        }
        set
        {
            if (_dialogGroup != null)
            {
                _dialogGroup.interactable = !value;
                _dialogGroup.blocksRaycasts = !value;
            }
        }
    }

    public void SetTemplate(GameObject templatePrefab)
    {
        // An existing template is destroyed before the new one is created. Its field is cleared
        // first, so nothing keeps a reference to the object being destroyed.
        if (_templateInstance != null)
        {
            var templateGO = _templateInstance.gameObject;
            _templateInstance = null;
            Destroy(templateGO);
        }

        var lookupGO = Instantiate(templatePrefab);
        // Passing false keeps the prefab's local layout under the holder rather than its world
        // position.
        lookupGO.transform.SetParent(_templateHolder, false);

        _templateInstance = lookupGO.GetComponent<PlotPointTemplate>();
        _templateInstance.Initialize();
    }

    public void SetUpSlot(string slotName, string characterName, GameObject prefab, bool flip)
    {
        PlotPointTemplate.Slot slot = _templateInstance.GetSlot(slotName);
        if (slot.addedGameObject != null)
        {
            Destroy(slot.addedGameObject);
            slot.addedGameObject = null;
        }

        if (prefab != null)
        {

            GameObject instance = Instantiate(prefab);
            slot.addedGameObject = instance;

            slot.gameObjectRoot.gameObject.SetActive(true);
            // XOR lets a requested flip cancel a slot that is already marked flipped. For example,
            // flip true on a flipped slot gives shouldFlip false, so the x scale becomes positive.
            bool shouldFlip = flip ^ slot.flipped;
            // Only the sign of the x scale changes. Mathf.Abs keeps the size, so repeated calls
            // never compound the flip.
            slot.gameObjectRoot.localScale = shouldFlip ? new Vector3(-Mathf.Abs(slot.gameObjectRoot.localScale.x), slot.gameObjectRoot.localScale.y, slot.gameObjectRoot.localScale.z) : new Vector3(Mathf.Abs(slot.gameObjectRoot.localScale.x), slot.gameObjectRoot.localScale.y, slot.gameObjectRoot.localScale.z);

            instance.transform.SetParent(slot.gameObjectRoot, false);
            instance.transform.localPosition = Vector3.zero;
        }
        else
        {
            // A null prefab hides the slot root, after any earlier object has been removed above.
            slot.gameObjectRoot.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(characterName))
        {
            // A name that is set up again points to the newest slot. The old slot keeps its
            // object, but that name no longer reaches it.
            if (_slotsCharacterAliases.ContainsKey(characterName))
            {
                _slotsCharacterAliases[characterName] = slotName;
            }
            else
            {
                _slotsCharacterAliases.Add(characterName, slotName);
            }
        }
        else
        {
            if (_slotsCharacterAliases.ContainsKey(characterName))
            {
                _slotsCharacterAliases.Remove(characterName);
            }
        }
    }

    public void PlayAnimation(PlotPointAnimation animation)
    {
    }

    public IEnumerator WaitForAnimation(PlotPointAnimation animation)
    {
        // Yields a single frame and ends, so an action that waits on an animation continues on the
        // next frame.
        yield return null;
    }

    public void StopAnimation(PlotPointAnimation animation)
    {
    }

    public void SkipAllAnimations()
    {
    }

    public void ShowCharacterBubble(string characterName, bool show)
    {
        // Passes null text to the character's slot. The name must already be registered through
        // SetUpSlot, because the Dictionary indexer throws KeyNotFoundException for unknown keys.
        _templateInstance.SetDialogueForSlot(_slotsCharacterAliases[characterName], null);
    }

    public void SetTaskText(string text)
    {
        if (_taskText != null && _topBar != null)
        {
            if (!string.IsNullOrEmpty(text))
            {
                StringBuilder processedText = new StringBuilder(text);
                _taskText.SetText(processedText);
                _topBar.SetActive(true);
            }
            else
            {
                // Null or empty text clears the label and hides the top bar. If either serialized
                // reference is missing, the method changes nothing.
                _taskText.text = string.Empty;
                _topBar.SetActive(false);
            }
        }
    }

    public void SetDialogueText(string characterName, string text)
    {
        // The character name is turned into its slot through the alias map, so it must have been
        // set up first.
        _templateInstance.SetDialogueForSlot(_slotsCharacterAliases[characterName], text);
    }

    public PlotPointTemplate.Slot LookupSlot(string name)
    {
        // The argument is a character name, not a slot name, and it is resolved through the
        // aliases.
        var slotName = _slotsCharacterAliases[name];
        return _templateInstance.GetSlot(slotName);
    }

    public GameObject LookupCharacterRoot(string characterName)
    {
        PlotPointTemplate.Slot slot = LookupSlot(characterName);
        return slot.addedGameObject;
    }

    public GameObject LookupTemplateRoot()
    {
        return _templateInstance.gameObject;
    }

    public GameObject LookupShot(string shot)
    {
        return _templateInstance.LookupShot(shot);
    }

    public void HandlePlayerTap()
    {
        // Ends the current WaitForInput loop the next time it checks the flag.
        _waitingForInput = false;
    }

    public IEnumerator TransitionShot(string shot, ShotTransition transition, float time, AnimationCurve customCurve = null)
    {
        // Zoom forces a flat curve at 1 and Pan forces an ease-in-out curve. Any other transition
        // uses customCurve exactly as passed in.
        switch (transition)
        {
            case ShotTransition.Zoom:
                customCurve = AnimationCurve.Linear(0, 1, 1, 1);
                break;
            case ShotTransition.Pan:
                customCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
                break;
        }

        GameObject go = _templateInstance.LookupShot(shot);

        Vector3 startTranslation = _templateInstance.sceneRoot.transform.localPosition;
        Vector3 startScale = _templateInstance.sceneRoot.transform.localScale;
        // The fit matrix from the shot's rect to the scene root gives the target position and
        // scale for the scene root.
        Matrix4x4 mtx = go.GetComponent<RectTransform>().GetRectTransformFitMatrix(_templateInstance.sceneRoot.GetComponent<RectTransform>());

        Vector3 translation = mtx.GetTranslation();
        Vector3 scale = mtx.GetScale();

        // Zoom starts at t = 1 on a curve that is always 1. The loop therefore runs once, jumping
        // to the target in a single frame.
        float t = transition == ShotTransition.Zoom ? 1 : 0;

        do
        {
            // Example: with time 0.5 at 60 fps, each frame adds about 0.033, so t reaches 1 after
            // about 30 frames. Mathf.Min clamps the last step so the final frame lands on
            // curve(1). A time of 0 gives infinity, which is clamped to 1.
            t = t + (Time.deltaTime / time);
            t = Mathf.Min(1, t);

            float adjustedT = customCurve.Evaluate(t);

            // LerpUnclamped lets a custom curve go past the start or the target pose.
            _templateInstance.sceneRoot.transform.localPosition = Vector3.LerpUnclamped(startTranslation, translation, adjustedT);
            _templateInstance.sceneRoot.transform.localScale = Vector3.LerpUnclamped(startScale, scale, adjustedT);

            yield return new WaitForEndOfFrame();

        } while (t < 1);
    }

    public IEnumerator WaitForInput()
    {
        _waitingForInput = true;

        while (_waitingForInput)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    public IEnumerator WaitForInput(Action onComplete)
    {
        // Runs the wait as a nested coroutine on this dialog, then calls the callback only after a
        // tap.
        yield return StartCoroutine(WaitForInput());

        if (onComplete != null)
        {
            onComplete();
        }
    }

    public void Reset()
    {
        SetTaskText(null);

        if (_templateInstance != null)
        {
            Destroy(_templateInstance.gameObject);
            _templateInstance = null;
        }

        _slotsCharacterAliases.Clear();
    }

    private Coroutine _runningCoroutine;
    private Action _onComplete;
    private PlotPointSequenceData _runningSequence;

    public void Run(PlotPointSequenceData data, Action onComplete = null, bool isOverlay = false)
    {
        // A previous run is cut off without calling its completion or stopping its actions. Its
        // completion is then replaced below.
        if (_runningCoroutine != null)
        {
            StopCoroutine(_runningCoroutine);
        }

        if(isOverlay)
        {
            _topBar.SetActive(false);
            _bottomBar.SetActive(false);
        }

        Reset();
        // Removing the handler first means repeated calls to Run never subscribe more than once.
        CdGameManager.Instance.userData.wallet.onAscensionLevelChanged -= OnAscensionLevelChanged;
        // Subscribed only when the data asks for it; Run, Stop and the scene's end unsubscribe, so
        // a prestige change ends only this scene, through Stop.
        if (data.interruptOnAscension)
        {
            CdGameManager.Instance.userData.wallet.onAscensionLevelChanged += OnAscensionLevelChanged;
        }
        _onComplete = onComplete;
        _runningSequence = data;
        _runningCoroutine = StartCoroutine(RunPlotPoint(data));
    }

    private void OnAscensionLevelChanged(float amount)
    {
        // The amount is ignored, so any ascension change ends the scene.
        Stop();
    }

    /// <summary>
    /// Does nothing unless a scene is running. Each action of this dialog's own sequence gets Stop,
    /// then the dialog resets and the completion runs once.
    /// </summary>
    public void Stop()
    {
        if (_runningCoroutine != null)
        {
            CdGameManager.Instance.userData.wallet.onAscensionLevelChanged -= OnAscensionLevelChanged;
            StopCoroutine(_runningCoroutine);
            _runningCoroutine = null;

            // Stop is called on every action in the sequence, including those that have finished
            // and those that have not started yet.
            foreach (var action in _runningSequence.actions)
            {
                action.Stop();
            }

            Reset();

            if (_onComplete != null)
            {
                _onComplete();
                // Clearing the callback after it runs stops a later Stop or run end from calling
                // it again.
                _onComplete = null;
            }
        }
    }

    private IEnumerator RunPlotPoint(PlotPointSequenceData data)
    {
        // With an empty title, the task text stays cleared by the Reset that Run already did.
        if (!string.IsNullOrEmpty(data.title))
        {
            SetTaskText(data.title);
        }

        foreach (var action in data.actions)
        {
            // Each action's enumerator is stepped here rather than started separately. Its yields
            // pass through this coroutine, so stopping this coroutine also stops the current
            // action's steps.
            IEnumerator runningAction = action.Perform(this);
            while (runningAction.MoveNext())
            {
                yield return runningAction.Current;
            }
        }

        Reset();

        // Cleared before the completion runs, so a Stop called from inside the completion does
        // nothing.
        _runningCoroutine = null;
        CdGameManager.Instance.userData.wallet.onAscensionLevelChanged -= OnAscensionLevelChanged;

        if (_onComplete != null)
        {
            _onComplete();
            _onComplete = null;
        }
    }
}
