/*
 * Base for physics objects the player can stand on. Awake caches the required Rigidbody and
 * Collider, and subclasses override RegisterContact to apply the simulated player weight.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public abstract class WalkableObject : MonoBehaviour
{
    [Header("Player weight simulation")]
    public float defaultPlayerMass = 40f;
    public float gravityScale = 1f;

    protected Rigidbody _rb;
    private Collider _col;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _col = GetComponent<Collider>();
    }

    public virtual void RegisterContact(Transform player, Vector3 worldPoint)
    {
    }
}
