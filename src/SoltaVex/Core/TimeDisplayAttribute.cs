using UnityEngine;

namespace SoltaVex.Core {
    /// <summary>
    /// This attribute is used on read-only Time fields, adding a better more precise representation of time in the inspector
    /// </summary>
    public class TimeDisplayAttribute : PropertyAttribute {

        /// <summary>
        /// Null means the inspector keeps the field's own name.
        /// </summary>
        public string overrideLabel { get; private set; }

        /// <summary>
        /// This attribute is used on read-only Time fields, adding a better more precise representation of time in the inspector
        /// </summary>
        /// <param name="overrideLabel">Overrides the name of the inspector field if included</param>
        public TimeDisplayAttribute(string overrideLabel = null) {
            this.overrideLabel = overrideLabel;
        }
    }
}
