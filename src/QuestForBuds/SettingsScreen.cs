/*
 * Sets up the settings screen: buttons that open configured links or the store rating page,
 * toggles for music and sound effects, and labels for the player ID and version. Each mute toggle
 * flips both the AudioManager and the saved user data flag, and RefreshMusicAndSfxLabels then
 * redraws "ON" or "OFF" from that flag, so the labels follow user data.
 */
using ElriNix;
using SoltaVex.Core;
using TMPro;
using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;

using UnityEngine.Events;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class SettingsScreen : NavigationScreen
    {
        #region Fields
        
        [Header("Buttons")]
		[SerializeField] private Button _fanpageButton;
		/// <summary>
		/// Link fields stay empty unless they are set in the editor.
		/// </summary>
		[SerializeField] private string _fanpageLink					= string.Empty;
		[SerializeField] private Button _helpButton;
		[SerializeField] private string _helpLink						= string.Empty;
		[SerializeField] private Button _privacyButton;
		[SerializeField] private string _privacyLink					= string.Empty;
		[SerializeField] private Button _rateButton;
		[SerializeField] private Button _termsOfServiceButton;
		[SerializeField] private string _termsOfServiceLink				= string.Empty;

		[Header("Sound & Music")]
		[SerializeField] private Button			_sfxButton;
		[SerializeField] private Button			_musicButton;
		[SerializeField] private TextMeshProUGUI	_sfxTextLabel;
		[SerializeField] private TextMeshProUGUI	_musicTextLabel;

		[Header("Text")]
		[SerializeField] private TextMeshProUGUI	_userIdText;
		[SerializeField] private TextMeshProUGUI	_versionText;

        #endregion

        public override void Initialize()
        {
			base.Initialize();
			// The link buttons are used without null checks and must be assigned, while the music
			// and sfx buttons and labels are optional.
			_fanpageButton.onClick.AddListener(() =>
			{
				Application.OpenURL(_fanpageLink);
			});

			_helpButton.onClick.AddListener(() =>
			{
				string finalHelpLink = _helpLink + "?" + GetZendeskUrlSuffixes();
				Application.OpenURL(finalHelpLink);
			});

			_privacyButton.onClick.AddListener(() =>
			{
				Application.OpenURL(_privacyLink);
			});

			_rateButton.onClick.AddListener(() =>
			{
				// The bundle version is stored in PlayerPrefs under the rating key before the
				// store page opens.
				string bundleVersion = PlayerSettings.GetBundleVersion();
				PlayerPrefs.SetString("np-version-last-rated", bundleVersion);

				NPBinding.Utility.OpenStoreLink( NPSettings.Application.StoreIdentifier );
			});

			_termsOfServiceButton.onClick.AddListener(() =>
			{
				Application.OpenURL(_termsOfServiceLink);
			});

			if ( _musicButton != null )
			{
				_musicButton.onClick.AddListener( () =>
				{
					// The saved flag decides the direction of the toggle, so a muted state becomes
					// unmuted and the reverse.
					if ( EtSingletonComponent<CdGameManager>.instance.userData.musicMuted )
					{
						EtSingletonComponent<AudioManager>.instance.UnMuteMusic();
                        EtSingletonComponent<CdGameManager>.instance.userData.musicMuted = false;
					}
					else
					{
						EtSingletonComponent<AudioManager>.instance.MuteMusic();
                        EtSingletonComponent<CdGameManager>.instance.userData.musicMuted = true;
					}
					RefreshMusicAndSfxLabels();
				});
			}

			if ( _sfxButton != null )
			{
				_sfxButton.onClick.AddListener( () =>
				{
					if ( EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted )
					{
						EtSingletonComponent<AudioManager>.instance.UnMuteSfx();
						EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted = false;
					}
					else
					{
						EtSingletonComponent<AudioManager>.instance.MuteSfx();
						EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted = true;
					}
					RefreshMusicAndSfxLabels();
				});
			}

			// Runs once at setup so the labels show the loaded settings before any press.
			RefreshMusicAndSfxLabels();

			_userIdText.text = "User ID: " + PlayerID.GetPlayerID();
			_versionText.text = "Version: " + TrackedBundleVersion.Current.version;
        }

		private void RefreshMusicAndSfxLabels()
		{
			if ( _musicTextLabel != null )
			{
				_musicTextLabel.text = EtSingletonComponent<CdGameManager>.instance.userData.musicMuted ? "OFF" : "ON";
			}

			if ( _sfxTextLabel != null )
			{
				_sfxTextLabel.text = EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted ? "OFF" : "ON";
			}
		}

		/// <summary>
		/// Builds the query string added after "?" on the help link, with each value URL-escaped,
		/// for example
		/// "deviceModel=...&amp;deviceOS=...&amp;version=...&amp;platformId=...&amp;platform=android".
		/// </summary>
		private string GetZendeskUrlSuffixes()
		{
			string osSuffix = string.Empty;
			// The editor is checked first, so running in the editor reports "editor" whatever the
			// build target; platforms other than Android and iOS leave the value empty.
			if (Application.isEditor)
			{
				osSuffix = "editor";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				osSuffix = "android";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				osSuffix = "ios";
			}

			string suffix = string.Empty;
			suffix += "deviceModel=" + WWW.EscapeURL(SystemInfo.deviceModel) + "&";
			suffix += "deviceOS=" + WWW.EscapeURL(SystemInfo.operatingSystem)  + "&";
			suffix += "version=" + WWW.EscapeURL(Application.version)  + "&";
			suffix += "platformId=" + WWW.EscapeURL(PlayerID.GetPlayerID()) + "&";
			suffix += "platform=" + WWW.EscapeURL(osSuffix);

			return suffix;
		}
    }
}
