/*
 * Scatters prefabs along a smooth curve through the anchor points and drops each one onto whatever
 * groundMask hits below it. RespawnAll makes sure every prefab set has a child container, either
 * created or found by name. RespawnSet then clears that container and refills it: it estimates the
 * curve length, turns density into a count, spaces objects evenly in curve parameter, raycasts
 * each one down and orients it to the ground. Evaluate and EvaluateTangent map a 0–1 parameter
 * onto one cubic Bezier segment per anchor pair, and GetBezierForSegment derives that segment's
 * handles from the neighbouring anchors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class BezierGroundSpawner : MonoBehaviour
{
    [Header("Curve Settings")]
    [Tooltip("Anchor points the curve passes through. Handles are auto-derived; you only move anchors.")]
    public List<Vector3> anchors = new List<Vector3>();

    [Range(0,1)]
    [Tooltip("0 = loose, 1 = stiff. Typical 0–0.5.")]
    public float tension = 0f;

    [Tooltip("LayerMask used for ground/object raycasts (placement & snapping).")]
    public LayerMask groundMask = ~0;

    [Header("Sampling / Performance")]
    [Tooltip("Segments per Bezier between two anchors when computing length & draw.")]
    public int samplesPerSegment = 20;

    [Header("Prefab Sets")]
    public List<PrefabSet> prefabSets = new List<PrefabSet>();

    [Serializable]
    public class PrefabSet
    {
        public List<GameObject> prefabs = new List<GameObject>();

        // Objects per meter (approx).
        public float densityPerMeter = 0.25f;

        // Small randomized horizontal offset.
        public float offsetRadius = 0f;

        // Lift object off ground a tiny bit to avoid z-fighting.
        public float normalOffset = 0f;

        public bool alignToNormal = true;

        // Extra rotation applied after placement (deg).
        public Vector3 additionalEuler = Vector3.zero;

        public int seed = 0;

        [HideInInspector]
        public Transform container; // persistent parent for this set
    }

    public void RespawnAll()
    {
        if (!Application.isPlaying)
        {
            // In editor, we clear previous children to avoid duplication when editing handles.
            CleanupContainers();
        }
        EnsureContainers();

        for (int i = 0; i < prefabSets.Count; i++)
        {
            RespawnSet(i);
        }
    }

    void EnsureContainers()
    {
        // Create/attach per-set child containers, reusing existing ones by name.
        for (int i = 0; i < prefabSets.Count; i++)
        {
            var set = prefabSets[i];
            if (set.container == null)
            {
                // Containers are named by set index, so set 3 uses "__Spawned_03". After a reload,
                // the lost transform link is recovered by finding that child.
                var containerName = "__Spawned_" + i.ToString("00");
                var findThis = transform.Find(containerName);
                if(!findThis)
                {
                    var go = new GameObject(containerName);
                    go.hideFlags = HideFlags.None;
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;
                    set.container = go.transform;
                }
                else
                {
                    set.container = findThis;
                }
            }
        }
    }

    void CleanupContainers()
    {
        foreach (var set in prefabSets)
        {
            if (set == null || set.container == null)
                continue;
            // Children are destroyed from the last index down, so removing one never shifts the
            // indices still to visit.
            int c = set.container.childCount-1;
            while (c >= 0)
            {
                DestroyImmediate(set.container.GetChild(c).gameObject);
                c--;
            }
        }
    }

    void RespawnSet(int setIndex)
    {
        // At least two anchors are needed to form a segment; with fewer, existing children are
        // left as they are.
        if (anchors == null || anchors.Count < 2) return;
        var set = prefabSets[setIndex];
        if (set.container == null) return;

        // Clear current
        for (int ci = set.container.childCount - 1; ci >= 0; ci--)
        {
            DestroyImmediate(set.container.GetChild(ci).gameObject);
        }

        if (set.prefabs == null || set.prefabs.Count == 0 || set.densityPerMeter <= 0f)
            return;

        // Estimate length
        float length = EstimateCurveLength();

        // Determine number of objects
        int count = Mathf.Max(1, Mathf.CeilToInt(length * set.densityPerMeter));

        // RNG with seed (0 = random each regeneration)
        System.Random rng = set.seed == 0 ? new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue)) : new System.Random(set.seed);

        for (int i = 0; i < count; i++)
        {
            float t = (count == 1) ? 0.5f : (float)i / (count - 1);
            var worldPos = Evaluate(t);

            // Tiny random horizontal offset in the radius
            // Random direction
            float angle = (float)(rng.NextDouble() * Mathf.PI * 2.0);
            // The radius is uniform in [0, offsetRadius), so offsets cluster toward the curve
            // rather than spreading evenly over the disc.
            float radius = (float)rng.NextDouble() * set.offsetRadius;
            Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;

            // Raycast down from above the point to find ground
            var start = worldPos + new Vector3(offset.x, 0, offset.y) + Vector3.up * 500f;
            if (Physics.Raycast(start, Vector3.down, out var hit, 2000f, groundMask, QueryTriggerInteraction.Ignore))
            {
                // Use ground normal as local up
                Vector3 normal = hit.normal;
                Vector3 placePos = hit.point + normal * set.normalOffset;

                // Instantiate random prefab from set
                var prefab = set.prefabs[rng.Next(set.prefabs.Count)];
                if (prefab == null) continue;

                GameObject inst = Instantiate(prefab, set.container);

                inst.transform.position = placePos;
                if (set.alignToNormal)
                {
                    // Build a frame aligned to ground normal by projecting the curve tangent onto the ground plane
                    Vector3 tangent = EvaluateTangent(t);
                    Vector3 forwardOnPlane = Vector3.ProjectOnPlane(tangent, normal).normalized;
                    // If the tangent is zero or parallel to the ground normal, the projection
                    // vanishes, and world forward is used so that LookRotation still gets a valid
                    // direction.
                    if (forwardOnPlane.sqrMagnitude < 1e-6f) forwardOnPlane = Vector3.forward;

                    Quaternion alignQ = Quaternion.LookRotation(forwardOnPlane, normal);
                    inst.transform.rotation = alignQ;
                }

                // Optional extra rotation
                if (set.additionalEuler != Vector3.zero)
                    inst.transform.rotation *= Quaternion.Euler(set.additionalEuler);
            }
        }
    }

    /// <summary>
    /// Variant of RespawnSet that snaps the curve point itself through EvaluateGrounded, with no
    /// horizontal offset, so its random generator is used only for prefab picks.
    /// </summary>
    void RespawnSet_Old(int setIndex)
    {
        if (anchors == null || anchors.Count < 2) return;
        var set = prefabSets[setIndex];
        if (set.container == null) return;

        // Clear current
        for (int ci = set.container.childCount - 1; ci >= 0; ci--)
        {
            DestroyImmediate(set.container.GetChild(ci).gameObject);
        }

        if (set.prefabs == null || set.prefabs.Count == 0 || set.densityPerMeter <= 0f)
            return;

        // Estimate length
        float length = EstimateCurveLength();

        // Determine number of objects
        int count = Mathf.Max(1, Mathf.CeilToInt(length * set.densityPerMeter));

        // RNG with seed (0 = random each regeneration)
        System.Random rng = set.seed == 0 ? new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue)) : new System.Random(set.seed);

        for (int i = 0; i < count; i++)
        {
            float t = (count == 1) ? 0.5f : (float)i / (count - 1);
            var guide = EvaluateGrounded(t, out var groundNormal);
            
            if (guide != null)
            {
                // Instantiate random prefab from set
                var prefab = set.prefabs[rng.Next(set.prefabs.Count)];
                if (prefab == null) continue;

                GameObject inst = Instantiate(prefab, set.container);
                inst.transform.position = guide.Value + groundNormal * set.normalOffset;
                if (set.alignToNormal)
                {
                    Vector3 tangent = EvaluateTangent(t);
                    Vector3 forwardOnPlane = Vector3.ProjectOnPlane(tangent, groundNormal).normalized;
                    if (forwardOnPlane.sqrMagnitude < 1e-6f) forwardOnPlane = Vector3.forward;

                    Quaternion alignQ = Quaternion.LookRotation(forwardOnPlane, groundNormal);
                    inst.transform.rotation = alignQ;
                }

                // Optional extra rotation
                if (set.additionalEuler != Vector3.zero)
                    inst.transform.rotation *= Quaternion.Euler(set.additionalEuler);
            }
        }
    }
    
    /// <summary>
    /// Returns null on a miss and sets the normal to world up, so the out value is always assigned.
    /// </summary>
    Vector3? EvaluateGrounded(float t, out Vector3 hitNormal)
    {
        var p = Evaluate(t);
        var start = p + Vector3.up * 500f;
        if (Physics.Raycast(start, Vector3.down, out var hit, 2000f, groundMask, QueryTriggerInteraction.Ignore))
        {
            hitNormal = hit.normal;
            return hit.point;
        }
        hitNormal = Vector3.up;
        return null;
    }

    float EstimateCurveLength()
    {
        // Crude polyline sum with subdivisions per segment
        float length = 0f;
        Vector3 prev = Evaluate(0f);
        // Example: 3 anchors at 20 samples per segment sum 40 chords, and the floor of 4 covers
        // tiny settings. A chord sum is never longer than the true curve.
        int total = Mathf.Max(4, samplesPerSegment * Mathf.Max(1, anchors.Count - 1));
        for (int i = 1; i <= total; i++)
        {
            float t = (float)i / total;
            Vector3 cur = Evaluate(t);
            length += Vector3.Distance(prev, cur);
            prev = cur;
        }
        return length;
    }

    // Main curve: Catmull-Rom → converted to Bezier controls internally
    public Vector3 Evaluate(float t)
    {
        t = Mathf.Clamp01(t);
        int segCount = Mathf.Max(1, anchors.Count - 1);
        float scaled = t * segCount;
        // With 3 anchors, t = 0.75 gives scaled 1.5, segment 1 and localT 0.5. At t = 1 the Min
        // keeps segment 1 with localT 1, so the last anchor is reached.
        int i = Mathf.Min(segCount - 1, Mathf.FloorToInt(scaled));
        float localT = scaled - i;

        GetBezierForSegment(i, out var p0, out var p1, out var p2, out var p3);
        return Bezier(p0, p1, p2, p3, localT);
    }

    public Vector3 EvaluateTangent(float t)
    {
        t = Mathf.Clamp01(t);
        int segCount = Mathf.Max(1, anchors.Count - 1);
        float scaled = t * segCount;
        int i = Mathf.Min(segCount - 1, Mathf.FloorToInt(scaled));
        float localT = scaled - i;

        GetBezierForSegment(i, out var p0, out var p1, out var p2, out var p3);
        return BezierTangent(p0, p1, p2, p3, localT).normalized;
    }

    void GetBezierForSegment(int i, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
    {
        // Catmull-Rom neighbors
        Vector3 a0 = anchors[Mathf.Max(0, i - 1)];
        Vector3 a1 = anchors[i];
        Vector3 a2 = anchors[Mathf.Min(anchors.Count - 1, i + 1)];
        Vector3 a3 = anchors[Mathf.Min(anchors.Count - 1, i + 2)];

        // Catmull-Rom to Bezier conversion:
        // Using centripetal-ish scaling (simple uniform Catmull-Rom -> Bezier handles)
        // Tension scales handle lengths.
        float h = (1 - tension) / 6f;

        p0 = a1;
        p3 = a2;
        Vector3 m1 = (a2 - a0) * h;
        Vector3 m2 = (a3 - a1) * h;

        p1 = a1 + m1;
        p2 = a2 - m2;
    }

    static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1f - t;
        // Bernstein form of the cubic: t = 0 gives p0 and t = 1 gives p3, so the curve passes
        // through every anchor.
        return u*u*u*p0 + 3f*u*u*t*p1 + 3f*u*t*t*p2 + t*t*t*p3;
    }

    static Vector3 BezierTangent(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1f - t;
        // Derivative of cubic Bezier
        return (3f*u*u)*(p1 - p0) + (6f*u*t)*(p2 - p1) + (3f*t*t)*(p3 - p2);
    }

    void OnValidate()
    {
        // Keeps at least 4 samples per segment whenever the value changes in the inspector.
        samplesPerSegment = Mathf.Max(4, samplesPerSegment);
    }
}
