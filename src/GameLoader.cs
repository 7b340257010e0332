/*
 * Loading-screen controller that survives into the main scene. Start loads the "main" scene
 * asynchronously, then runs a random-tip rotation and FinishLoad side by side until CdGameManager
 * reports it is initialized. FinishLoad snapshots last session's game currency and latest harvest
 * time, hides the tips and decides whether to show a welcome-back panel with time away and
 * currency gained. The same panel is reused on app resume: OnApplicationPause stores a fresh
 * baseline when pausing and, after a long enough absence, reactivates the loading children and
 * repeats the check. Closing fades out and deactivates the child objects.
 */
using ElriNix;
using QuestForBuds;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class GameLoader : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private FadeUI     _fadeController     = null;
    [SerializeField]
    private GameObject[]  _childObjects    = null;
    [SerializeField]
    private GameObject _welcomeScreen		= null;
    [SerializeField]
    private TextMeshProUGUI     _timeAwayText		= null;
    [SerializeField]
    private TextMeshProUGUI     _currencyEarnedText = null;
    [SerializeField]
    private TextMeshProUGUI     _currencyEarnedSymbol = null;
    [SerializeField]
    private UnityEngine.UI.Button _closeButton = null;

    [Header("Tips Settings")]
    [SerializeField]
    private GameObject _tipsContainer = null;
    [SerializeField]
    private TextMeshProUGUI _tipsText = null;
    [SerializeField]
    private TipsData _tips = null;
    [SerializeField]
    private float _tipRefreshTimeInSec = 5.0f;

    /// <summary>
    /// Game currency at the baseline moment; AttemptDisplayWelcomeScreen subtracts it from the
    /// current wallet amount to get what was earned.
    /// </summary>
    private float _previousSessionGameCurrencyValue = 0;

    [Header("Welcome Back Settings")]
    [SerializeField]
    private float _minimumWelcomeBackSeconds = 60.0f;

    /// <summary>
    /// Time the away period is measured from; DateTime.MinValue means there is no baseline and
    /// suppresses the welcome panel.
    /// </summary>
    private DateTime _previousSessionLastestPlantHarvest = DateTime.MinValue;
    
    public IEnumerator Start()
    {
        // On wake, make sure this game object doesn't get destroyed
        DontDestroyOnLoad(this);
        Application.targetFrameRate = 30;            
        // Flag that the scene hasn't been loaded
        CdGameManager.Instance.isSceneLoaded = false;

        AsyncOperation asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("main");
        // Polls once per frame until the scene load completes, so both follow-up coroutines run
        // with the main scene present.
        while (!asyncOp.isDone)
        {
            yield return null;
        }

        // The tip loop is given a condition instead of a duration, so it stops at the first tip
        // refresh after initialization finishes.
        StartCoroutine(TipsSequence(delegate () { return CdGameManager.Instance.isInitialized; }));
        StartCoroutine(FinishLoad());
    }

    private IEnumerator TipsSequence(Func<bool> exitCondition)
    {
        // Tips are disabled when no data asset is set or it holds no entries; the container is
        // then hidden and the loop never starts.
        bool enableTips = true;            
        if (_tips == null)
        {
            enableTips = false;
        }
        if (_tips != null && _tips.Tips.Length == 0)
        {
            enableTips = false;
        }
        if (!enableTips)
        {
            _tipsContainer.SetActive(false);
            yield break;
        }            
        
        _tipsContainer.SetActive(true);
        while (!exitCondition())
        {
            _tipsText.text = _tips.GetRandomTip();
            yield return new WaitForSeconds(_tipRefreshTimeInSec);
        }
        yield break;
    }

    private IEnumerator FinishLoad()
    {
        CdGameManager.Instance.isSceneLoaded = true;

        while (!CdGameManager.Instance.isInitialized)
        {
            yield return null;
        }
        _previousSessionGameCurrencyValue = CdGameManager.Instance.lastSessionGameCurrencyValue;
        _previousSessionLastestPlantHarvest = CdGameManager.Instance.lastSessionLatestPlantHarvest;
        
        // The half-second pause keeps the tips visible briefly before they are hidden and the
        // welcome decision is made.
        yield return new WaitForSeconds(0.5f);
        if (_tipsContainer != null)
        {
            _tipsContainer.SetActive(false);
        }

        AttemptDisplayWelcomeScreen();
    }

    private void AttemptDisplayWelcomeScreen()
    {
        // Example: a baseline of 1,200 and a wallet of 1,500 give 300 gained, so the panel opens;
        // equal or lower amounts give 0 or less and the loading screen simply closes.
        float gainedGameCurrency = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game) - _previousSessionGameCurrencyValue;
        if (_previousSessionLastestPlantHarvest != DateTime.MinValue && gainedGameCurrency > 0.0f) // We were previously open if the time isn't set
        {
            _welcomeScreen.SetActive(true);

            _timeAwayText.text = CalculateTimeAway();
            _currencyEarnedText.text = FormattingUtilities.GetFormattedNumber(gainedGameCurrency, true, false);
            _currencyEarnedSymbol.text = FormattingUtilities.GetSymbol(gainedGameCurrency, false, true);

            // A listener is added each time the panel opens; CloseWelcomeScreen removes all of
            // them, so repeated resumes do not stack handlers.
            _closeButton.onClick.AddListener(() =>
            {
                StartCoroutine(CloseWelcomeScreen());
                AudioManager.instance.PlaySound("ButtonTapped");
            });

            // Clearing the baseline keeps this panel from opening again until a pause records a
            // new one.
            _previousSessionLastestPlantHarvest = DateTime.MinValue;
        }
        else
        {
            StartCoroutine(CloseWelcomeScreen());
        }
    }

    private string CalculateTimeAway()
    {
        TimeSpan time = DateTime.Now - _previousSessionLastestPlantHarvest;            
        // Seconds appear only for absences under a minute: 45 s passes true, 3 min 10 s passes
        // false.
        bool displaySeconds = time.TotalMinutes < 1;

        return FormattingUtilities.GetFormattedFriendlyTime(time, displaySeconds, true);
    }

    private IEnumerator CloseWelcomeScreen()
    {
        _closeButton.onClick.RemoveAllListeners();  // Make sure we only try to close the welcome screen once

        _fadeController.FadeOut();

        // wait until the fade has visually reset
        yield return new WaitForSeconds(0.5f);
        // Deactivating every child hides the whole loading screen while this object itself stays
        // alive for later resumes.
        for (int i = 0; i < _childObjects.Length; i++)
        {
            _childObjects[i].SetActive(false);
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (!CdGameManager.Instance.isInitialized)
        {
            // Nothing to do
            return;
        }

        if (paused)
        {
            // About to enter the background
            _previousSessionGameCurrencyValue = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game);
            // Pausing overwrites the same fields the startup snapshot used, so the resume check
            // and the panel measure from the moment of pausing.
            _previousSessionLastestPlantHarvest = DateTime.Now;
        }
        else
        {
            // Returning back
            if (_welcomeScreen.activeInHierarchy)
            {
                // We're still running the welcome sequence from starting up
                return;
            }

            // Check to see if it's been long enough to warrant running the welcome back sequence
            double secondsSinceLastRun = (DateTime.Now - _previousSessionLastestPlantHarvest).TotalSeconds;
            if (secondsSinceLastRun >= _minimumWelcomeBackSeconds)
            {                    
                StartCoroutine(WaitForCurrencyUpdate());
            }
        }
    }

    private IEnumerator WaitForCurrencyUpdate()
    {
        // Waits one frame so the wallet is read on the frame after resume rather than inside the
        // pause callback.
        yield return null;

        ResetLoadingScreen();
        AttemptDisplayWelcomeScreen();
    }

    /// <summary>
    /// Restores the startup state (children shown, faded in, panel hidden) so
    /// AttemptDisplayWelcomeScreen can either open the panel or run the normal close path.
    /// </summary>
    private void ResetLoadingScreen()
    {
        for (int i = 0; i < _childObjects.Length; i++)
        {
            _childObjects[i].SetActive(true);
        }
        _fadeController.FadeIn(animate: true);
        _welcomeScreen.SetActive(false);
    }
}
