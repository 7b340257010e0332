using SRF;
using SRF.UI;
using UnityEngine;
using UnityEngine.UI;
using SRF.UI.Layout;
using SRF.Service;
using SRDebugger.Services;
using SRF.Components;

namespace SRDebugger.UI.Windows
{
}
