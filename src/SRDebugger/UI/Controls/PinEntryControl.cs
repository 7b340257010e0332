/*
 * Declares the callback returning a PIN control's entered numbers and a cancel flag.
 */
using System.Collections.Generic;
using SRDebugger.Internal;
using SRF;
using SRF.UI.Layout;
using UnityEngine;
using UnityEngine.UI;

namespace SRDebugger.UI.Controls
{
    public delegate void PinEntryControlCallback(IList<int> result, bool didCancel);
}
