/// <summary>
/// The screens ScreenManager switches between; None is no screen.
/// </summary>
public enum ScreenID
{
    None,
    Store,
    Strains,
    Plants,
    Hydros,
    Cars,
    OpenCrate,
    Quest,
    Settings,
    Trimmers
}
