/*
 * Shows one leaderboard entry as text and redraws whenever the assigned entry differs from the
 * last one drawn.
 */
using TMPro;
using Unity.Services.Leaderboards.Models;
using UnityEngine;

public class LeaderboardScreenEntry : MonoBehaviour
{
    public LeaderboardEntry entry;
    [SerializeField] private TextMeshProUGUI rank;
    [SerializeField] private TextMeshProUGUI username;
    [SerializeField] private TextMeshProUGUI score;
    [SerializeField] private TextMeshProUGUI time;
    [SerializeField] private TextMeshProUGUI points;

    private LeaderboardEntry backup;
    private void Start()
    {
        Refresh();
    }

    private void Update()
    {
        if (entry != backup)
        {
            Refresh();
        }
    }

    public void Refresh()
    {
        LeaderboardEntryMetadata md = Leaderboard.GetMetadata(entry);

        // Rank is shown one higher, so a Rank of 0 appears as "1".
        rank.text = (entry.Rank + 1).ToString();

        username.text = ProfanityFilter.CensorText(md.name);
        // The name is censored first and then cut to 10 characters, so a 14-character name keeps
        // its first 10.
        if (username.text.Length > 10) username.text = username.text.Substring(0, 10);

        score.text = entry.Score.ToString();

        // Recording backup last stops Update from redrawing every frame.
        backup = entry;
    }
}
