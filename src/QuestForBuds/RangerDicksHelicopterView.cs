/*
 * Drives the helicopter animator's "Progress" float from the player's crate goal state. Nothing
 * happens until Initialize is called. After that, each enable reads the two gold-moment flags from
 * user data and passes them to UpdateState. UpdateState looks up the crate goal for the current
 * ascension level when none is passed, and computes progress from invested cash only for the last
 * two goals. UpdateStateInternal then sets Progress to 1 in a gold moment, to that progress on the
 * last two goals, and to 0 otherwise.
 */
namespace QuestForBuds
{
  using ElriNix;
  using UnityEngine;
  using UnityEngine.UI;

  public class RangerDicksHelicopterView : MonoBehaviour
  {
    [SerializeField] private Animator _rangerDicksHelicopterAnimator;
    [SerializeField] private MaskableGraphic[] _helicopterImages;

    private bool _initialized;

    public void Initialize()
    {
      // Until this runs, OnEnable and UpdateState return without touching the animator.
      _initialized = true;
    }
    
    public void ShowHelicopter(bool show)
    {
      // Only each graphic's enabled flag changes; the animator keeps running.
      foreach (MaskableGraphic image in _helicopterImages)
      {
        image.enabled = show;
      }
    }

    public void OnEnable()
    {
      if (!_initialized)
      {
        return;
      }
      
      bool isTrickDickMoment = EtSingletonComponent<CdGameManager>.Instance.userData.isTrickDickMoment();
      bool isGoldCrateMoment = EtSingletonComponent<CdGameManager>.Instance.userData.isGoldCrateUnlocked();

      UpdateState(isTrickDickMoment, isGoldCrateMoment, null, 0f);
    }

    public void UpdateState(
      bool isTrickDickMoment, 
      bool isGoldCrateMoment,
      CrateGoalData crateGoalData = null,
      float progress = 0f)
    {
      if (!_initialized)
      {
        return;
      }
      
      if (crateGoalData == null)
      {
        crateGoalData = GetCrateGoalData();
      }
      
      // Example: with NbGoals of 5, progress is recomputed from invested cash only at index 3 or
      // 4. At any other index the value passed in is kept, though UpdateStateInternal then sets 0
      // anyway.
      if (crateGoalData.currentGoalIndex != null)
      {
        if (crateGoalData.currentGoalIndex.Value == crateGoalData.NbGoals - 2 ||
            crateGoalData.currentGoalIndex.Value == crateGoalData.NbGoals - 1)
        {
          progress = GetProgress(crateGoalData);
        }
      }
      
      UpdateStateInternal(
        isTrickDickMoment,
        isGoldCrateMoment,
        crateGoalData,
        progress);
    }

    private CrateGoalData GetCrateGoalData()
    {
      // The ascension level is kept as a float wallet amount and truncated to an int for the
      // lookup.
      return EtSingletonComponent<CdDatabaseDataProvider>.Instance.LevelProgression.GetCrateGoalByLevel(
        (int)EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel));
    }

    /// <summary>
    /// Gives the fraction of the way invested cash has moved from the previous goal toward the
    /// current one, and needs currentGoalIndex to have a value. Example: previous goal 100, current
    /// goal 300 and cash 250 give (250 - 100) / 200 = 0.75. At index 0 the previous goal is 0. The
    /// result is not clamped, so cash outside the goal range gives a value below 0 or above 1.
    /// </summary>
    private float GetProgress(CrateGoalData crateGoalData)
    {
      float investedCash = EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.InvestedCash);

      float lastGoal = 0f;
      if (crateGoalData.currentGoalIndex.Value > 0)
      {
        lastGoal = crateGoalData.GetGoal(crateGoalData.currentGoalIndex.Value - 1);
      }

      float goalRange = crateGoalData.GetGoal(crateGoalData.currentGoalIndex.Value) - lastGoal;
      float progress = investedCash - lastGoal;
      return progress / goalRange;
    }

    private void UpdateStateInternal(
      bool isTrickDickMoment,
      bool isGoldCrateMoment,
      CrateGoalData crateGoalData,
      float progress)
    {
      // Turned on by every update, so an animator disabled elsewhere resumes here.
      _rangerDicksHelicopterAnimator.enabled = true;

      bool isGoldMoment = isTrickDickMoment || isGoldCrateMoment;
      
      // A gold moment overrides goal progress and shows the full value.
      if (isGoldMoment)
      {
        _rangerDicksHelicopterAnimator.SetFloat("Progress", 1);
      }
      else if (crateGoalData.currentGoalIndex != null)
      {
        if (crateGoalData.currentGoalIndex.Value == crateGoalData.NbGoals - 2 ||
          crateGoalData.currentGoalIndex.Value == crateGoalData.NbGoals - 1)
        {
          _rangerDicksHelicopterAnimator.SetFloat("Progress", progress);
        }
        else
        {
          _rangerDicksHelicopterAnimator.SetFloat("Progress", 0);
        }
      }
      else
      {
        _rangerDicksHelicopterAnimator.SetFloat("Progress", 0);
      }
    }
  }
}
