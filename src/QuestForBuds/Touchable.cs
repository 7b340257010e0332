/*
 * Receives Unity EventSystem pointer callbacks, keeps an isTouching flag and forwards each event
 * to an optional delegate. Down and enter set the flag, while up and exit clear it, so pressing
 * and then leaving the object reads as not touching. The flag is updated before the delegate runs,
 * so listeners see the new value.
 */
using UnityEngine;

using UnityEngine.EventSystems;

namespace QuestForBuds
{
	public class Touchable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public bool isTouching { get; private set; }

        // Delegates...
        public delegate void DragEvent(PointerEventData pointerData);

        /// <summary>
        /// Public delegate fields: assigning one replaces earlier listeners, and a null field
        /// simply skips notification.
        /// </summary>
        public DragEvent OnTouchDown;
		public DragEvent OnTouchUp;
		public DragEvent OnTouchEnter;
		public DragEvent OnTouchExit;

		public void Initialize()
		{
			this.isTouching = false;
		}

        public void OnPointerDown(PointerEventData data) {
            isTouching = true;
            if (OnTouchDown != null)
                OnTouchDown(data);
        }

        public void OnPointerUp(PointerEventData data) {
            isTouching = false;
            if (OnTouchUp != null)
                OnTouchUp(data);
        }

        public void OnPointerEnter(PointerEventData data) {
            isTouching = true;
            if (OnTouchEnter != null)
                OnTouchEnter(data);
        }

        public void OnPointerExit(PointerEventData data) {
            isTouching = false;
            if (OnTouchExit != null)
                OnTouchExit(data);
        }
    }
}
