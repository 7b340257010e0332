/*
 * Turns the sprite-swapping button into a toggle that keeps showing the pressed sprite while
 * toggled on. SetPressed sets _pressing, and the Button's click listener added in Start flips
 * _pressed only while that flag is still set. Any SetHovered, SetDefault or SetDisabled call made
 * before the click clears the flag. Passing null to SetSprite picks the pressed sprite when
 * toggled or pressing, and the default sprite otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElriNix
{
	public class AnimatedToggleUI : AnimatedButtonUI
	{
		[SerializeField]
		[Header("Toggle Settings")]
		protected Button _button;

		private bool _pressed;
		private bool _pressing;

		protected void Start()
		{
			_button.onClick.AddListener( SavePressedState );
		}

		protected void SavePressedState()
		{
			// Without this check, a click that did not first go through SetPressed would still
			// flip the toggle.
			if ( _pressing )
			{
				_pressed = !_pressed;
			}		
		}

		public void Toggle()
		{
			_pressed = !_pressed;
			_pressing = false;
			SetSprite( null );
		}

		public void Untoggle()
		{
			_pressed = false;
			_pressing = false;
			SetSprite( null );
		}

		public override void SetDisabled()
		{
			_pressing = false;
			base.SetDisabled();
		}

		public override void SetHovered()
		{
			_pressing = false;
			base.SetHovered();
		}

		public override void SetDefault()
		{
			_pressing = false;
			SetSprite( null );
		}

		public override void SetPressed()
		{
			_pressing = true;
			base.SetPressed();
		}

		protected override void SetSprite( Sprite sprite )
		{
			if ( sprite != null )
			{
				if ( _image.sprite != sprite )
				{
					_image.sprite = sprite;
				}
			}
			else if ( _useDefaultSpriteIfNull )
			{
				// With _useDefaultSpriteIfNull off, a null request leaves the image as it is, even
				// when the toggle state changed.
				if ( _pressed || _pressing )
				{
					sprite = _pressedSprite;
				}
				else
				{
					sprite = _defaultSprite;
				}

				if ( _image.sprite != sprite )
				{
					_image.sprite = sprite;
				}
			}
		}

	}
}
