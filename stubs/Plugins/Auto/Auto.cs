// Stand-in for the third-party coroutine tween utility (the global Auto and EaseType): each call is a coroutine
// that moves a transform's value from where it is to the target over the duration, on the scaled clock, shaped by
// the ease, and ends with the target value set. Called members only.
using System.Collections;
using UnityEngine;

public enum EaseType
{
    BackIn
}

public static class Auto
{
    public static IEnumerator ScaleTo(Transform transform, Vector3 target, float duration, EaseType ease)
    {
        Vector3 start = transform.localScale;
        return Run(duration, ease, t => transform.localScale = Vector3.LerpUnclamped(start, target, t));
    }

    public static IEnumerator MovePositionTo(Transform transform, Vector3 target, float duration, EaseType ease)
    {
        Vector3 start = transform.position;
        return Run(duration, ease, t => transform.position = Vector3.LerpUnclamped(start, target, t));
    }

    static IEnumerator Run(float duration, EaseType ease, System.Action<float> apply)
    {
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            apply(Ease(ease, elapsed / duration));
            yield return null;
        }
        apply(1f);
    }

    static float Ease(EaseType ease, float t)
    {
        // BackIn: pulls back a little before it goes (the usual overshoot constant).
        const float s = 1.70158f;
        return t * t * ((s + 1f) * t - s);
    }
}
