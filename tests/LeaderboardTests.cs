/*
 * Drives the GameOver scene's name panel and leaderboard list: names go in through Host key input,
 * Submit and reloads run on the engine loop, and rows are read back as Describe.Services prints
 * them. Other players are simulated by fresh anonymous sign-ins that post through Leaderboard.Add,
 * and the service's Offline flag makes calls fail. Asynchronous calls only advance as Host frames
 * run, so each step is followed by a fixed number of frames before its checks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[Collection("Engine")]
public class LeaderboardTests : EngineTest
{
    static AddLeaderboardEntryPanel Panel() => Object.FindObjectsOfType<AddLeaderboardEntryPanel>()[0];
    static LeaderboardScreen List() => Object.FindObjectsOfType<LeaderboardScreen>()[0];

    /// <summary>The drawn rows, in order, as `show` prints them.</summary>
    static string[] Rows()
    {
        // The rows share the template's parent, and inactive children are left out.
        var content = Host.Get<LeaderboardScreenEntry>(List(), "template").transform.parent;
        return Enumerable.Range(0, content.childCount).Select(content.GetChild)
            .Where(t => t.gameObject.activeSelf).Select(t => Describe.Services(t.GetComponent<LeaderboardScreenEntry>())).ToArray();
    }

    /// <summary>Starts the call on the engine's loop (where continuations run) and awaits it.</summary>
    static T Run<T>(Func<Task<T>> call)
    {
        Task<T> task = null;
        Host.Run(() => task = call());
        // Allows at most ten frames for the continuations; GetResult then rethrows a failure as
        // the original exception, which ThrowsAny relies on.
        for (int i = 0; i < 10 && !task.IsCompleted; i++) Host.Frame();
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Another player (a new anonymous sign-in) posts a score.</summary>
    static void AddAsNewPlayer(double score, string name)
    {
        // The new sign-in is not awaited; the Add that follows posts under it, which gives each
        // call its own row.
        AuthenticationService.Instance.SignInAnonymouslyAsync();
        Run(async () =>
        {
            await Leaderboard.Add(score, new LeaderboardEntryMetadata { name = name });
            // The result is unused; it exists only because Run takes calls that return a Task with
            // a value.
            return 0;
        });
    }

    [Fact]
    public void SubmittedScoreIsListedThenOutrankedAfterReload()
    {
        Scenes.Score.points = 42;
        SceneManager.LoadScene("GameOver");
        Host.Type("Rex!");
        int succeeded = 0;
        Panel().onSubmitSuccessful.AddListener(() => succeeded++);
        Host.Run(Panel().Submit);
        Host.Frames(30);

        Assert.Equal(1, succeeded);
        Assert.Equal(new[] { "row #1 Rex score 42" }, Rows());
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip?.name == "LeaderboardEntrySuccess");

        // A better score from someone else comes first; the name is censored, then clipped to ten.
        AddAsNewPlayer(99, "shithead the great");
        Host.Run(List().ReloadTasks);
        Host.Frames(30);
        // Trace: the 18-character name has four letters masked, and then only its first ten
        // characters, "****head t", are kept.
        Assert.Equal(new[] { "row #1 ****head t score 99", "row #2 Rex score 42" }, Rows());
    }

    /// <summary>
    /// Punctuation such as ! ? and . is dropped, twelve letters are cut to ten, and a three-letter
    /// paste keeps only R, because one character arrives per frame.
    /// </summary>
    [Theory]
    [InlineData("Rex!?", false, "Rex")]
    [InlineData("a b-c_d.1", false, "a b-c_d1")]
    [InlineData("Abcdefghijkl", false, "Abcdefghij")]
    [InlineData("Rex", true, "R")]
    public void NameFieldTakesLettersDigitsSpaceDashUnderscoreOneAFrameTenAtMost(string input, bool paste, string kept)
    {
        SceneManager.LoadScene("GameOver");
        Host.Frame();
        if (paste) Host.Paste(input); else Host.Type(input);
        Assert.Equal(kept, Host.Selected.text);
    }

    [Theory]
    [InlineData("Sam", "Sam")]
    [InlineData(null, "")]
    public void SteamNamePrefillsOnlyWhenSteamIsThere(string persona, string shown)
    {
        Environment.SetEnvironmentVariable("STEAM_PERSONA", persona);
        try
        {
            SceneManager.LoadScene("GameOver");
            Host.Frame();
            Assert.Equal(shown, Host.Selected.text);
        }
        finally
        {
            // The persona is cleared even when an assertion fails, so later tests see none.
            Environment.SetEnvironmentVariable("STEAM_PERSONA", null);
        }
    }

    [Fact]
    public void FailedSubmitShowsTheMessageAndGivesControlsBack()
    {
        SceneManager.LoadScene("GameOver");
        Host.Type("Rex");
        var panel = Panel();
        int failed = 0, succeeded = 0;
        panel.onSubmitFailed.AddListener(() => failed++);
        panel.onSubmitSuccessful.AddListener(() => succeeded++);
        // Offline makes the submit fail: one failure event, no success, the error text shown, the
        // inputs enabled again and no row drawn.
        LeaderboardsService.Offline = true;
        Host.Run(panel.Submit);
        Host.Frames(5);

        Assert.Equal((1, 0), (failed, succeeded));
        Assert.Equal("Cannot connect to the leaderboard service.", Host.Get<TMP_Text>(panel, "errorMessage").text);
        Assert.All(Host.Get<Selectable[]>(panel, "interactables"), s => Assert.True(s.interactable));
        Assert.Empty(Rows());
    }

    [Fact]
    public void SecondPageStartsAt51AndGetGivesTheNthEntry()
    {
        // Posts scores 1 to 120, each from its own player, so P120 ranks first.
        for (int i = 1; i <= 120; i++) AddAsNewPlayer(i, "P" + i);
        SceneManager.LoadScene("GameOver");
        Host.Frames(60); // the first page draws a row a frame
        // LoadEntries appends the second page: the first page drew 50 rows, so this page starts at
        // rank 51 and the list ends at 100.
        Host.Run(() => List().LoadEntries());
        Host.Frames(60);

        Assert.Equal(Enumerable.Range(1, 100).Select(r => $"row #{r} P{121 - r} score {121 - r}"), Rows());
        // Get takes a 1-based rank: rank 2 holds score 119, and rank 121 is past the 120 entries,
        // so it throws.
        Assert.Equal(119, Run(() => Leaderboard.Get(2)).Score);
        Assert.ThrowsAny<Exception>(() => Run(() => Leaderboard.Get(121)));
    }
}
