/*
 * Opens a gate by counting pressed buttons each time the static PressureButton event fires.
 * Without an animator, the count indexes yPositions and the gate tweens there, becoming passable
 * only at the last entry. With an animator, all buttons pressed triggers Unlock and turns off the
 * wall collider. After a save load it rebuilds the collider from the animator state or the height,
 * and LateUpdate keeps the animator clip in step with the collider.
 */
using DG.Tweening;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class PressureGate : MonoBehaviour
{

    [SerializeField]
    private float timeForMovement = 0.25f;

    private Sequence doorMovement;
    private int defaultOrder;

    private void Awake()
    {
        if (doorSprite != null)
        {
            defaultOrder = doorSprite.sortingOrder;
        }
    }

    [SpaceAttribute]
    [SerializeField] private bool lockAfterSolution = true;
    [SerializeField] private Animator doorAnimator = null;

    [SerializeField] private SpriteRenderer doorSprite = null;
    [SerializeField] private bool changeSpriteOrderWhenUnlocked = false;
    [SerializeField] private int orderWhenUnlocked = -1;

    [SpaceAttribute]
    [SerializeField] private PressureButton[] buttons;
    [SerializeField] private Collider2D wallCollider;
    
    /// <summary>
    /// Gate heights are indexed by the pressed count, which runs from 0 to buttons.Length, so this
    /// must hold at least buttons.Length + 1 entries.
    /// </summary>
    [SpaceAttribute]
    [SerializeField] private float[] yPositions;
    
    [SpaceAttribute]
    [SerializeField] private EventReference OnMovementSFX;

    private void OnEnable()
    {
        PressureButton.OnButtonMoved += CheckButtons;
        SaveSystem.saveDataApplied += OnSaveDataApplied;
    }

    private void OnDisable()
    {
        PressureButton.OnButtonMoved -= CheckButtons;
        SaveSystem.saveDataApplied -= OnSaveDataApplied;
    }

    private void OnSaveDataApplied()
    {
        if (doorAnimator != null && doorAnimator.GetCurrentAnimatorStateInfo(0).IsName("Lock_Unlocked"))
        {
            wallCollider.enabled = false;
        }
        else if (yPositions != null && yPositions.Length >= 2)
        { //certainly not OK, but it works for the Mountain Entrance puzzle
            // Only a height strictly above yPositions[1] counts as open; otherwise the collider is
            // left as it is.
            if (transform.localPosition.y > yPositions[1])
            {
                wallCollider.enabled = false;
            }
        }
        UpdateDoorSpriteOrder();

        // A solved gate restored from a save stops reacting, so the buttons can't close it again.
        if (!wallCollider.enabled && lockAfterSolution)
        {
            PressureButton.OnButtonMoved -= CheckButtons;
        }
    }
    
    private void CheckButtons()
    {
        int pos = 0;
        foreach(PressureButton b in buttons)
        {
            // Null entries are skipped but still count in buttons.Length, so each one lowers the
            // highest count the gate can reach.
            if (b == null) continue; // a button might be destroyed, see DestroyItemLocation.cs
            if (b.Pressed)
            {
                pos++;
            }
        }
        bool unlocked = (pos >= buttons.Length); // eg: when 3 buttons exist, 3 pressed = true
        if (doorAnimator == null)
        {
            MoveGate(pos);
        }
        else
        {
            doorAnimator.SetTrigger(unlocked ? "Unlock" : "Lock");
            wallCollider.enabled = !unlocked;
            Invoke(nameof(UpdateDoorSpriteOrder), 0.5f);
        }

        // With lockAfterSolution the gate unsubscribes on the first full press, so releasing
        // buttons later no longer moves it.
        if (pos >= buttons.Length && lockAfterSolution)
        {
            PressureButton.OnButtonMoved -= CheckButtons;
        }
    }

    private void UpdateDoorSpriteOrder()
    {
        if (doorSprite == null)
        {
            return;
        }

        doorSprite.sortingOrder = wallCollider.enabled ? defaultOrder : orderWhenUnlocked;
    }

    private void MoveGate(int pos)
    {
        //Animate
        if (doorMovement != null && doorMovement.IsActive())
        {
            // Each move starts a fresh sequence from the current position, so quick button changes
            // redirect the gate instead of jumping.
            doorMovement.Kill();
        }
        doorMovement = DOTween.Sequence();
        
        if (!OnMovementSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(OnMovementSFX, gameObject);
        }

        // E.g. with three heights, pos 2 tweens to the last height over timeForMovement and then
        // disables the wall, while pos 0 or 1 keeps it solid. The collider changes only when the
        // tween completes.
        doorMovement.Append(transform.DOLocalMoveY(yPositions[pos], timeForMovement).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            //Set bool to have either solid space or movable
            wallCollider.enabled = pos < yPositions.Length - 1;
            UpdateDoorSpriteOrder();
        })).AppendInterval(0.15f); //Little delay for sound
    }

    // PixelCrushers.DialogueSystem change the lever clip state by calling an event, breaking everything
    private void LateUpdate()
    {
        if (doorAnimator != null)
        {
            // Reads the first clip on layer 0 and skips transition clips whose names contain
            // "ing". A settled unlock clip with the wall on gets Lock, and a settled lock clip
            // with the wall off gets Unlock, so the collider decides the look.
            string clip = doorAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name.ToLower();
            if (!clip.Contains("ing"))
            {
                bool unlocked = clip.Contains("unlock");
                if (unlocked && wallCollider.enabled)
                {
                    doorAnimator.SetTrigger("Lock");
                }
                else if (!unlocked && !wallCollider.enabled)
                {
                    doorAnimator.SetTrigger("Unlock");
                }
            }
        }
    }
}
