/*
 * Faction asset, creatable from the asset menu, that adds a flag sprite and a stamp sprite.
 */
using UnityEngine;
using PixelCrushers.QuestMachine;
using PixelCrushers;

[CreateAssetMenu(menuName = "Pixel Crushers/Quest Machine/Generator/WTIH Faction")]
public class WTIHFaction : Faction
{
    [SerializeField] public Sprite Flag;
    [SerializeField] public Sprite Stamp;
}
