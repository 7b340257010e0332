// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro) and TextAlignmentOptions.
// They hold their text, colour, size and alignment; no glyph is laid out. The TMPro names that src/TMPro declares
// are not repeated here.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        static Material s_DefaultFontMaterial;
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected Material m_sharedMaterial;

        public string text { get { return m_text; } set { m_text = value; } }
        public void SetText(string text) { m_text = text; }
        public void SetText(System.Text.StringBuilder text) { m_text = text.ToString(); }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        /// <summary>The font asset's material, one shared by every text without a material of its own.</summary>
        public Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : s_DefaultFontMaterial ?? (s_DefaultFontMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"))); }
            set { m_sharedMaterial = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text { }
}
