/*
 * Adds an image and an optional close button to BasicDialog. The close button acts exactly like
 * cancel, running the cancel callback and sound.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ImageDialog : BasicDialog
{
  [SerializeField] private Image  _image;
  [SerializeField] private Button _closeButton;

  public void Initialize(string title, string content, Sprite sprite, 
                         System.Action cancelCallback, System.Action okCallback,
                         bool hideCancel = false, bool disableOk = false, bool hideClose = false,
                         string okText = null, string cancelText = null,
                         string okBtnSfx = "ButtonTapped", string cancelBtnSfx = "CloseButton")
  {
    if (_image != null && sprite != null)
    {
      _image.sprite = sprite;
    }

    if (_closeButton != null)
    {
      // A hidden close button gets no listener, so it cannot trigger the cancel callback even if
      // it is shown later.
      if (hideClose)
      {
        _closeButton.gameObject.SetActive(false);
      }
      else
      {
        _closeButton.onClick.AddListener(HandleCancelButtonPress);
      }
    }

    base.Initialize(title, content, cancelCallback, okCallback, hideCancel, disableOk, okText, cancelText, okBtnSfx, cancelBtnSfx);
  }
}
