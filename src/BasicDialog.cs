/*
 * Fills a two-button dialog's title, body and button labels, then routes each button press to a
 * stored callback, closes the dialog through DialogBase and plays a named sound. Initialize must
 * run before either button is pressed, because it both wires the listeners and stores the
 * callbacks and sound names that the handlers read.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BasicDialog : DialogBase
{
  [SerializeField] private TextMeshProUGUI _title;
  [SerializeField] private TextMeshProUGUI _content;
  [SerializeField] private Button          _okButton;
  [SerializeField] private Button          _cancelButton;
  [SerializeField] private TextMeshProUGUI _okText;
  [SerializeField] private TextMeshProUGUI _cancelText;

  private System.Action _cancelButtonCallback;
  private System.Action _okButtonCallback;
  /// <summary>
  /// Empty means no sound. Initialize overwrites it with the okBtnSfx argument, which defaults to
  /// "ButtonTapped".
  /// </summary>
  private string        _okButtonSfxName     = string.Empty;
  private string        _cancelButtonSfxName = string.Empty;

  public virtual void Initialize(string title, string content, System.Action cancelCallback, System.Action okCallback,
                                 bool hideCancel = false, bool disableOk = false, string okText = null,
                                 string cancelText = null, string okBtnSfx = "ButtonTapped", string cancelBtnSfx = "CloseButton")
  {
    if (_title != null)
    {
      _title.text = title;
    }

    if (_content != null)
    {
      _content.text = content;
    }


    if (_okButton != null)
    {
      _okButton.onClick.AddListener(HandleOkButtonPress);
      // disableOk leaves the OK button visible but unclickable, whereas hideCancel below hides the
      // cancel button's whole GameObject.
      _okButton.interactable = !disableOk;
      // A null or empty okText keeps whatever label the prefab already shows.
      if (!string.IsNullOrEmpty(okText) && _okText != null)
      {
        _okText.text = okText;
      }
    }
    if (_cancelButton != null)
    {
      _cancelButton.onClick.AddListener(HandleCancelButtonPress);
      _cancelButton.gameObject.SetActive(!hideCancel);
      if (!string.IsNullOrEmpty(cancelText) && _cancelText != null)
      {
        _cancelText.text = cancelText;
      }
    }

    _cancelButtonCallback = cancelCallback;
    _okButtonCallback     = okCallback;

    _okButtonSfxName     = okBtnSfx;
    _cancelButtonSfxName = cancelBtnSfx;
  }

  private void OnDestroy()
  {
    _cancelButtonCallback = null;
    _okButtonCallback     = null;
  }

  public void HandleCancelButtonPress()
  {
    // The callback runs before Close, so it executes before any onClosed subscriber. The sound
    // plays last, after closing.
    if (_cancelButtonCallback != null)
    {
      _cancelButtonCallback();
    }

    Close();

    if (!string.IsNullOrEmpty(_cancelButtonSfxName))
    {
      EtSingletonComponent<AudioManager>.instance.PlaySound(_cancelButtonSfxName);
    }
  }

  public void HandleOkButtonPress()
  {
    if (_okButtonCallback != null)
    {
      _okButtonCallback();
    }

    Close();

    if (!string.IsNullOrEmpty(_okButtonSfxName))
    {
      EtSingletonComponent<AudioManager>.instance.PlaySound(_okButtonSfxName);
    }
  }
}
