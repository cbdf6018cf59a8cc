/*
 * Runs the level-up skill choice window, shown once per level gained. OpenLevelUpWindow stores the
 * level count and the close callback. Each OpenUI call then draws random skills, lowers the
 * remaining count and fills one button per skill. Picking a skill starts IncreaseSkill on the
 * GameManager, which raises the skill, closes the window, and then either invokes the callback
 * when no levels remain or waits for the close animation and reopens with a fresh draw. LateUpdate
 * plays a highlight sound whenever selection moves to another object.
 */
using System.Collections;
using System.Linq;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class LevelUpUI : SimpleUIWindow
{
      [SerializeField]
      private EventReference OnSelectSFX;
      [SerializeField]
      private EventReference OnHighlightSFX;
      [SerializeField]
      private EventReference OnFirstOpenSFX;
      
      [Space]
      [SerializeField]
      private TextMeshProUGUI title;
      [SerializeField]
      private TextMeshProUGUI prompt;
      
      [Space]
      [SerializeField]
      private Button[] skillButtons;

      [SerializeField]
      private Sprite smelterIcon;
      [SerializeField]
      private Sprite anvilIcon;
      [SerializeField]
      private Sprite grindstoneIcon;
      [SerializeField]
      private Sprite energyIcon;
      [SerializeField]
      private Sprite goldIcon;

      /// <summary>
      /// Invoked once, after the last level has been spent.
      /// </summary>
      private UnityEvent                        actionOnClose;
      /// <summary>
      /// Windows still to show. Gaining 2 levels opens the window twice, and the count drops to 1
      /// and then 0.
      /// </summary>
      private int                               timeToShowWindow;
      /// <summary>
      /// Passed to the random draw on the next opening.
      /// </summary>
      private PlayerStats.SkillType             lastSelectedSkill;
      private PlayerStats.SkillType[]           skillsPresented;
      private GameObject                        lastGameObjectSelected;

      /// <summary>
      /// The window cannot be cancelled, so every gained level must be spent on a skill.
      /// </summary>
      public override bool CanBeCanceled() => false;

      public void OpenLevelUpWindow( int levelsGained, UnityEvent closeAction )
      {
            actionOnClose = closeAction;
            timeToShowWindow = levelsGained;

            if ( !OnFirstOpenSFX.IsNull )
            {
                  RuntimeManager.PlayOneShot( OnFirstOpenSFX );
            }
            OpenUI();
      }
      
      public override void OpenUI()
      {
            // Choose random skills for the player to pick from
            skillsPresented = EnumUtilityExtension.GetRandomArray( lastSelectedSkill, skillButtons.Length );

            // Decremented before opening, so the count tracks the windows still to come after this
            // one.
            timeToShowWindow--;
            base.OpenUI();

            title.text = DialogueManager.GetLocalizedText( "Level_Up_UI_Title" );
            prompt.text = DialogueManager.GetLocalizedText( "Level_Up_UI_Prompt" );
            
            // Setup the buttons for the skills presented
            for ( int i = 0; i < skillButtons.Length; i++ )
            {
                  Button currentButton = skillButtons[ i ];
                  
                  // When the draw returns fewer skills than there are buttons, the extra buttons
                  // are hidden.
                  bool skillExists = i < skillsPresented.Length;
                  currentButton.gameObject.SetActive( skillExists );

                  if ( !skillExists ) continue;

                  PlayerStats.SkillType skill = skillsPresented[ i ];
                  SetButton( ref currentButton, skill );
            }
      }

      public override void FirstFrameSetup()
      {
            base.FirstFrameSetup();
            
            // Puts gamepad or keyboard focus on the first button and seeds the highlight tracking
            // used by LateUpdate.
            EventSystem.current.SetSelectedGameObject( skillButtons[ 0 ].gameObject );
            lastGameObjectSelected = skillButtons[ 0 ].gameObject;
      }
      
      protected override void LateUpdate()
      {
            base.LateUpdate();

            // Play the sound when the player highlights a different button
            if (lastGameObjectSelected != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != lastGameObjectSelected)
            {
                  if ( OnHighlightSFX.IsNull ) return;

                  lastGameObjectSelected = EventSystem.current.currentSelectedGameObject;
                  RuntimeManager.PlayOneShot( OnHighlightSFX );
            }
      }

      private void SetButton( ref Button button, PlayerStats.SkillType skill )
      {
            // Buttons are reused on every opening, so old listeners must go; otherwise one click
            // would raise several skills.
            button.onClick.RemoveAllListeners();

            TextMeshProUGUI text = button.GetComponentInChildren< TextMeshProUGUI >();
            string localizedSkill = DialogueManager.GetLocalizedText( $"Level_Up_{skill}" );
            if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(skill))
            {
                  // An owned skill shows the level it will reach, so a stored level of 2 shows
                  // Level 3.
                  localizedSkill += $" - <b>{DialogueManager.GetLocalizedText( "Level_Text" )} {GameManager.Instance.PlayerStats.AcquiredSkills[skill] + 1}</b>";

            }
            text.text = localizedSkill;
            

            // Expects a direct child named Icon that holds an Image.
            Image icon   = button.transform.Find( "Icon" ).GetComponent< Image >();
            icon.sprite = GetIcon( skill );
            
            if(icon.sprite == null) Debug.Log("Icon missing for " + skill.ToString());

            button.onClick.AddListener( () =>
            {
                  // Started on the GameManager, so the coroutine does not depend on this window
                  // staying active after CloseUI.
                  GameManager.Instance.StartCoroutine( IncreaseSkill( skill ) );
            } );
      }

      private Sprite GetIcon( PlayerStats.SkillType skill )
      {
            // Each skill maps to its station's icon. Unmapped skills return null, which SetButton
            // logs.
            switch ( skill )
            {
                  case PlayerStats.SkillType.SMELTER_BULLSEYE: return smelterIcon;
                  case PlayerStats.SkillType.SMELTER_SPEED:    return smelterIcon;
                  case PlayerStats.SkillType.ANVIL_LIFE:       return anvilIcon;
                  case PlayerStats.SkillType.GRINDSTONE_LIFE:  return grindstoneIcon;
                  case PlayerStats.SkillType.GRINDSTONE_TIME:  return grindstoneIcon;
                  case PlayerStats.SkillType.ENERGY_MAX:       return energyIcon;
                  case PlayerStats.SkillType.ENERGY_TIME:      return energyIcon;
                  case PlayerStats.SkillType.GOLD_MERCHANT_BUY:       return goldIcon;
                  case PlayerStats.SkillType.GOLD_MERCHANT_SELL:      return goldIcon;
                  case PlayerStats.SkillType.GOLD_ORDERS:      return goldIcon;
                  default: return null;
            }
      }

      private IEnumerator IncreaseSkill( PlayerStats.SkillType selectedSkill )
      {
            if ( !OnSelectSFX.IsNull )
            {
                  RuntimeManager.PlayOneShot( OnSelectSFX );
            }
            lastSelectedSkill = selectedSkill;
            
            // The first pick stores level 1; later picks add one.
            if ( !GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey( selectedSkill ) )
            {
                  GameManager.Instance.PlayerStats.AcquiredSkills.Add( selectedSkill, 1 );
            }
            else
            {
                  GameManager.Instance.PlayerStats.AcquiredSkills[ selectedSkill ]++;
            }
            
            CloseUI();

            yield return new WaitForSeconds( 0.1f );

            if ( timeToShowWindow <= 0 )
            {
                  actionOnClose?.Invoke();
                  
                  yield break;
            }

            // Waits for the base class's close animation to end, so the reopening does not overlap
            // it.
            yield return new WaitUntil( () => animationSequence == null || !animationSequence.active );

            yield return new WaitForSeconds( 0.15f );

            OpenUI();
      }

      /// <summary>
      /// Opens by sliding down and closes by sliding up.
      /// </summary>
      protected override void OpenAnimation()
      {
            VerticalSlideDown( transform as RectTransform, true );
      }
      protected override void CloseAnimation()
      {
            VerticalSlideUp( transform as RectTransform, false );
      }
}
