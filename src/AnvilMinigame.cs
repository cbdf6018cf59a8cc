/*
 * Runs an anvil crafting minigame in which the player hammers excess metal tiles off a 5x3 grid
 * until the ingot matches a target shape. SetDifficulty must run before SetPatterns, because the
 * hit count and excess-tile count it sets decide how much excess SetPatterns grows around the
 * randomly placed target. PrepareForStart then draws both grids, and StartMinigame enables
 * hitting. Each hit sets canHit to false in HitMetal until AllowHit is called; RegisterMetalHit
 * spends the hit and removes the tile, and AllowHit checks for a match. LateUpdate moves the
 * hammer and aim each frame and ends the game on a match or when hits run out, passing the result
 * to the station's CraftingStationUI.
 */
using System;
using Elendow.SpritedowAnimator;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class AnvilMinigame : Minigame
{
    /// <summary>
    /// From this forge level on, the hammer no longer sweeps on its own and the player can move it
    /// in both axes. Below it, the hammer sweeps horizontally and only vertical input is accepted.
    /// </summary>
    readonly int levelToAllowHorizontalMovement = 3;

    [Header("World Anvil")]
    [SerializeField] private GameObject anvilMetal;

    [SerializeField] private AnimationClip[] anvilHitZone;

    [Header("Anvil Minigame")]
    [SerializeField] private UIAnimator anvilBackground;
    [SerializeField] private UIAnimator aim;
    [SerializeField] private Animator hammer;

    /// <summary>
    /// Patterns are indexed [x, y], so each written row here is one column of the shape. This 3x3
    /// pattern is the Bent shape used when the requested width is 1 or less.
    /// </summary>
    int[,] tinyBentPattern = 
    {
        { 1, 1, 0 },
        { 1, 0, 0 },
        { 1, 1, 0 }
    };
    int[,] regularBentPattern =
    {
        { 0, 1, 1 },
        { 1, 1, 0 },
        { 1, 0, 0 }
    };

    /// <summary>
    /// GetLength(0) is 4 and GetLength(1) is 3 here, so SetPatterns places this as a 4-wide, 3-tall
    /// shape whatever size was requested.
    /// </summary>
    int[,] sharpenedBentPattern =
    {
        { 0, 1, 0 },
        { 1, 0, 0 },
        { 0, 1, 0 },
        { 0, 0, 1 }
    };

    [SerializeField] private Image UIFeedback;
    [SerializeField] private Transform livesParent;

    [Space]
    [SerializeField] private Transform shapesParent;
    /// <summary>
    /// Fifteen images each, flat-indexed as x + 5 * y to match the 5x3 grid built in
    /// GenerateSprites.
    /// </summary>
    Image[] metalSprites, targetSprites;
    [SerializeField] private SpriteAtlas metalSpriteAtlas, targetSpriteAtlas;

    [Space]
    [SerializeField] private Sprite targetAnvilSprite;

    [Space]
    [SerializeField] private GameObject horizontalMoveInstructions;

    [Header("Permanent Customisation")]
    [SerializeField]
    private bool useAnvilBackgroundAsFeedback;

    [SerializeField] private bool allowSingleTiles;

    [Header("Difficulty")]
    [SerializeField]
    private int[] initialHits;

    [SerializeField]
    private int[] extraParts;

    [SerializeField]
    private float[] hammerSpeeds;

    /// <summary>
    /// The sweep direction is +1 while moving right and -1 while moving left. MoveHammer flips it
    /// at the grid's ends.
    /// </summary>
    private int hammerDirection;

    /// <summary>
    /// The leftmost x of the last column, used as the right limit of the automatic sweep.
    /// </summary>
    private float fullX;

    RectTransform hammerRect, aimRect;

    /// <summary>
    /// Grid cells under the hammer and the aim marker. LateUpdate recomputes hammerTile from the
    /// hammer's position, and the aim tweens to follow it whenever the two differ.
    /// </summary>
    Vector2Int aimTile, hammerTile;

    /// <summary>
    /// Both are 5x3 grids indexed [x, y], where 1 is metal and 0 is empty. The target never changes
    /// during a round. The current grid starts as the target plus excess tiles, and hits remove
    /// those excess tiles.
    /// </summary>
    int[,] targetPattern, currentPattern;
    
    /// <summary>
    /// canHit is false from the moment of a hit until AllowHit runs, which blocks input, automatic
    /// sweeping and the out-of-hits end check.
    /// </summary>
    bool canHit, matched;

    int baseHits, availableHits, extraPartsToHammer;

    private float currentHammerSpeed;

    Sequence hammerMovement, aimMovement;

    private Sequence uiFeedbackSequence;

    AnimatorOverrideController playerOverrideAnimator;

    private Animator anvilAnimator;
    private SpriteRenderer anvilSprite;

    private CinemachineImpulseSource impulseSource;

    public override void Awake()
    {
        base.Awake();

        hammerRect = hammer.GetComponent<RectTransform>();
        aimRect = aim.GetComponent<RectTransform>();

        // The cast yields null if the player's controller is not an override controller, and the
        // clip swaps in HitMetal and AnimateSkip rely on it being one.
        playerOverrideAnimator = playerAnimator.runtimeAnimatorController as AnimatorOverrideController;

        anvilAnimator = GetComponent<Animator>();
        anvilSprite = GetComponent<SpriteRenderer>();

        impulseSource = GetComponent<CinemachineImpulseSource>();

        // The tile images must exist before DrawShape, which indexes them without checks.
        GenerateSprites();
    }

    public override void OnInteract()
    {

        base.OnInteract();

        UIManager.Instance.CraftingUI.transform.Find(gameObject.name).GetComponent<CraftingStationUI>().OpenUI(ForgeLevel, this);
    }

    #region PatternCreation
    private void GenerateSprites()
    {
        // Metal and target images share the same parent and positions, so each metal tile overlays
        // its target tile.
        metalSprites = new Image[15];
        targetSprites = new Image[15];

        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 5; x++)
            {
                GameObject metalGO = new GameObject(x + " ; " + y), targetGO = new GameObject(x + " ; " + y);

                RectTransform metalRect = metalGO.AddComponent<RectTransform>();
                RectTransform targetRect = targetGO.AddComponent<RectTransform>();

                metalRect.SetParent(shapesParent);
                targetRect.SetParent(shapesParent);

                metalRect.localScale = targetRect.localScale = Vector3.one;
                targetRect.sizeDelta = metalRect.sizeDelta = new Vector2(112,112);
                metalRect.anchorMin = targetRect.anchorMin = new Vector2(0f, 1f);
                metalRect.anchorMax = targetRect.anchorMax = new Vector2(0f, 1f);
                metalRect.pivot = targetRect.pivot = new Vector2(0f, 1f);

                Image metalImage = metalGO.AddComponent<Image>(), targetImage = targetGO.AddComponent<Image>(); 

                // Tiles are 112 units square and anchored at the top-left, so y grows downward as
                // a negative offset. For example, cell (2, 1) sits at (224, -112).
                metalRect.anchoredPosition = targetRect.anchoredPosition = new Vector3(x * metalRect.sizeDelta.x, -y * metalRect.sizeDelta.y, 0);
                metalSprites[x + (5 * y)] = metalImage;
                targetSprites[x + (5 * y)] = targetImage;
            }
        }
    }

    public override void SetDifficulty(int dIndex)
    {
        base.SetDifficulty(dIndex);

        // Each difficulty lookup clamps the index, so a difficulty beyond an array's end reuses
        // its last entry.
        baseHits = initialHits[Mathf.Clamp(difficulty, 0, initialHits.Length - 1)];

        // Forge levels 2 to 4 add one to three hits. Level 1 and below add none.
        int forge = Mathf.Clamp(ForgeLevel - 1, 0, 3);

        availableHits = baseHits + forge;

        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(PlayerStats.SkillType.ANVIL_LIFE))
        {
            int level = GameManager.Instance.PlayerStats.AcquiredSkills[PlayerStats.SkillType.ANVIL_LIFE];

            // Only the skill bonus is capped by the number of life icons, so without the skill the
            // total can exceed the icons shown.
            availableHits = Mathf.Clamp(availableHits + level, 0, livesParent.childCount);
        }
        
        currentHammerSpeed = hammerSpeeds[Mathf.Clamp(difficulty, 0, hammerSpeeds.Length - 1)];

        extraPartsToHammer = extraParts[Mathf.Clamp(difficulty, 0, extraParts.Length - 1)];
    }

    public void SetPatterns(Vector2Int size, AnvilDesign.AnvilModifier modifier = AnvilDesign.AnvilModifier.Straight)
    {
        int[,] patternToSpawn = new int[size.x, size.y];

        
        // Bent and SharpenedBent replace the requested grid with a copy of a fixed pattern, so the
        // size line below recomputes the real dimensions from whichever array was chosen.
        if (modifier == AnvilDesign.AnvilModifier.Bent)
            patternToSpawn = size.x <= 1 ? (tinyBentPattern.Clone() as int[,]) : (regularBentPattern.Clone() as int[,]);
        else if (modifier == AnvilDesign.AnvilModifier.SharpenedBent)
            patternToSpawn = sharpenedBentPattern.Clone() as int[,];
        else
        {
            for (int y = 0; y < size.y; y++)
                for (int x = 0; x < size.x; x++)
                    patternToSpawn[x, y] = 1;
        }

        // Fix size
        size = new Vector2Int(patternToSpawn.GetLength(0), patternToSpawn.GetLength(1));

        // Always the full 5x3 board. The shape is copied into it at a random offset.
        targetPattern = new int[5, 3];

        // Random.Range with ints excludes its upper bound. For example, a 3x3 shape gives Range(0,
        // 2) for x, so xPos is 0 or 1, and Range(0, 0) for y, so yPos is 0.
        int rowLength = targetPattern.GetLength(0), columnLength = targetPattern.GetLength(1),
            yPos = Random.Range(0, columnLength - size.y), xPos = Random.Range(0, rowLength - size.x);

        for (int y = 0; y < size.y; y++)
            for (int x = 0; x < size.x; x++)
                targetPattern[xPos + x, yPos + y] = patternToSpawn[x, y];

        currentPattern = targetPattern.Clone() as int[,];

        int counter;

        // Adds up to extraPartsToHammer excess tiles, stopping once the count reaches availableHits
        // so the player never gets more excess than hits. Each new tile must touch the
        // shape orthogonally, so the excess grows outward from the target.
        for (counter = 0; counter < extraPartsToHammer && counter < availableHits; counter++)
        {
            // The candidates are empty cells with a metal tile directly above, below, left or
            // right. They are rebuilt after every addition, so the frontier includes tiles added
            // earlier in this loop.
            List<Vector2Int> hitablePart = new List<Vector2Int>();

            for (int j = 0; j < columnLength; j++)
                for (int i = 0; i < rowLength; i++)
                    if (currentPattern[i, j] != 1 && CheckSurrounding(ref currentPattern, rowLength, columnLength, i, j))
                        hitablePart.Add(new Vector2Int(i, j));

            Vector2Int part = hitablePart[Random.Range(0, hitablePart.Count)];
            currentPattern[part.x, part.y] = 1;
        }
    }  

    /// <summary>
    /// Returns true when any in-bounds orthogonal neighbour of the cell holds 1. Diagonal
    /// neighbours and the cell itself are ignored.
    /// </summary>
    private bool CheckSurrounding(ref int[,] pattern, int maxX, int maxY, int currentX, int currentY)
    {
        for (int y = currentY - 1; y <= currentY + 1; y++)
        {
            if (y < 0 || y >= maxY)
                continue;

            for (int x = currentX - 1; x <= currentX + 1; x++)
            {
                if (x == currentX && y == currentY)
                    continue;

                // Skips the four diagonal cells, where both coordinates differ from the centre.
                if (x != currentX && y != currentY)
                    continue;

                if (x < 0 || x >= maxX)
                    continue;
                
                if (pattern[x, y] == 1)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows one life icon per remaining hit, then paints every grid cell of either the target
    /// layer or the ingot layer. Empty cells become fully transparent instead of being disabled. On
    /// the ingot layer, each excess tile gets a child image of targetAnvilSprite marking it as
    /// metal to remove.
    /// </summary>
    private void DrawShape(int[,] pattern, bool asIngot)
    {
        Vector2Int size = new Vector2Int(pattern.GetLength(0), pattern.GetLength(1));

        for (int lives = 0; lives < livesParent.childCount; lives++)
            livesParent.GetChild(lives).gameObject.SetActive(lives < availableHits);

        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                // Matches the x + 5 * y layout from GenerateSprites, since the patterns are always
                // 5 wide.
                int cell = x + (y * size.x);

                bool visible = pattern[x, y] == 1;

                if(asIngot)
                    metalSprites[cell].color = visible ? Color.white : new Color(1, 1, 1, 0);
                else
                    targetSprites[cell].color = visible ? Color.white : new Color(1, 1, 1, 0);

                // Clears any excess-tile marker left on a cell that was just hammered away.
                if (!visible)
                {
                    if (asIngot)
                        foreach (Transform child in metalSprites[cell].transform)
                            Destroy(child.gameObject);

                    continue;
                }

                Sprite sprite = GetTileSprite(pattern, size, x, y, asIngot);
                
                Image img = asIngot ? metalSprites[cell] : targetSprites[cell];
                img.sprite = sprite;
                img.SetNativeSize();

                // The size comes from the sprite's native size scaled by 3.5, so tile images can
                // differ from the 112-unit layout cells they are anchored in.
                img.rectTransform.sizeDelta *= 3.5f;

                if (!asIngot) continue;

                bool targetTile = targetPattern[x, y] == 1;

                foreach (Transform child in img.transform) Destroy(child.gameObject);

                // Markers were just cleared above, so only tiles still in excess get a fresh
                // marker and target tiles stay unmarked.
                if (targetTile) continue;
                
                GameObject anvilGO = new GameObject("Target: " + x + " ; " + y);

                RectTransform go = anvilGO.AddComponent<RectTransform>();
                go.SetParent(img.transform);
                go.localScale = Vector3.one;

                go.sizeDelta = new Vector2(112, 112);
                Vector2 pivot = new Vector2(0, 1);
                go.pivot = pivot;
                go.anchorMax = go.anchorMin = pivot;
                go.anchoredPosition = Vector3.zero;

                anvilGO.AddComponent<Image>().sprite = targetAnvilSprite;
            }
        }
    }

    /// <summary>
    /// Logs the grid row by row, with y as the line and x across it.
    /// </summary>
    void PrintPattern(int[,] pattern, Vector2Int patternSize)
    {
        string p = "";

        for (int y = 0; y < patternSize.y; y++)
        {
            for (int x = 0; x < patternSize.x; x++)
                p += pattern[x, y] + " ";

            p += "\n";
        }

        Debug.Log(p);
    }

    #endregion

    #region Images

    // This forest is really complicated (at least for me, look at it), not sure what would be a better approach instead
    private Sprite GetTileSprite(int[,] pattern, Vector2Int size, int xPos, int yPos, bool ingot)
    {
        // A side counts as a border when it lies on the grid edge or the neighbour there is empty.
        // A diagonal corner flag is set at a true grid corner, or when both coordinates are
        // interior and the diagonal cell is empty. A tile on an edge but not in a grid corner
        // therefore never gets a corner flag for the diagonals on that edge.
        bool leftBorder = xPos == 0 || pattern[xPos - 1, yPos] == 0;
        bool rightBorder = xPos == size.x - 1 || pattern[xPos + 1, yPos] == 0;
        bool topBorder = yPos == 0 || pattern[xPos, yPos - 1] == 0;
        bool bottomBorder = yPos == size.y - 1 || pattern[xPos, yPos + 1] == 0;

        bool topLeftCorner = (xPos == 0 && yPos == 0) || (xPos != 0 && yPos != 0 && pattern[xPos - 1, yPos - 1] == 0);
        bool bottomLeftCorner = (xPos == 0 && yPos == size.y - 1) || (xPos != 0 && yPos != size.y - 1 && pattern[xPos - 1, yPos + 1] == 0);
        bool topRightCorner = (xPos == size.x - 1 && yPos == 0) || (xPos != size.x - 1 && yPos != 0 && pattern[xPos + 1, yPos - 1] == 0);
        bool bottomRightCorner = (xPos == size.x - 1 && yPos == size.y - 1) || (xPos != size.x - 1 && yPos != size.y - 1 && pattern[xPos + 1, yPos + 1] == 0);


        string spriteName = ingot ? "Anvil_Metal" : "Anvil_Target";

        // The branch order matters, since each later test assumes the earlier ones failed. For
        // example, left && top reached here means right and bottom are open. A tile at (0, 0) in a
        // full 2x2 block has left and top borders only, and its bottom-right diagonal is filled,
        // so it becomes Anvil_Metal_TopLeft.
        if (leftBorder && rightBorder && topBorder && bottomBorder)
            spriteName += "_All_Edges";
        else if (!leftBorder && rightBorder && topBorder && bottomBorder)
            spriteName += "_OpenLeft";
        else if (leftBorder && !rightBorder && topBorder && bottomBorder)
            spriteName += "_OpenRight";
        else if (leftBorder && rightBorder && !topBorder && bottomBorder)
            spriteName += "_OpenTop";
        else if (leftBorder && rightBorder && topBorder)
            spriteName += "_OpenBottom";
        else if (leftBorder && rightBorder)
            spriteName += "_Vertical_Edges";
        else if (topBorder && bottomBorder)
            spriteName += "_Horizontal_Edges";
        else if (leftBorder && topBorder)
            spriteName += bottomRightCorner ? "_TopLeft_BottomRight" : "_TopLeft";
        else if (leftBorder && bottomBorder)
            spriteName += topRightCorner ? "_BottomLeft_TopRight" : "_BottomLeft";
        else if (!leftBorder && rightBorder && topBorder)
            spriteName += bottomLeftCorner ? "_TopRight_BottomLeft" : "_TopRight";
        else if (!leftBorder && rightBorder && bottomBorder)
            spriteName += topLeftCorner ? "_BottomRight_TopLeft" : "_BottomRight";
        else if (leftBorder)
        {
            // A left-edge tile with the top, bottom and right sides open. The suffix adds
            // whichever right-side diagonals are empty.
            spriteName += "_Left";
            if (bottomRightCorner && topRightCorner)
                spriteName += "_DoubleInner";
            else if (bottomRightCorner)
                spriteName += "_BottomRight";
            else if (topRightCorner)
                spriteName += "_TopRight";
        }
        else if (topBorder)
        {
            // A top-edge tile with the left, right and bottom sides open. It is suffixed by its
            // empty lower diagonals.
            spriteName += "_Top";

            if (bottomRightCorner && bottomLeftCorner)
                spriteName += "_DoubleInner";
            else if (bottomRightCorner)
                spriteName += "_BottomRight";
            else if (bottomLeftCorner)
                spriteName += "_BottomLeft";
        }
        else if (rightBorder)
        {
            // A right-edge tile with the left, top and bottom sides open. It is suffixed by its
            // empty left-side diagonals.
            spriteName += "_Right";
            if (bottomLeftCorner && topLeftCorner)
                spriteName += "_DoubleInner";
            else if (bottomLeftCorner)
                spriteName += "_BottomLeft";
            else if (topLeftCorner)
                spriteName += "_TopLeft";
        }
        else if (bottomBorder)
        {
            // A bottom-edge tile with the left, top and right sides open. It is suffixed by its
            // empty upper diagonals.
            spriteName += "_Bottom";

            if (topLeftCorner && topRightCorner)
                spriteName += "_DoubleInner";
            else if (topLeftCorner)
                spriteName += "_TopLeft";
            else if (topRightCorner)
                spriteName += "_TopRight";
        }
        else if (!topLeftCorner && !topRightCorner && !bottomLeftCorner && !bottomRightCorner)
            spriteName += "_Fill";
        else
        {
            // A tile with no borders but at least one empty diagonal. Every empty corner is
            // appended in the order TopLeft, TopRight, BottomLeft, BottomRight, for example
            // _Inner_TopLeft_BottomRight.
            spriteName += "_Inner";

            if (topLeftCorner)
                spriteName += "_TopLeft";
            
            if (topRightCorner)
                spriteName += "_TopRight";
            
            if (bottomLeftCorner)
                spriteName += "_BottomLeft";
            
            if (bottomRightCorner)
                spriteName += "_BottomRight";
        }

        // The built name must exist in the chosen atlas, because the names come only from the
        // string built above.
        return ingot ? metalSpriteAtlas.GetSprite(spriteName) : targetSpriteAtlas.GetSprite(spriteName);
    }
    #endregion

    public override void PrepareForStart()
    {

        base.PrepareForStart();

        // Both layers need SetPatterns to have run first, since targetPattern and currentPattern
        // are read directly.
        DrawShape(targetPattern, false);
        DrawShape(currentPattern, true);

        playerAnimator.SetTrigger("StartAnvil");

        horizontalMoveInstructions.SetActive(ForgeLevel >= levelToAllowHorizontalMovement);

        matched = false;

        // (224, -112) is the top-left of cell (2, 1), the centre of the 5x3 grid, so both the
        // hammer and the aim start there.
        Vector2 anchorPos = new Vector2(224, -112);
        aimRect.anchoredPosition = anchorPos; hammerRect.anchoredPosition = anchorPos;
        hammerTile = aimTile = new Vector2Int(Mathf.RoundToInt(Mathf.Abs(hammerRect.anchoredPosition.x / 112)), Mathf.RoundToInt(Mathf.Abs(hammerRect.anchoredPosition.y / 112)));
        
        anvilMetal.SetActive(true);
        // This is read after DrawShape resized the tile images, so the sweep limit follows the
        // first metal image's current width.
        fullX = 4 * metalSprites[0].rectTransform.sizeDelta.x;
    }

    public override void StartMinigame()
    {
        base.StartMinigame();

        // MoveHammer runs while canHit still has its earlier value, so the first sweep step only
        // happens here if hitting was already allowed.
        hammerDirection = 1;
        MoveHammer();
        canHit = true;
    }

    public override void PlayerAction()
    {
        base.PlayerAction();

        // Out of hits, input is ignored. LateUpdate ends the round once canHit is true again.
        if (!canHit || availableHits <= 0)
            return;

        HitMetal();
    }

    public override void DirectionalInput(Vector2 direction)
    {
        if (!canHit)
            return;
        
        base.DirectionalInput(direction);

        // Below the horizontal-movement level, any input with a horizontal component above the
        // dead zone is dropped entirely, even when it is diagonal.
        if (ForgeLevel < levelToAllowHorizontalMovement && Mathf.Abs(direction.x) > 0.25f)
            return;
        
        // Each axis becomes -1, 0 or 1 with a 0.25 dead zone. For example, (0.1, 0.9) becomes (0,
        // 1).
        Vector2Int dir = new Vector2Int(Mathf.Abs(direction.x) > 0.25f ? (int)Mathf.Sign(direction.x) : 0, Mathf.Abs(direction.y) > 0.25f ? (int)Mathf.Sign(direction.y) : 0);
        
        ManuallyMoveHammer(dir);
    }

    void HitMetal()
    {
        // This blocks input, sweeping and the end check until AllowHit resets it.
        canHit = false;

        aim.Play("AIM_UI_HIT");

        hammerMovement?.Kill();
        // I hardcoded the 112 because I need a perfect match, the internal value might be too small (or just a bit off)
        hammerRect.anchoredPosition = new Vector2(hammerTile.x * 112, -hammerTile.y * 112);

        hammer.SetTrigger("Hit");

        // A hit leaves tool marks when the cell belongs to the target or is already empty. Only
        // excess metal can be removed.
        bool toolMarks = targetPattern[hammerTile.x, hammerTile.y] == 1 || currentPattern[hammerTile.x, hammerTile.y] == 0;
        
        PlayOneShotSFX(toolMarks ? 0 : 1);

        // Tool-mark hits use clip 0. Hits that remove metal use clip row + 1, so rows 0 to 2 pick
        // clips 1 to 3.
        playerOverrideAnimator["Anvil_Hit"] = anvilHitZone[toolMarks ? 0 : Mathf.RoundToInt(hammerTile.y) + 1];

        playerAnimator.SetTrigger("AnvilHit");
    }

    # region HitResult

    public void RegisterMetalHit()
    {
        UIHitAnimation();

        // Every hit costs one, whether or not it removes metal.
        availableHits--;
        ImpulseOverride.GenerateImpulse(impulseSource, 1f);

        // This is recomputed from the same cell as in HitMetal, since the hammer was snapped to
        // that tile and sweeping stops while canHit is false.
        bool toolMarks = targetPattern[hammerTile.x, hammerTile.y] == 1 || currentPattern[hammerTile.x, hammerTile.y] == 0;
        PlayVisualCues(!toolMarks);

        if (!toolMarks)
        {
            currentPattern[hammerTile.x, hammerTile.y] = 0;

            // This pass removes excess tiles left with no orthogonal metal neighbour. It runs once
            // in row order, so a tile checked before a later removal isolates it is not revisited.
            if (!allowSingleTiles)
            {
                Vector2Int size = new Vector2Int(currentPattern.GetLength(0), currentPattern.GetLength(1));

                for (int y = 0; y < size.y; y++)
                {
                    for (int x = 0; x < size.x; x++)
                    {
                        // Target tiles and empty cells are never removed here.
                        if (targetPattern[x, y] == 1 || currentPattern[x, y] == 0)
                            continue;

                        if (!CheckSurrounding(ref currentPattern, size.x, size.y, x, y))
                            currentPattern[x, y] = 0;
                    }
                }
            }
        }

        DrawShape(currentPattern, true);
    }

    private void UIHitAnimation()
    {
        uiFeedbackSequence?.Kill();
        uiFeedbackSequence = DOTween.Sequence();
        RectTransform rt = anvilBackground.transform as RectTransform;
        // The background dips 7 units, rises 7 above its start, and settles back, taking 0.08
        // seconds per step. Each step's target is computed from the position at the moment this
        // method is called.
        float highest = 7f;
        uiFeedbackSequence
            .Append(
                rt.DOAnchorPosY(rt.anchoredPosition.y - highest, .08f))
            .Append(
                rt.DOAnchorPosY(rt.anchoredPosition.y + highest, .08f))
            .Append(
                rt.DOAnchorPosY(rt.anchoredPosition.y, .08f));
    }
    
    public void RegisterWorldHit()
    {
        anvilAnimator.Play("Hit");
    }
    #endregion
    
    
    private void LateUpdate()
    {
        if (!inProgress)
            return;

        MoveHammer();

        // The cell is position divided by tile width and rounded. Both axes use the width, since
        // tiles are square. For example, x = 230 with width 112 gives 2.05, so column 2.
        hammerTile = new Vector2Int(Mathf.RoundToInt(hammerRect.anchoredPosition.x / metalSprites[0].rectTransform.sizeDelta.x), Mathf.RoundToInt(Mathf.Abs(hammerRect.anchoredPosition.y) / metalSprites[0].rectTransform.sizeDelta.x));

        if (hammerTile != aimTile)
            MoveAim(hammerTile);

        // The canHit condition delays the out-of-hits end until AllowHit has run for the last hit,
        // so a final hit can still produce a match.
        if (matched || (availableHits <= 0 && canHit))
            EndMinigame();
    }

    private void MoveHammer()
    {
        // The automatic sweep stops while a hit is pending, at or above the horizontal-movement
        // level, and while a manual move tween is playing.
        if (!canHit || ForgeLevel >= levelToAllowHorizontalMovement || hammerMovement != null && hammerMovement.IsPlaying())
            return;

        // The step is speed times frame time. For example, a speed of 300 and a frame time of 0.02
        // move the hammer 6 units, clamped to the range 0 to fullX.
        float x = Mathf.Clamp(hammerRect.anchoredPosition.x + hammerDirection * currentHammerSpeed * Time.deltaTime, 0, fullX);

        if (x >= fullX && hammerDirection > 0) hammerDirection = -1;
        else if (x <= 0 && hammerDirection < 0) hammerDirection = 1;

        hammerRect.anchoredPosition = new Vector2(x, hammerRect.anchoredPosition.y);
    }

    private void ManuallyMoveHammer(Vector2Int direction)
    {
        Vector2Int oldPos = hammerTile;
        // Input y is subtracted because up is positive in input, while row 0 is the top row.
        hammerTile = new Vector2Int(Mathf.Clamp(hammerTile.x + direction.x, 0, 4), Mathf.Clamp(hammerTile.y - direction.y, 0, 2));

        // Horizontal moves below the level are rejected here too, although hammerTile keeps its
        // new value until LateUpdate recomputes it from position.
        if (hammerTile == oldPos || (direction.x != 0 && ForgeLevel < levelToAllowHorizontalMovement))
            return;

        hammerMovement?.Kill();
        hammerMovement = DOTween.Sequence();

        Vector2 finalPos = new Vector2(112 * hammerTile.x, -112 * hammerTile.y);

        hammerMovement.Append(hammerRect.DOAnchorPos(finalPos, .25f));

        // After the tween finishes, the automatic sweep resumes below the horizontal-movement
        // level. At or above it, MoveHammer returns at once.
        hammerMovement.OnComplete(MoveHammer);
    }

    private void MoveAim(Vector2Int newTile)
    {
        aimTile = newTile;

        aimMovement?.Kill();
        aimMovement = DOTween.Sequence();

        Vector2 finalPos = new Vector2(112 * aimTile.x, -112 * aimTile.y);

        aimMovement.Append(aimRect.DOAnchorPos(finalPos, .25f));
    }

    private void PlayVisualCues(bool hit)
    {
        Color c = hit ? Color.green : Color.red;

        Sequence sequence = DOTween.Sequence();
        // Insert at 0 starts the flash to colour at the sequence's beginning. Append queues the
        // return to white after everything already in the sequence.
        sequence.Insert(0, anvilSprite.DOColor(c, .1f)).Append(anvilSprite.DOColor(Color.white, .1f)
            );

        // Only one secondary channel flashes: the background image, or the UIFeedback overlay,
        // which fades in and out with the hit colour.
        if (useAnvilBackgroundAsFeedback)
        {
            sequence.Insert(0, anvilBackground.ImageRenderer.DOColor(c, .1f)).Append(anvilBackground.ImageRenderer.DOColor(Color.white, .1f)
            );
            return;
        }

        UIFeedback.color = new Color(c.r, c.g, c.b, 0);
        sequence.Insert(0, UIFeedback.DOFade(1f, .1f)).Append(UIFeedback.DOFade(0f, .1f)
        );
    }

    public void AllowHit()
    {
        Vector2Int size = new Vector2Int(currentPattern.GetLength(0), currentPattern.GetLength(1));

        matched = true;

        // Once one cell differs, matched stays false for the rest of the scan.
        for (int j = 0; j < size.y; j++)
            for (int i = 0; i < size.x; i++)
                if (matched)
                    matched = currentPattern[i, j] == targetPattern[i, j];

        // Re-enabling hits also lets the out-of-hits check in LateUpdate end the round.
        canHit = true;
        
        MoveHammer();
    }

    public override void EndMinigame()
    {
        // A match gives 1 and anything else gives -1, and this value is passed to the station UI
        // below.
        result = matched ? 1 : -1;

        if (matched)
            TutorialManager.SetTutorial("T3_B_Crafting_Anvil", true);

        anvilMetal.SetActive(false);
        hammerMovement?.Kill();
       
        // The base call runs before the station UI gets the result.
        base.EndMinigame();

        UIManager.Instance.CraftingUI.transform.Find(gameObject.name).GetComponent<CraftingStationUI>().PostMinigameCrafting(result);
    }

    public override IEnumerator AnimateSkip(CraftingStationUI station)
    {
        playerAnimator.SetTrigger("StartAnvil");

        anvilMetal.SetActive(true);

        // Waiting for the end of the frame lets the Animator update after the trigger before the
        // state length is read.
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(playerAnimator.GetCurrentAnimatorStateInfo(0).length);

        // Plays three removing hits, using zone clips 2, 3 and 4, so anvilHitZone needs at least
        // five entries.
        for (int i = 2; i <= 4; i++)
        {
            playerOverrideAnimator["Anvil_Hit"] = anvilHitZone[i];
            playerAnimator.SetTrigger("AnvilHit");

            PlayOneShotSFX(1);

            yield return new WaitForEndOfFrame();

            // Each wait is cut 0.05 seconds short of the clip's length so the next hit starts
            // slightly before the previous one ends.
            yield return new WaitForSeconds(playerAnimator.GetCurrentAnimatorStateInfo(0).length - .05f);
        }

        playerAnimator.SetTrigger("EndMinigame");

        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(playerAnimator.GetCurrentAnimatorStateInfo(0).length - .15f);

        anvilMetal.SetActive(false);

        // The base skip animation starts as a separate coroutine after the metal is hidden.
        StartCoroutine(base.AnimateSkip(station));
    }
}
