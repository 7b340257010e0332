/*
 * Base for full screens. It tracks whether the screen accepts input across enter, exit, obscure
 * and unobscure calls, and on enter it nudges scroll content and may show one tutorial sequence. A
 * sequence can be armed for the next visit, but the screen's own first-visit sequence takes
 * priority. A sequence already recorded as displayed in user data is skipped.
 */
using UnityEngine;
using ElriNix;
using UnityEngine.UI;
using SoltaVex.PlotPoints;
using QuestForBuds;

	public abstract class ScreenBase : MonoBehaviour
  {
    /// <summary>
    /// True between OnScreenEnter or OnUnobscured and the next OnScreenExit or OnObscured.
    /// </summary>
    protected bool _canInteract;

    [Header("Tutorial sequence(s)")]
    [SerializeField] private PlotPointSequenceData _screenFirstVisitSequence;
    private PlotPointSequenceData _nextVisitAutoTriggeredSequence;

    #region Unity Methods
    public virtual void Initialize()
    {
      RectTransform myRect = GetComponent<RectTransform>();
      if (myRect != null)
      {
        myRect.anchoredPosition = Vector2.zero;
      }
    }

    protected virtual void Awake()
    {
    }

    public virtual void OnScreenEnter()
    {
      _canInteract = true;
      ForceScrollableContentUpdate();
      AutoTriggerSequence();
    }

    public virtual void OnScreenExit()
    {
      _canInteract = false;
    }

    public virtual void OnObscured()
    {
      _canInteract = false;
    }

    public virtual void OnUnobscured()
    {
      _canInteract = true;
    }

    public virtual void Refresh()
    {
    }

    public virtual void ArmNextVisitOneShotSequence(PlotPointSequenceData sequence)
    {
      _nextVisitAutoTriggeredSequence = sequence;
    }

    public virtual void AutoTriggerSequence()
    {
      // No sequence is shown or consumed before the tutorial is complete, so an armed sequence
      // waits for a later visit.
      if(!EtSingletonComponent<CdGameManager>.instance.isTutorialComplete)
      {
        return;
      }

      // Check against the screen-associated sequence.
      if (_screenFirstVisitSequence != null && !EtSingletonComponent<CdGameManager>.instance.userData.isOneShotSequenceAlreadyDisplayed(_screenFirstVisitSequence))
      {
        // Overwrites any armed sequence, so the armed one is dropped while a first-visit sequence
        // is still pending.
        _nextVisitAutoTriggeredSequence = _screenFirstVisitSequence;
      }

      // Check the variable which can be set from the screen that owns this screen.
      if (_nextVisitAutoTriggeredSequence != null)
      {
        if (!EtSingletonComponent<CdGameManager>.instance.userData.isOneShotSequenceAlreadyDisplayed(_nextVisitAutoTriggeredSequence))
        {
          // The sequence is marked before it is shown. The armed slot is cleared even when the
          // sequence was already displayed, so arming affects only the next eligible visit.
          EtSingletonComponent<CdGameManager>.instance.userData.MarkSequenceAsDisplayed(_nextVisitAutoTriggeredSequence);
          PlotPointDialog.ShowOverlaySequence(_nextVisitAutoTriggeredSequence);
        }
        _nextVisitAutoTriggeredSequence = null;
      }
    }

    #endregion

    private void ForceScrollableContentUpdate()
    {
      ScrollRect scrollRect = this.transform.GetComponentInChildren<ScrollRect>();
      if (scrollRect != null)
      {
        RectTransform viewPort = scrollRect.viewport;
        if (viewPort != null && viewPort.childCount == 1)
        {
          Transform content = viewPort.GetChild(0);
          if (content != null)
          {
            Vector3 contentPosition = Vector3.zero;
            // The content moves to x 0, z 0 and one unit below its current y: local y 120 becomes
            // 119. Only a viewport with exactly one child is touched.
            contentPosition.y = content.localPosition.y - 1;
            content.localPosition = contentPosition;
          }
        }
      }
    }
  }
