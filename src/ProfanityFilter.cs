using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Returns a censored version of the provided text. If no profanity is found, 
/// the original text is returned. Words and partial words are censored.
/// </summary>
public static class ProfanityFilter
{
    // Main profanity/slur list
    private static readonly HashSet<string> ProfanityList = new HashSet<string>
    {
        "nigger", "nigga",
        "faggot", "fag",
        "retard",
        "tranny", "shemale",
        "chink", "spic", "kike",
        "wetback", "beaner",
        "gook", "coon",
        "dyke", "towelhead",
        "raghead", "paki",
        "nazi", "hitler", "heilhitler",
        "kkk", "whitepower",

        // Profanity
        "fuck", "shit", "asshole",
        "asshat", "asswipe", "asslick", "assface", "dumbass",
        "bitch", "bastard",
        "dick", "cock", "pussy", "cunt",
        "twat", "whore", "slut",
        "tits", "titty", "tittie", "boob",
        "penis", "vagina",

        // Sexual terms
        "cumshot", "cumming", "jizz",
        "dildo", "blowjob", "handjob", "rimjob",
        "porn", "hentai", "fetish",

        // Aggression/threats
        "molest", "pedo",

        // Self-harm
        "killurself", "kys",

        // Common obfuscation
        "phuck", "fuk", "fux", "fuq", "shyt", "pusy", "azz"
    };

    // Whole-word-only — excluded from substring matching (Scunthorpe protection)
    private static readonly HashSet<string> TokenOnlyList = new HashSet<string>
    {
        "rape", "rapist", "damn"
    };

    // Only matched when the ENTIRE normalized message equals this (no partial matching)
    private static readonly HashSet<string> ExactMatchBlacklist = new HashSet<string>
    {
        "cum",
        "ass",
        "tit",
        "nob",
        "hoe"
    };

    // Whitelisted words and fragments (substring protection)
    // These are checked separately from the profanity list — if a match falls inside
    // a whitelisted region, it is ignored.
    private static readonly HashSet<string> Whitelist = new HashSet<string>
    {
        "nazar",
        "pakistan",
        "dickens", "dickson", "dickinson", "hancock", "peacock", "hitchcock", "cockburn",
        "adamned", "damnation",
        "scunthorpe",
        "cockatoo", "cockpit",
        "therapist", "therapeutic",
        "shitake",
        "assassin", "classic", "raccoon",
        "dyker",
        "spicey", "spice"
    };

    // Leet speak map
    private static readonly Dictionary<char, char> LeetMap = new Dictionary<char, char>
    {
        {'0','o'}, {'1','i'}, {'3','e'}, {'4','a'},
        {'5','s'}, {'7','t'}, {'@','a'}, {'$','s'}
    };

    // Common separators so "n.i.g.g.e.r" still resolves to "nigger"
    private static readonly HashSet<char> Separators = new HashSet<char>
    {
        '.', '_', '-', '|', '*', ' '
    };

    // Caches censored output to avoid repeated allocations and computation
    private static readonly Dictionary<string, string> CensorCache = new Dictionary<string, string>();

    /// <summary>
    /// Returns true if the given input contains profanity.
    /// </summary>
    public static bool ContainsProfanity(string input)
    {
        // Null and empty input never count as profanity, and CensorText returns such input
        // unchanged.
        if (string.IsNullOrEmpty(input))
            return false;

        // Same steps as the loop in CensorTextInternal, so both methods agree on which inputs
        // match.
        var breaks = new HashSet<int>();
        string normalized = Normalize(input, breaks);

        // Exact-match blacklist — only fires on short isolated inputs
        if (ExactMatchBlacklist.Contains(normalized))
            return true;

        var protectedRanges = GetProtectedRanges(normalized);

        foreach (var blocked in ProfanityList)
        {
            int index = 0;
            // Advances one character per hit, so overlapping and repeated occurrences are all
            // checked.
            while ((index = normalized.IndexOf(blocked, index)) >= 0)
            {
                if (!IsProtected(index, blocked.Length, protectedRanges))
                    return true;
                index++;
            }
        }

        // Whole-word-only list (these would cause Scunthorpe issues as substrings)
        foreach (var word in TokenOnlyList)
        {
            int index = 0;
            while ((index = normalized.IndexOf(word, index)) >= 0)
            {
                if (IsWordBoundary(normalized, breaks, index, word.Length) && !IsProtected(index, word.Length, protectedRanges))
                    return true;
                index++;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a censored copy of the input with profanity replaced by asterisks.
    /// Original characters are preserved at non-profane positions.
    /// </summary>
    public static string CensorText(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        // Keyed by the raw input, so the same name is censored only once per run.
        if (CensorCache.TryGetValue(input, out string cached))
            return cached;

        string result = CensorTextInternal(input);
        CensorCache[input] = result;
        return result;
    }

    private static string CensorTextInternal(string input)
    {
        // Build normalized string and index map: normIndex → original index set
        var normalizedChars = new List<char>();
        // One entry per normalized character, holding the input index it came from. A character
        // that decomposes into several letters maps each to the same index. Marks and separators
        // get no entry, so "a.b" maps to [0], [2].
        var indexMap = new List<List<int>>(); // normIndex → list of original indices it maps from
        // Normalized positions that a removed separator stood before.
        var breaks = new HashSet<int>();

        for (int i = 0; i < input.Length; i++)
        {
            char c = input[i];
            string raw = c.ToString();
            // Decomposed per character rather than per string, so every output character traces
            // back to one input index.
            string decomposed = raw.Normalize(NormalizationForm.FormKD);

            foreach (char d in decomposed)
            {
                var cat = CharUnicodeInfo.GetUnicodeCategory(d);
                // Dropping combining marks lets accented letters match their plain forms.
                if (cat == UnicodeCategory.NonSpacingMark)
                    continue;

                char lower = char.ToLowerInvariant(d);
                if (Separators.Contains(lower))
                {
                    breaks.Add(normalizedChars.Count);
                    continue;
                }
                // Leet mapping runs after lowercasing, so "H3llo" becomes "hello".
                if (LeetMap.TryGetValue(lower, out char leet))
                    lower = leet;

                normalizedChars.Add(lower);
                indexMap.Add(new List<int> { i });
            }
        }

        string normalized = new string(normalizedChars.ToArray());
        // Stars overwrite the original input, so unmatched characters keep their case, accents and
        // separators.
        char[] result = input.ToCharArray();

        // Exact-match blacklist — censor the entire input, no substring logic
        if (ExactMatchBlacklist.Contains(normalized))
        {
            // Every input character is starred, separators included: a three-letter listed word
            // written with dots between its letters gives five asterisks.
            for (int i = 0; i < result.Length; i++)
                result[i] = '*';
            return new string(result);
        }

        var protectedRanges = GetProtectedRanges(normalized);

        foreach (var blocked in ProfanityList)
        {
            int searchIndex = 0;
            while ((searchIndex = normalized.IndexOf(blocked, searchIndex)) >= 0)
            {
                // Overlapping matches each star their own span, and positions already starred are
                // starred again with the same result.
                if (!IsProtected(searchIndex, blocked.Length, protectedRanges))
                    CensorRange(result, indexMap, searchIndex, blocked.Length);
                searchIndex++;
            }
        }

        foreach (var word in TokenOnlyList)
        {
            int searchIndex = 0;
            while ((searchIndex = normalized.IndexOf(word, searchIndex)) >= 0)
            {
                // Token-only words also need a separator, a non-letter or an end on each side.
                if (IsWordBoundary(normalized, breaks, searchIndex, word.Length) && !IsProtected(searchIndex, word.Length, protectedRanges))
                    CensorRange(result, indexMap, searchIndex, word.Length);
                searchIndex++;
            }
        }

        return new string(result);
    }

    // A match is only valid if it sits on a word boundary — not fully inside another word
    private static bool IsWordBoundary(string normalized, HashSet<int> breaks, int start, int length)
    {
        // Runs on the normalized text, where spaces and other separators are already removed. The
        // string ends, the places a separator stood (breaks) and leftover non-letters count as
        // boundaries.
        bool leftOk = start == 0 || breaks.Contains(start) || !char.IsLetter(normalized[start - 1]);
        bool rightOk = (start + length) >= normalized.Length || breaks.Contains(start + length) || !char.IsLetter(normalized[start + length]);
        return leftOk && rightOk;
    }

    /// <summary>
    /// Finds all whitelist spans in the normalized string.
    /// Any profanity match that lies entirely inside one of these spans is ignored.
    /// </summary>
    private static List<(int start, int length)> GetProtectedRanges(string normalized)
    {
        // Every occurrence of each whitelisted word is recorded, overlapping ones included.
        var ranges = new List<(int, int)>();
        foreach (var safe in Whitelist)
        {
            int index = 0;
            while ((index = normalized.IndexOf(safe, index)) >= 0)
            {
                ranges.Add((index, safe.Length));
                index++;
            }
        }
        return ranges;
    }

    /// <summary>
    /// Returns true if the match [matchStart, matchStart+matchLength) is entirely
    /// contained within any protected range.
    /// </summary>
    private static bool IsProtected(int matchStart, int matchLength, List<(int start, int length)> protectedRanges)
    {
        int matchEnd = matchStart + matchLength;
        foreach (var (pStart, pLen) in protectedRanges)
        {
            int pEnd = pStart + pLen;
            // Match must be fully contained within the safe span
            if (matchStart >= pStart && matchEnd <= pEnd)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Normalizes a string by stripping accents, lowercasing, applying leet map,
    /// and removing separators, noting in breaks where each one stood.
    /// </summary>
    private static string Normalize(string input, HashSet<int> breaks)
    {
        StringBuilder sb = new StringBuilder(input.Length);

        string decomposed = input.Normalize(NormalizationForm.FormKD);

        foreach (char c in decomposed)
        {
            var cat = CharUnicodeInfo.GetUnicodeCategory(c);
            if (cat == UnicodeCategory.NonSpacingMark)
                continue;

            char lower = char.ToLowerInvariant(c);

            if (Separators.Contains(lower))
            {
                breaks.Add(sb.Length);
                continue;
            }

            if (LeetMap.TryGetValue(lower, out char leet))
                lower = leet;

            sb.Append(lower);
        }

        return sb.ToString();
    }

    private static void CensorRange(char[] result, List<List<int>> indexMap, int normalizedStart, int length)
    {
        for (int n = normalizedStart; n < normalizedStart + length; n++)
        {
            foreach (int origIndex in indexMap[n])
                result[origIndex] = '*';
        }
    }
}
