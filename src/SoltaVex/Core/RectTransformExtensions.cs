using UnityEngine;

namespace SoltaVex.Core {
    public static class RectTransformExtensions {
    /// <summary>
    /// The rect starts at corner 1 (top left) and spans to corner 3 (bottom right), so in world
    /// space its height is negative.
    /// </summary>
    public static Rect GetWorldRect(this RectTransform rectTransform) {
        // Get world corners
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        
        // Create rect in world space from the top left corner, spanning to the bottom right corner
        return new Rect(corners[1], corners[3] - corners[1]);
    }

    /// <summary>
    /// Returns a rect in top-left-origin screen coordinates; cam may be null for overlay canvases,
    /// as RectTransformUtility allows.
    /// </summary>
    public static Rect GetScreenRect(this RectTransform rectTransform, Camera cam) {
        // Get world corners
        Vector3[] corners = new Vector3[4];
        Vector3[] screenPoints = new Vector3[2];
        rectTransform.GetWorldCorners(corners);
        
        // Convert world screen space points to screen space
        screenPoints[0] = RectTransformUtility.WorldToScreenPoint(cam, corners[1]);
        screenPoints[1] = RectTransformUtility.WorldToScreenPoint(cam, corners[3]);

        // Flip y axis since unity UI, y = 0 is at bottom. Match to Screen rect convention.
        screenPoints[0].y = Screen.height - screenPoints[0].y;
        screenPoints[1].y = Screen.height - screenPoints[1].y;
       
        // Create the rect from top left, width and height
        return new Rect(screenPoints[0], screenPoints[1] - screenPoints[0]);
    }

    /// <summary>
    /// Scales and shifts in the source's local space so the source's world rect lands on the
    /// target's world rect. With maintainAspectRatio both axes get one factor, which is the
    /// target/source width ratio when the source is relatively wider, else the height ratio.
    /// </summary>
    public static Matrix4x4 GetRectTransformFitMatrix(this RectTransform source, RectTransform target, bool maintainAspectRatio = false) {               
        Rect rect1 = source.GetWorldRect();
        Rect rect2 = target.GetWorldRect();      
        Vector2 scaleFactor;
        
        if(maintainAspectRatio) {
            // A ratio of 1 or more means the source is at least as wide relative to the target, so
            // width limits the fit. For example, a 4:1 source into a 2:1 target gives 2, so width
            // scaling is used.
            bool scalingWidthPriority = (rect1.GetAspectRatio() / rect2.GetAspectRatio()) >= 1f;
            if(scalingWidthPriority) {
                scaleFactor = new Vector2(rect2.width / rect1.width, rect2.width / rect1.width);
            }
            else {
                scaleFactor = new Vector2(rect2.height / rect1.height, rect2.height / rect1.height);
            }
        }
        else {
            scaleFactor = new Vector2(rect2.width / rect1.width, rect2.height / rect1.height);
        }
        
        // Both centers are mapped through the source's worldToLocalMatrix, so the translation is
        // in the source's local units, and z is dropped by the Vector2 conversion.
        Vector2 translateFactor = (source.worldToLocalMatrix.MultiplyPoint3x4(rect2.center) - source.worldToLocalMatrix.MultiplyPoint3x4(rect1.center));
        return Matrix4x4.TRS(translateFactor.ToVector3(), Quaternion.identity, scaleFactor.ToVector3(1f));
    }
}

public static class RuntimeAnimatorExtensions
{
    /// <summary>
    /// Returns 0 when the animator or its controller is missing or no clip matches; the first clip
    /// with that exact name wins.
    /// </summary>
    public static float GetClipLength(this Animator animator, string clipName) {
        if (animator == null || animator.runtimeAnimatorController == null) {
            return 0f;
        }
        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in clips) {
            if (clip.name == clipName) {
                return clip.length;
            }
        }
        return 0f;
    }
}
}
