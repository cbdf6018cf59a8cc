/*
 * Once the watched renderer is disabled, this invokes ActionToCall in LateUpdate and destroys its
 * own GameObject.
 */
using System;
using UnityEngine;

public class TriggerEventOnRenderDisable : MonoBehaviour
{
   [SerializeField] private SpriteRenderer rendererToWatch;
   public Action ActionToCall { get; set;}

   public void LateUpdate()
   {
      if (rendererToWatch.enabled)
      {
         return;
      }
      ActionToCall?.Invoke();
      Destroy(gameObject);
   }
}
