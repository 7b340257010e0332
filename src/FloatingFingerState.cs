/// <summary>
/// The gestures the tutorial's floating finger can show.
/// </summary>
public enum FloatingFingerState
{
    NormalTap,
    FastTap,
    Swipe,
    Indicate
}
