using UnityEngine;

/// <summary>
/// An object that makes its own stand-in when DimScreen lifts it above the dimmer, instead of a
/// plain Instantiate copy.
/// </summary>
public interface IDuplicatable
{
    /// <summary>
    /// A new object that looks like this one; the caller places it in the original's layout spot.
    /// </summary>
    GameObject CreateVisualDuplicate();
}
