// What `show` prints for audio: each playing source's clip, volume and mixer group; each dialogue
// slot's text and alpha.
using TMPro;
using UnityEngine;

public static partial class Describe
{
    public static string Audio(Component c) => c switch
    {
        AudioSource s when s.isPlaying =>
            $"playing {s.clip.name} volume {s.volume:0.00}{(s.outputAudioMixerGroup ? " -> " + s.outputAudioMixerGroup.name : "")}",
        CanvasGroup g when g.name.Contains("DialogueChild") =>
            $"dialogue \"{g.GetComponentInChildren<TextMeshProUGUI>()?.text}\" alpha {g.alpha:0.00}",
        _ => null,
    };
}
