/*
 * Codex asset holding a perk's Lua script, edited as multi-line text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Perk", menuName = "Building/Perk")]
public class PerkSO : CodexElement
{
    [TextArea]
    public string luaCode;
}
