/*
 * PropertyAttribute carrying three display flags, each false by default; the setters are private,
 * so only the constructor can set them.
 */
using UnityEngine;

namespace SoltaVex.Core {
    public class ScriptableObjectInspectorAttribute : PropertyAttribute {

        public bool ShowInitializationButton { get; private set; }
        public bool ShowClearButton { get; private set; }
        public bool ShowName { get; private set; }

        public ScriptableObjectInspectorAttribute(bool showInitializationButton = false, bool showClearButton = false, bool showName = false) {
            ShowInitializationButton = showInitializationButton; ShowClearButton = showClearButton; ShowName = showName;
        }
    }
}
