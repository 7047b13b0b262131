// Stand-in for the Animation Rigging package's two-bone IK constraint (UnityEngine.Animations.Rigging):
// its weight and bone data only; no pose is solved.
namespace UnityEngine.Animations.Rigging
{
    public struct TwoBoneIKConstraintData
    {
        public Transform hint;
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        public float weight = 1f;
        public TwoBoneIKConstraintData data;
    }
}
