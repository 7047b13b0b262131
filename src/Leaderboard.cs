/*
 * Wraps the Unity Gaming Services leaderboard whose id is LEADERBOARD_ID. Add and GetRange first
 * await Account.Ready, so requests wait for sign-in and fault if sign-in failed. Scores go up with
 * a LeaderboardEntryMetadata object attached, and GetMetadata turns an entry's metadata JSON back
 * into that class.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using UnityEngine;

public static class Leaderboard
{
    public const string LEADERBOARD_ID = "fullgame";

    public static async Task Add(double score, LeaderboardEntryMetadata metadata)
    {
        await Account.Ready;

        await LeaderboardsService.Instance.AddPlayerScoreAsync(LEADERBOARD_ID, score, new AddPlayerScoreOptions()
        {
            Metadata = metadata
        });
    }

    /// <summary>
    /// Fetches the single entry at a 1-based rank: Get(3) asks for offset 2 with limit 1. Indexing
    /// [0] throws if the response holds no entry, for example for a rank past the end.
    /// </summary>
    public static async Task<LeaderboardEntry> Get(int index)
    {
        return (await GetRange(index, index))[0];
    }

    public static async Task<LeaderboardEntry[]> GetRange(int start, int end)
    {
        await Account.Ready;

        // start and end are 1-based and inclusive (start 1 → offset 0), so end - start + 1 entries.
        var scoresResponse = await LeaderboardsService.Instance.GetScoresAsync(LEADERBOARD_ID,
            new GetScoresOptions()
            {
                Offset = start-1,
                Limit = end - start + 1,
                IncludeMetadata = true
            });
        
        Debug.LogFormat("{0} - {1} - {2}", scoresResponse.Results.Count, scoresResponse.Limit, scoresResponse.Offset);

        return scoresResponse.Results.ToArray();
    }

    public static LeaderboardEntryMetadata GetMetadata(LeaderboardEntry metadata)
    {
        return GetMetadata(metadata.Metadata);
    }

    public static LeaderboardEntryMetadata GetMetadata(string metadata)
    {
        // Fields missing from the JSON keep the defaults declared in LeaderboardEntryMetadata.
        return JsonConvert.DeserializeObject<LeaderboardEntryMetadata>(metadata);
    }
}

[System.Serializable]
public class LeaderboardEntryMetadata
{
    public double points = 0.0;
    public string name = "";
    public TimeSpan time = TimeSpan.Zero;
}
