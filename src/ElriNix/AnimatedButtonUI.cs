/*
 * Swaps an Image's sprite to match a button's visual state. Each public Set method hands the
 * sprite for its state to SetSprite, which assigns it only when it differs from the one already
 * shown. When a state's sprite is unassigned, the default sprite is shown instead if
 * _useDefaultSpriteIfNull is set; otherwise the image keeps its current sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElriNix
{
	[RequireComponent(typeof(Image))]
	[RequireComponent(typeof(Button))]
	[RequireComponent(typeof(Animator))]
	public class AnimatedButtonUI : MonoBehaviour
	{
		[SerializeField]
		protected Image _image;

		[SerializeField]
		protected Sprite _defaultSprite;
		[SerializeField]
		protected Sprite _hoverSprite;
		[SerializeField]
		protected Sprite _pressedSprite;
		[SerializeField]
		protected Sprite _disabledSprite;

		[SerializeField]
		[Tooltip("If true and try to set sprite to null, default sprite will be used instead. If false the image will not be replaced.")]
		protected bool _useDefaultSpriteIfNull = true;
			
		public virtual void SetDefault()
		{
			SetSprite( _defaultSprite );
		}

		public virtual void SetHovered()
		{
			SetSprite( _hoverSprite );
		}

		public virtual void SetPressed()
		{
			SetSprite( _pressedSprite );
		}

		public virtual void SetDisabled()
		{
			SetSprite( _disabledSprite );
		}

		protected virtual void SetSprite( Sprite sprite )
		{
			if ( sprite != null )
			{
				if ( _image.sprite != sprite )
				{
					_image.sprite = sprite;
				}
			}
			else if ( _useDefaultSpriteIfNull && _image.sprite != _defaultSprite )
			{
				_image.sprite = _defaultSprite;
			}
		}
	}
}
