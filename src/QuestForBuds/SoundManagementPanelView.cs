/*
 * Settings panel with two toggle buttons, one for music and one for sound effects. Each toggle
 * flips a local enabled flag, the inverse of the muted flag in the saved user data. It then writes
 * the flag back to the user data, tells the audio manager to mute or unmute, and shows or hides
 * the matching muted icon. Initialize runs once, on the first enable.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNix;

namespace QuestForBuds
{
	public class SoundManagementPanelView : MonoBehaviour 
	{
		#region Attributes

		[SerializeField] private Button _musicButton;
		public Button musicButton { get { return _musicButton; } }

		[SerializeField] private GameObject _mutedMusic;
		public GameObject mutedMusic { get { return _mutedMusic; } }

		[SerializeField] private Button _sfxButton;
		public Button sfxButton { get { return _sfxButton; } }

		[SerializeField] private GameObject _mutedSfx;
		public GameObject mutedSfx { get { return _mutedSfx; } }

		/// <summary>
		/// True means the channel is playing, the opposite of the stored musicMuted and sfxMuted
		/// flags.
		/// </summary>
		private bool _musicState;
		private bool _sfxState;

		private bool _initialized = false;
		#endregion

		/// <summary>
		/// _initialized keeps later activations from running Initialize again.
		/// </summary>
		public void OnEnable()
		{
			if (_initialized == false)
			{
				Initialize();
			}
		}

		public void Initialize()
		{
			// init
			_musicState = !EtSingletonComponent<CdGameManager>.instance.userData.musicMuted;
			_sfxState = !EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted;

			// Applying the loaded state right away brings the audio manager and the icons in line
			// with the saved data before any tap.
			RefreshMusicState();
			RefreshSfxState();

			// setiing up button callbacks
			if (_musicButton != null)
			{
				_musicButton.onClick.AddListener(()=>
				                                 {
													_musicState = !_musicState;
													RefreshMusicState();
												 });
			}

			if (_sfxButton != null)
			{
				_sfxButton.onClick.AddListener(()=>
				                               {
												_sfxState = !_sfxState;
												RefreshSfxState();
											});
			}

			_initialized = true;
		}

		/// <summary>
		/// Writes the user data and calls the audio manager in both branches, so it also reapplies
		/// a state that has not changed.
		/// </summary>
		private void RefreshMusicState()
		{
			if (_musicState)
			{
				EtSingletonComponent<CdGameManager>.instance.userData.musicMuted = false;
				EtSingletonComponent<AudioManager>.instance.UnMuteMusic();

				Debug.Log("SoundManagementPanelView set music[ON]");
			}
			else
			{
				EtSingletonComponent<CdGameManager>.instance.userData.musicMuted = true;
				EtSingletonComponent<AudioManager>.instance.MuteMusic();
				
				Debug.Log("SoundManagementPanelView set music[OFF]");
			}
			
			if(_mutedMusic != null)
			{
				_mutedMusic.SetActive(!_musicState);
			}
		}

		private void RefreshSfxState()
		{
			if (_sfxState)
			{
				EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted = false;
				EtSingletonComponent<AudioManager>.instance.UnMuteSfx();

				Debug.Log("SoundManagementPanelView set sfx[ON]");
			}
			else
			{
				EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted = true;
				EtSingletonComponent<AudioManager>.instance.MuteSfx();

				Debug.Log("SoundManagementPanelView set sfx[OFF]");
			}

			if(_mutedSfx != null)
			{
				_mutedSfx.SetActive(!_sfxState);
			}
		}

	}
}
