// The scenes, built in code with the values the editor would have set in their Inspectors.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("MainMenu", () => { Audio(); MenuIntro(); MenuLeaderboard(); });
        Host.RegisterScene("Level", () => { Audio(); LevelWorld(); LevelPlayer(); LevelAudio(); LevelObjects(); });
        Host.RegisterScene("GameOver", () => { Audio(); GameOverPanel(); });
    }

    public static GameObject Make(string name, Transform parent = null, Vector3? position = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        if (position.HasValue) go.transform.position = position.Value;
        return go;
    }
}
