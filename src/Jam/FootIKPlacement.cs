using System;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Jam
{
    public class FootIKPlacement : MonoBehaviour
    {
        [Serializable]
        public class Foot
        {
            public Transform target;
            public Transform tipBone;
            public TwoBoneIKConstraint constraint;
            [HideInInspector] public Vector3 desiredPos;
            [HideInInspector] public Quaternion desiredRot;
        }

        public Foot frontLeft, frontRight, backLeft, backRight;
        public Transform pelvis;

        public LayerMask groundMask = ~0;
        public float pelvisAdjustSpeed = 10f;
        public float maxPelvisDrop = 0.10f;
        public float weightSmooth = 12f;
        public float positionLerp = 18f;
        public float rotationLerp = 18f;

        // The height above the ground (e.g. 0.03 for 3cm)
        public float footHeight = 0f;

        // Number of rays in the ring search, and the height the ground rays start above the foot
        public int beamRaycastCount = 8;
        public float raycastUp = 0.6f;
        // Threshold for considering feet as aligned with ground (when the rot starts to rotate)
        public float alignDistance = 0.06f;

        private Animator _animator;

        /// <summary>
        /// Runs after animation so the bone poses read here are this frame's.
        /// </summary>
        void LateUpdate()
        {
            UpdateFoot(frontLeft);
            UpdateFoot(frontRight);
            UpdateFoot(backLeft);
            UpdateFoot(backRight);

            // control Hips height
            float minByFeet = Mathf.Min(frontLeft.desiredPos.y - frontLeft.tipBone.position.y,
                                        frontRight.desiredPos.y - frontRight.tipBone.position.y,
                                        backLeft.desiredPos.y - backLeft.tipBone.position.y,
                                        backRight.desiredPos.y - backRight.tipBone.position.y);
            float basePel = pelvis.position.y;
            // minByFeet is the smallest move of a foot from its animated height, so the hips follow
            // the foot that goes lowest, but never more than maxPelvisDrop below the current hips.
            // They can also rise when every foot is lifted.
            float targetPel = Mathf.Max(basePel + minByFeet, basePel - maxPelvisDrop);
            pelvis.position = new Vector3(pelvis.position.x,
                Mathf.Lerp(basePel, targetPel, pelvisAdjustSpeed * Time.deltaTime),
                pelvis.position.z);
        }

        void UpdateFoot(Foot foot)
        {
            if (foot.target == null || foot.tipBone == null) return;

            // base position and rot
            Vector3 basePos = foot.tipBone.position;
            Quaternion baseRot = foot.tipBone.rotation;

            // Ground detection
            Vector3 rayOrigin = basePos + Vector3.up * raycastUp;
            // The ray only reaches the bone's own height, so ground below the bone is not found by
            // the straight ray.
            float maxDist = raycastUp;
            bool hit = Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit hitInfo, maxDist, groundMask,
                QueryTriggerInteraction.Ignore);

            Vector3 newPos = Vector3.zero;

            if (hit)
            {
                // Target point below the tip bone
                float hitY = hitInfo.point.y + footHeight; // feet target + height from the ground
                // The target never goes below the animated tip bone, so the foot is lifted onto
                // the ground but never pulled down to it.
                float targetY = Mathf.Max(basePos.y, hitY);
                newPos = new Vector3(basePos.x, targetY, basePos.z);

                // Adjust foot rotation as you get closer to the ground
                float t = Mathf.Abs(basePos.y - hitY);
                // f is 1 at the ground and 0 once the gap reaches alignDistance; with 0.06, a 0.03
                // gap blends the rotation halfway to the slope.
                float f = Mathf.Clamp01(1f - t / Mathf.Max(0.0001f, alignDistance));
                Vector3 fwd = Vector3.ProjectOnPlane(foot.tipBone.forward, hitInfo.normal).normalized;
                // When the bone points along the normal, the projection is near zero and
                // LookRotation would have no usable forward.
                if (fwd.sqrMagnitude < 1e-4f) fwd = transform.forward;
                Quaternion alignRot = Quaternion.LookRotation(fwd, hitInfo.normal);

                foot.desiredRot = Quaternion.Slerp(baseRot, alignRot, f);
            }
            else
            {
                newPos = DetectBeamAndAdjustPosition(rayOrigin, foot);
                foot.desiredRot = baseRot;
            }


            // If ground was found, move IK weight toward 1
            // Otherwise fade it out and follow the animated pose
            if (newPos != Vector3.zero)
            {

                foot.constraint.weight = Mathf.MoveTowards(foot.constraint.weight, 1f, Time.deltaTime * weightSmooth);
                foot.desiredPos = newPos;

                var hint = foot.constraint.data.hint;
            }
            else
            {
                foot.constraint.weight = Mathf.MoveTowards(foot.constraint.weight, 0f, Time.deltaTime * weightSmooth);
                foot.desiredPos = basePos;
                foot.desiredRot = baseRot;
            }

            // Apply foot IK Target position
            foot.target.position = Vector3.Lerp(foot.target.position, foot.desiredPos, positionLerp * Time.deltaTime);
            foot.target.rotation = Quaternion.Slerp(foot.target.rotation, foot.desiredRot, rotationLerp * Time.deltaTime);
        }

        // Detect floor with many raycasts
        Vector3 DetectBeamAndAdjustPosition(Vector3 origin, Foot foot)
        {
            // raycast around ground
            int numRaycasts = beamRaycastCount; // number of raycasts
            for (int i = 0; i < numRaycasts; i++)
            {
                // With 8 rays the step is 45 degrees; zero rays skips the ring.
                float angle = (360f / numRaycasts) * i * Mathf.Deg2Rad;
                Vector3 offset = new Vector3(Mathf.Cos(angle) * raycastUp / 2, 0, Mathf.Sin(angle) * raycastUp / 2);

                if (Physics.Raycast(origin + offset, Vector3.down, out RaycastHit hit, raycastUp, groundMask,
                    QueryTriggerInteraction.Ignore))
                {
                    // The first ring ray that hits wins; the foot keeps its own x and z and stands
                    // footHeight above the ground found there.
                    return new Vector3(origin.x, hit.point.y + footHeight, origin.z);
                }
            }

            return Vector3.zero;
        }
    }
}
