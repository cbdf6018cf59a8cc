/*
 * Keeps a static registry of every live OutsideWall, adding each instance once on Awake and
 * dropping it on OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutsideWall : MonoBehaviour
{
    public static List<OutsideWall> outsideWalls = new();

    private void Awake()
    {
        if (!outsideWalls.Contains(this))
            outsideWalls.Add(this);
    }

    private void OnDestroy()
    {
        if (outsideWalls.Contains(this))
            outsideWalls.Remove(this);
    }
}
