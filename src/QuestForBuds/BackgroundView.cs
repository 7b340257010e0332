/*
 * Picks the background and sky colours for the character being played, and applies them again
 * whenever the OnAscend event is broadcast. RefreshBackground shows one of two things: the default
 * multipart background with a default or character sky, or the character's first background
 * texture plus copies of its extra screen parts. Those parts are kept in a list and destroyed
 * before every rebuild or fallback, so only one set exists at a time. Initialize must be called to
 * subscribe, and OnDestroy removes the listener.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using ElriNix;

namespace QuestForBuds
{
	public class BackgroundView: MonoBehaviour 
	{
		[SerializeField] private GameObject _defaultMultipartsBg;
		[SerializeField] private RawImage _alternativeBg;
		[SerializeField] private RawImage _plainSky;
		[SerializeField] private RawImage _gradientSky;

		/// <summary>
		/// The fallback colours are built from 0-255 components divided by 255; for example, 73/255
		/// gives about 0.286. They are used only when no character has been acquired.
		/// </summary>
		private Color _defaultTopSkyColor = new Color(73f / 255f, 188f / 255f, 253f / 255f, 1f);
		private Color _defaultBottomSkyColor = new Color(147f / 255f, 221f / 255f, 253f / 255f, 1f);
		private List<GameObject> _currentSpecificGameObjects = new List<GameObject>();

		public void Initialize()
		{
			RefreshBackground();
			EtMessenger.AddListener(E_CdEventType.OnAscend.ToString(), RefreshBackground);
		}

		private void OnDestroy()
		{
			EtMessenger.RemoveListener(E_CdEventType.OnAscend.ToString(), RefreshBackground);
		}

		private void SetDefaultSky()
		{
			if (_gradientSky == null || _plainSky == null)
			{
				return;
			}

			// With no character being played, the sky follows the first acquired character and
			// falls back to the fixed colours only when none has been acquired.
			var startCharacter = EtSingletonComponent<QuestManager>.instance.acquiredCharacters.FirstOrDefault();
			if (startCharacter != null)
			{
				SetGrowOpSky(startCharacter);
			}
			else
			{
				_gradientSky.color = _defaultTopSkyColor;
				_plainSky.color = _defaultBottomSkyColor;
			}
		}

		private void SetGrowOpSky(CharacterData character)
		{
			if (_gradientSky == null || _plainSky == null)
			{
				return;
			}

			// A null character goes to SetDefaultSky, which calls back here only with a non-null
			// character, so the two methods cannot loop.
			if (character == null)
			{
				SetDefaultSky();
				return;
			}

			_gradientSky.color = character.growOpTopSkyColor;
			_plainSky.color = character.growOpBottomSkyColor;
		}

		private void RefreshBackground()
		{
			var character = EtSingletonComponent<CdGameManager>.instance.userData.growop.GetCharacter();
			if (character == null)
			{
				// User is not playing with any character, set the default background.
				ClearSpecificGameObjects();
				SetDefaultSky();
				SetDefaultBackground();
				return;
			}

			if (character.growOpBackgrounds == null)
			{
				ClearSpecificGameObjects();
				SetDefaultSky();
				SetDefaultBackground();
				return;
			}

			// An empty background array still uses the character's sky colours but keeps the
			// default background.
			if (character.growOpBackgrounds.Length == 0)
			{
				ClearSpecificGameObjects();
				SetGrowOpSky(character);
				SetDefaultBackground();
				return;
			}

			SetGrowOpSky(character);
			// Only the first texture is used; if it is null the current background stays as it
			// was, while the sky and extra parts still change.
			SetAlternativeBackground(character.growOpBackgrounds[0]);
			SetSpecificGrowOpParts(character);
		}

		private void SetDefaultBackground()
		{
			if (_defaultMultipartsBg != null)
			{
				_defaultMultipartsBg.SetActive(true);
			}

			if (_alternativeBg != null)
			{
				_alternativeBg.gameObject.SetActive(false);
			}
		}

		private void SetAlternativeBackground(Texture altBackground)
		{
			if (altBackground == null)
			{
				return;
			}

			if (_defaultMultipartsBg != null)
			{
				_defaultMultipartsBg.SetActive(false);
			}

			if (_alternativeBg != null)
			{
				_alternativeBg.texture = altBackground;
				_alternativeBg.gameObject.SetActive(true);
			}
		}

		private void SetSpecificGrowOpParts(CharacterData character)
		{
			// Previous parts are destroyed first so that repeated refreshes do not stack
			// duplicates.
			ClearSpecificGameObjects();

			if (character == null)
			{
				return;
			}

			if (character.growOpSpecificPlantsScreenParts == null)
			{
				return;
			}

			foreach (var part in character.growOpSpecificPlantsScreenParts)
			{
				var newPart = UnityEngine.Object.Instantiate(part, Vector3.zero, Quaternion.identity);

				if (newPart != null)
				{
					// SetParent keeps the world position, so each part stays at the world origin
					// where it was created, and its scale is reset to one under this view.
					newPart.transform.SetParent(gameObject.transform);
					newPart.transform.localScale = Vector3.one;
					_currentSpecificGameObjects.Add(newPart);
				}
			}
		}

		private void ClearSpecificGameObjects()
		{
			foreach (var part in _currentSpecificGameObjects)
			{
				Destroy(part);
			}

			_currentSpecificGameObjects.Clear();
		}
	}
}
