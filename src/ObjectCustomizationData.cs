/*
 * Serializable index of the held item, defaulting to -1 in a new record.
 */
using UnityEngine;

[System.Serializable]
public class ObjectCustomizationData
{
    public int holdingItem = -1;
}
