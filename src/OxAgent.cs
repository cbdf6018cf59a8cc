/*
 * Declares OxAgent as an NPCAgent with nothing added, so it inherits the schedule and follow
 * behaviour unchanged.
 */
using UnityEngine;
using PixelCrushers;

public class OxAgent : NPCAgent
{
}
