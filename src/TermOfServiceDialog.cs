/*
 * Terms of service dialog whose public handlers each play a tap sound and then either close the
 * dialog or pass the terms or privacy link to Application.OpenURL.
 */
using UnityEngine;
using TMPro;
using ElriNix;

public class TermOfServiceDialog : DialogBase
{
    #region Serialized Unity members

    [SerializeField] private TextMeshProUGUI _titleText;

    [SerializeField] private TextMeshProUGUI _descriptionText;

    [SerializeField] private TextMeshProUGUI _termsButtonText;

    [SerializeField] private TextMeshProUGUI _privacyButtonText;

    [SerializeField] private TextMeshProUGUI _acceptButtonText;

    /// <summary>
    /// Both links start empty unless they are set on the serialized component.
    /// </summary>
    [SerializeField] private string _termsOfServiceLink = string.Empty;

    [SerializeField] private string _privacyLink = string.Empty;

    #endregion

    #region Buttons callbacks

    /// <summary>
    /// Accepting only closes the dialog; nothing is recorded here.
    /// </summary>
    public void HandleAcceptPressed()
    {
        EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped", -1, 1f);
        Close();
    }

    public void HandlePPLinkPressed()
    {
        EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped", -1, 1f);
        Application.OpenURL(_privacyLink);
    }

    public void HandleTOSLinkPressed()
    {
        EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped", -1, 1f);
        Application.OpenURL(_termsOfServiceLink);
    }
    #endregion

    private void Update()
    {

	}

}
