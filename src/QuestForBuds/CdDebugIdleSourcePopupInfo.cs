/*
 * Declares an empty dialog type whose behaviour comes entirely from DialogBase.
 */
using ElriNix;
using SoltaVex.Services.Time;
using UnityEngine;
using UnityEngine.UI;


#pragma warning disable 0649     //Never assigned to, and will alway have it's default value

namespace QuestForBuds
{
    public class CdDebugIdleSourcePopupInfo : DialogBase
    {
        
    }
}
