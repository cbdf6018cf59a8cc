/*
 * Serializable repair status, plus a flag telling whether a status was stored.
 */
using UnityEngine;

[System.Serializable]
public class RepairableData
{
    public bool hasStatus;
    public IRepairable.RepairStatus status;
}
