/*
 * Builds one row of the daily recap and plays its reveal. SetButton fills the row for a category
 * type: localized label, count, XP from a per-type multiplier, and a grid of sprite icons. It also
 * shrinks the row to zero scale and may grant the player a status buff. ShowButton later starts
 * the row's FMOD event, selects the button, tells the status window to move on, and returns a
 * DOTween sequence that grows the row to 1.2 and settles it at 1. SetButton must run first,
 * because it assigns the event reference and statusWindow that ShowButton, the sound methods and
 * ShowBuffFeedback rely on.
 */
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using FMOD.Studio;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRecapButton : MonoBehaviour
{
      [SerializeField]
      private Button          button;
      [Space]
      [SerializeField]
      private TextMeshProUGUI categoryText;
      [Space]
      [SerializeField]
      private TextMeshProUGUI quantityText;
      [Space]
      [SerializeField]
      private TextMeshProUGUI xpText;
      [Space]
      [SerializeField]
      private GameObject gridObjectPrefab;
      [SerializeField]
      private GameObject npcObjectPrefab;
      [Space]
      [SerializeField]
      private Transform grid;

      [Space]
      [SerializeField]
      private GameObject      bonusFeedback;
      [SerializeField]
      private Image           bonusFeedbackIcon;
      [SerializeField]
      private TextMeshProUGUI bonusText;

      [SerializeField]
      private EventReference  OnRecapSFX;

      private EventInstance        currentRecapSFX;
      private RecapStatusWindow    statusWindow;

      /// <summary>
      /// Computed in SetButton; it is zero when the category is null or the multiplier times count
      /// rounds up to zero.
      /// </summary>
      public int XPToGain { get; private set; }

      public void SetButton( RecapCategory.RecapType type, RecapCategory category, ScrollRect rect, Vector3[] bounds, bool isPassedOut, RecapStatusWindow recapStatusWindow )
      {
            // The event path is built from the type name, so each RecapType needs a matching FMOD
            // event; this replaces any reference set in the inspector.
            OnRecapSFX = RuntimeManager.PathToEventReference( $"event:/UI/Daily Recap/Daily Recap {type}" );

            statusWindow = recapStatusWindow;

            categoryText.text = DialogueManager.GetLocalizedText( type + "_Category" );
            // A null category shows 0 rather than failing.
            quantityText.text = ( category != null ? category.count : 0 ).ToString() ?? "";

            XPToGain    = category == null ? 0 : GetXPIncrease( type, category.count );
            xpText.text = $"+{XPToGain} xp";
            
            xpText.gameObject.SetActive( XPToGain != 0 );

            // The row starts invisible; the tween returned by ShowButton grows it back to full
            // size.
            transform.localScale = Vector3.zero;
            
            button.GetComponent<WTIHScroll>().SetScrollToMe( 1f, rect, bounds );
            
            // Runs before the grid checks, so the buff applies even to rows that have no grid.
            ApplyStatusEffects( type, category, isPassedOut );

            if ( grid == null ) return;
            
            // The grid is hidden when the category is null or has no elements; the property
            // pattern covers both cases.
            grid.gameObject.SetActive( category is { gridElements: { Count: > 0 } } );

            if ( category == null ) return;
            
            // Each sprite/count pair becomes one instantiated element under the grid.
            foreach ( KeyValuePair<Sprite, int> element in category.gridElements )
            {
                  GameObject newElement = Instantiate( type == RecapCategory.RecapType.Characters ? npcObjectPrefab : gridObjectPrefab, grid );

                  // For characters the Image is searched for inside the first child; for other
                  // types it must sit on the first child itself.
                  Image image = type == RecapCategory.RecapType.Characters ? newElement.transform.GetChild( 0 ).GetComponentInChildren< Image >() : newElement.transform.GetChild( 0 ).GetComponent< Image >();

                  image.sprite = element.Key;
                  if ( type == RecapCategory.RecapType.Characters )
                  {
                        // Character sprites use their native size doubled, so a 40x60 sprite
                        // becomes 80x120.
                        image.SetNativeSize();
                        image.rectTransform.sizeDelta *= 2f;
                  }
                  else if ( type == RecapCategory.RecapType.Minigames )
                  {
                        // Minigame icons are stretched to fill the element's own size.
                        image.rectTransform.sizeDelta = ( newElement.transform as RectTransform ).sizeDelta;
                  }
                  else
                  {
                        // All other types get a fixed 64x64 icon, nudged slightly up and to the
                        // left.
                        image.rectTransform.localPosition = new Vector3( -1.5f, 1.5f, 0f );
                        image.rectTransform.sizeDelta     = new Vector2( 64f, 64f );
                  }

                  TextMeshProUGUI elementQuantityText = newElement.GetComponentInChildren< TextMeshProUGUI >();
                  
                  // Prefabs without a text component only show the icon.
                  if ( elementQuantityText == null ) continue;
                  
                  // Counts of 1 or less hide the label, so only repeated entries show a number.
                  if ( element.Value > 1 ) elementQuantityText.text = element.Value.ToString() ?? "";
                  else elementQuantityText.gameObject.SetActive( false );
            }
      }

      private int GetXPIncrease( RecapCategory.RecapType type, int count )
      {
            // Multiplies the type's entry in RecapCategory.XPLinked by the count and rounds up.
            // For example, a multiplier of 2.5 with a count of 3 gives 7.5, shown as +8 xp.
            return Mathf.CeilToInt( RecapCategory.XPLinked[ type ] * count );
      }

#region DAY START

      /// <summary>
      /// The two durations are for the overshoot to 1.2 and the settle back to 1. The caller plays
      /// or chains the returned sequence.
      /// </summary>
      public Sequence ShowButton( float timeForFirstPart, float timeForSecondPart )
      {
            StartSound();
            
            button.Select();
            
            Sequence fullButtonDisplay = DOTween.Sequence();

            fullButtonDisplay.Append( transform.DOScale( 1.2f, timeForFirstPart ) ).Append( transform.DOScale( 1f, timeForSecondPart ) );

            // Called as soon as the sequence is built, not when the tween finishes.
            statusWindow.StartNextSequence();

            return fullButtonDisplay;
      }

      private void OnDisable()
      {
            StopSound();
      }

#endregion

#region SOUND

      private void StartSound()
      {
            // Without an event reference there is nothing to start.
            if ( OnRecapSFX.IsNull ) return;

            currentRecapSFX = RuntimeManager.CreateInstance( OnRecapSFX );
            currentRecapSFX.start();
      }
      
      private void StopSound()
      {
            if ( OnRecapSFX.IsNull ) return;

            // Lets the event fade out, then releases the instance.
            currentRecapSFX.stop( STOP_MODE.ALLOWFADEOUT );
            currentRecapSFX.release();
      }

#endregion

#region STATUS EFFECTS

      private void ApplyStatusEffects( RecapCategory.RecapType type, RecapCategory category, bool passedOut )
      {
            // Hidden first, so a reused row does not keep a previous buff; a passed-out day grants
            // no bonus at all.
            bonusFeedback.SetActive( false );

            if ( passedOut ) return;
            
            // More than 10 minigames grants craft quality, and more than 5 orders grants money. A
            // null category never matches the pattern, so it gives no buff.
            if ( type == RecapCategory.RecapType.Minigames && category is { count: > 10 } )
            {
                  PlayerStats.ModifyStatusEffect( PlayerStats.StatusEffect.CraftQuality, 1, false );
                  ShowBuffFeedback( PlayerStats.StatusEffect.CraftQuality, true );
            }
            else if ( type == RecapCategory.RecapType.Orders && category is { count: > 5 } )
            {
                  PlayerStats.ModifyStatusEffect( PlayerStats.StatusEffect.Money, 1, false );
                  ShowBuffFeedback( PlayerStats.StatusEffect.Money, true );
            }
      }

      private void ShowBuffFeedback( PlayerStats.StatusEffect effect, bool isBuff )
      {
            bonusFeedback.SetActive( true );

            PlayerStats stats = GameManager.Instance.PlayerStats;

            // The effect's integer value indexes the sprite arrays, so their order must follow the
            // enum.
            Sprite sprite = isBuff ? stats.bonusesSprites[ (int)effect ] : stats.malusesSprites[ (int)effect ];
            
            bonusFeedbackIcon.sprite = sprite;
            // Queued in the status window, which plays it as the row shows.
            statusWindow.AddStatusInRecap(sprite);

            // bonusText is optional. The key is built as effect + _Bonus or _Malus + _Description,
            // for example Money_Bonus_Description.
            if ( bonusText != null )
                  bonusText.text = DialogueManager.GetLocalizedText( effect + ( isBuff ? "_Bonus" : "_Malus" ) + "_Description" );
      }

#endregion
}
