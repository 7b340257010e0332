/*
 * Turns a screen position into a world point at a depth of minus the camera's z, so a camera at z
 * = -10 uses depth 10.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElriNix
{
    public static class EtCameraExtension
    {
        public static Vector3 ScreenToWorldPosition(this Camera tpCamera, Vector2 pScreenPosition)
        {
            Vector3 position = pScreenPosition;
            position.z = -tpCamera.transform.position.z;
            return tpCamera.ScreenToWorldPoint(position);
        }
    }
}
