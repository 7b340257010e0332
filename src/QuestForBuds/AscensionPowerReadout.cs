/*
 * Shows the game manager's ascension power multiplier as a percentage label, and refreshes it
 * whenever a card is upgraded. Start sets a flag and then calls OnEnable. That call subscribes to
 * the upgrade event and does the first refresh, and each later enable refreshes again. OnDisable
 * and OnDestroy remove the subscription.
 */
namespace QuestForBuds
{
  using ElriNix;
  using TMPro;
  using UnityEngine;

  public class AscensionPowerReadout : MonoBehaviour
  {
    [SerializeField]
    private TextMeshProUGUI _valueLabel;
    private bool _hasStarted;
    private bool _isSubscribed;

    private void Start()
    {
      // On the first activation Unity runs OnEnable before Start, and that call returns early
      // because this flag is still false. Calling OnEnable here does the setup it skipped.
      _hasStarted = true;
      OnEnable();
    }

    private void OnEnable()
    {
      if (!_hasStarted ||
        !EtSingletonComponent<CdGameManager>.Instance.isInitialized)
      {
        return;
      }

      // The flag stops the handler from being added a second time when OnEnable runs again.
      if (!_isSubscribed)
      {
        EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.onCardUpgraded +=
          HandleCardUpgradedEventNotification;
        _isSubscribed = true;
      }

      Refresh();
    }

    private void OnDisable()
    {
      if (_isSubscribed)
      {
        EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.onCardUpgraded -=
          HandleCardUpgradedEventNotification;
        _isSubscribed = false;
      }
    }

    private void OnDestroy()
    {
      if (_isSubscribed)
      {
        EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.onCardUpgraded -=
          HandleCardUpgradedEventNotification;
        _isSubscribed = false;
      }
    }

    private void HandleCardUpgradedEventNotification(
      string name, UserCardRecord cardRecord)
    {
      Refresh();
    }

    private void Refresh()
    {
      if (_valueLabel == null)
      {
        return;
      }

      // Example: a multiplier of 1.25 gives (1.25 - 1) * 100 = 25, and a multiplier of 1 gives 0.
      float ascensionPowerPercent =
        (EtSingletonComponent<CdGameManager>.Instance.AscensionPowerMultiplier - 1) * 100;

      _valueLabel.text =
        FormattingUtilities.GetFormattedPercents(ascensionPowerPercent);
    }
  }
}
