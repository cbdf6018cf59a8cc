/*
 * Turns a build button's label and energy text white while the button is selected and dims both to
 * 70% black when it is deselected. A click sound is added as a listener in Awake, so it plays on
 * every click alongside any other listeners.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Class used to start the construction of a building.
/// </summary>
public class StartConstructionButton : MonoBehaviour, ISelectHandler, IDeselectHandler
{
      [SerializeField]
      private TextMeshProUGUI buttonText;
      [SerializeField]
      private TextMeshProUGUI energyText;

      public void OnSelect( BaseEventData eventData )
      {
            buttonText.color = energyText.color = Color.white;
      }
      public void OnDeselect( BaseEventData eventData )
      {
            buttonText.color = energyText.color = new Color(0f, 0f, 0f, 0.7f);
      }

      private void Awake()
      {
            GetComponent< Button >().onClick.AddListener(() =>
            {
                  RuntimeManager.PlayOneShot( "event:/UI/Building Select BuildUpgrade" );
            } );
      }
}
