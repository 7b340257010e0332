/*
 * Relays Unity EventSystem drag and click callbacks to optional delegate fields, so another
 * component can subscribe to them without implementing the handler interfaces itself. It also
 * tracks whether a drag is in progress between the begin and end callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Dragable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    public delegate void PointerEvent(PointerEventData pointerData);

    public PointerEvent OnDragBegin;
    public PointerEvent OnDragMove;
    public PointerEvent OnDragEnd;
    public PointerEvent OnClicked;

    /// <summary>
    /// True from OnBeginDrag until OnEndDrag. DragableCardView reads it on pointer-up to tell a
    /// drag release from a tap.
    /// </summary>
    public bool isDragging { get; private set; }
    
    public void Initialize()
    {
        isDragging = false;
    }

    public void OnBeginDrag(PointerEventData data)
    {
        isDragging = true;

        if (OnDragBegin != null)
        {
            OnDragBegin(data);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (OnDragMove != null)
        {
            OnDragMove(data);
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        isDragging = false;

        if (OnDragEnd != null)
        {
            OnDragEnd(data);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (OnClicked != null)
        {
            OnClicked(data);
        }
    }
}
