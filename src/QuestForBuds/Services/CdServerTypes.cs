using BillingPlugin;
using SoltaVex.LanguageUtilities;
using SoltaVex.ThirdParty.LitJson;
using SoltaVex.ThirdParty.uPromise;
using QuestForBuds.Services.Teasers;
using UnityEngine;

namespace QuestForBuds.Services
{
}
