using DG.Tweening;
using Elendow.SpritedowAnimator;
using Pathfinding;
using PixelCrushers;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A pawn is an entity that occupies a position on the map. It has a pawn controller that handles movement.
/// It also has an animator that handles the animations.
/// </summary>
[RequireComponent(typeof(SingleNodeBlocker))]
public class PawnController : Saver
{
    protected PawnData p_data = new PawnData();

    [SerializeField] protected CharacterController2D.State state;
    [SerializeField] protected float moveToTileSpeed = .25f;
    [SerializeField] protected float delayInBetweenMoves = .25f;

    public bool BlockPlayer = true;

    //Animation settings
    private readonly string[] idleAnimations = { "IDLE_WEST", "IDLE_EAST", "IDLE_SOUTH", "IDLE_NORTH" };
    private readonly string[] walkAnimations = { "WALK_WEST", "WALK_EAST", "WALK_SOUTH", "WALK_NORTH" };

    [Header("Animation Settings")]
    [SerializeField] private float animationYOffset = 1;
    [SerializeField] private float fadeTime = .1f;
    [SerializeField] protected float fallRevealTime = .25f;

    //Where can it walk
    [SerializeField] protected System.Collections.Generic.List<TileSettings.Biome> walkableTiles;


    [Space]
    [SerializeField] private Vector2Int size;

    ///Movement
    protected DG.Tweening.Sequence currentMove;

    /// Properties
    //Flags and states
    public virtual CharacterController2D.State State
    { get { return state; } set
        {
            state = value;
        } }
    public virtual Elendow.SpritedowAnimator.SpriteAnimator PawnAnimator { get => defaultPawnAnimator; }
    [SerializeField] private SpriteAnimator defaultPawnAnimator;
    public Vector3Int CurrentPosition { get; set; }

    public Vector2 LastOrientation { get; set; }
    protected Vector2Int Size { get => size; }
    protected SingleNodeBlocker blocker;

    #region Overrides
    public override void Awake()
    {
        base.Awake();
        // Unsubscribed in OnDestroy; without that the static event would keep calling into a
        // destroyed pawn.
        SaveSystem.saveDataApplied += OnSaveDataApplied;

        defaultPawnAnimator = GetComponentInChildren<SpriteAnimator>();
        blocker = GetComponent<SingleNodeBlocker>();
        // Casting truncates toward zero, so a pawn placed at -0.5 lands on tile 0, not -1.
        CurrentPosition = new Vector3Int((int)transform.position.x, (int)transform.position.y, 0);
    }

    /// <summary>
    /// Initialize pawn data stuff here.
    /// </summary>
    public override void Start()
    {
        base.Start();

        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
            r.sortingOrder = 0;

        if (blocker == null)
        {
            blocker = gameObject.AddComponent<SingleNodeBlocker>();
        }
        // Reassigned after save data loads as well, since OnSaveDataApplied blocks the node
        // through this manager.
        blocker.manager = MapManager.Instance.GetComponent<BlockManager>();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    public override void OnDestroy()
    {
        SaveSystem.saveDataApplied -= OnSaveDataApplied;
        currentMove?.Kill();
        // Records a final snapshot on destroy so a later save still holds this pawn's last
        // position.
        SaveSystem.currentSavedGameData.SetData(key, -1, RecordData());
        base.OnDisable();
    }
    #endregion

    #region Movement

    /// <summary>
    /// Basic movement.
    /// </summary>
    protected virtual void MoveForward(Vector2 orientation, bool canMove = true)
    {
        DG.Tweening.Sequence moveSequence = DG.Tweening.DOTween.Sequence();
        // Kept so OnDestroy can kill a move still in flight.
        currentMove = moveSequence;
        
        LastOrientation = orientation;
        Vector3Int finalPos = new Vector3Int();

        SetAnimationState(walking: true);

        if (!canMove) //Cannot move that way
        {
            //Moves half the tile, then resets back to position while animator is on moving.
            Vector3Int resetPos = new Vector3Int(CurrentPosition.x, CurrentPosition.y, (int)transform.position.z);

            // Half a tile toward the blocked side, e.g. from (3,5) facing east the pawn reaches x
            // 3.5 and returns to 3.
            Vector3 bounceOffPos = new Vector3(CurrentPosition.x + orientation.x/2, CurrentPosition.y + orientation.y/2, (int)transform.position.z);

            moveSequence.Append(orientation.x != 0 ?
                transform.DOMoveX(bounceOffPos.x, moveToTileSpeed/2) :
                transform.DOMoveY(bounceOffPos.y, moveToTileSpeed/2));


            //Return to original position
            moveSequence.Append(orientation.x != 0 ?
                transform.DOMoveX(resetPos.x, moveToTileSpeed/2) :
                transform.DOMoveY(resetPos.y, moveToTileSpeed/2));
        }
        else
        {
            //Get final pos
            finalPos = new Vector3Int(CurrentPosition.x + Mathf.RoundToInt(orientation.x), CurrentPosition.y + Mathf.RoundToInt(orientation.y), (int)transform.position.z);

            //Record current pos
            CurrentPosition = new Vector3Int(finalPos.x, finalPos.y, 0);

            //Apply movement
            moveSequence.Append(orientation.x != 0 ? 
                transform.DOMoveX(finalPos.x, moveToTileSpeed) : 
                transform.DOMoveY(finalPos.y, moveToTileSpeed));
        }

        //Special multi-layer handling.
        if (!CompareTag("Player"))
        {
            if(orientation.y != 0)
            {
                // Moving down switches layer over half the step, moving up over a quarter; with
                // speed .25 that is .125 or .0625 seconds.
                float offsetY = orientation.y < 0 ? moveToTileSpeed / 2 : moveToTileSpeed / 4;

                // Z goes to 3 at the start and back to 2 at the end of the step, overlapping the
                // move tween.
                moveSequence.Insert(0, transform.DOMoveZ(3, offsetY));

                moveSequence.Insert(moveToTileSpeed - offsetY, transform.DOMoveZ(2, offsetY));
            }

        }

        //Get tile before and after move
        TileBase targetTile = (!canMove) ? MapManager.GetTile(new Vector3Int(CurrentPosition.x + (int)orientation.x, CurrentPosition.y + (int)orientation.y, 0))
            : MapManager.GetTile(CurrentPosition);

        // Only types deriving from NPCPawn wait; NPCPawn itself fails IsSubclassOf and gets no
        // pause.
        if (GetType().IsSubclassOf(typeof(NPCPawn)) && delayInBetweenMoves != 0)
        {
            //NPCs wait a moment between moves.
            moveSequence.AppendInterval(delayInBetweenMoves);
        }

        moveSequence.OnComplete(() => PerformOnCompleteMove(orientation, canMove, targetTile));

        // Runs on the fixed update, so move timing follows physics steps rather than frame rate.
        moveSequence.SetUpdate(UpdateType.Fixed);
    }

    protected void SetAnimationState(bool walking)
    {
        string[] arr = walking ? walkAnimations : idleAnimations;

        string animName;

        // Vertical orientation wins; with no orientation at all the west animation plays.
        if (LastOrientation.y != 0)
        {
            animName = LastOrientation.y > 0 ? arr[3] : arr[2];
        }
        else
        {
            animName = LastOrientation.x > 0 ? arr[1] : arr[0];
        }

        //Non-player pawns prefix the animation name with their own name.
        if (!CompareTag("Player"))
        {
            // Non-player animations are looked up as "<objectName>_WALK_EAST" and so on, so clips
            // must follow that naming.
            animName = name + "_" + animName;
        }

        PawnAnimator.Play(animName);
    }

    #endregion

    #region Collision

    /// <summary>
    /// Returns true if a pawn can move towards position. Override this with custom collision checking.
    /// </summary>
    public virtual bool CanMove(Vector3Int pos, out TileBase correspondingTile)
    {
        correspondingTile = MapManager.GetTile(pos);

        // A tile with no entry in TilesData counts as not walkable, as does an empty cell.
        bool walkableTile = correspondingTile != null && MapManager.TilesData.ContainsKey(correspondingTile)
            && walkableTiles.Contains(MapManager.TilesData[correspondingTile].tileBiome) ;

        if (walkableTile)
        {
            //Tiles with blocking interactions aren't walkable
            if (MapManager.TilesData[correspondingTile] is var currTile && currTile != null
                && (currTile.interactions == TileSettings.InteractionFlags.DONTUSE
                || currTile.interactions == TileSettings.InteractionFlags.NPC
                || currTile.interactions == TileSettings.InteractionFlags.PORTAL))
            {
                walkableTile = false;
            }
        }

        // Tiles still being animated block movement even when otherwise walkable.
        return walkableTile && !MapManager.TilesBeingAnimated.Contains(pos);
    }

    /// <summary>
    /// Logic to happen on pawn on move completion.
    /// </summary>
    protected virtual void PerformOnCompleteMove(Vector2 orientation, bool canMove, TileBase targetTile)
    {
        // Cleared so a finished move is no longer killed on destroy.
        currentMove = null;
        SetAnimationState(walking: false);
    }

    /// <summary>
    /// Plays a vertical animation that simulates a pawn jumping into/ outof a hole.
    /// </summary>
    public DG.Tweening.Sequence PlayVerticalAnimation(bool fall, Vector3Int targetPos, float delay = 0)
    {
        if (fall)
        {
            // Only a fall moves the logical position; climbing out leaves CurrentPosition where it
            // was.
            CurrentPosition = new Vector3Int(targetPos.x, targetPos.y, 0);
        }

        // Fall starts invisible and raised by animationYOffset, then fades in and drops; climbing
        // out runs the reverse.
        PawnAnimator.SpriteRenderer.color = new Color(1, 1, 1, fall ? 0 : 1);
        PawnAnimator.SpriteRenderer.transform.localPosition = new Vector3(0, fall ? animationYOffset : 0, 0);

        DG.Tweening.Sequence moveSequence = DG.Tweening.DOTween.Sequence();

        moveSequence.Insert(0 + delay, PawnAnimator.SpriteRenderer.DOFade(fall ? 1 : 0, fadeTime));
        moveSequence.Insert(0 + delay, PawnAnimator.SpriteRenderer.transform.DOLocalMoveY(fall ? 0 : animationYOffset, fallRevealTime));
        moveSequence.Play();
        return moveSequence;
    }

    /// <summary>
    /// Makes the pawn visually "slide" to its new position. Doesn't influence the actual grid.
    /// The pawn should've already been added to the PawnsToSlide dictionary.
    /// </summary>
    public void CachePawnSlide()
    {
        //Remove from pawns to slide list
        Vector3Int cachePos = new Vector3Int();
        // If the key is absent, cachePos stays (0,0,0) and the pawn slides to the origin.
        MapCacheManipulation.PawnsToSlide.Remove(key, out cachePos);

        Sequence moveSequence = DOTween.Sequence();

  
        //Record current pos
        CurrentPosition = new Vector3Int(cachePos.x, cachePos.y, 0);

        //Apply movement
        Vector3Int finalPos = new Vector3Int(CurrentPosition.x, CurrentPosition.y, (int)transform.position.z);

        moveSequence.Insert(0, transform.DOMove(finalPos, moveToTileSpeed));

        // Snaps to the exact tile at the end so tween rounding leaves no drift.
        moveSequence.OnComplete(() => transform.position = finalPos);
    }

    /// <summary>
    /// Simple movement animation
    /// </summary>
    public void SlidePawnToNewPos(Vector3Int newPos)
    {
        Sequence moveSequence = DOTween.Sequence();


        //Record current pos
        CurrentPosition = new Vector3Int(newPos.x, newPos.y, 0);

        //Apply movement
        Vector3Int finalPos = new Vector3Int(CurrentPosition.x, CurrentPosition.y, (int)transform.position.z);

        // Runs independently of currentMove, so a step already in progress is not stopped.
        moveSequence.Insert(0, transform.DOMove(finalPos, moveToTileSpeed));

        moveSequence.OnComplete(() => transform.position = finalPos);
    }
    #endregion

    #region Interactions
    /// <summary>
    /// Cache player pawn as the last pawn we interacted with. Will be used to check animation direction.
    /// The inherited version of this method should do the actual interaction.
    /// </summary>
    public virtual void ActionOnInteract()
    {
        // Only records the target; subclasses call this first, then do the real interaction.
        PlayerPawn.LastTargetPawn = this;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Returns true if this pawn is on a specific position.
    /// </summary>
    public virtual bool IsOnTile(Vector3Int pos)
    {
        //If at least 50% transparent, then return false (we're also hiding this object so this a quick way to prevent interactions)
        if (!gameObject.activeInHierarchy || PawnAnimator.SpriteRenderer.color.a < .5f) return false;

        // A zero size means one tile; otherwise the pawn covers Size.x by Size.y tiles up and
        // right of CurrentPosition.
        if (Size == Vector2Int.zero)
            return CurrentPosition == pos;
        else //Multiple Tiles
        {
            for (int y = 0; y < Size.y; y++)
            {
                for (int x = 0; x < Size.x; x++)
                {
                    if (pos == CurrentPosition + new Vector3Int(x, y, 0))
                        return true;
                }
            }
            return false;
        }
    }
    #endregion

    #region Saving/Loading
    public override string RecordData()
    {
        // Marks that a position was saved, so loading uses it instead of the scene position.
        p_data.hasBeenRecorded = true;

        // Deleted pawns keep their last stored position, not the current one.
        if (p_data.deleted) return SaveSystem.Serialize(p_data);

        p_data.xPos = CurrentPosition.x;
        p_data.yPos = CurrentPosition.y;

        return SaveSystem.Serialize(p_data);
    }

    public override void ApplyData(string s)
    {
        // Null from deserialize leaves the current data untouched.
        PawnData data = SaveSystem.Deserialize<PawnData>(s, p_data);
        if (data == null) return;
        p_data = data;

        if (p_data.deleted)
        {
            // A pawn saved as deleted is removed again on every load.
            Destroy(gameObject);
            return;
        }

        //Used for loading data, positions updated where needed.
        CurrentPosition = new Vector3Int((!p_data.hasBeenRecorded) ? Mathf.FloorToInt(transform.position.x):p_data.xPos, (!p_data.hasBeenRecorded) ? Mathf.FloorToInt(transform.position.y) : p_data.yPos, 0);
        transform.position = new Vector3(CurrentPosition.x, CurrentPosition.y, transform.position.z);
    }

    protected virtual void OnSaveDataApplied()
    {
        if(blocker != null)
        {
            blocker.manager = MapManager.Instance.GetComponent<BlockManager>();
            // Marks the loaded tile as occupied for pathfinding after positions are restored.
            blocker.BlockAt(CurrentPosition);
        }
    }
    #endregion

}
