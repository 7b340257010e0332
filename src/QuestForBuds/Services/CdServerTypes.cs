using SoltaVex.ThirdParty.LitJson;
using SoltaVex.ThirdParty.uPromise;
using UnityEngine;

namespace QuestForBuds.Services
{
}
