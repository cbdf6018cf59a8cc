/*
 * Base for locks whose answer is handled by a subclass: interacting opens the shared lock window
 * with this lock's code, and the window reports the result to AttemptSolution. OnSaveDataApplied
 * is subscribed only while enabled.
 */
using PixelCrushers;
using UnityEngine;

public class SpecialUsableLock : Lock, IUsable
{
  [SerializeField]
  protected bool blockAfterUnlock;

  #region Interactable methods

  /// <summary>
  /// True by default, so wrong answers also reach AttemptSolution.
  /// </summary>
  public virtual bool HasReversibleDoors
  {
    get => true;
  }

  public void OnInteract()
  {
    UIManager.Instance.LockUI.Open(this, lockCode);
  }

  public virtual bool IsInteractable()
  {
    return true;
  }

  public void OnConfirm(ItemObject withItem = null) { }

  public void OnCancel() { }

  public virtual void AttemptSolution(bool correct) { }

  protected virtual void OnSaveDataApplied() { }
  #endregion

  #region Unity methods

  public override void OnEnable()
  {
    base.OnEnable();
    SaveSystem.saveDataApplied += OnSaveDataApplied;
  }

  public override void OnDisable()
  {
    base.OnDisable();
    SaveSystem.saveDataApplied -= OnSaveDataApplied;
  }

  #endregion
}
