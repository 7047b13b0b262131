// The player's part of the level: the ground and the things to walk on, bump and hit (all at x <= 0), the
// game manager and its data, the pause and input managers, the camera, and the dog at the origin facing +z.
using System.Collections.Generic;
using Jam;
using Solvador;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public static partial class Scenes
{
    /// <summary>The score the level's game manager fills and the game-over panel submits.</summary>
    public static GameScore Score = ScriptableObject.CreateInstance<GameScore>();

    /// <summary>Ground: a 100 m box with its top at y = 0. A path (tagged "Path") runs from z = 2 to 30
    /// at x = 0. At x &lt; 0: a 20 degree slope (x -7.5..-4.5, rising from z = 3 to 9), a tree (x = -3,
    /// z = 10), a wall (x -10..-6, z = 14), a seesaw (x = -4, z 17.5..22.5) and a crate (x = -2, z = 6).</summary>
    public static void LevelWorld()
    {
        int ground = LayerMask.NameToLayer("Ground");
        Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f)).layer = ground;
        var path = Box("Path", new Vector3(0f, 0f, 16f), new Vector3(2f, 0.04f, 28f));
        path.layer = ground;
        path.tag = "Path";
        var slope = Box("Slope", new Vector3(-6f, 0.8f, 6f), new Vector3(3f, 0.5f, 6f));
        slope.layer = ground;
        slope.transform.rotation = Quaternion.Euler(-20f, 0f, 0f);
        Box("Tree", new Vector3(-3f, 1.5f, 10f), new Vector3(0.6f, 3f, 0.6f));
        Box("Wall", new Vector3(-8f, 2f, 14f), new Vector3(4f, 4f, 0.5f));

        var seesaw = Box("Seesaw", new Vector3(-4f, 0.15f, 20f), new Vector3(1f, 0.2f, 5f));
        seesaw.layer = ground;
        var plank = seesaw.AddComponent<Rigidbody>();
        plank.mass = 400f;
        plank.angularDrag = 5f;
        plank.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        seesaw.AddComponent<Seesaw>();

        var crate = Box("Crate", new Vector3(-2f, 0.4f, 6f), new Vector3(0.8f, 0.8f, 0.8f));
        var body = crate.AddComponent<Rigidbody>();
        body.mass = 5f;
        body.drag = 3f;
        body.angularDrag = 3f;
        body.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        crate.AddComponent<Bumpable>();

        Make("Main Camera", null, new Vector3(0f, 3f, -6f)).AddComponent<Camera>().tag = "MainCamera";

        var fx = Make("FullScreenFX").AddComponent<FullScreenFX>();
        fx.material = new Material("SprintFX", "_Intensity");
        var manager = Make("GameManager").AddComponent<GameManager_S>();
        manager.gameData = ScriptableObject.CreateInstance<GameData_SO>();
        manager.fullScreenFX = fx;
        manager.score = Score;
        Make("PauseManager").AddComponent<PauseManager>();
        Make("InputManager").AddComponent<InputManager>();
    }

    /// <summary>The dog (tagged Player) at the origin facing +z: a 0.8 m tall controller with its feet at
    /// the transform, a model with an animator, pelvis and four foot bones, the IK rig, ground contacts
    /// front and back, dust, leaves and bark particles and its sounds.</summary>
    public static void LevelPlayer()
    {
        var dog = Make("Dog");
        dog.tag = "Player";
        var cc = dog.AddComponent<CharacterController>();
        cc.radius = 0.3f;
        cc.height = 0.8f;
        cc.center = new Vector3(0f, 0.4f, 0f);
        var controller = dog.AddComponent<PlayerController>();
        dog.AddComponent<Player>();
        var bark = dog.AddComponent<BarkLineController>();
        bark.barkLines = Make("BarkLines", dog.transform, new Vector3(0f, 0.6f, 0.4f)).AddComponent<ParticleSystem>();

        var model = Make("Model", dog.transform);
        var animator = model.AddComponent<Animator>();
        animator.transitions["Bark"] = "_POLYGON_Dog_Action_Standing_Bark";
        animator.Play("Locomotion");

        var feet = dog.AddComponent<FootIKPlacement>();
        feet.groundMask = LayerMask.GetMask("Ground");
        feet.pelvis = Make("Pelvis", model.transform, new Vector3(0f, 0.45f, 0f)).transform;
        var rig = Make("Rig", dog.transform);
        Leg(feet.frontLeft, "FrontLeft", new Vector3(-0.12f, 0f, 0.3f), model, rig);
        Leg(feet.frontRight, "FrontRight", new Vector3(0.12f, 0f, 0.3f), model, rig);
        Leg(feet.backLeft, "BackLeft", new Vector3(-0.12f, 0f, -0.3f), model, rig);
        Leg(feet.backRight, "BackRight", new Vector3(0.12f, 0f, -0.3f), model, rig);

        controller.groundContacts = new[]
        {
            Make("ContactFront", dog.transform, new Vector3(0f, 0f, 0.3f)).transform,
            Make("ContactBack", dog.transform, new Vector3(0f, 0f, -0.3f)).transform,
        };
        controller.GroundLayers = LayerMask.GetMask("Ground");
        controller.dustFx = new List<ParticleSystem> { Make("Dust", dog.transform).AddComponent<ParticleSystem>() };
        controller.leavesFx = new List<ParticleSystem> { Make("Leaves", dog.transform).AddComponent<ParticleSystem>() };
        controller.BarkEffect = bark;
        Host.Set(controller, "animator", animator);
        Host.Set(controller, "feetTransform", Make("Feet", dog.transform, new Vector3(0f, 0.1f, 0f)).transform);
        foreach (var sound in new[] { "barkSfx", "landingSfx", "jumpSfx", "footstepsOnGrassSfx", "footstepsOnConcreteSfx",
                     "dogPantingSfx", "treeCollisionSfx", "staminaFullyRegenSfx" })
        {
            var sfx = Sfx(sound.Replace("Sfx", ""), 0.5f);
            if (sound == "dogPantingSfx") sfx.cooldown = sfx.clip.length;
            Host.Set(controller, sound, sfx);
        }
    }

    /// <summary>A named box collider of that size.</summary>
    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var go = Make(name, null, position);
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>A foot: its bone under the model (the animated pose) and its IK target and hint under the rig.</summary>
    static void Leg(FootIKPlacement.Foot foot, string name, Vector3 at, GameObject model, GameObject rig)
    {
        foot.tipBone = Make(name + "Foot", model.transform, at).transform;
        foot.target = Make(name + "Target", rig.transform, at).transform;
        foot.constraint = Make(name + "Leg", rig.transform).AddComponent<TwoBoneIKConstraint>();
        foot.constraint.data.hint = Make(name + "Hint", foot.constraint.transform, at + new Vector3(0f, 0.25f, 0.05f)).transform;
    }
}
