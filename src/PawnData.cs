/*
 * Serializable pawn state: status flags, grid position, held items as a string, and a
 * next-position index.
 */
using UnityEngine;

[System.Serializable]
public class PawnData
{
    public bool hasBeenRecorded;
    public bool deleted;
    public bool revealed;

    public int xPos;
    public int yPos;

    public string holdingItems;

    public int optionalNextPosIndex;
}
