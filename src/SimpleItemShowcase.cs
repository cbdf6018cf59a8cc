/*
 * Shows an item's artwork. When the item was donated to the collector it also shows a star and a
 * fully opaque background; otherwise the background is dimmed to 45%. LateUpdate sets this
 * button's navigation to automatic while another showcase is selected, and to none when selection
 * moves to other UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Class used to showcase an item in the player's inventory
/// </summary>
public class SimpleItemShowcase : MonoBehaviour
{
      [SerializeField]
      private Image      itemImage;
      [SerializeField]
      private Image      backgroundImage;
      [SerializeField]
      private GameObject starIcon;
      
      // Used to determine if we need to select the button
      private GameObject lastGameObject;
      private Button     button;

      private void OnEnable()
      {
            // Cached for LateUpdate, which passes it to UIManager.SetButtonNavigation.
            button          = GetComponent< Button >();
      }

      public void SetButton( Item item )
      {
            itemImage.sprite = item.artwork;
            
            starIcon.SetActive(item.donatedToCollector);
            backgroundImage.color = new Color( 1f, 1f, 1f, item.donatedToCollector ? 1 : 0.45f);
      }

      private void LateUpdate()
      {
            // Navigation is only recomputed when the selected object changes, not every frame.
            if ( EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != lastGameObject )
            {
                  lastGameObject = EventSystem.current.currentSelectedGameObject;
                  UIManager.SetButtonNavigation( button, lastGameObject.GetComponent< SimpleItemShowcase >() != null ? Navigation.Mode.Automatic : Navigation.Mode.None );
            }
      }
}
