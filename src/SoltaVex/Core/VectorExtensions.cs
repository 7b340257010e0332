/*
 * Lifts a 2D vector into 3D, with z supplied as depth.
 */
using UnityEngine;

namespace SoltaVex.Core {
    public static class VectorExtensions {
        public static Vector3 ToVector3(this Vector2 vector, float z = 0f) {
            return new Vector3(vector.x, vector.y, z);
        }
    }
}
