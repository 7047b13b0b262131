// What `show` prints for the leaderboard: a row as a screen shows it, and the score a panel submits.
using TMPro;
using UnityEngine;

public static partial class Describe
{
    public static string Services(Component c)
    {
        string Text(string field) => Host.Get<TMP_Text>(c, field).text;
        return c switch
        {
            LeaderboardScreenEntry => $"row #{Text("rank")} {Text("username")} score {Text("score")}",
            AddLeaderboardEntryPanel p => $"submits score {p.score.Score} (points {p.score.points}, time {p.score.time})",
            _ => null,
        };
    }
}
