/*
 * Scales the EventSystem drag threshold with screen DPI on Awake: at 200 DPI with the 100 DPI, 8
 * pixel reference, the threshold rounds to 16 pixels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AdaptiveEventSystemDragThreshold : MonoBehaviour
{
    [SerializeField] private EventSystem _eventSystem;
    [SerializeField] private int _referenceDPI = 100;
    [SerializeField] private float _referencePixelDrag = 8;

    private void Awake()
    {
        UpdatePixelDrag(Screen.dpi);
    }

    public void UpdatePixelDrag(float screenDpi)
    {
        _eventSystem.pixelDragThreshold = Mathf.RoundToInt(((screenDpi / _referenceDPI) * _referencePixelDrag));
    }
}
