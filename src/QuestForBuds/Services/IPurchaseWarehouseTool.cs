using SoltaVex.ThirdParty.uPromise;
using UnityEngine;
using SoltaVex.ThirdParty.LitJson;

namespace QuestForBuds.Services
{
}
