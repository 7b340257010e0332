/*
 * Shows the sprite for the current progress; progress 1.0 would give index Length, so it is
 * clamped to the last sprite.
 */
using UnityEngine;

namespace ElriNix
{
	public class EtSpriteAnimationTween : EtTweenBase
	{
		[SerializeField]
		private SpriteRenderer _spriteRenderer;
		[SerializeField]
		private Sprite[] _stages;

		public override void UpdateAnimation( float pProgression )
		{
			int numStages = _stages.Length;
			int index = Mathf.Min( numStages-1, (int)(pProgression * numStages ));

			_spriteRenderer.sprite = _stages[index];
		}
	}
}
