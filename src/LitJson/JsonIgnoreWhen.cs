using System;

namespace LitJson {
    /// <summary>
    /// Flags enum, so Serializing | Deserializing gives 3; distinct from the SoltaVex copy.
    /// </summary>
    [Flags]
    public enum JsonIgnoreWhen {
        Never = 0,
        Serializing = 1,
        Deserializing = 2
    }
}
