// What `show` prints of the engine's own UI components.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Describe
{
    public static string Core(Component c) => c switch
    {
        TMP_InputField input => $"input \"{input.text}\"{(input.interactable ? "" : " (not interactable)")}",
        TMP_Text text => $"text \"{text.text}\"",
        Image image when image.sprite != null => $"sprite {image.sprite.name}",
        _ => null,
    };
}
