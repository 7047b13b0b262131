// The level's objects: biscuits into score and combo, dogs by personality, the shader zone and the
// ground spawner, through the Level scene and objects built as its builder builds them.
using System.Collections.Generic;
using System.Linq;
using Jam;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class LevelObjectTests : EngineTest
{
    /// <summary>
    /// Returns the first object with that name among those the lookup returns, or null once it is
    /// gone; WalkUntilPicked uses that null to detect a pickup.
    /// </summary>
    static GameObject Named(string name) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    static bool Playing(string sound) =>
        AudioManager.Instance.GetComponentsInChildren<AudioSource>().Any(s => s.isPlaying && s.clip.name == sound);

    /// <summary>
    /// Holds w for up to 400 frames or until the biscuit is gone, then releases it; the pickup
    /// itself is asserted by the caller's checks.
    /// </summary>
    static void WalkUntilPicked(string biscuit)
    {
        Host.Hold("w");
        for (int i = 0; i < 400 && Named(biscuit) != null; i++) Host.Frame();
        Host.Release("w");
    }

    static List<Transform> InRange(DogController dog) => Host.Get<List<Transform>>(dog, "dogsInRange");

    [Fact]
    public void WalkingOverBiscuitsScoresIntoTheComboAndANearDogReacts()
    {
        SceneManager.LoadScene("Level");
        Host.Frames(30);
        var special = Named("SpecialBiscuit").transform;
        Assert.Equal(45f, special.eulerAngles.y, 1);
        Assert.InRange(special.position.y, 0.55f, 0.75f);

        WalkUntilPicked("Biscuit2");
        // Two plain biscuits are picked, each adding one to both the combo and the score, and two
        // objects with DestroyAfterTime now exist.
        Assert.Equal(2, ComboManager.Instance.Combo);
        Assert.Equal(2, Scenes.Score.points);
        Assert.True(Playing("Crunch"));
        Assert.Equal(2, Object.FindObjectsOfType<DestroyAfterTime>().Length);

        WalkUntilPicked("SpecialBiscuit");
        // The special biscuit adds five, so 2 + 5 = 7 on both counters, and Rex's path now ends at
        // the player.
        Assert.Equal(7, ComboManager.Instance.Combo);
        Assert.Equal(7, Scenes.Score.points);
        Assert.True(Playing("Sparkle"));
        var rex = Named("Rex").GetComponent<NavMeshAgent>();
        Assert.True(Named("Dog").transform.position == rex.pathEndPosition);

        // After 2.1 s without a pickup the combo ends, the score keeps its 7 and the timed objects
        // are gone.
        Host.Wait(2.1f);
        Assert.Equal(0, ComboManager.Instance.Combo);
        Assert.Equal(7, Scenes.Score.points);
        Assert.Empty(Object.FindObjectsOfType<DestroyAfterTime>());
    }

    [Fact]
    public void APickupInsideTheWindowKeepsTheComboRunning()
    {
        ComboManager combo = null;
        Host.Build(() => combo = Scenes.Make("ComboManager").AddComponent<ComboManager>());
        // Worked timing: the second pickup at 1.5 s restarts the window, so at 3.0 s the combo is
        // 1 + 2 = 3; at 3.6 s, 2.1 s after the last pickup, it has reset.
        combo.AddToCombo(1);
        Host.Wait(1.5f);
        combo.AddToCombo(2);
        Host.Wait(1.5f);
        Assert.Equal(3, combo.Combo);
        Host.Wait(0.6f);
        Assert.Equal(0, combo.Combo);
    }

    [Theory]
    [InlineData(1f, true)]
    [InlineData(-1f, false)]
    [InlineData(0f, false)]
    public void ABiscuitDriftsOnlyTowardADogMovingTowardIt(float speed, bool drifts)
    {
        // A positive speed moves the dog along +z toward the biscuit at z 1.5, while a negative
        // speed backs it away and zero stands still; only the first pulls the biscuit below z 1.4,
        // and x never changes.
        CharacterController player = null;
        Biscuit biscuit = null;
        Host.Build(() =>
        {
            var dog = Scenes.Make("Dog");
            dog.tag = "Player";
            player = dog.AddComponent<CharacterController>();
            player.radius = 0.3f;
            biscuit = Scenes.Make("Biscuit", null, new Vector3(0f, 0.5f, 1.5f)).AddComponent<Biscuit>();
        });
        Host.Frame();
        for (int i = 0; i < 20; i++)
        {
            Host.Run(() => player.Move(new Vector3(0f, 0f, speed * Host.FrameTime)));
            Host.Frame();
        }
        Assert.Equal(drifts, biscuit.transform.position.z < 1.4f);
        Assert.Equal(0f, biscuit.transform.position.x);
    }

    static (DogController dog, Transform other) DogAndOther(string personality, float otherX)
    {
        DogController dog = null;
        Transform other = null;
        Host.Build(() =>
        {
            // Builds Max at the origin with the given personality, and a tagged, collidable dog at
            // x = otherX for Max to react to.
            dog = Scenes.Dog("Max", personality, Vector3.zero, new Material("Fur"));
            var go = Scenes.Make("Other", null, new Vector3(otherX, 0.5f, 0f));
            go.tag = "Dog";
            go.AddComponent<BoxCollider>();
            other = go.transform;
        });
        return (dog, other);
    }

    [Fact]
    public void APlayfulDogFollowsADogInRangeThenForgetsIt()
    {
        var (dog, other) = DogAndOther("Playful", 3f);
        Host.Wait(1f);
        Assert.Equal(new List<Transform> { other }, InRange(dog));
        // Playful: after one second the other dog is in range, and Max, running at speed 4, has
        // covered half of the 3 m to it.
        Assert.Equal(1.5f, dog.transform.position.x, 2);
        Assert.Equal(4f, dog.GetComponent<NavMeshAgent>().speed);

        // Runs up to 600 frames until the other dog leaves the list; Max then stays within 3 m of
        // it and drops back to speed 2.
        for (int i = 0; i < 600 && InRange(dog).Count > 0; i++) Host.Frame();
        Host.Frame();
        Assert.Empty(InRange(dog));
        Assert.True(Vector3.Distance(dog.transform.position, other.position) < 3f);
        Assert.Equal(2f, dog.GetComponent<NavMeshAgent>().speed);
    }

    [Fact]
    public void ATimidDogFleesToTheFarthestPointAndIdlesWhenAlone()
    {
        var (dog, other) = DogAndOther("Timid", 1f);
        var agent = dog.GetComponent<NavMeshAgent>();
        Host.Frames(2);
        // Timid, with another dog 1 m away along +x: within two frames its path ends at (-5, 0,
        // 0), and two seconds later it is there.
        Assert.True(agent.pathEndPosition == new Vector3(-5f, 0f, 0f));
        Host.Wait(2f);
        Assert.True(dog.transform.position == new Vector3(-5f, 0f, 0f));
        Assert.Empty(InRange(dog));

        // Over 2400 further frames alone it keeps picking new destinations on the ground plane at
        // speed 2.
        var seen = new HashSet<Vector3> { agent.pathEndPosition };
        for (int i = 0; i < 40 * 60; i++)
        {
            Host.Frame();
            seen.Add(agent.pathEndPosition);
        }
        Assert.True(seen.Count > 2);
        Assert.All(seen.Skip(1), p => Assert.Equal(0f, p.y));
        Assert.Equal(2f, agent.speed);
    }

    [Fact]
    public void TheZoneSwapsMaterialsOfWhatEntersAndRestoresThemOnlyFromItsCache()
    {
        SceneManager.LoadScene("Level");
        Host.Frame();
        var max = Named("Max").transform;
        var body = max.Find("Body").GetComponent<Renderer>();
        var rock = Named("Rock").GetComponent<Renderer>();
        var zone = Named("ShaderZone").GetComponent<AutoShaderApply>();
        // The zone swaps in a _Glow copy that keeps the original's base texture and colour.
        var fur = body.sharedMaterials[0];
        Assert.Equal("Fur_Glow", fur.name);
        Assert.Equal("FurTex", fur.GetTexture("_BaseMap").name);
        Assert.Equal(new Color(0.6f, 0.4f, 0.2f), fur.GetColor("_BaseColor"));
        Assert.Equal("Rock_Glow", rock.sharedMaterials[0].name);

        void MaxAt(float z) { max.position = new Vector3(12f, 0f, z); Host.Frame(); }
        MaxAt(30f);
        Assert.Equal("Fur", body.sharedMaterials[0].name);
        MaxAt(6f);
        Assert.Equal("Fur_Glow", body.sharedMaterials[0].name);
        // Restoring puts Max's cached Fur back but leaves Rock on Rock_Glow, so only what the zone
        // cached is restored.
        zone.RestoreAllOriginalMaterials();
        Assert.Equal("Fur", body.sharedMaterials[0].name);
        Assert.Equal("Rock_Glow", rock.sharedMaterials[0].name);

        MaxAt(30f);
        MaxAt(6f);
        // With the cache cleared while Max is inside, leaving the zone finds no original, so
        // Fur_Glow stays.
        zone.ClearMaterialCache();
        MaxAt(30f);
        Assert.Equal("Fur_Glow", body.sharedMaterials[0].name);
    }

    [Fact]
    public void TheSpawnerRepeatsItsSeedOnTheGroundAndPassesThroughItsAnchors()
    {
        SceneManager.LoadScene("Level");
        var spawner = Named("GroundSpawner").GetComponent<BezierGroundSpawner>();
        string Spawned() => string.Join(";", spawner.GetComponentsInChildren<Renderer>().Select(r => r.name + r.transform.position));
        // Respawning twice gives the same names and positions, everything sits at y 0, and the
        // curve passes anchor i at parameter i / (n - 1), for example 0, 0.5 and 1 with three
        // anchors.
        spawner.RespawnAll();
        var first = Spawned();
        spawner.RespawnAll();
        Assert.Equal(first, Spawned());
        Assert.All(spawner.GetComponentsInChildren<Renderer>(), r => Assert.Equal(0f, r.transform.position.y, 4));
        for (int i = 0; i < spawner.anchors.Count; i++)
            Assert.True(spawner.anchors[i] == spawner.Evaluate(i / (spawner.anchors.Count - 1f)));
    }

    [Theory]
    [InlineData(12f, 5)]
    [InlineData(7f, 3)]
    public void TheSpawnerPlacesLengthTimesDensityWhereThereIsGround(float groundWidth, int count)
    {
        // The box spans x from -1 to groundWidth - 1, which is -1 to 11 for width 12 and -1 to 6
        // for width 7.
        var ground = Scenes.Make("Ground", null, new Vector3(groundWidth / 2f - 1f, -0.5f, 0f));
        ground.AddComponent<BoxCollider>().size = new Vector3(groundWidth, 1f, 4f);
        var spawner = Scenes.Make("Spawner").AddComponent<BezierGroundSpawner>();
        spawner.anchors = new List<Vector3> { Vector3.zero, new Vector3(10f, 0f, 0f) };
        spawner.prefabSets.Add(new BezierGroundSpawner.PrefabSet { prefabs = { Host.Prefab("Stone") }, densityPerMeter = 0.45f, seed = 3 });
        // A 10 m line at 0.45 per metre gives stones at x 0, 2.03, 5, 7.97 and 10; with ground
        // only up to x 6, just the three at x 5 or less are placed, read from the spawner's first
        // child.
        spawner.RespawnAll();
        var xs = spawner.transform.GetChild(0).Cast<Transform>().Select(t => t.position.x).ToArray();
        Assert.Equal(new[] { 0f, 2.03f, 5f, 7.97f, 10f }.Take(count), xs.Select(x => (float)System.Math.Round(x, 2)));
    }
}
