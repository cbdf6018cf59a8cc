/*
 * Pushes a physics object at a constant horizontal speed, objectSpeed, by rewriting its input
 * velocity before each base physics step.
 */
using UnityEngine;

public class AutoMovingPhysicsObject : PhysicsObject
{
    public float objectSpeed = 1;

    protected override void FixedUpdate()
    {

        ComputeInputVelocity(-1);
        base.FixedUpdate();
    }

    protected override void ComputeInputVelocity(float speed = -1)
    {
        inputVelocity.x = objectSpeed;
    }

}
