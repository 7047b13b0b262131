// What `show` prints of the Player job's components: the dog's state and stamina, its animator and
// effects and foot IK, the seesaw's and crate's motion, the sprint effect and the score.
using Jam;
using Solvador;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public static partial class Describe
{
    public static string Player(Component c) => c switch
    {
        PlayerController p => $"dog {Host.Get<object>(p, "state")}, {(p.Grounded ? "grounded" : "in the air")}, facing {p.transform.eulerAngles.y:F0}"
                              + $", tilt {Vector3.Angle(Vector3.up, p.transform.up):F1}, stamina {GameManager_S.Instance?.gameData.Stamina:F1}",
        Animator a => $"animator {a.stateName} {a.GetCurrentAnimatorStateInfo(0).normalizedTime:F2}",
        ParticleSystem ps => ps.isPlaying ? "particles playing" : "particles stopped",
        Rigidbody rb => $"rigidbody velocity {rb.velocity}, spin {rb.angularVelocity}, rotation {rb.transform.eulerAngles}",
        FullScreenFX fx when fx.material != null => $"sprint effect {fx.material.GetFloat(fx.intensityProperty):F2}",
        GameManager_S gm => $"score {gm.score.points} points, time {gm.score.time:mm\\:ss\\.ff}",
        PauseManager pm => pm.Paused ? "paused" : "running",
        TwoBoneIKConstraint ik => $"foot IK weight {ik.weight:F2}",
        _ => null,
    };
}
