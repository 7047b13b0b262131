// The level's objects: biscuits on the dog's way (x = 0), the combo manager, three other dogs, a
// shader zone and a ground spawner (all at x > 2).
using System.Collections.Generic;
using Jam;
using UnityEngine;
using UnityEngine.AI;

public static partial class Scenes
{
    /// <summary>Biscuits at z = 2 and 3 and a special one at z = 6; dogs that sense 7 m around them
    /// (Aggressive at x = 3, z = 6 meets the walking dog); the zone at x = 12, z = 0 (reaching Max) with a
    /// rock that it swaps at start; the spawner's curve from x = 4, z = 20 to x = 20, z = 26.</summary>
    public static void LevelObjects()
    {
        Make("ComboManager").AddComponent<ComboManager>();

        var particle = Host.Prefab("BiscuitCrumbs");
        particle.AddComponent<DestroyAfterTime>()._delay = 1f;
        var crunch = Sfx("Crunch", 0.3f);
        var effect = ScriptableObject.CreateInstance<PickupEffect_SO>();
        Host.Set(effect, "sfx", Sfx("Sparkle", 1f));
        var biscuits = Make("Biscuits");
        Biscuit(biscuits, "Biscuit", 2f, 1, crunch, particle);
        Biscuit(biscuits, "Biscuit2", 3f, 1, crunch, particle);
        Biscuit(biscuits, "SpecialBiscuit", 6f, 5, crunch, particle, effect);

        var fur = Mat("Fur", "_MainTex", "_Color");
        Dog("Rex", "Aggressive", new Vector3(3f, 0f, 6f), fur);
        Dog("Bella", "Timid", new Vector3(8f, 0f, 16f), fur);
        Dog("Max", "Playful", new Vector3(12f, 0f, 6f), fur);

        var zone = Make("ShaderZone", null, new Vector3(12f, 1f, 0f));
        var box = zone.AddComponent<BoxCollider>();
        box.size = new Vector3(4f, 2f, 6f);
        box.isTrigger = true;
        Host.Set(zone.AddComponent<AutoShaderApply>(), "targetMaterial", new Material("Glow", "_BaseMap", "_BaseColor"));
        Renderer(Make("Rock", zone.transform, new Vector3(12f, 0.3f, 0f)), Mat("Rock", "_MainTex", "_Color"));

        var spawner = Make("GroundSpawner", null, new Vector3(12f, 0f, 23f)).AddComponent<BezierGroundSpawner>();
        spawner.anchors = new List<Vector3> { new Vector3(4f, 0f, 20f), new Vector3(8f, 0f, 24f), new Vector3(14f, 0f, 22f), new Vector3(20f, 0f, 26f) };
        spawner.groundMask = LayerMask.GetMask("Ground");
        var flower = Host.Prefab("Flower");
        Renderer(flower, Mat("Petal", "_MainTex", "_Color"));
        var stone = Host.Prefab("Stone");
        Renderer(stone, Mat("Rock", "_MainTex", "_Color"));
        spawner.prefabSets.Add(new BezierGroundSpawner.PrefabSet
        {
            prefabs = { flower, stone }, densityPerMeter = 0.5f, offsetRadius = 0.5f, seed = 7,
        });
    }

    static void Biscuit(GameObject parent, string name, float z, int value, SfxEvent sfx, GameObject particle, PickupEffect_SO effect = null)
    {
        var go = Make(name, parent.transform, new Vector3(0f, 0.5f, z));
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(0.5f, 0.5f, 0.5f);
        box.isTrigger = true;
        var biscuit = go.AddComponent<Biscuit>();
        biscuit.Value = value;
        biscuit.isSpecial = effect != null;
        biscuit.SFX = sfx;
        biscuit.particle = particle;
        biscuit.pickupEffect = effect;
    }

    /// <summary>A dog tagged "Dog" that senses 7 m around it, walks at 2 m/s and reacts at 4.</summary>
    public static DogController Dog(string name, string personality, Vector3 at, Material fur)
    {
        var go = Make(name, null, at);
        go.tag = "Dog";
        var sense = go.AddComponent<BoxCollider>();
        sense.size = new Vector3(7f, 2f, 7f);
        sense.center = new Vector3(0f, 1.1f, 0f);
        sense.isTrigger = true;
        go.AddComponent<NavMeshAgent>();
        var dog = go.AddComponent<DogController>();
        Host.Set(dog, "dogPersonality", personality);
        Host.Set(dog, "speed", 2f);
        Host.Set(dog, "triggeredSpeed", 4f);
        Host.Set(dog, "approachingDistance", 1.5f);
        Renderer(Make("Body", go.transform, at + new Vector3(0f, 0.4f, 0f)), fur);
        return dog;
    }

    /// <summary>A material whose shader declares these properties, with a texture and a colour.</summary>
    static Material Mat(string name, string texture, string color)
    {
        var m = new Material(name, texture, color);
        m.SetTexture(texture, new Texture2D(64, 64) { name = name + "Tex" });
        m.SetColor(color, new Color(0.6f, 0.4f, 0.2f));
        return m;
    }

    static void Renderer(GameObject go, Material material) =>
        go.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
}
