/*
 * Fills a leaderboard list by cloning a template row for each fetched entry. The clones are kept
 * in entries, so the next load continues after the last rank shown. The music state also changes
 * while the screen is enabled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jam;
using Unity.Services.Leaderboards.Models;
using UnityEngine;

public class LeaderboardScreen : MonoBehaviour
{
    private List<LeaderboardScreenEntry> entries;
    [SerializeField] private LeaderboardScreenEntry template;

    private void Awake()
    {
        entries = new List<LeaderboardScreenEntry>();
    }

    private void OnEnable()
    {
        if (MusicDirector.Instance != null)
        {
            MusicDirector.Instance.SetState(MusicState.Leaderboard);
        }
    }

    private void OnDisable()
    {
        if (MusicDirector.Instance != null)
        {
            MusicDirector.Instance.SetState(MusicState.MainMenu);
        }
    }

    async void Start()
    {
        await LoadEntries();
    }

    public async void ReloadTasks()
    {
        // Delete GO's for old leaderboards (to save RAM)
        foreach (var entry in entries)
        {
            Destroy(entry.gameObject);
        }

        // Delete list entries so they wont stay duplicated
        entries.Clear();

        // Load all entries with new latest score placements.
        await LoadEntries();
    }

    /// <summary>
    /// Pages on from the current count: with 50 rows shown and amount 50, it asks
    /// Leaderboard.GetRange for 51 through 100. Rows are awaited one at a time, so they are added
    /// in the order returned.
    /// </summary>
    public async Task LoadEntries(int amount = 50)
    {
        int lastEntryInBoard = entries.Count;
        LeaderboardEntry[] items = await Leaderboard.GetRange(lastEntryInBoard + 1, lastEntryInBoard + amount);
        foreach (LeaderboardEntry item in items)
        {
            await DrawEntry(item);
        }
    }

    public async Task DrawEntry(LeaderboardEntry entry)
    {
        GameObject[] so = await Object.InstantiateAsync(template.gameObject);
        GameObject go = so[0];
        // Parenting under the template's parent without keeping world position puts the clone in
        // the same list layout.
        go.transform.SetParent(template.transform.parent, false);

        LeaderboardScreenEntry leaderboardScreenEntry = go.GetComponent<LeaderboardScreenEntry>();
        leaderboardScreenEntry.entry = entry;
        entries.Add(leaderboardScreenEntry);

        go.SetActive(true);
    }
}
