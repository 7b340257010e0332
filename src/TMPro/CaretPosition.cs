/*
 * Caret side: None is 0 and so the default, then Left and Right.
 */
using UnityEngine;

namespace TMPro
{
    public enum CaretPosition { None, Left, Right }
}
