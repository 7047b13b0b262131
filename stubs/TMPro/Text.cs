// Stand-in for TextMesh Pro's text and input field (TMPro): the text, its font and size, and an input
// field that takes typed characters through onValidateInput and characterLimit.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public string text { get; set; } = "";
        /// Zero means no limit.
        public int characterLimit { get; set; }
        public OnValidateInput onValidateInput { get; set; }

        /// One typed character: the validator may answer '\0' to drop it, and the limit holds.
        internal void Append(char c)
        {
            if (!interactable || !isActiveAndEnabled) return;
            if (characterLimit > 0 && text.Length >= characterLimit) return;
            if (onValidateInput != null) c = onValidateInput(text, text.Length, c);
            if (c == '\0') return;
            text += c;
        }
    }
}
