/// <summary>
/// How a plot point dialog moves from one shot to the next.
/// </summary>
public enum ShotTransition
{
    Zoom,
    Pan
}
