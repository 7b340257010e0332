/*
 * Sets up and shows the gold crate dialog. Initialize records the dialog's scale, wires the open
 * button and fills the reward texts from the crate's content description. Show plays a sound and
 * scales the dialog from a start scale to the recorded scale. The button closes the dialog and
 * asks the crate manager to open the crate. OnClosed stops an unfinished scale animation, hides
 * the dialog and plays a closing sound.
 */
using UnityEngine;
using UnityEngine.UI;
using SoltaVex.Services.Time;
using ElriNix;
using TMPro;

public class GoldCrateDialog : DialogBase
{
    #region Inspector
    [Header("References")]
    [SerializeField]
    private Button _openNowButton;
    
    [Header("Crate Data")]
    [SerializeField]
    private QuestForBuds.CdCrateData _goldCrate;

    [Header("UI References")]
    [SerializeField]
    protected TextMeshProUGUI _goldGuanoAmountRange;
    
    [SerializeField]
    protected TextMeshProUGUI _goldCardsAmountRange;
    
    [SerializeField]
    protected GameObject _goldMinEpicAmountObject;
    
    [SerializeField]
    protected TextMeshProUGUI _goldMinEpicAmount;
    
    [SerializeField]
    protected TextMeshProUGUI _goldMinRareAmount;
    
    [Header("Settings")]
    [SerializeField]
    private float _dialogTransitionInTime = 1.0f;

    [SerializeField]
    private EaseType _dialogTransitionInEaseType = EaseType.BackIn;
    
    [SerializeField]
    private Vector3 _dialogTransitionInStartingScale = Vector3.one;
    #endregion

    #region Members
    /// <summary>
    /// Captured by Initialize and used as the target scale in Show, so Initialize has to run before
    /// Show. Until then it is the zero vector.
    /// </summary>
    private Vector3 _originalScale;
    /// <summary>
    /// Kept so OnClosed can stop a scale animation that is still running.
    /// </summary>
    private Coroutine _transitionInCoroutine;
    #endregion
    

    public QuestForBuds.CdCrateData GoldCrate
    {
        get
        {
            return _goldCrate;
        }
    }
    
    /// <summary>
    /// Each call adds another click listener, so calling it more than once makes a single click
    /// close and open the crate more than once.
    /// </summary>
    public void Initialize()
    {
        _originalScale = transform.localScale;

        if (_openNowButton != null)
        {
            _openNowButton.onClick.AddListener(HandleAscensionButton);
        }

        if (_goldCrate != null)
        {
            QuestForBuds.CdCrateData.CrateContentDescription content = _goldCrate.GetCrateContentDescription();
            _goldGuanoAmountRange.text = content.guanoAmount;
            _goldCardsAmountRange.text = content.cardsAmount;
            _goldMinEpicAmount.text = content.minEpic;
            _goldMinRareAmount.text = content.minRare;

            // The epic row is hidden only when the minimum epic text is exactly "x0", and shown
            // for any other text.
            if (content.minEpic != "x0")
                _goldMinEpicAmountObject.SetActive(true);
            else
                _goldMinEpicAmountObject.SetActive(false);
        }
    }
    
    public void Show()
    {
        gameObject.SetActive(true);

        // Play sfx.
        ElriNix.EtSingletonComponent<AudioManager>.instance.PlaySound("AscensionScreens");
        
        // Snaps to the start scale first, so every Show replays the full transition from the same
        // size.
        transform.localScale = _dialogTransitionInStartingScale;
        _transitionInCoroutine = StartCoroutine(Auto.ScaleTo(transform, _originalScale, _dialogTransitionInTime, _dialogTransitionInEaseType));
    }

    public void HandleAscensionButton()
    {
        // The dialog is closed before the crate opening starts, so OnClosed runs first.
        Close();
        
        ElriNix.EtSingletonComponent<QuestForBuds.CrateManager>.instance.StartOpenCrate(_goldCrate, "ascend", true, false, false, null);
    }
    
    protected override void OnClosed(DialogBase dialog)
    {
        base.OnClosed(dialog);

        // Stopping the tween before deactivating keeps it from leaving the scale halfway if the
        // dialog closes mid-transition.
        if (_transitionInCoroutine != null)
        {
            StopCoroutine(_transitionInCoroutine);
            _transitionInCoroutine = null;
        }
        
        gameObject.SetActive(false);
        
        // Play sfx.
        ElriNix.EtSingletonComponent<AudioManager>.instance.PlaySound("AscensionCrates");
    }
}
