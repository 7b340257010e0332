  /*
   * Gives every dialog one close path: Close calls the virtual OnClosed, which subclasses extend
   * before raising onClosed for listeners.
   */
  using UnityEngine;

  public class DialogBase : MonoBehaviour
  {
    public event CloseAction onClosed;
    public delegate void CloseAction(DialogBase dialog);

    public virtual void HandleCloseButtonPress()
    {
      Close();
    }

    public void Close()
    {
      OnClosed(this);
    }

    protected virtual void OnClosed(DialogBase dialog)
    {
      if (onClosed != null)
      {
        onClosed(dialog);
      }
    }
  }
