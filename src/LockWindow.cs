/*
 * Runs the combination-lock UI: Open binds a linked object and its sprite solution, resets the
 * disks and focuses the first one. Navigate moves between disks horizontally and turns the current
 * disk vertically, and each turn's tween is added to rotationSequences. Releasing the interaction
 * button calls CheckCombination, which compares each disk's sign with the solution. The outcome
 * goes by the linked object's type: SpecialUsableLock subclasses get AttemptSolution, while
 * SecondaryStorage and DoorwayPoint have their lock cleared and are opened.
 */
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LockWindow : SimpleUIWindow
{
  [SerializeField]
  private Transform lockImage;
  [SerializeField]
  private float shakeStrength;
  [SerializeField]
  private Image feedbackImage;
  [SerializeField]
  private TextMeshProUGUI instructions;
  [SerializeField]
  private ButtonPrompt buttonPrompt;

  [SerializeField]
  private Transform lockDisksParent;
  [SerializeField]
  private float diskRotationSpeed = .05f;

  [SerializeField]
  private Sprite[] signs;
  public Sprite[] Signs
  {
    get => signs;
  }

  [HeaderAttribute("SFX")]
  public EventReference OnChangeLockSFX;
  public EventReference OnChangeSignSFX;
  public EventReference OnUnlockSFX;
  public EventReference OnFailSFX;

  public LockRotatingDisk[] LockDisks { get; private set; }

  /// <summary>
  /// Entry i is the sign expected on disk i.
  /// </summary>
  private Sprite[] code = null;
  private Object linkedObject = null;
  protected bool hasUnlocked = false;

  /// <summary>
  /// Any entry blocks CheckCombination; each Open starts a new list.
  /// </summary>
  public List<Sequence> rotationSequences;

  private Sequence flashingError;

  private bool pressedInteractionButton = false;

  private int currentDiskIndex = 0;

  public float DiskRotationSpeed { get => diskRotationSpeed; }

  public void Open(Object o, Sprite[] solutionArray)
  {
    instructions.text = DialogueManager.GetLocalizedText("Lock_Instructions");

    buttonPrompt.RegisterActiveButton();
    buttonPrompt.UpdateButton(true);

    linkedObject = o;

    rotationSequences = new List<Sequence>();

    code = solutionArray;
    hasUnlocked = false;

    currentDiskIndex = 0;

    // Disks are looked up once, including inactive children, and reused on later opens.
    if (LockDisks == null || LockDisks.Length == 0)
    {
      LockDisks = lockDisksParent.GetComponentsInChildren<LockRotatingDisk>(true);
    }

    foreach (LockRotatingDisk l in LockDisks)
    {
      l.SetDisk();
    }

    gameObject.SetActive(true);

    if (!OnOpenSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(OnOpenSFX);
    }

    EventSystem.current.SetSelectedGameObject(LockDisks[0].gameObject);
  }

  public void Navigate(Vector2 direction)
  {
    // Rounding maps analog input to -1, 0 or 1 per axis, so a diagonal both switches disk and
    // turns it.
    int x = Mathf.RoundToInt(direction.x);
    int y = Mathf.RoundToInt(direction.y);

    if (x != 0)
    {
      if (!OnChangeLockSFX.IsNull)
      {
        RuntimeManager.PlayOneShot(OnChangeLockSFX);
      }

      // Clamped rather than wrapped: moving past either end stays on the end disk.
      currentDiskIndex = Mathf.Clamp(currentDiskIndex + x, 0, LockDisks.Length - 1);
    }
    if (y != 0)
    {
      ChangeCurrentDisk(y);
    }
  }

  public void ChangeCurrentDisk(int dir)
  {
    if (!OnChangeSignSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(OnChangeSignSFX);
    }

    rotationSequences.Add(LockDisks[currentDiskIndex].ChangeDisk(dir));
  }

  public void RegisterNewDisk(int index)
  {
    currentDiskIndex = index;
  }

  protected override void LateUpdate()
  {
    base.LateUpdate();

    // Reselects the current disk every frame so that other input cannot move UI focus off the
    // lock.
    if (EventSystem.current.currentSelectedGameObject != LockDisks[currentDiskIndex].gameObject)
    {
      EventSystem.current.SetSelectedGameObject(LockDisks[currentDiskIndex].gameObject);
    }
  }

  public override void MainInteraction(bool start)
  {
    if (start)
    {
      pressedInteractionButton = true;
    }

    // Checks only on a release that follows a press seen by this window, so a release left over
    // from before opening does not submit.
    if (!start && pressedInteractionButton)
    {
      CheckCombination();
    }
  }

  public void CheckCombination()
  {
    pressedInteractionButton = false;

    // Refuses while a disk rotation is recorded or after a successful unlock.
    if (rotationSequences.Count > 0 || hasUnlocked)
    {
      return;
    }

    hasUnlocked = true;

    // Only the first code.Length disks are compared; any extra disks are ignored.
    for (int i = 0; i < code.Length; i++)
    {
      if (LockDisks[i].CurrentSign != code[i])
      {
        hasUnlocked = false;
        break;
      }
    }

    // IsSubclassOf is false for SpecialUsableLock itself, so only derived types take this branch.
    if (linkedObject.GetType().IsSubclassOf(typeof(SpecialUsableLock)))
    {
      SpecialUsableLock sul = linkedObject as SpecialUsableLock;
      // With reversible doors a wrong answer is still passed on and the window closes; otherwise
      // the error shows and the window stays open.
      if (!sul.HasReversibleDoors && !hasUnlocked)
      {
        AnimateError();
        return;
      }

      sul.AttemptSolution(hasUnlocked);
      CloseUI();
    }
    else
    {
      if (!hasUnlocked)
      {
        AnimateError();
        return;
      }

      CloseUI();

      // Exact type match, so subclasses of these types do nothing here.
      if (linkedObject.GetType() == typeof(SecondaryStorage))
      {
        SecondaryStorage ss = (linkedObject as SecondaryStorage);
        ss.LinkedLock.LockType = LockType.NONE;
        ss.OnInteract();
      }
      else if (linkedObject.GetType() == typeof(DoorwayPoint))
      {
        DoorwayPoint dp = (linkedObject as DoorwayPoint);
        dp.LinkedLock.LockType = LockType.NONE;

        dp.UnlockDoor();
      }
    }
  }

  public override void CloseUI()
  {
    animationSequence?.Kill();

    EventSystem.current.SetSelectedGameObject(null);

    CloseAnimation();

    Closing = true;

    // The unlock sound replaces the close sound.
    if (hasUnlocked && !OnUnlockSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(OnUnlockSFX);
    }
    else if (!OnCloseSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(OnCloseSFX);
    }
  }

  private void AnimateError()
  {
    if (!OnFailSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(OnFailSFX);
    }

    // Kills any running flash so that repeated failures do not stack.
    flashingError?.Kill();

    flashingError = DOTween.Sequence();

    // Fades in to half opacity over 0.125 s, then out over 0.25 s.
    flashingError.Append(feedbackImage.DOFade(.5f, .25f * .5f));
    flashingError.Append(feedbackImage.DOFade(0, .25f));

    if (ImpulseOverride.allowImpulses)
    {
      // Inserted at time 0, so the shake runs alongside the fade.
      flashingError.Insert(0, lockImage.DOShakePosition(.5f, shakeStrength, 10));
    }
  }
}
