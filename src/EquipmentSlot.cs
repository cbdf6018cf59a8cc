/*
 * Drives one equipment slot button on the adventurer guild screen. UpdateButton syncs the slot
 * with an array of equipped items, indexed by the slot's sibling position, and locks it when its
 * linked slot holds a two-handed item. SelectEquipmentForSlot opens the shared radial item menu,
 * limited to the slot's authorized items, with UpdateEquipment as the confirm callback.
 * UpdateEquipment reads the chosen entry from the current EventSystem selection, updates the
 * image, clears or refreshes the linked slot, and reports the item to the parent
 * AdventurerGuildUI.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EquipmentSlot : MonoBehaviour
{
      /// <summary>
      /// Overwritten in OnEnable by the sibling index, so the slot's place in the hierarchy decides
      /// which equipped item it shows.
      /// </summary>
      [SerializeField]
      private int          index;
      [SerializeField]
      private Image        itemImage;
      [SerializeField]
      private string[]     authorizedItems;
      [SerializeField]
      private GameObject   lockFeedbackObject;
      [Space]
      [SerializeField]
      private EquipmentSlot linkedSlot;

      private Button             button;
      private Item               linkedItem;
      private AdventurerGuildUI  parentUI;

      public  Item LinkedItem => linkedItem;

      private void OnEnable()
      {
            parentUI = GetComponentInParent< AdventurerGuildUI >();
            button   = GetComponent< Button >();
            index    = transform.GetSiblingIndex();
      }

      public void UpdateButton( bool interactable, ref Item[] equippedItems )
      {
            // Fetched here as well because UpdateButton can be called before OnEnable has run.
            if ( button == null ) button = GetComponent< Button >();

            // A two-handed item in the linked slot overrides the caller and locks this slot.
            if ( linkedSlot != null && linkedSlot.linkedItem != null && linkedSlot.linkedItem.IsTwoHanded() )
            {
                  interactable = false;
            }

            button.interactable = interactable;

            lockFeedbackObject.SetActive( !interactable );

            // index must be within equippedItems; a null entry means the slot is empty.
            linkedItem = equippedItems[ index ];

            // An alpha of 0 hides the image for an empty slot without disabling it.
            itemImage.color = new Color( 1f, 1f, 1f, linkedItem == null ? 0 : 1 );

            if ( linkedItem != null )
            {
                  itemImage.sprite = linkedItem.artwork;
            }
      }

      public void SelectEquipmentForSlot()
      {
            // A new event is created each time, so only UpdateEquipment runs when the menu
            // confirms.
            UnityEvent action = new UnityEvent();
            action.AddListener( UpdateEquipment );
            
            RuntimeManager.PlayOneShot( "event:/UI/Adventurer Guild/AG Select" );
            
            UIManager.Instance.RadialItemSelector.gameObject.transform.position = transform.position; 
            UIManager.Instance.RadialItemSelector.OpenRadialMenu( authorizedItems, action );
      }

      public void UpdateEquipment()
      {
            // The choice comes from whatever the EventSystem has selected. No selection, or an
            // object without a RadialMenuEntry, gives null, which empties the slot.
            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            RadialMenuEntry entry     = selectedObject != null ? selectedObject.GetComponent< RadialMenuEntry >() : null;
            ItemObject      itemObj   = entry == null ? null : entry.LinkedItem;

            linkedItem = itemObj != null ? itemObj.itemSO : null;
            UIManager.Instance.RadialItemSelector.CloseUI();

            itemImage.color = new Color( 1f, 1f, 1f, linkedItem == null ? 0 : 1 );
            if ( linkedItem != null ) itemImage.sprite = linkedItem.artwork;

            if ( linkedSlot != null )
            {
                  AdventurerInfo info           = AdventurerManager.AdventurerInfos[ UIManager.Instance.AdventurerGuildUI.SelectedAdventurerKey ];
                  EquipmentSlot[] availableSlots = null;
                  
                  // Finds the selected adventurer's button by GameObject name to learn which slots
                  // it may use. If none matches, availableSlots stays null and the linked slot
                  // becomes non-interactable.
                  foreach ( AdventurerButton button in UIManager.Instance.AdventurerGuildUI.AdventurerButtons )
                  {
                        if ( button.name != UIManager.Instance.AdventurerGuildUI.SelectedAdventurerKey ) continue;

                        availableSlots = button.AvailableEquipmentSlots;
                        break;
                  }

                  // Equipping a two-handed item clears the linked slot's equipment before that
                  // slot is refreshed.
                  if ( linkedItem != null && linkedItem.IsTwoHanded() )
                  {
                        parentUI.SetNewEquipmentForAdventurer( linkedSlot.index, null );
                  }

                  // The linked slot becomes interactable only when the adventurer is not
                  // adventuring and its button lists that slot. The slot then re-reads its item
                  // from info.CurrentEquipment.
                  linkedSlot.UpdateButton( availableSlots is not null && !info.Adventuring && availableSlots.Contains( linkedSlot ), ref info.CurrentEquipment );
            }

            // The linked slot's lock check reads this slot's linkedItem, which is already set
            // above, even though the parent UI is only told here.
            parentUI.SetNewEquipmentForAdventurer( index, itemObj );
            
            // Gives focus back to this slot after the radial menu closes.
            EventSystem.current.SetSelectedGameObject( gameObject );
      }
}
