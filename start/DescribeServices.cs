// What `show` prints for the leaderboard: a row's texts, the add-entry panel's name and error.
using TMPro;
using UnityEngine;

public static partial class Describe
{
    public static string Services(Component c)
    {
        string Text(string field) => Host.Get<TMP_Text>(c, field)?.text;
        return c switch
        {
            LeaderboardScreenEntry => $"row #{Text("rank")} {Text("username")} score {Text("score")}",
            AddLeaderboardEntryPanel => $"name \"{Host.Get<TMP_InputField>(c, "displayName")?.text}\" error \"{Text("errorMessage")}\"",
            _ => null,
        };
    }
}
