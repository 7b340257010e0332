/*
 * Base for screens reached from the toolbar. Its close button clears the toolbar selection and
 * returns to the Plants screen, and subclasses report notification counts through
 * onNotificationsChanged.
 */
using UnityEngine;
using System;
using ElriNix;
using TMPro;
using UnityEngine.UI;

namespace QuestForBuds
{
  public abstract class NavigationScreen : ScreenBase
  {
    [SerializeField] protected Button       _closeButton;
    [SerializeField] protected ToolbarView  _toolbar;

    #region Unity Methods

    protected override void Awake()
    {
      // The base Awake runs first, then the close listener is added.
      base.Awake();

      _closeButton.onClick.AddListener(delegate
      {
        EtSingletonComponent<AudioManager>.instance.PlaySound("CloseButton");
        _toolbar.Unselect();
        EtSingletonComponent<ScreenManager>.Instance.ShowScreen(ScreenID.Plants, ScreenManager.ScreenTransitionType.None);
      });
    }

    #endregion

    public event Action<int> onNotificationsChanged;

    public virtual void ForceNotificationsRefresh()
    {
    }

    protected void FireNotificationsChangedEvent(int count)
    {
      if (onNotificationsChanged != null)
      {
        onNotificationsChanged(count);
      }
    }
  }
}
