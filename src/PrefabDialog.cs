/*
 * Embeds a caller-supplied GameObject in a BasicDialog's container, with a close button that
 * behaves like cancel and fixed button sounds.
 */
using ElriNix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PrefabDialog : BasicDialog
{
    [SerializeField] private Transform      _container;
    [SerializeField] private Button         _closeButton;

    public void Initialize(string title, string content, GameObject gameObject,
                           System.Action cancelCallback, System.Action okCallback,
                           bool hideCancel = false, bool disableOk = false, bool hideClose = false,
                           string okText = null, string cancelText = null)
    {
        if (_container != null && gameObject != null)
        {
            // Passing false keeps the object's local position, rotation and scale rather than its
            // world values, so it lays out relative to the container. Scale is then forced to one
            // regardless.
            gameObject.transform.SetParent(_container, false);
            gameObject.transform.localScale = Vector3.one;
        }

        if (_closeButton != null)
        {
            if (hideClose)
            {
                _closeButton.gameObject.SetActive(false);
            }
            else
            {
                _closeButton.onClick.AddListener(HandleCancelButtonPress);
            }
        }

        // The sound names are fixed here, unlike ImageDialog, which passes them through from its
        // caller.
        base.Initialize(title, content, cancelCallback, okCallback, hideCancel, disableOk, okText, cancelText, "ButtonTapped", "CloseButton");      
    }
}
