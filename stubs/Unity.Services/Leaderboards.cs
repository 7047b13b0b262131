// Stand-in for Unity Gaming Services Leaderboards: a small working server kept in a JSON file under
// Application.persistentDataPath. It keeps each player's best score; ranks count from 0, highest
// score first (ties: the earlier score first). A test can set Offline, and requests then fail as
// they do when the service cannot be reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards.Models;
using UnityEngine;

namespace Unity.Services.Leaderboards
{
    public class AddPlayerScoreOptions
    {
        public object Metadata;
    }

    public class GetScoresOptions
    {
        public int? Offset;
        public int? Limit;
        public bool IncludeMetadata;
    }

    public class LeaderboardsService
    {
        public static LeaderboardsService Instance { get; } = new LeaderboardsService();

        /// <summary>For tests: every request fails while this is set. Host.Reset clears it.</summary>
        public static bool Offline;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() => Host.ResetPhase += () => Offline = false;

        class Stored
        {
            public string PlayerId;
            public double Score;
            public string Metadata;
            public DateTime Updated;
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, "leaderboards.json");

        static Dictionary<string, List<Stored>> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, List<Stored>>>(File.ReadAllText(FilePath))
            : new Dictionary<string, List<Stored>>();

        /// <summary>
        /// The order here is always highest score first, whereas real leaderboards can be
        /// configured to sort ascending.
        /// </summary>
        static List<Stored> Ranked(List<Stored> board) =>
            board.OrderByDescending(e => e.Score).ThenBy(e => e.Updated).ToList();

        static Exception Check()
        {
            if (Offline) return new HttpRequestException("Cannot connect to the leaderboard service.");
            if (AuthenticationService.Instance.PlayerId == null) return new InvalidOperationException("The player is not signed in.");
            return null;
        }

        /// <summary>
        /// Real Leaderboards returns the resulting LeaderboardEntry and applies the leaderboard's
        /// configured update type. This stub returns no entry and always keeps the higher score.
        /// </summary>
        public Task AddPlayerScoreAsync(string leaderboardId, double score, AddPlayerScoreOptions options = null)
        {
            if (Check() is Exception e) return Task.FromException(e);
            var all = Load();
            if (!all.TryGetValue(leaderboardId, out var board)) all[leaderboardId] = board = new List<Stored>();
            string id = AuthenticationService.Instance.PlayerId;
            var mine = board.Find(s => s.PlayerId == id);
            if (mine == null || score > mine.Score)
            {
                board.Remove(mine);
                board.Add(new Stored { PlayerId = id, Score = score, Updated = DateTime.UtcNow,
                    Metadata = options?.Metadata == null ? null : JsonConvert.SerializeObject(options.Metadata) });
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
            return Task.CompletedTask;
        }

        public Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options = null)
        {
            if (Check() is Exception e) return Task.FromException<LeaderboardScoresPage>(e);
            int offset = options?.Offset ?? 0, limit = options?.Limit ?? 10;
            var ranked = Ranked(Load().GetValueOrDefault(leaderboardId) ?? new List<Stored>());
            return Task.FromResult(new LeaderboardScoresPage
            {
                Offset = offset,
                Limit = limit,
                Results = ranked.Skip(offset).Take(limit)
                    .Select((s, i) => new LeaderboardEntry { Rank = offset + i, Score = s.Score,
                        Metadata = options?.IncludeMetadata == true ? s.Metadata : null }).ToList()
            });
        }
    }
}

namespace Unity.Services.Leaderboards.Models
{
    /// <summary>
    /// The real entry also carries the player's id, name and update time. This stub sets only rank,
    /// score and metadata.
    /// </summary>
    public class LeaderboardEntry
    {
        public int Rank { get; set; }
        public double Score { get; set; }
        /// <summary>The metadata as a JSON string; null unless the request asked for it.</summary>
        public string Metadata { get; set; }
    }

    public class LeaderboardScoresPage
    {
        public int Offset { get; set; }
        public int Limit { get; set; }
        public List<LeaderboardEntry> Results { get; set; }
    }
}
