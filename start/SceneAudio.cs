// The audio parts of the scenes: the music bootstraps, director and audio manager that every scene
// holds; the dialogue triggers and the dialogue panel in the level.
using System;
using System.Collections.Generic;
using Jam;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;

public static partial class Scenes
{
    /// <summary>Every scene: the audio manager and its mixer, the music player bootstrap with its
    /// prefab and the director bootstrap with its prefab, the director with the six tracks.
    /// Persistent ones from an earlier scene stay, and these copies remove themselves.</summary>
    public static void Audio()
    {
        var mixer = Manager();
        var prefab = Host.Prefab("MusicPlayer");
        Host.Set(prefab.AddComponent<MusicPlayer>(), "_musicGroup", mixer.FindMatchingGroups("Music")[0]);
        Host.Set(Make("MusicBootstrap").AddComponent<MusicBootstrap>(), "_prefab", prefab.GetComponent<MusicPlayer>());

        var director = Host.Prefab("MusicDirector").AddComponent<MusicDirector>();
        foreach (MusicState state in Enum.GetValues(typeof(MusicState)))
        {
            var track = ScriptableObject.CreateInstance<MusicTrack>();
            track.name = state.ToString();
            track.track = Clip(track.name, 120f);
            Host.Set(director, char.ToLower(track.name[0]) + track.name.Substring(1), track);
        }
        Host.Set(Make("MusicDirectorBootstrap").AddComponent<MusicDirectorBootstrap>(), "_prefab", director);
    }

    /// <summary>Level: the dialogue panel with three slots, triggers on the dog's way (it walks 2 m/s
    /// up +z from the origin): at z = 2 one whose clip has a line, at z = 3.5 one whose clip has none.</summary>
    public static void LevelAudio()
    {
        var panel = Make("DialoguePanel");
        for (int i = 0; i < 3; i++)
        {
            var slot = Make("DialogueChild" + i, panel.transform);
            slot.AddComponent<RectTransform>().anchoredPosition = new Vector2(0f, 60f * i);
            slot.AddComponent<CanvasGroup>();
            Make("Text", slot.transform).AddComponent<TextMeshProUGUI>();
        }
        var line = DialogueTrigger("DialogueTrigger", 2f);
        DialogueTrigger("RustleTrigger", 3.5f);

        var manager = Make("DialogueUIManager").AddComponent<DialogueUIManager>();
        Host.Set(manager, "dialoguePanelParent", panel.transform);
        Host.Set(manager, "dialogueMappings", new List<DialogueMapping>
        {
            new DialogueMapping { audioClip = line, localizationKey = "dialogue_biscuits" }
        });
    }

    /// <summary>The audio manager with its mixer's Master, Music and SFX groups.</summary>
    static AudioMixer Manager()
    {
        var mixer = new AudioMixer("Mixer", "Music", "SFX");
        Host.Set(Make("AudioManager").AddComponent<AudioManager>(), "mixer", mixer);
        return mixer;
    }

    /// <summary>A blank clip of that length.</summary>
    public static AudioClip Clip(string name, float seconds) =>
        AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>A sound event named after its blank clip of that length.</summary>
    static SfxEvent Sfx(string name, float seconds)
    {
        var sfx = ScriptableObject.CreateInstance<SfxEvent>();
        sfx.name = name;
        sfx.clip = Clip(name, seconds);
        return sfx;
    }

    /// <summary>A trigger box across the path that plays a clip named after it; returns the clip.</summary>
    static AudioClip DialogueTrigger(string name, float z)
    {
        var go = Make(name, null, new Vector3(0f, 1f, z));
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(6f, 2f, 1f);
        var sfx = Sfx(name, 2f);
        Host.Set(go.AddComponent<AudioOnCollider>(), "sfx", sfx);
        return sfx.clip;
    }
}
