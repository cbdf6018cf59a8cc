/*
 * Represents a building with entrance and exit doorway points, an optional interior environment,
 * and the usables, savers and NPCs inside it. Init runs once, from Awake or earlier from another
 * caller. It links the exit and the listed NPCs to this building, sets up child usables, refreshes
 * NPC visibility and starts any child notice-board quest generation. AddCharacter and
 * RemoveCharacter keep npcsInside free of duplicates. LateUpdate assigns this building to the
 * player when the interior is showing and the player has no location yet.
 */
using System;
using System.Collections.Generic;
using PixelCrushers;
using UnityEngine;

public class BuildingLocation : MonoBehaviour
{
    public DoorwayPoint entrance;
    public DoorwayPoint exit;
    public GameObject insideEnvironment;

    [Space]
    public AIUsable[] usables;
    [SerializeField] private bool checkUsablesPresenceOnEnter;
    public Saver[] saversInside;

    [Space, SerializeField]
    private List<NPCMovementController> npcsInside;
    
    private bool initPerformed;

    private void Awake()
    {
        if (!initPerformed)
            Init();
    }

    public void Init()
    {
        if (entrance != null)
            entrance.Init();
        if (exit != null)
        {
            exit.Init();
            // The exit is claimed only when this building has an interior and the exit has no
            // location yet.
            if (exit.LocatedIn == null && insideEnvironment != null)
                exit.LocatedIn = this;
        }

        foreach (var npc in npcsInside)
        {
            if (npc.LocatedIn == null)
                npc.LocatedIn = this;
        }
        
        InitializeUsableObjectRelated();
        
        UpdateCharactersInside();
        var questGiver = GetComponentInChildren<NoticeBoardQuestGiver>();
        if (questGiver != null)
            questGiver.StartQuestGeneration();
        
        initPerformed = true;
    }

    private void LateUpdate()
    {
        // This only fills an empty player location; a player already placed elsewhere is left as
        // is.
        if (insideEnvironment != null && PlayerController.Instance.LocatedIn == null && insideEnvironment.gameObject.activeInHierarchy)
            PlayerController.Instance.LocatedIn = this; 
    }

    public void InitializeUsableObjectRelated()
    {
        // Passing true includes inactive children, so hidden usables and savers are collected too.
        usables = GetComponentsInChildren<AIUsable>(true);
        if (insideEnvironment != null)
            saversInside = insideEnvironment.GetComponentsInChildren<Saver>(true);
        
        foreach (var usable in usables)
        {
            // The doorway points are skipped because Init has already initialised them above.
            if (usable == entrance || usable == exit)
                continue;
            
            usable.Init();

            if (checkUsablesPresenceOnEnter)
                usable.InitialSceneCheck();
            
            // Only usables that are inactive at this point get this building as their location
            // here.
            if (!usable.gameObject.activeInHierarchy)
                usable.LocatedIn = this;
        }
    }

    public void AddCharacter(NPCMovementController npc)
    {
        if (!npcsInside.Contains(npc))
            npcsInside.Add(npc);
    }
    
    public void RemoveCharacter(NPCMovementController npc)
    {
        if (npcsInside.Contains(npc))
            npcsInside.Remove(npc);
    }
    
    public void UpdateCharactersInside()
    {
        foreach (var npc in npcsInside)
        {
            // An NPC without an ObjectSprite is treated as uninitialised and gets Init before its
            // sprite is used.
            if (npc.ObjectSprite == null)
                npc.Init();
            
            npc.LocatedIn = this;
            
            if (npc.gameObject.activeInHierarchy)
                npc.ObjectSprite.enabled = insideEnvironment == null || insideEnvironment.gameObject.activeInHierarchy;

            var checkPresence = npc.GetComponent<CheckObjectScenePresence>();
            if (checkPresence != null)
                checkPresence.CheckPresence();
        }
    }
}
