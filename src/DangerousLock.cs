/*
 * Runs a lock where a wrong answer springs a trap. AttemptSolution hides the interaction point and
 * starts one coroutine. A correct answer opens the door, marks the lock solved and gives control
 * back to the player after the door animation. A wrong answer blocks the player, opens and then
 * recloses the trap door, and shows the interaction point again so the player can retry. Loading a
 * solved lock re-applies the open door without replaying sounds or waits.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class DangerousLock : SpecialUsableLock
{
     [Header("Dangerous Lock")]
     [SerializeField] private Animator door;
     [Space]
     [SerializeField] private Animator trapDoor;
    
     [Header("SFX")]
     [SerializeField] private EventReference OnDoorSFX;
     [SerializeField] private EventReference OnTrapSFX;
     private PolygonCollider2D doorCollider;
     private PolygonCollider2D trapCollider;
     private Interactable interactable;
     private Coroutine doorAction;

     public override void Awake()
     {
          base.Awake();
          interactable = GetComponentInChildren<Interactable>(true);
          doorCollider = door.GetComponent<PolygonCollider2D>();
          trapCollider = trapDoor.GetComponent<PolygonCollider2D>();
     }

     public override void AttemptSolution(bool correct)
     {
          // Stopping the previous coroutine keeps a trap sequence and a door opening from running
          // at the same time.
          if (doorAction != null)
          {
               StopCoroutine(doorAction);
          }
          interactable.gameObject.SetActive(false);
          if (correct)
          {
               doorAction =  StartCoroutine(Open());
          }
          else
          {
               doorAction = StartCoroutine(Trap());
          }
     }

     private IEnumerator Open()
     {
          if (!OnDoorSFX.IsNull)
          {
               RuntimeManager.PlayOneShotAttached(OnDoorSFX, door.gameObject);
          }
          
          // Going through the LockType setter runs the lock's Lua code and, because the value is
          // NONE, its success event.
          LockType = LockType.NONE;
          Unlock();
          // Waiting one frame lets the Animator enter the state started by the Unlock trigger, so
          // the length read next is that state's length.
          yield return null;
          yield return new WaitForSeconds(door.GetCurrentAnimatorStateInfo(0).length);
          PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
     }

     private void Unlock()
     {
          if (interactable == null)
          {
               interactable = GetComponentInChildren<Interactable>(true);
          }

          if (doorCollider == null)
          {
               doorCollider = door.GetComponent<PolygonCollider2D>();
          }
          
          interactable.gameObject.SetActive(false);
          door.SetTrigger("Unlock");
          doorCollider.enabled = false;
     }

     private IEnumerator Trap()
     {
          if (!OnTrapSFX.IsNull)
          {
               RuntimeManager.PlayOneShotAttached(OnTrapSFX, trapDoor.gameObject);
          }
          PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
          trapDoor.SetTrigger("Unlock");
          // The trap collider is turned off 0.05 seconds after the trigger and back on when the
          // trap door closes 1.5 seconds later.
          yield return new WaitForSeconds(0.05f);
          if (trapCollider == null)
          {
               trapCollider = trapDoor.GetComponent<PolygonCollider2D>();
          }

          trapCollider.enabled = false;
          yield return new WaitForSeconds(1.5f);
          trapDoor.SetTrigger("Lock");
          if (trapCollider == null)
          {
               trapCollider = trapDoor.GetComponent<PolygonCollider2D>();
          }
          trapCollider.enabled = true;
          PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
          interactable.gameObject.SetActive(true);
     }

     public override void ApplyData(string s)
     {
          base.ApplyData(s);
          // The base class writes the lock type straight to its field, so no Lua or success event
          // runs here; Unlock only restores the open door and the hidden interaction point.
          if(LockType == LockType.NONE)
          {
               Unlock();
          }
     }
}
