/*
 * Each frame, sets the parent animator's Shaking flag to whether any tracked physics object is
 * moving. Objects join the list on entering the trigger and leave it on exiting, with no
 * duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShakyBridge : MonoBehaviour
{
    /// <summary>
    /// Serialized, so objects listed in the inspector are tracked from the start.
    /// </summary>
    [SerializeField] private List<PhysicsObject> linkedObjects = default;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponentInParent<Animator>();
    }

    private void LateUpdate()
    {
        animator.SetBool("Shaking", CheckObjectsMovement());
    }

    private bool CheckObjectsMovement()
    {
        // One moving object is enough to shake the bridge, and an empty list means no shaking.
        foreach (PhysicsObject physicsObject in linkedObjects)
            if (physicsObject.IsMoving())
                return true;
        return false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        PhysicsObject physicsObject = collision.GetComponent<PhysicsObject>();
        if (physicsObject != null && !linkedObjects.Contains(physicsObject))
        {
            linkedObjects.Add(physicsObject);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        PhysicsObject physicsObject = collision.GetComponent<PhysicsObject>();
        if (physicsObject != null && linkedObjects.Contains(physicsObject))
            linkedObjects.Remove(physicsObject);
    }
}
