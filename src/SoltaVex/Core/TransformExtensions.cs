/*
 * Splits a 4x4 matrix into translation, rotation and scale, and converts between a Transform's
 * local values and a TRS matrix. It also searches a hierarchy depth-first for a child by name.
 * Translation comes from the last column and rotation from the third and second columns, taken as
 * forward and up. Scale comes from the lengths of the first three columns. SetTransformFromMatrix
 * therefore reverses GetMatrix for matrices built from position, rotation and positive scale.
 */
using UnityEngine;
 
namespace SoltaVex.Core {
    public static class TransformExtensions {
        public static Vector3 GetTranslation(this Matrix4x4 matrix) {
            Vector3 localPosition;
            localPosition.x = matrix.m03;
            localPosition.y = matrix.m13;
            localPosition.z = matrix.m23;
            return localPosition;
        }

        public static Quaternion GetRotation(this Matrix4x4 matrix) {
            Vector3 forward;
            forward.x = matrix.m02;
            forward.y = matrix.m12;
            forward.z = matrix.m22;
            
            Vector3 up;
            up.x = matrix.m01;
            up.y = matrix.m11;
            up.z = matrix.m21;
            
            // LookRotation accepts unnormalized axes, so a scaled matrix still yields the unscaled
            // rotation.
            return Quaternion.LookRotation(forward, up);
        }

        public static Vector3 GetScale(this Matrix4x4 matrix) {
            Vector3 localScale;
            // The fourth row is zero in a TRS matrix, so each scale is the length of its column.
            // Example: scale (2,1,1) with no rotation gives a first column of (2,0,0,0), length 2.
            localScale.x = new Vector4(matrix.m00, matrix.m10, matrix.m20, matrix.m30).magnitude;
            localScale.y = new Vector4(matrix.m01, matrix.m11, matrix.m21, matrix.m31).magnitude;
            localScale.z = new Vector4(matrix.m02, matrix.m12, matrix.m22, matrix.m32).magnitude;
            return localScale;
        }

        public static void Decompose(this Matrix4x4 matrix, out Vector3 localPosition, out Quaternion localRotation, out Vector3 localScale) {
            localPosition = matrix.GetTranslation();
            localRotation = matrix.GetRotation();
            localScale = matrix.GetScale();
        }

        public static Matrix4x4 GetMatrix(this Transform transform) {
            return Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
        }

        public static void SetTransformFromMatrix(this Transform transform, Matrix4x4 matrix) {
            transform.localPosition = matrix.GetTranslation();
            transform.localRotation = matrix.GetRotation();
            transform.localScale = matrix.GetScale();
        }
        
        /// <summary>
        /// At each level a direct Find is tried first, then each child is searched depth-first in
        /// order. The first match wins; null means no match anywhere.
        /// </summary>
        public static Transform FindDeepChild(this Transform parent, string name)
        {
            Transform result = parent.Find(name);
            if (result != null)
                return result;
            foreach (Transform child in parent)
            {
                result = child.FindDeepChild(name);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
