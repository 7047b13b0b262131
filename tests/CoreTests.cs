/*
 * Each test runs on the world that EngineTest prepares and drives it only through Host frames,
 * scene loads and the engine's own lookups, so the checks apply to the scripts as the game runs
 * them.
 */
using System.Linq;
using Jam;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// The start and the player loop as the scripts rely on them: the sign-in the start runs, delayed
/// destruction, persistent singletons across scene loads, and scene references.
public class CoreTests : EngineTest
{
    [Fact]
    public void TheStartInitializesTheServicesAndSignsIn()
    {
        // The base constructor pumps up to 120 frames until Account.Ready completes, so sign-in
        // has already finished here.
        Assert.True(Services.Ready.IsCompletedSuccessfully);
        Assert.True(Account.Ready.IsCompletedSuccessfully);
        Assert.Equal(ServicesInitializationState.Initialized, UnityServices.State);
        Assert.NotNull(AuthenticationService.Instance.PlayerId);
    }

    /// <summary>
    /// At the Host's frame step, a 0.5 s delay expires between frames 29 and 31; a zero delay still
    /// takes one frame.
    /// </summary>
    [Theory]
    [InlineData(0.5f, 29, 31)]
    [InlineData(0f, 0, 1)]
    public void DestroyAfterTimeRemovesItsObjectAfterTheDelayAndNotBefore(float delay, int framesAlive, int framesGone)
    {
        GameObject puff = null;
        Host.Build(() => { puff = new GameObject("Puff"); puff.AddComponent<DestroyAfterTime>()._delay = delay; });

        Host.Frames(framesAlive);
        Assert.True(puff != null);
        Host.Frames(framesGone - framesAlive);
        Assert.True(puff == null);
        // A destroyed Unity object compares equal to null and converts to false, although the C#
        // reference itself is still set.
        Assert.False(puff);
    }

    [Fact]
    public void MusicBootstrapsLeaveOnePersistentPlayerAndDirectorAcrossSceneLoads()
    {
        SceneManager.LoadScene("MainMenu");
        Host.Frame();
        SceneManager.LoadScene("Level");
        Host.Frame();
        SceneManager.LoadScene("MainMenu");
        Host.Frame();

        Assert.Single(Object.FindObjectsOfType<MusicPlayer>());
        Assert.Single(Object.FindObjectsOfType<MusicDirector>());
        Assert.Empty(Object.FindObjectsOfType<MusicBootstrap>());
        Assert.Empty(Object.FindObjectsOfType<MusicDirectorBootstrap>());
        Assert.Same(MusicPlayer.Instance, Object.FindObjectsOfType<MusicPlayer>()[0]);
    }

    [Fact]
    public void ASceneFieldLoadsTheSceneItNames()
    {
        // Sets the serialized scene name directly; LoadScene then takes the field itself.
        var field = Host.Set(new SceneField(), "m_SceneName", "GameOver");

        SceneManager.LoadScene(field);

        Assert.Equal("GameOver", Host.ActiveScene);
        Assert.NotEmpty(Object.FindObjectsOfType<AddLeaderboardEntryPanel>());
    }
}
