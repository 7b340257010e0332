using TMPro;
using UnityEngine;

namespace QuestForBuds.Misc.UI
{
}
