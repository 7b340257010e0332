/*
 * Base for tweens that turn a progress value into a visual state. Subclasses overriding Awake must
 * call it so _animationCoroutine exists.
 */
using UnityEngine;

namespace ElriNix
{
	public abstract class EtTweenBase : MonoBehaviour
	{
		[SerializeField]
		protected float _duration;

		protected EtCoroutine _animationCoroutine;

		protected virtual void Awake()
		{
			_animationCoroutine = new EtCoroutine( this );
		}

		public abstract void UpdateAnimation( float pProgression );
	}
}
