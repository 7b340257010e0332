/*
 * Internal tween contract: apply a float percentage, report duration and time-scale handling, and
 * check the target.
 */
using UnityEngine;

namespace TMPro
{
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }

        float duration { get; }

        bool ValidTarget();
    }
}
