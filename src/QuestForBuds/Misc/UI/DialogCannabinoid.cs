using SoltaVex.GameDirector;
using QuestForBuds.Cannabinoid;
using TMPro;
using UnityEngine;

namespace QuestForBuds.Misc.UI
{
}
