/*
 * Shows one requirement, either an item or a coin cost, as name, icon and an owned/required count,
 * and turns the count red when the player has too few. The three SetSlot overloads cover an
 * item-quantity pair, an item with a separate count, and coins. While enabled, the slot listens to
 * BlacksmithApprenticeUI.OnTriedToStartApprentice and shakes each time it is raised.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemNeededSlot : MonoBehaviour
{
      [SerializeField]
      private TextMeshProUGUI itemName;
      [SerializeField]
      private Image           itemImage;
      [SerializeField]
      private TextMeshProUGUI itemQuantities;

      /// <summary>
      /// Captured from the name text at each SetSlot call and used for the count when enough is
      /// owned.
      /// </summary>
      private Color     regularColor;
      private Sequence  errorFeedback;

      private void OnEnable()
      {
            BlacksmithApprenticeUI.OnTriedToStartApprentice += ErrorFeedback;
      }
      private void OnDisable()
      {
            BlacksmithApprenticeUI.OnTriedToStartApprentice -= ErrorFeedback;
      }

      public void SetSlot( int inInventory, ItemQuantityCombo item )
      {
            regularColor  = itemName.color;
            itemName.text = item.item.objectName;
            itemImage.sprite  = item.item.artwork;

            // For example, 3 owned of 5 needed shows 3/5 in red, while 5/5 uses the regular
            // colour.
            itemQuantities.text  = inInventory.ToString() + "/" + item.quantity.ToString();
            itemQuantities.color = inInventory < item.quantity ? UIManager.Instance.VillageUpgradeUI.RedColor : regularColor;
      }
      public void SetSlot( int inInventory, Item item, int quantityRequired )
      {
            regularColor  = itemName.color;
            itemName.text = item.objectName;
            itemImage.sprite  = item.artwork;

            itemQuantities.text  = inInventory + "/" + quantityRequired;
            itemQuantities.color = inInventory < quantityRequired ? UIManager.Instance.VillageUpgradeUI.RedColor : regularColor;
      }
      public void SetSlot( int coinInInventory, int coinAmount )
      {
            regularColor  = itemName.color;
            itemName.text = DialogueManager.GetLocalizedText( "Coin_Reward" );
            itemImage.sprite  = GameManager.Instance.PlayerInventory.CoinSprite;

            itemQuantities.text  = coinInInventory.ToString() + "/" + coinAmount.ToString();
            itemQuantities.color = coinInInventory < coinAmount ? UIManager.Instance.VillageUpgradeUI.RedColor : regularColor;
      }

      public void ErrorFeedback()
      {
            // Killing the previous shake keeps repeated errors from stacking tweens on the same
            // transform.
            errorFeedback?.Kill();

            errorFeedback = DOTween.Sequence();
            
            errorFeedback.Append( transform.DOShakePosition( 1f, 3f, 10 ) );
      }
}
