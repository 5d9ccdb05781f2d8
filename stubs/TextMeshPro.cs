// Stand-in for TextMeshPro (TMPro): only the members that src/ and the example call. Nothing is
// drawn; the preferred size is measured from the text by a plain per-character rule.
using System;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset { }

    public enum FontStyles { Normal, Bold }

    public enum TextWrappingModes { NoWrap, Normal }

    public enum TextOverflowModes { Overflow, Ellipsis }

    public enum TextAlignmentOptions { TopLeft, Top }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public Color color;
        public bool raycastTarget = true;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public TextAlignmentOptions alignment;
        public float lineSpacing;
        public string text = "";

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public void ForceMeshUpdate() { }

        /// <summary>The longest line, each character half the font size wide.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in text.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        /// <summary>Each line 1.2 font sizes high.</summary>
        public float preferredHeight { get { return text.Split('\n').Length * fontSize * 1.2f; } }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
