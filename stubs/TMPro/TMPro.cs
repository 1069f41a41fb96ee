// Stand-in for TextMesh Pro (TMPro): text components that hold their values, written from the game's calls. Nothing is laid out or drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public bool enableCulling { get; set; }
        // No text layout is done: a rough size from the character count and the font size.
        public virtual float preferredHeight => m_text.Length == 0 ? 0 : m_text.Split('\n').Length * fontSize;
        public void ForceMeshUpdate() { }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TextMeshPro : TMP_Text { }
}
