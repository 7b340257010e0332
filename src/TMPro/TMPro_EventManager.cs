/*
 * Declares distance-transform event types Processing and Completed, and a text element contract
 * exposing its shared Material, Rebuild for a canvas update stage, and GetInstanceID.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed };

    public interface ITextElement
    {
        Material sharedMaterial { get; }
        
        void Rebuild(UnityEngine.UI.CanvasUpdate update);

        int GetInstanceID();
    }
}
