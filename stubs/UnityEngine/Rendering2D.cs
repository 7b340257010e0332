// Stand-in for Unity's scene-side rendering and 2D physics components the scripts use: Canvas, CanvasGroup, Camera
// (screen/world conversion as math), Renderer, MeshRenderer, SpriteRenderer, TextMesh, Collider2D, BoxCollider2D,
// Rigidbody2D, and the helpers LayerMask, RectTransformUtility. They hold their values; nothing is drawn
// and no physics step runs.
using UnityStandIn;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Component
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;
        public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;

        /// <summary>The first enabled camera tagged MainCamera, else any enabled camera; with none in the scene a
        /// "Main Camera" (orthographic, at z = -10, as a 2D scene has it) is created on first use.</summary>
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (any == null) any = c;
                }
                if (any != null) return any;
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                go.transform.position = new Vector3(0f, 0f, -10f);
                var cam = go.AddComponent<Camera>();
                cam.orthographic = true;
                return cam;
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // Half the view's height at the given distance in front of the camera.
        float HalfHeight(float distance) { return m_Orthographic ? m_OrthographicSize : Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * distance; }

        /// <summary>Screen pixels (z = distance in front of the camera) to world space.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * h * aspect, (position.y / pixelHeight * 2f - 1f) * h, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>World space to screen pixels, z being the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            return new Vector3((local.x / (h * aspect) + 1f) * 0.5f * pixelWidth, (local.y / h + 1f) * 0.5f * pixelHeight, local.z);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length > 0) m_Materials[0] = value; else m_Materials = new[] { value }; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value ?? new Material[0]; } }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize;
        [SerializeField] TextAnchor m_Anchor;
        [SerializeField] Color m_Color = Color.white;
        public string text { get { return m_Text; } set { m_Text = value; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] Vector2 m_Velocity;
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        /// <summary>The velocity change the force gives (an impulse at once, a force over one physics step); no step moves the body.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            m_Velocity += force * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime) / m_Mass;
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>The built-in layers by name; -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName)
        {
            int i = System.Array.IndexOf(s_builtin, layerName);
            return string.IsNullOrEmpty(layerName) ? -1 : i;
        }
    }

    public sealed class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) world space is screen space.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

}
