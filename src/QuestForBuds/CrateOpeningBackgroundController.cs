/*
 * Drives the crate-opening background from the revealed reward and swaps cloud sprites between
 * paired variants. Refresh always hides the grass and, only for card rewards, fires an Epic,
 * Legendary or Normal trigger on the background Animator; other rewards leave the current
 * animation as is. HandleRewardGoingToTarget returns to Normal, and the two cloud methods look
 * each cloud's current sprite up in the pair table to swap it one way or the other.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
	public class CrateOpeningBackgroundController : MonoBehaviour
	{
		#region Serialized References

		// ==================== References ====================

		[Header("References")]
		[SerializeField]
		protected Animator _backgroundAnimator = null;

		[SerializeField]
		protected GameObject _grassBackground = null;

		[SerializeField]
		protected Image[] _clouds = null;

		#endregion

		//---------------------------------------------------------------

		#region Protected Fields

		/// <summary>
		/// Stores some cloud sprites and their respective variation.
		/// </summary>
		[SerializeField]
		protected SwapableSprite[] _cloudSprites = null;

		#endregion

		//---------------------------------------------------------------

		#region Public Methods

		public void Refresh( bool isAscension, BaseItem reward = null )
		{
			// Always hide it.
			_grassBackground.SetActive(false);

			// Null and non-card rewards fire no trigger, and every rarity other than Epic and
			// Legendary, Rare included, uses "Normal".
			if (reward != null && reward as CardItem != null)
			{
				CardItem cardItem = reward as CardItem;
				if (cardItem.Card.Rarety == Rarety.Epic)
				{
					_backgroundAnimator.SetTrigger("Epic");
				}
				else if (cardItem.Card.Rarety == Rarety.Legendary)
				{
					_backgroundAnimator.SetTrigger("Legendary");
				}
				else
				{
					_backgroundAnimator.SetTrigger("Normal");
				}
			}
		}

		public void HandleRewardGoingToTarget()
		{
			_backgroundAnimator.SetTrigger("Normal");
		}

		/// <summary>
		/// Each cloud whose sprite is a pair's otherSprite is switched to that pair's
		/// defaultSprite; clouds matching no pair keep their sprite.
		/// </summary>
		public void SetCloudsNormal()
		{
			for(int i = 0; i < _clouds.Length; ++i)
			{
				for(int j = 0; j < _cloudSprites.Length; ++j )
				{
					if (_cloudSprites[j].otherSprite == _clouds[i].sprite)
					{
						_clouds[i].sprite = _cloudSprites[j].defaultSprite;
					}
					else
					{
						// No variation for that cloud / sprite. Keeping it as-is.
					}
				}
			}
		}

		/// <summary>
		/// The reverse of SetCloudsNormal, switching each defaultSprite match to its otherSprite.
		/// </summary>
		public void SetCloudsLegendary()
		{
			for (int i = 0; i < _clouds.Length; ++i)
			{
				for (int j = 0; j < _cloudSprites.Length; ++j)
				{
					if (_cloudSprites[j].defaultSprite == _clouds[i].sprite)
					{
						_clouds[i].sprite = _cloudSprites[j].otherSprite;
					}
					else
					{
						// No variation for that cloud / sprite. Keeping it as-is.
					}
				}
			}
		}

		#endregion

		//---------------------------------------------------------------

		#region Protected Classes

		[System.Serializable]
		protected class SwapableSprite
		{
			/// <summary>
			/// Compared by reference against the Image's current sprite, so it must be the same
			/// Sprite asset the cloud Image uses.
			/// </summary>
			public Sprite defaultSprite;
			public Sprite otherSprite;
		}

		#endregion
	}
}
