// The dog in the Level scene: movement, stamina, jumps, slopes, footsteps, hits, bark, the special action,
// look sensitivity, reset, foot placement, the seesaw and the crate.
using System.Linq;
using Jam;
using Solvador;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another, so sharing the Engine collection keeps
/// these tests from driving the shared Host and scene at the same time.
/// </summary>
[Collection("Engine")]
public class PlayerTests : EngineTest
{
    readonly GameObject dog;
    readonly PlayerController pc;
    readonly Animator animator;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a freshly loaded Level
    /// scene and looks up its own dog, controller and animator.
    /// </summary>
    public PlayerTests()
    {
        SceneManager.LoadScene("Level");
        dog = GameObject.FindGameObjectWithTag("Player");
        pc = dog.GetComponent<PlayerController>();
        animator = dog.GetComponentInChildren<Animator>();
    }

    /// <summary>Puts the dog somewhere before its first frame (where ResetPosition returns it).</summary>
    void Place(float x, float y, float z, float yaw = 0f)
    {
        // Only the yaw is set, so the dog always starts upright.
        dog.transform.position = new Vector3(x, y, z);
        dog.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
    }

    /// <summary>Holds the keys for that many frames, then a frame with them released.</summary>
    static void Hold(int frames, params string[] keys)
    {
        Host.Hold(keys);
        Host.Frames(frames);
        // Releasing and then running one more frame lets the controller read the released keys, so
        // Hold(1, ...) spans two frames in all.
        Host.Release(keys);
        Host.Frame();
    }

    /// <summary>
    /// First throws if no transform has that name, and with duplicates it takes whichever comes
    /// first, so each looked-up name must be unique in the scene.
    /// </summary>
    static Transform Named(string name) => Object.FindObjectsOfType<Transform>().First(t => t.name == name);
    /// <summary>
    /// This counts playing sources, not plays, so a clip restarted on the same source still counts
    /// once.
    /// </summary>
    static int Sounds(string clip) => Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying && s.clip.name == clip);
    /// <summary>
    /// Reads the controller's private state field and compares it as text.
    /// </summary>
    string State => Host.Get<object>(pc, "state").ToString();
    /// <summary>
    /// eulerAngles.y lies in [0, 360), so a 90-degree turn left from 0 reads 270, and a facing back
    /// at 0 can read just under 360.
    /// </summary>
    float Yaw => dog.transform.eulerAngles.y;
    float Stamina { get => GameManager_S.Instance.gameData.Stamina; set => GameManager_S.Instance.gameData.Stamina = value; }

    [Fact]
    public void WKeyWalksAlongTheFacingAndADTurn()
    {
        // A key counts from the first frame it is read: a fresh level turns the full 90 degrees.
        Hold(30, "a");
        Assert.Equal(270f, Yaw, 0);
        // Turning right for as long brings the yaw back to 0, so the walk below runs along +z.
        Hold(30, "d");
        Hold(60, "w");
        Assert.InRange(dog.transform.position.z, 1.4f, 2f);
        Assert.Equal(0f, dog.transform.position.x, 2);
        Hold(30, "d");
        Assert.Equal(90f, Yaw, 0);
        var before = dog.transform.position;
        Hold(30, "w");
        // At yaw 90 the same key moves the dog along +x while z holds.
        Assert.True(dog.transform.position.x - before.x > 0.5f);
        Assert.Equal(before.z, dog.transform.position.z, 2);
        Hold(30, "a");
        // Yaws above 180 are mapped to negative values so that 359.9 compares as -0.1 against 0.
        Assert.Equal(0f, Yaw > 180f ? Yaw - 360f : Yaw, 0);
    }

    [Fact]
    public void SprintDrainsStaminaNeedsTheMinimumAndGroundRefills()
    {
        Host.Hold("w", "leftShift");
        Host.Frames(60);
        Assert.Equal("Sprint", State);
        // Sixty sprint frames leave stamina between 73 and 77.
        Assert.InRange(Stamina, 73f, 77f);
        Host.ReleaseAll();
        // Sixty walking frames cover 1.4 to 2 units, so more than 3 shows that sprinting is
        // faster.
        Assert.True(dog.transform.position.z > 3f);

        Host.Frames(30);
        // 15 is below the sprint minimum: twenty frames later the dog still walks, while stamina
        // has refilled to 16–19.5.
        Stamina = 15f;
        Host.Hold("w", "leftShift");
        Host.Frames(20);
        Assert.Equal("Walk", State);
        Assert.InRange(Stamina, 16f, 19.5f);
        Host.Frames(60);
        // Sixty more frames of refill pass the minimum and sprint starts while the keys are still
        // held.
        Assert.Equal("Sprint", State);
        Host.ReleaseAll();

        // Panting starts once inside its clip's length, not every frame.
        Stamina = 5f;
        Host.Frames(20);
        Assert.Equal(1, Sounds("dogPanting"));

        // No refill in the air.
        Host.Frames(40);
        Hold(1, "space");
        Host.Frames(5);
        // After the jump and five frames the dog is airborne; stamina must not change for the next
        // 30 frames.
        float inAir = Stamina;
        Host.Frames(30);
        Assert.False(pc.Grounded);
        Assert.Equal(inAir, Stamina);
    }

    [Fact]
    public void TwoJumpsInTheAirAtMostAndALandingSound()
    {
        // Five frames let the dog settle on the ground before the first jump.
        Host.Frames(5);
        Hold(1, "space");
        Assert.Equal(1, Sounds("jump"));
        Host.Frames(20);
        Assert.False(pc.Grounded);
        Assert.Equal("InAir", State); // still rising: not yet falling fast
        float v = Host.Get<float>(pc, "_verticalVelocity");
        Hold(1, "space");
        // The second press, made in the air, must add more than 2 to the vertical velocity.
        Assert.True(Host.Get<float>(pc, "_verticalVelocity") > v + 2f);
        Host.Frames(10);
        v = Host.Get<float>(pc, "_verticalVelocity");
        Hold(1, "space");
        // A third press lowers nothing from the cap: velocity keeps falling under gravity and the
        // count stays at 2.
        Assert.True(Host.Get<float>(pc, "_verticalVelocity") < v);
        Assert.Equal(2, Host.Get<int>(pc, "_jumpCount"));

        bool fell = false;
        // The loop is bounded at 300 frames so a dog that never lands fails the test instead of
        // hanging it; it records whether FreeFall was seen on the way down.
        for (int i = 0; i < 300 && !pc.Grounded; i++) { Host.Frame(); fell |= State == "FreeFall"; }
        Assert.True(fell);
        Host.Frames(5);
        Assert.Equal(0, Host.Get<int>(pc, "_jumpCount"));
        Assert.Equal(1, Sounds("landing"));
        Assert.Equal(0f, dog.transform.position.y, 2);
    }

    [Fact]
    public void StandsOnTheGroundAndTiltsOnTheSlopeUpToTheMaximum()
    {
        // Starts the dog at x = -6, at the foot of the slope.
        Place(-6f, 0f, 1.5f);
        Host.Frames(30);
        Assert.True(pc.Grounded);
        Assert.Equal(0f, dog.transform.position.y, 3);

        Hold(120, "w");
        Host.Frames(60);
        Assert.True(dog.transform.position.y > 0.5f);
        Assert.True(pc.Grounded);
        // The slope tilts the dog to 20 degrees from vertical.
        Assert.Equal(20f, Vector3.Angle(Vector3.up, dog.transform.up), 0);
        // The public field is read again on later frames, so lowering it mid-test caps the tilt at
        // 12 degrees.
        pc.maxSlopeTilt = 12f;
        Host.Frames(60);
        Assert.Equal(12f, Vector3.Angle(Vector3.up, dog.transform.up), 0);
    }

    [Theory]
    [InlineData(0f, "footstepsOnGrass")]
    [InlineData(10f, "footstepsOnConcrete")]
    public void FootstepsSoundByTheSurface(float z, string clip)
    {
        Place(0f, 0f, z);
        Hold(40, "w");
        Assert.True(Sounds(clip) > 0);
        // The surface under the dog picks one clip: z = 0 is grass, z = 10 is concrete, and the
        // other clip stays silent.
        Assert.Equal(0, Sounds(clip == "footstepsOnGrass" ? "footstepsOnConcrete" : "footstepsOnGrass"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AWallHitBouncesOnlyInTheAir(bool jump)
    {
        Place(-8f, 0f, 12.2f);
        Host.Hold("w");
        Host.Frames(20);
        if (jump) Hold(1, "space");
        Host.Frames(40);
        // The wall stops the dog short of z = 13.5 in both cases.
        Assert.True(dog.transform.position.z < 13.5f);
        // A bounce force pointing back along -z appears only when the dog jumped into the wall.
        Assert.Equal(jump, Host.Get<Vector3>(pc, "_bounceForce").z < -0.1f);
    }

    [Fact]
    public void RunningIntoTheTreePlaysItsSound()
    {
        Place(-3f, 0f, 7f);
        Hold(60, "w", "leftShift");
        Assert.True(dog.transform.position.z < 9.71f);
        Assert.Equal(1, Sounds("treeCollision"));
    }

    [Fact]
    public void BarkIsBlockedEarlyWhilePlayingAndWhilePaused()
    {
        var lines = Named("BarkLines").GetComponent<ParticleSystem>();
        Hold(1, "b");
        Assert.Equal(0, Sounds("bark"));
        // A bark pressed in the first frames is ignored: no sound, and the animator stays in
        // Locomotion.
        Assert.Equal("Locomotion", animator.stateName);

        Host.Frames(60);
        Hold(1, "b");
        Host.Frame();
        Assert.Equal(1, Sounds("bark"));
        Assert.True(lines.isPlaying);
        Assert.Equal("_POLYGON_Dog_Action_Standing_Bark", animator.stateName);
        Hold(1, "b");
        // A second press while the bark plays still leaves one playing bark source.
        Assert.Equal(1, Sounds("bark"));
        Host.Frames(70);
        Assert.False(lines.isPlaying);
        // Seventy frames later the particles have stopped and the controller's flag is cleared.
        Assert.False(Host.Get<bool>(pc, "isBarkAnimationPlaying"));

        PauseManager.Instance.TogglePause();
        // While paused the bark key does nothing; after unpausing it works again.
        Hold(1, "b");
        Assert.Equal(0, Sounds("bark"));
        PauseManager.Instance.TogglePause();
        Hold(1, "b");
        Assert.Equal(1, Sounds("bark"));
    }

    [Fact]
    public void EnterPlaysTheSpecialActionAndHoldsTheDogUntilItEnds()
    {
        Host.Frames(5);
        Hold(1, "enter");
        Assert.Equal("9_Standing_Poo", animator.stateName);
        Hold(50, "w");
        // Fifty frames of walking keys move the dog not at all while the action plays.
        Assert.Equal(0f, dog.transform.position.z, 3);
        Host.Frames(15);
        Assert.Equal("Locomotion", animator.stateName);
        Hold(30, "w");
        // Once the animator is back in Locomotion, the same key moves the dog forward again.
        Assert.True(dog.transform.position.z > 0.3f);
    }

    [Fact]
    public void ASensitivityChangeScalesLook()
    {
        Host.MouseDelta = new Vector2(1f, 0f);
        Host.Frames(30);
        // One unit of mouse delta per frame turns 3 degrees per frame: 30 frames give 90.
        Assert.Equal(90f, Yaw, 0);
        Host.Run(() => InputManager.Instance.SetXAxisSensitivity(-2.5f));
        Host.Frames(30);
        // After the change the next 30 frames add 45 degrees, 1.5 per frame, half the earlier
        // rate.
        Assert.Equal(135f, Yaw, 0);
    }

    [Fact]
    public void ResetPositionReturnsTheDogToItsStart()
    {
        // Place sets the start that ResetPosition returns to, here facing yaw 90.
        Place(-1f, 0f, 1f, 90f);
        Hold(60, "w", "d");
        Assert.True(Vector3.Distance(dog.transform.position, new Vector3(-1f, 0f, 1f)) > 1f);
        Host.Run(pc.ResetPosition);
        Host.Frame();
        Assert.Equal(new Vector3(-1f, 0f, 1f), dog.transform.position);
    }

    [Fact]
    public void TheFeetLiftOntoAStep()
    {
        var step = new GameObject("Step") { layer = LayerMask.NameToLayer("Ground") };
        // The box is centred at y 0.05 with height 0.1, so its top is at 0.1; it spans z 0.2 to
        // 0.4, under the front feet only.
        step.transform.position = new Vector3(0f, 0.05f, 0.3f);
        step.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.1f, 0.2f);
        Host.Frames(30);
        Assert.Equal(0.1f, Named("FrontLeftTarget").position.y, 2);
        Assert.Equal(0.1f, Named("FrontRightTarget").position.y, 2);
        Assert.Equal(0f, Named("BackLeftTarget").position.y, 2);
        Assert.Equal(0f, dog.transform.position.y, 3);
        Assert.Equal(0.45f, Named("Pelvis").position.y, 3); // the back feet stay where animated
    }

    [Fact]
    public void AFootOverALedgeStandsOnTheGroundFoundBesideIt()
    {
        var ledge = new GameObject("Ledge") { layer = LayerMask.NameToLayer("Ground") };
        // The ledge top is at y 1 (centre 0.5, height 1), and its front edge is at z 0.2 (centre
        // -0.4, depth 1.2).
        ledge.transform.position = new Vector3(0f, 0.5f, -0.4f);
        ledge.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 1.2f);
        Place(0f, 1f, 0f);
        Host.Frames(30);
        // The front-left target lies at z 0.3, 0.1 past the edge, yet it stays at the height of
        // the ledge top beside it.
        Assert.Equal(new Vector3(-0.12f, 1f, 0.3f), Named("FrontLeftTarget").position);
    }

    [Theory]
    [InlineData(1.8f)]
    [InlineData(-1.8f)]
    public void TheSeesawTipsTowardTheSideTheDogStandsOn(float z)
    {
        Place(-4f, 0.25f, 20f + z);
        Host.Frames(30);
        var plank = Named("Seesaw");
        // The plank ends are its local points at z ±2.5; the end on the dog's side must be more
        // than 0.05 lower than the other.
        float end = plank.TransformPoint(new Vector3(0f, 0f, System.Math.Sign(z) * 2.5f)).y;
        float other = plank.TransformPoint(new Vector3(0f, 0f, -System.Math.Sign(z) * 2.5f)).y;
        Assert.True(end < other - 0.05f);
        // Tipping turns the plank about its pivot without moving it.
        Assert.Equal(new Vector3(-4f, 0.15f, 20f), plank.position);
    }

    [Fact]
    public void WalkingIntoTheCratePushesIt()
    {
        Place(-2f, 0f, 4.6f);
        Hold(90, "w");
        var crate = Named("Crate");
        // Ninety frames of walking push the crate past z 6.5 while it keeps to x = -2 and rests at
        // y 0.4.
        Assert.True(crate.position.z > 6.5f);
        Assert.Equal(-2f, crate.position.x, 1);
        Assert.Equal(0.4f, crate.position.y, 3);
    }
}
