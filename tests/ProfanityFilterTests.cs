using System;
using Xunit;

[Collection("Engine")]
public class ProfanityFilterTests : EngineTest
{
    [Theory]
    [InlineData("What the FUCK", "What the ****")]     // a listed word; the rest keeps its case
    [InlineData("sh1t", "****")]                       // leet
    [InlineData("f.u.c.k", "*.*.*.*")]                 // separators skipped, kept in the output
    [InlineData("FüCK you", "**** you")]               // accents stripped
    [InlineData("Dickens and dick", "Dickens and ****")] // the whitelist protects only its own span
    [InlineData("Scunthorpe", "Scunthorpe")]
    [InlineData("damn!", "****!")]                     // token-only word on a boundary
    [InlineData("goddamn", "goddamn")]                 // ... and inside a word
    [InlineData("you damn fool", "you **** fool")]     // ... and between spaces
    [InlineData("a.s.s", "*****")]                     // exact match stars the whole input
    [InlineData("assess", "assess")]                   // ... and never a part
    [InlineData("", "")]
    public void CensorsByTheRules(string input, string censored)
    {
        Assert.Equal(censored, ProfanityFilter.CensorText(input));
        Assert.Equal(censored != input, ProfanityFilter.ContainsProfanity(input));
    }

    [Theory]
    [InlineData("{\"points\":12.0,\"name\":\"Rex\",\"time\":\"00:01:23.5000000\"}", 12.0, "Rex", 83.5)]
    [InlineData("{}", 0.0, "", 0.0)]
    public void MetadataReadsItsFieldsAndDefaultsTheMissing(string json, double points, string name, double seconds)
    {
        var md = Leaderboard.GetMetadata(json);
        Assert.Equal((points, name, TimeSpan.FromSeconds(seconds)), (md.points, md.name, md.time));
    }
}
