/*
 * Pending is 0, so a default DeferredState reads as Pending; Resolved and Rejected follow.
 */
using System;
using Object = UnityEngine.Object;
using SoltaVex.ThirdParty.LitJson;

namespace SoltaVex.ThirdParty.uPromise
{
    public enum DeferredState
    {
        Pending,
        Resolved,
        Rejected
    }
}
