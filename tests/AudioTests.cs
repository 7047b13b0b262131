// Music by scene, sound effects and the dialogue lines, through the MainMenu, Level and GameOver scenes.
using System.Collections.Generic;
using System.Linq;
using Jam;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Uses the same Engine collection as the base class, because the tests share one static Host world
/// and its singletons and so must run one after another.
/// </summary>
[Collection("Engine")]
public class AudioTests : EngineTest
{
    /// <summary>
    /// Every AudioSource on the persistent music player's object; during a crossfade two of them
    /// play at once, the old track fading out and the new one fading in.
    /// </summary>
    static AudioSource[] Music => MusicPlayer.Instance.GetComponents<AudioSource>();

    /// <summary>
    /// Single throws unless exactly one playing source has that clip, so a bare call such as the
    /// GameOverMenu one is itself an assertion; isPlaying is tested first, so sources that are not
    /// playing are never dereferenced.
    /// </summary>
    static AudioSource Playing(string clip) => Music.Single(s => s.isPlaying && s.clip.name == clip);

    static CanvasGroup Slot(int i) => Object.FindObjectsOfType<CanvasGroup>().Single(g => g.name == "DialogueChild" + i);

    static string Text(int i) => Slot(i).GetComponentInChildren<TextMeshProUGUI>().text;

    /// <summary>
    /// The event that the Level's DialogueTrigger plays, read from its sfx field, so a test can
    /// replay the same dialogue line without walking into the trigger.
    /// </summary>
    static SfxEvent Line() => Host.Get<SfxEvent>(Object.FindObjectsOfType<AudioOnCollider>().Single(a => a.name == "DialogueTrigger"), "sfx");

    static void Load(params string[] scenes)
    {
        foreach (var scene in scenes) SceneManager.LoadScene(scene);
    }

    [Fact]
    public void WalkingIntoTheTriggerShowsTheLineAndMusicFollowsTheScenes()
    {
        // MainMenu loads first, then Level; holding w for 120 frames walks the player into the
        // dialogue trigger.
        Load("MainMenu", "Level");
        Host.Hold("w");
        Host.Frames(120);
        Host.Release("w");

        Assert.Equal("I smell biscuits up ahead!", Text(0));
        Assert.Equal(1f, Slot(0).alpha, 3);
        // A slot that never held a line may give null text, so null counts as empty.
        Assert.Equal("", Text(1) ?? "");
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "RustleTrigger");
        Assert.Equal(MusicState.GamePlay, MusicDirector.Instance.Current);
        Assert.True(Playing("GamePlay").volume > 0f);

        Load("GameOver");
        Host.Wait(1f);
        Assert.Equal(MusicState.GameOverMenu, MusicDirector.Instance.Current);
        Assert.Single(Music, s => s.isPlaying);
        Playing("GameOverMenu");
    }

    [Theory]
    [InlineData("Credits", MusicState.Credits)]
    [InlineData("LeaderboardMenu", MusicState.Leaderboard)]
    [InlineData("GameOver", MusicState.GameOverMenu)]
    [InlineData("GameOverMenu", MusicState.GameOverMenu)]
    [InlineData("Park", MusicState.GamePlay)]
    public void SceneNamesPickTheMusicState(string scene, MusicState state)
    {
        Load("MainMenu", scene);
        Assert.Equal(state, MusicDirector.Instance.Current);
    }

    [Fact]
    public void AStateChangeCrossfadesToTheSavedVolumesAndARepeatKeepsTheTrack()
    {
        PlayerPrefs.SetFloat(AudioManager.MasterVolumeKey, 0.5f);
        PlayerPrefs.SetFloat(AudioManager.LegacyMusicVolumeKey, 0.6f);
        Load("MainMenu", "Credits");
        // Worked numbers: master 0.5 × music 0.6 gives Credits 0.3, and the gameplay track's own
        // 0.5 makes its target 0.5 × 0.6 × 0.5 = 0.15.
        Host.Get<MusicTrack>(MusicDirector.Instance, "gamePlay").volume = 0.5f;
        Host.Wait(1f);
        var credits = Playing("Credits");
        Assert.Equal(0.3f, credits.volume, 3);
        // The value stored under the legacy music key is now also stored under MusicVolumeKey.
        Assert.Equal(0.6f, PlayerPrefs.GetFloat(AudioManager.MusicVolumeKey), 3);

        Load("Park");
        Host.Wait(0.4f);
        var game = Playing("GamePlay");
        // At 0.4 s into the crossfade both tracks sit between their end points; by 0.9 s the old
        // one has stopped at zero.
        Assert.InRange(credits.volume, 0.03f, 0.12f);
        Assert.InRange(game.volume, 0.03f, 0.12f);
        Host.Wait(0.5f);
        Assert.False(credits.isPlaying);
        Assert.Equal(0f, credits.volume);
        Assert.Equal(0.15f, game.volume, 3);
        Assert.Equal("Music", game.outputAudioMixerGroup.name);

        // Loading a scene with the same state keeps the running source, and its time past 0.8 s
        // shows the track was not restarted.
        Load("Park");
        Host.Frame();
        Assert.Same(game, Playing("GamePlay"));
        Assert.True(game.time > 0.8f);
    }

    [Fact]
    public void StopSilencesACrossfadeAndAPlayRightAfterAStopKeepsItsTrack()
    {
        Load("MainMenu", "Credits");
        Host.Wait(1f);
        Load("Park");
        Host.Wait(0.4f);
        MusicPlayer.Instance.Stop();
        Host.Wait(0.5f);
        Assert.DoesNotContain(Music, s => s.isPlaying);

        MusicPlayer.Instance.Play(Scenes.Clip("Next", 60f));
        Host.Wait(1f);
        // Play comes 0.1 s into a one-second stop; 1.5 s later the new track is still audible and
        // alone, so the pending stop did not silence it.
        MusicPlayer.Instance.Stop(1f);
        Host.Wait(0.1f);
        MusicPlayer.Instance.Play(Scenes.Clip("Last", 60f), 0.2f);
        Host.Wait(1.5f);
        Assert.True(Playing("Last").volume > 0f);
        Assert.Single(Music, s => s.isPlaying);
    }

    [Fact]
    public void LinesFillTheLowestFreeSlotQueueAndPackDown()
    {
        Load("MainMenu", "Level");
        // Italian is selected so the text must come from the localization key mapped to the clip.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.Find(l => l.Identifier.Code == "it");
        Host.Frame();
        var line = Line();
        var missing = ScriptableObject.CreateInstance<SfxEvent>();
        missing.clip = Scenes.Clip("Missing", 1f);
        Host.Get<List<DialogueMapping>>(DialogueUIManager.Instance, "dialogueMappings")
            .Add(new DialogueMapping { audioClip = missing.clip, localizationKey = "dialogue_missing" });
        var audio = AudioManager.Instance;

        // Neither a null event nor PlayAt with a null second argument disturbs the slots: slot 0
        // still shows the line.
        audio.Play(null);
        audio.PlayAt(line, null, Vector3.zero);
        Host.Wait(1.5f);
        audio.Play(missing);
        Host.Wait(0.5f);
        // Slots 0 and 1 are busy, so this line takes slot 2 and the next missing-key line has to
        // wait.
        audio.Play(line);
        audio.Play(missing);
        Host.Frame();
        Assert.Equal("Sento profumo di biscotti qui avanti!", Text(0));
        Assert.Equal("[Missing: dialogue_missing]", Text(1));
        Assert.Equal("Sento profumo di biscotti qui avanti!", Text(2));

        // The first line leaves after 3.3 s: the other two are drawn one place lower and the
        // queued one takes its slot, drawn above them.
        Host.Wait(2f);
        Assert.Equal("[Missing: dialogue_missing]", Text(0));
        // Rows sit 60 units apart from y 0: the line from 1.5 s is lowest, then the one from 2 s,
        // then the one that was queued.
        Assert.Equal(0f, Slot(1).GetComponent<RectTransform>().anchoredPosition.y, 3);
        Assert.Equal(60f, Slot(2).GetComponent<RectTransform>().anchoredPosition.y, 3);
        Assert.Equal(120f, Slot(0).GetComponent<RectTransform>().anchoredPosition.y, 3);
    }

    [Fact]
    public void TwoLinesLeavingTogetherBothFreeTheirSlots()
    {
        Load("MainMenu", "Level");
        Host.Frame();
        AudioManager.Instance.Play(Line());
        Host.Frames(6);
        AudioManager.Instance.Play(Line());
        // The two lines start six frames apart, so both leave within one four-second wait; both
        // slots must end empty, not just the first.
        Host.Wait(4f);
        Assert.Equal("", Text(0));
        Assert.Equal("", Text(1));
    }
}
