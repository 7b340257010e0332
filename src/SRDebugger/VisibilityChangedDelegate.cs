namespace SRDebugger
{
    /// <summary>
    /// Delegate type for visibility changed events.
    /// </summary>
    /// <param name="isVisible">Is visible.</param>
    public delegate void VisibilityChangedDelegate(bool isVisible);
}
