/*
 * Turns one-shot events, coroutines and animation playback into Promise objects. Each helper
 * creates a Deferred, arranges for it to settle when the underlying work ends, and returns a
 * Promise wrapping it. The Then overloads and DelayFrame start their coroutine only after the
 * earlier promise resolves. Coroutines run either on the shared GlobalMonoBehaviour instance or on
 * a caller-given GameObject through CoroutineWrapperBehaviour. In the second case, whether it
 * rejects or resolves when that object goes away is set by rejectOnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SoltaVex.Core;
using UnityEngine;

namespace SoltaVex.ThirdParty.uPromise
{
	public static class PromiseExtensions
	{
		public static Promise FromEvent<TDelegate>(Func<Action, TDelegate> conversion, Action<TDelegate> addEventListener, Action<TDelegate> removeEventListener)
		{
			var deferred = new Deferred();

			// The variable is declared before it is assigned so that the lambda can capture it and
			// later unsubscribe the very delegate that was added.
			TDelegate listener = default(TDelegate);

			listener = conversion (() =>
			{
				deferred.Resolve();
				// The listener removes itself after the first firing, so the promise settles once
				// and later events are ignored.
				removeEventListener(listener);
			});
			addEventListener(listener);

			return new Promise(deferred);
		}

        public static Promise Then(this Promise promise, IEnumerator coroutine)
        {
            // The lambda delays starting the coroutine until the earlier promise resolves, and it
            // ignores that promise's value.
            return promise.Then(x => WaitForCoroutine(coroutine));
        }

        public static Promise Then(this Promise promise, IEnumerator coroutine, UnityEngine.GameObject owner, bool rejectOnDestroy = true)
        {
            return promise.Then(x => WaitForCoroutine(coroutine, owner, rejectOnDestroy));
        }

        /// <summary>
        /// Use this if you want to guarantee that the promise will not resolve until over all the Unity MonoBehaviours get a chance to Update()
        /// </summary>
        public static Promise DelayFrame(this Promise promise) {
            return promise.Then(DelayFrameCoroutine());
        }

        private static IEnumerator DelayFrameCoroutine() {
            yield return new UnityEngine.WaitForEndOfFrame();
        }

        public static Promise WaitForCoroutine(IEnumerator coroutine)
        {
            Deferred deferred = new Deferred();
            var mono = GlobalMonoBehaviour.Instance;

            mono.StartCoroutine(WaitForCoroutineWrapper(coroutine, deferred, mono));

            return new Promise(deferred);
        }

        static IEnumerator  WaitForCoroutineWrapper(IEnumerator coroutine, Deferred deferred, MonoBehaviour owner)
        {
            // Yielding the started Coroutine suspends this wrapper until the inner coroutine
            // finishes. Only then is the deferred resolved.
            yield return owner.StartCoroutine(coroutine);
            deferred.Resolve();
        }

        public static Promise WaitForCoroutine(IEnumerator coroutine, GameObject owner, bool rejectOnDestroy=true) {
            Deferred deferred = new Deferred();

            // Normal completion resolves the deferred. The second callback either rejects or
            // resolves, depending on rejectOnDestroy.
            CoroutineWrapperBehaviour.CreateOn(owner, coroutine, deferred.Resolve, () => {
                if (rejectOnDestroy) {
                    deferred.Reject();
                }
                else {
                    deferred.Resolve();
                }
            });

            return new Promise(deferred);
        }

        public static Promise PlayAnimationClipPromise(this Animation animation, AnimationClip animationClip)
        {
            // Passing false means that destroying the animated object resolves the promise rather
            // than rejecting it.
            return WaitForCoroutine(PlayAnimationClipCoroutine(animation, animationClip), animation.gameObject, false);
        }

        private static IEnumerator PlayAnimationClipCoroutine(Animation animation, AnimationClip animationClip) {
            animation.Play(animationClip.name);
            // Completion is judged by the clip's length in scaled time, not by polling whether the
            // animation is still playing.
            yield return new WaitForSeconds(animationClip.length);
        }
    }
}
