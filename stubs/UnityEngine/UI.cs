// Stand-in for the engine's UI (UnityEngine.UI and CanvasGroup): graphics, Image with its sprite,
// Selectable with interactable and its colours, Toggle.
using System;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour { }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white };
    }

    public class Toggle : Selectable { }
}
