/*
 * Labels a button with a perk's name, or ??? when no perk is given, and exposes the linked perk.
 * Hovering with the pointer moves EventSystem selection onto the button. Deselecting restores the
 * text colour that SetButton captured.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PerkButton : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IDeselectHandler
{
      [SerializeField]
      private TextMeshProUGUI perkNameText;

      public GameObject selected;
      
      private Color      regularColor;
      private PerkSO     linkedPerk;

      public  PerkSO LinkedPerk => linkedPerk;

      public void SetButton( PerkSO perk )
      {
            // Captured here, so SetButton must run before the first deselect, or the colour stays
            // at its default.
            regularColor = perkNameText.color;
            
            linkedPerk = perk;

            perkNameText.text = perk == null ? "???" : perk.objectName;
      }

      public void OnPointerEnter( PointerEventData eventData )
      {
            EventSystem.current.SetSelectedGameObject( gameObject );
      }
      
      public void OnSelect( BaseEventData eventData )
      {
      }

      public void OnDeselect( BaseEventData eventData )
      {
            perkNameText.color = regularColor;
      }
}
