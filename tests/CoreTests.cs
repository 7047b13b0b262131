using System.Linq;
using Jam;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// The player loop as the scripts rely on it: delayed destruction, persistent singletons across scene
/// loads, and scene references.
public class CoreTests : EngineTest
{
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
        var field = Host.Set(new SceneField(), "m_SceneName", "GameOver");

        SceneManager.LoadScene(field);

        Assert.Equal("GameOver", Host.ActiveScene);
        Assert.NotEmpty(Object.FindObjectsOfType<AddLeaderboardEntryPanel>());
    }
}
