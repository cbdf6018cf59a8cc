/*
 * Marks an object an AI character can use, such as a bed, chair or stall. Every awake instance is
 * kept in the static AIUsables list, and OnDestroy removes it again. Init fills in missing
 * Position, Animator and Interactable references once. OnEnable runs Init before subscribing
 * InitialSceneCheck to the save system's saveDataApplied event, and OnDisable unsubscribes it.
 * InitialSceneCheck evaluates the Lua condition and shows or hides either the whole object or only
 * its Interactable.
 */
using System;
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Serialization;

public class AIUsable : MonoBehaviour
{
    public enum UsableType //if UsableType is added / modified, update swtiches on NPCMovementController (Start and Animate)
    {
        NULL,
        BED,
        CHAIR,
        BENCH,
        GUARD,
        COOK,
        HARVESTING,
        DOORBELL,
        STALL,
        LEAVE
    }

    /// <summary>
    /// The static list outlives single instances; the Contains check in Awake keeps entries unique.
    /// </summary>
    public static List<AIUsable> AIUsables = new List<AIUsable>();
    
    public UsableType Type;
    /// <summary>
    /// Holds the character currently occupying this usable. AIAgent.ClearTarget resets it to null
    /// when that agent lets go.
    /// </summary>
    public CharacterController2D UsedBy;
    public BuildingLocation LocatedIn;

    public GameObject Position;
    public SpriteRenderer SpriteRenderer;

    [Header("Position and Rotation Lock")]
    public bool freePosition;
    public bool forceExactPosition;
    public bool shouldForceRotation;
    public bool lookLeft;

    protected bool initPerformed;
    
    [TextArea, SerializeField] protected string luaCondition;
    [SerializeField] private bool deactivateFullyOnConditionsUnmet;
    
    public Interactable Interactable;
    protected Animator Animator { get; set; }

    protected virtual void Awake()
    {
        if (!AIUsables.Contains(this)) AIUsables.Add(this);
    }

    protected virtual void OnEnable()
    {
        if (!initPerformed)
            Init();
        
        SaveSystem.saveDataApplied += InitialSceneCheck;
    }

    protected virtual void OnDisable()
    {
        SaveSystem.saveDataApplied -= InitialSceneCheck;
    }

    protected virtual void OnDestroy()
    {
        if (AIUsables.Contains(this))
            AIUsables.Remove(this);
    }

    public virtual void Init()
    {
        if (initPerformed)
            return;
        
        // Position falls back to this object, so Position is non-null after Init.
        if (Position == null)
            Position = gameObject;

        if (Animator == null)
            Animator = GetComponent<Animator>();

        if (Interactable == null)
            Interactable = GetComponentInChildren<Interactable>();

        initPerformed = true;
    }

    [Space, SerializeField] protected bool checkLuaAtSceneStart = true;
    public virtual void InitialSceneCheck()
    {
        // Nothing happens when no condition is set or checkLuaAtSceneStart is off.
        if (string.IsNullOrEmpty(luaCondition) || !checkLuaAtSceneStart)
            return;

        // The condition is wrapped as "return (...)" so that a plain expression yields its boolean
        // result.
        var success = Lua.Run("return (" + luaCondition + ")").asBool;

        // With deactivateFullyOnConditionsUnmet the whole object is toggled; otherwise only the
        // Interactable child is, and the usable itself stays active.
        if (deactivateFullyOnConditionsUnmet)
            gameObject.SetActive(success);
        else
            Interactable.gameObject.SetActive(success);
    }
}
