#region Header
/**
 * JsonIgnoreAttribute.cs
 */
#endregion

using System;

namespace SoltaVex.ThirdParty.LitJson {
    /// <summary>
    /// Flags lets values combine bitwise: Serializing | Deserializing is 3, and Never (0) sets no
    /// bit.
    /// </summary>
    [Flags]
    public enum JsonIgnoreWhen {
        Never = 0,
        Serializing = 1,
        Deserializing = 2
    }
}
