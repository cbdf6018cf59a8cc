/*
 * Repairable bridge that, once working through repair or loaded save data, rebuilds its parent's
 * polygon collider from the current sprite's physics shapes and hides the repair interactable.
 * ReturnToBroken sets it back to broken and shows the interactable again.
 */
using System.Collections.Generic;
using UnityEngine;
using RepairStatus = IRepairable.RepairStatus;

public class RepairableBridge : RepairableObject
{
    public override void Awake()
    {
        animator = GetComponentInParent<Animator>();
        base.Awake();
    }

    public override void ApplyData(string s)
    {
        base.ApplyData(s);
        if (status == RepairStatus.WORKING)
        {
            // FixBridge runs 0.1 s later and rechecks the status, so a return to broken in between
            // leaves the collider alone.
            Invoke("FixBridge", .1f);
            GetComponentInChildren<Interactable>(true).gameObject.SetActive(false);
        }
    }

    public override void OnRepair()
    {
        base.OnRepair();
        if (status == RepairStatus.WORKING)
            Invoke("FixBridge", .1f);
    }

    private void FixBridge()
    {
        if (status == RepairStatus.BROKEN)
            return;
        //Fix the collider
        PolygonCollider2D activeCollider = GetComponentInParent<PolygonCollider2D>();
        Sprite sprite = GetComponentInParent<SpriteRenderer>().sprite;
        // Setting the count to zero first clears every old path, and the count is then set to the
        // sprite's shape count.
        activeCollider.pathCount = 0;
        activeCollider.pathCount = sprite.GetPhysicsShapeCount();
        List<Vector2> path = new List<Vector2>();
        for (int i = 0; i < activeCollider.pathCount; i++)
        {
            path.Clear();
            sprite.GetPhysicsShape(i, path);
            activeCollider.SetPath(i, path);
        }
        GetComponentInChildren<Interactable>(true).gameObject.SetActive(false);
    }

    public void ReturnToBroken()
    {
        status = RepairStatus.BROKEN;
        GetComponentInChildren<Interactable>(true).gameObject.SetActive(true);
        animator.SetBool("Repaired", false);
    }
}
