using UnityEngine;

namespace ElriNix
{
    /// <summary>
    /// Base class for two-finger pinch detection. Subclasses override BeginPinch, Pinch and
    /// EndPinch, and must call the base methods to keep _isZooming correct.
    /// </summary>
    public class EtPinchInput : MonoBehaviour
    {
        #region Protected Member Variables

        protected bool _isZooming = false;

        #endregion

        #region MonoBehaviour Methods

        private void Update()
        {
            if (Input.touchCount == 2)
            {
                if (!_isZooming)
                {
                    BeginPinch();
                }

                // Store both touches.
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                // Find the position in the previous frame of each touch.
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                // Find the magnitude of the vector (the distance) between the touches in each frame.
                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // Find the difference in the distances between each frame.
                float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                // pDelta is positive when the fingers move closer and negative when they spread.
                // If the distance goes from 200 to 180 pixels, pDelta is 20.
                Pinch(deltaMagnitudeDiff);
            }
            else if (_isZooming && Input.touchCount == 0)
            {
                EndPinch();
            }
        }

        #endregion

        #region Protected Methods

        protected virtual void BeginPinch()
        {
            _isZooming = true;
        }

        protected virtual void Pinch(float pDelta)
        {
            // Base implementation intentionally left blank.
        }

        protected virtual void EndPinch()
        {
            _isZooming = false;
        }

        #endregion
    }
}
