using UnityEngine;

/// <summary>
/// A force at the contact point means standing off-centre tips the plank toward that side.
/// </summary>
public class Seesaw : WalkableObject
{
    public override void RegisterContact(Transform player, Vector3 worldPoint)
    {
        // Apply a downward torque at the contact point based on 'mass'
        float mass = this.defaultPlayerMass * 1;
        Vector3 downwardForce = Physics.gravity * mass * gravityScale;

        // Add the force at the contact point
        _rb.AddForceAtPosition(downwardForce, worldPoint, ForceMode.Force);
    }
}
