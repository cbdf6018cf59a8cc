/*
 * Handles one collectable reward on the collector screen: an item stack, or coins when the item is
 * null. SetInteractability sets the visuals and the canPickUp flag, and selects the button when it
 * first becomes collectable. PickUpReward checks the flag and inventory space, grants the reward,
 * records its index and a running total in CollectorUI's shared static state, and then marks
 * itself collected. LateUpdate uses horizontal navigation while another RewardButton is selected
 * and turns navigation off otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class RewardButton : MonoBehaviour
{
      [SerializeField]
      private ItemQuantityCombo reward;
      
      [Space]
      [SerializeField]
      private GameObject glow;
      [SerializeField]
      private Image      itemImage;
      [SerializeField]
      private TextMeshProUGUI quantityText;
      [SerializeField]
      private GameObject checkMark;

      // Used to determine when we just enabled the ability to collect the reward
      private bool canPickUp;

      // Used to determine if we need to select the button
      private GameObject lastGameObject;
      private Button     button;

      /// <summary>
      /// Both properties read the visuals set by SetInteractability rather than a separate flag.
      /// </summary>
      public bool Interactable => quantityText.gameObject.activeInHierarchy;
      public bool Collected => checkMark.activeInHierarchy;

      private void OnEnable()
      {
            button          = GetComponent< Button >();
            itemImage.sprite = reward.item == null ? GameManager.Instance.PlayerInventory.CoinSprite : reward.item.artwork;
            quantityText.text = reward.quantity.ToString();
      }

      public void SetInteractability( bool interactable, bool collected )
      {
            // Alpha 1 only when the reward can be collected now; locked and collected rewards are
            // both drawn at half opacity.
            itemImage.color = new Color(1f, 1f, 1f, interactable && !collected ? 1f : 0.5f);
            glow.SetActive( interactable && !collected );

            checkMark.SetActive( collected );
            
            quantityText.gameObject.SetActive( interactable && !collected );

            bool previousCanPickUp = canPickUp;
            
            canPickUp = interactable && !collected;
            
            // Only the change from false to true selects the button, so repeated refreshes do not
            // steal focus.
            if ( previousCanPickUp != canPickUp && canPickUp )
            {
                  button.Select();
            }
      }

      public void PickUpReward()
      {
            // Coins skip the space check; items need room for the whole quantity.
            if ( !canPickUp|| reward.item != null && !GameManager.Instance.PlayerInventory.CheckInventoryForSpace( reward.item, reward.quantity ) ) return;
            
            UIManager.Instance.CollectorUI.PlayRewardSFX();

            if ( reward.item == null )
            {
                  GameManager.Instance.PlayerInventory.SimpleChangeCoinAmount( reward.quantity );
            }
            else
            {
                  StorageManager.SyncItemsToList( null, UIManager.Instance.StorageUI.PlayerInventory.buttonParent );
                  GameManager.Instance.PlayerInventory.AddItemToPlayerInventory( reward.item, reward.quantity, 1, -1f, false, true, true, true );
                  UIManager.Instance.StorageUI.PlayerInventory.ResetUI();
            }

            // Offset by two from the sibling position, so the sixth child (sibling index 5)
            // records 3.
            int buttonIndex = transform.GetSiblingIndex() - 2;
            
            CollectorUI.RewardsPicked.Add( buttonIndex );

            CollectorUI.TotalRewardsPicked++;
            // The achievement is triggered once the total reaches 10, and again on every pickup
            // after that.
            if ( CollectorUI.TotalRewardsPicked >= 10 )
            {
                  GameManager.Instance.TriggerAchievement( "ACH_CRAFT_EVERY" );
            }
            
            
            // Marks the reward collected, which shows the check mark and clears canPickUp, so a
            // second pickup is refused.
            SetInteractability( false, true );
      }

      private void LateUpdate()
      {
            // Navigation is only recomputed when the selected object changes.
            if ( EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != lastGameObject )
            {
                  lastGameObject = EventSystem.current.currentSelectedGameObject;
                  UIManager.SetButtonNavigation( button, lastGameObject.GetComponent< RewardButton >() != null ? Navigation.Mode.Horizontal : Navigation.Mode.None );
            }
      }
}
