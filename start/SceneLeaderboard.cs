// The leaderboard's parts of the scenes: the main menu's leaderboard panel and the game-over panel
// that submits the score, each with a LeaderboardScreen list.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>MainMenu: the leaderboard panel, closed until the menu opens it.</summary>
    public static void MenuLeaderboard()
    {
        var panel = Make("LeaderboardPanel");
        LeaderboardList(panel.transform);
        panel.SetActive(false);
    }

    /// <summary>GameOver: the add-entry panel (its name field selected) beside the list.</summary>
    public static void GameOverPanel()
    {
        var root = Make("GameOver");
        var list = LeaderboardList(root.transform);
        var go = Make("AddLeaderboardEntryPanel", root.transform);
        var panel = go.AddComponent<AddLeaderboardEntryPanel>();
        var input = Make("NameInput", go.transform).AddComponent<TMP_InputField>();
        panel.score = Score;
        panel.onCancelled.AddListener(() => SceneManager.LoadScene("MainMenu"));
        Host.Set(panel, "displayName", input);
        Host.Set(panel, "errorMessage", Make("Error", go.transform).AddComponent<TextMeshProUGUI>());
        Host.Set(panel, "leaderboard", list);
        Host.Set(panel, "interactables", new Selectable[]
        {
            input, Make("Submit", go.transform).AddComponent<Selectable>(), Make("Cancel", go.transform).AddComponent<Selectable>()
        });
        Host.Set(panel, "leaderboardEntrySuccessSfx", Sfx("LeaderboardEntrySuccess", 1f));
        Host.Selected = input;
    }

    /// <summary>A LeaderboardScreen whose inactive row template has the five texts.</summary>
    static LeaderboardScreen LeaderboardList(Transform parent)
    {
        var screen = Make("Leaderboard", parent).AddComponent<LeaderboardScreen>();
        var row = Make("Entry", Make("Content", screen.transform).transform);
        var entry = row.AddComponent<LeaderboardScreenEntry>();
        foreach (var text in new[] { "rank", "username", "score", "time", "points" })
            Host.Set(entry, text, Make(text, row.transform).AddComponent<TextMeshProUGUI>());
        row.SetActive(false);
        Host.Set(screen, "template", entry);
        return screen;
    }
}
