/*
 * Window that shows the village upgrade tree. On open it labels each building column, works out
 * every tree button's built and available state from the player's village zones and Lua
 * conditions, focuses the first button and fills the detail page for it. The page lists coin and
 * item costs against the player's inventory, or shows a renown block or hint for upgrades not yet
 * available. MainInteraction forwards press and release on a buildable button to that button's
 * build animation, and BuildSelected spends the cost, queues construction on a zone and recomputes
 * all button states. PlayLoopingSFX and ShakeUI are public hooks for the fill-up sound and the
 * window shake, and LateUpdate keeps the scroll arrows and highlight sound in step with scrolling
 * and selection.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMOD.Studio;
using PixelCrushers.DialogueSystem;
using TMPro;
using PixelCrushers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EventInstance = FMOD.Studio.EventInstance;

public class VillageUpgradeUI : SimpleUIWindow
{
    #region Serialized Fields
    [Header("Skill Tree")]
    [SerializeField] protected ScrollRect skillTreeParent;
    /// <summary>
    /// Each title's parent must contain at least one BuildingsTreeButton, and the first one found
    /// supplies the column's building name.
    /// </summary>
    [SerializeField] protected Transform[] buildingTitles;
    /// <summary>
    /// Needs at least four entries: SetArrows uses 0 and 1 for horizontal scrolling and 2 and 3 for
    /// vertical.
    /// </summary>
    [SerializeField] protected GameObject[] arrows;
    [SerializeField] protected Transform[] boundaries;
    [SerializeField] protected Vector2 offsetFromArrow;
    
    [Space]
    [SerializeField] GameObject confirmExplosionVFX;
    
    [Header("Page Elements")]
    [SerializeField] private TextMeshProUGUI pageTitle;
    [SerializeField] protected Image buildingImage;
    [SerializeField] protected GameObject buildingCover;

    [Space]
    [SerializeField] protected Transform itemSlotParent;
    [SerializeField] protected GameObject itemSlotPrefab;
    [SerializeField] protected TextMeshProUGUI noItemsText;
    
    [Space]
    [SerializeField] protected TextMeshProUGUI description;
    [SerializeField] protected bool showDescriptionWhenUnknown;

    [Space]
    public Color RedColor;
    #endregion
    
    #region HeaderFields
        [Header("SFX")] 
        [SerializeField]
        private EventReference OnFillingUpSFX;
        [SerializeField]
        private EventReference OnFilledSFX;
        [SerializeField]
        private EventReference OnHighlightSFX;
        [SerializeField]
        private EventReference OnUnavailableSFX;
        #endregion

    // SFX private variables
    private EventInstance fillingLoopSFX;

    /// <summary>
    /// Captured on each open so the shake's OnComplete can put the window back.
    /// </summary>
    private Vector2 startingAnchoredPos;

    #region Tweening Sequences
        private Sequence fillingUpSFXSequence;
        private Sequence shakeRectSequence;
        #endregion
    
    /// <summary>
    /// Rebuilt by SetSkillTreeButtons on every open and after every build.
    /// </summary>
    private List<BuildingsTreeButton> treeButtons;
    /// <summary>
    /// Remembers the button that last triggered the highlight sound, so the sound plays once per
    /// change of focus.
    /// </summary>
    private GameObject lastSelectedButton;
    
    #region UI Opening

        public override void OpenUI()
        {
            // Read before base.OpenUI runs, and ShakeUI restores the window to this position.
            startingAnchoredPos = (transform as RectTransform).anchoredPosition;
            base.OpenUI();
            // Once shown: the tree's buttons are not found under an inactive window.
            InitUI();
        }
        protected override void OpenAnimation()
        {
            VerticalSlideUp(transform as RectTransform, true);
        }

        protected override void CloseAnimation()
        {
            VerticalSlideDown(transform as RectTransform, false);
        }
        #endregion

        protected override void OnDisable()
        {
            // Clears the cost slots, resets the tree's scroll content position and stops the loop
            // sound with fade-out, so the next open starts from a fresh state.
            ClearUI();

            skillTreeParent.content.anchoredPosition = Vector2.zero;
            
            StopLoopingSFX(true);
            
            base.OnDisable();
        }

        protected void ClearUI()
        {
            // Destroy is deferred to the end of the frame, so destroying children while
            // enumerating the transform does not disturb the loop.
            foreach(Transform child in itemSlotParent)
            {
                Destroy(child.gameObject);
            }
        }
        
        private void InitUI()
        {
            SetBuildingTitles();
            SetSkillTreeButtons();
            
            // Assumes the tree holds at least one button; the first one in hierarchy order gets
            // focus and its page.
            BuildingsTreeButton firstButton = skillTreeParent.GetComponentInChildren<BuildingsTreeButton>();
            EventSystem.current.SetSelectedGameObject(firstButton.gameObject);
            
            SetUI(firstButton);
        }

        public override void FirstFrameSetup()
        {
            base.FirstFrameSetup();
            // treeButtons must already be filled by SetSkillTreeButtons before this runs.
            foreach (BuildingsTreeButton button in treeButtons)
            {
                button.SetScrollValues();
            }
        }

        protected override void LateUpdate()
        {
            SetArrows();

            // when the selected gameObject changes and it is a building tree button, we play the focus sfx
            if (EventSystem.current.currentSelectedGameObject != null && lastSelectedButton != EventSystem.current.currentSelectedGameObject &&
                EventSystem.current.currentSelectedGameObject.GetComponent<BuildingsTreeButton>() != null)
            {
                // Only tree buttons update this, so if focus moves to another object and back to
                // the same button, the sound does not replay.
                lastSelectedButton = EventSystem.current.currentSelectedGameObject;
                if (!OnHighlightSFX.IsNull)
                {
                    RuntimeManager.PlayOneShot(OnHighlightSFX);
                }
            }
        }

        private void SetBuildingTitles()
        {
            foreach(Transform title in buildingTitles)
            {
                TextMeshProUGUI titleText = title.GetComponentInChildren<TextMeshProUGUI>();
                // Looks in the title's parent, so the title's sibling buttons decide the name.
                BuildingsTreeButton firstButton = title.transform.parent.GetComponentInChildren<BuildingsTreeButton>();
                titleText.text = firstButton.LinkedUpgrade.building.objectName;
            }
        }
        private void SetSkillTreeButtons()
        {
            treeButtons = new List<BuildingsTreeButton>();
            BuildingsTreeButton[] buttons = skillTreeParent.GetComponentsInChildren<BuildingsTreeButton>();
            foreach (BuildingsTreeButton button in buttons)
            {
                // Null when no zone holds this building yet.
                var correspondingZone = PlayerVillageManager.Village.Zones.FirstOrDefault(x => x.LinkedBuilding == button.LinkedUpgrade.building);
                // Built once the zone's level reaches the upgrade's level. For example, a zone at
                // level 2 marks its level 1 and level 2 upgrades built, and a branch upgrade also
                // needs its branch code in branchesBuilt.
                bool built = correspondingZone != null && correspondingZone.BuildingLevel >= button.LinkedUpgrade.buildingLevel;
                if (built && !string.IsNullOrEmpty(button.LinkedUpgrade.branchCode))
                {
                    built = correspondingZone.branchesBuilt.Contains(button.LinkedUpgrade.branchCode);
                }
                // Because || short-circuits, built buttons count as available without evaluating
                // the Lua condition.
                bool available = built || IsUpgradeAvailable(ref correspondingZone, button.LinkedUpgrade);

                button.SetButton(built, available, skillTreeParent, boundaries, offsetFromArrow, correspondingZone);
                treeButtons.Add(button);
            }
        }

        /// <summary>
        /// An upgrade is available when its Lua condition holds and it is the next step. With no
        /// zone only level 1 qualifies; with a zone, the zone must be exactly one level below and
        /// have the named branch built, if any. For example, a zone at level 2 makes level 3
        /// upgrades available but not level 4. The ref parameter is only read here.
        /// </summary>
        private bool IsUpgradeAvailable(ref BuildingZone correspondingZone, BuildingUpgrade upgrade)
        {
            // Wrapping the text in "return (...)" makes the condition a single Lua expression, and
            // the result is read as a bool.
            bool available = string.IsNullOrEmpty(upgrade.requiredCondition) || Lua.Run("return (" + upgrade.requiredCondition + ")").asBool;
            if (correspondingZone == null)
            {
                return available && upgrade.buildingLevel == 1;
            }

            if (available)
            {
                available = (string.IsNullOrEmpty(upgrade.branchCode) || correspondingZone.branchesBuilt.Contains(upgrade.branchCode)) &&
                            correspondingZone.BuildingLevel == upgrade.buildingLevel - 1;
            }
            return available;
        }

        /// <summary>
        /// Clears old cost slots, then shows the building name with its level in Roman numerals and
        /// the artwork, covered when the upgrade is unavailable.
        /// </summary>
        public void SetUI(BuildingsTreeButton button)
        {

            ClearUI();
            
            // set up upgrade info
            pageTitle.text = button.LinkedUpgrade.building.objectName + " " + WTIHDialogueUI.ToRoman(button.LinkedUpgrade.buildingLevel);

            buildingImage.sprite = button.LinkedUpgrade.artwork;
            buildingCover.SetActive(!button.Available);

            if (button.Available)
            {
                SetKnownUI(button);
            }
            else
            {
                SetUnknownUI(button.LinkedUpgrade);
            }
        }

        private void SetArrows()
        {
            // The 0.1 and 0.9 margins hide an arrow only near an edge. For example, at a
            // horizontal position of 0.05, arrows[0] is hidden and arrows[1] is shown.
            arrows[0].SetActive(skillTreeParent.horizontalNormalizedPosition > 0.1f);
            arrows[1].SetActive(skillTreeParent.horizontalNormalizedPosition < 0.9f);
            
            arrows[2].SetActive(skillTreeParent.verticalNormalizedPosition < 0.9f);
            arrows[3].SetActive(skillTreeParent.verticalNormalizedPosition > 0.1f);
        }

        private void SetKnownUI(BuildingsTreeButton button)
        {
            var upgrade = button.LinkedUpgrade;
            int coinAmount = upgrade.upgradeCost.coinAmount;
        
            // Built upgrades and free ones show a message instead of cost slots; the early return
            // below skips slot creation whenever a message was set.
            bool alreadyBuilt = button.LinkedZone != null && button.LinkedZone.BuildingLevel >= upgrade.buildingLevel;
            bool freeConstruction = upgrade.upgradeCost.itemsRequired.Count <= 0 && coinAmount <= 0;

            if (alreadyBuilt)
            {
                noItemsText.text = DialogueManager.GetLocalizedText("Already_Built_Text");
            }
            else if (freeConstruction)
            {
                noItemsText.text = DialogueManager.GetLocalizedText("Free_Construction_Text");
            }
            else
            {
                noItemsText.text = "";
            }

            // The description is looked up with the upgrade asset's name plus "_Upgrade".
            description.text = DialogueManager.GetLocalizedText(upgrade.name + "_Upgrade");

            if (!string.IsNullOrEmpty(noItemsText.text))
            {
                return;
            }

            bool hasAllItems = true;
            if(coinAmount > 0)
            {
                // The coin cost, when there is one, gets its own slot ahead of the item slots and
                // is compared with the player's coin total.
                var newItemRequired = Instantiate(itemSlotPrefab, itemSlotParent);
                        
                int playerHas = GameManager.Instance.PlayerInventory.CoinAmount;

                newItemRequired.GetComponent<ItemNeededSlot>().SetSlot(playerHas, coinAmount);

                if (playerHas < coinAmount)
                {
                    hasAllItems = false;
                }
            }

            foreach(ItemQuantityCombo itemQuantity in upgrade.upgradeCost.itemsRequired)
            {
                var newItemRequired = Instantiate(itemSlotPrefab, itemSlotParent);

                // Each required item gets a slot showing how many the player holds against the
                // quantity needed.
                int playersHas = GameManager.Instance.PlayerInventory.CheckInventoryForItem(itemQuantity.item);

                newItemRequired.GetComponent<ItemNeededSlot>().SetSlot(playersHas, itemQuantity);

                if (hasAllItems && playersHas < itemQuantity.quantity)
                {
                    hasAllItems = false;
                }
            }
        }
        private void SetUnknownUI(BuildingUpgrade upgrade)
        {
            noItemsText.text = "";

            // When the player's level is below the required one, the text names a renown tier,
            // floor(level/3), and a rank in Roman numerals, level % 3 + 1. For example, level 7
            // gives Renown_2 with rank II. At PlayerStats.MaxLevel the rank is left out.
            if (upgrade.levelRequired > GameManager.Instance.PlayerStats.CurrentLevel)
            {
                int bronzeSilverGold = Mathf.FloorToInt(upgrade.levelRequired / 3f);
                string renownLevel = upgrade.levelRequired == PlayerStats.MaxLevel 
                    ? DialogueManager.GetLocalizedText("Renown_" + bronzeSilverGold)
                    : DialogueManager.GetLocalizedText("Renown_" + bronzeSilverGold) + " " + WTIHDialogueUI.ToRoman(upgrade.levelRequired % 3 + 1);
                string renownText = DialogueManager.GetLocalizedText("Upgrade_Renown_Block_Text").Replace("{renownLevel}",renownLevel) ;
                description.text = renownText;
            }
            else
            {
                description.text = DialogueManager.GetLocalizedText(upgrade.name + "_Hint");
            }

            // Any description containing "_Hint" is replaced with "???", and this check runs after
            // the renown text as well.
            if (description.text.Contains("_Hint"))
            {
                description.text = "???";
            }
        }

        /// <summary>
        /// Acts only on the focused tree button and ignores built ones. Unavailable or unaffordable
        /// buttons play the unavailable sound on press only (start true); otherwise press and
        /// release are forwarded to the button's build animation.
        /// </summary>
        public override void MainInteraction(bool start)
        {
            if(EventSystem.current.currentSelectedGameObject == null)
            {
                return;
            }

            var button = EventSystem.current.currentSelectedGameObject.GetComponent<BuildingsTreeButton>();
            if (button == null || button.Built) return;
            
            if(!button.Available || !button.CanBuild)
            {
                if (start && !OnUnavailableSFX.IsNull)
                {
                    RuntimeManager.PlayOneShot(OnUnavailableSFX);
                }
                return;
            }

            button.AnimateBuilding(start);
        }

        public void ShakeUI(bool startShake)
        {
            // Kill(true) completes any running shake, which fires its OnComplete and restores the
            // position before a new shake starts or the call returns.
            shakeRectSequence?.Kill(true);
            if (!startShake || !ImpulseOverride.allowImpulses) return;
            
            shakeRectSequence = DOTween.Sequence();
            RectTransform rect = (transform as RectTransform);
            // Shakes for 100 seconds unless ended early by ShakeUI or the Kill(true) in the fill
            // tween's completion; strength 2, vibrato 4, randomness 90, no snapping.
            shakeRectSequence.Append(rect.DOShakeAnchorPos(100, 2f, 4, 90, false)).OnComplete(() =>
            {
                (transform as RectTransform).anchoredPosition = startingAnchoredPos;
            });
        }

        public void BuildSelected(BuildingsTreeButton button)
        {
            // Uses the button's own zone, otherwise the first zone that is empty or already holds
            // this building.
            var zone = button.LinkedZone != null ? button.LinkedZone : PlayerVillageManager.Village.Zones.FirstOrDefault(x => x.LinkedBuilding == null || x.LinkedBuilding == button.LinkedUpgrade.building);
            if (zone == null)
            {
                Debug.Log("No zone were found, cannot build upgrade: " + button.LinkedUpgrade);
                return;
            }
            
            bool firstConstruction = zone.LinkedBuilding == null;
            // The explosion closes the window afterwards for a first construction or for a level-0
            // zone whose building name contains "Forge".
            bool forgeUpgraded = zone.LinkedBuilding != null && zone.LinkedBuilding.name.Contains("Forge") && zone.BuildingLevel == 0;
            
            ShakeUI(false);
            var explosion = Instantiate(confirmExplosionVFX, button.transform.parent);
            explosion.GetComponent<UIConfirmExplosion>().CloseOnDestroy = firstConstruction || forgeUpgraded;
            
            var buttonRect = button.transform as RectTransform;
            (explosion.transform as RectTransform).anchoredPosition = new Vector2(buttonRect.anchoredPosition.x, buttonRect.anchoredPosition.y + buttonRect.sizeDelta.y / 2);

            foreach(ItemQuantityCombo itemQuantity in button.LinkedUpgrade.upgradeCost.itemsRequired)
            {
                GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(itemQuantity.item, itemQuantity.quantity, false);
            }

            // The coin cost is passed negated, so the player's coins go down by coinAmount.
            GameManager.Instance.PlayerInventory.ChangeCoinAmount(-button.LinkedUpgrade.upgradeCost.coinAmount, true, true);

            if (firstConstruction)
            {
                // A fresh zone is given its building before the level is queued, and
                // QueueConstruction's last argument is false only for that first construction.
                zone.SetNewBuilding(button.LinkedUpgrade.building, true);
            }
            zone.QueueConstruction(button.LinkedUpgrade.buildingLevel, button.LinkedUpgrade.branchCode, !firstConstruction);
            
            DailyRecap.AddRecapEntry(RecapCategory.RecapType.Buildings, button.LinkedUpgrade.artwork, 1);
            
            MessageSystem.SendMessage(this, "Construction", button.LinkedUpgrade.building.name + " - Level " + button.LinkedUpgrade.buildingLevel);
            // Recomputed so every button reflects the new level and spent materials; this also
            // rebuilds treeButtons.
            SetSkillTreeButtons();
        }
        
        /// <summary>
        /// Starts the loop instance if none is live, then tweens its FillUpDown parameter from its
        /// current value to 1 when filling or 0 when emptying, over time seconds. Reaching full
        /// stops the loop immediately, plays the filled one-shot and ends the shake. Each call
        /// kills the previous tween, so reversing partway continues from wherever the parameter is.
        /// </summary>
        public virtual void PlayLoopingSFX(bool filling, float time)
        {
            if (OnFillingUpSFX.IsNull)
            {
                return;
            }
            
            if (!fillingLoopSFX.isValid())
            {
                fillingLoopSFX = RuntimeManager.CreateInstance(OnFillingUpSFX);
                fillingLoopSFX.start();
            }

            float realFillingValue;
            // Reading the live value makes the new tween start where the sound currently is.
            fillingLoopSFX.getParameterByName("FillUpDown", out realFillingValue);

            fillingUpSFXSequence?.Kill();
            fillingUpSFXSequence = DOTween.Sequence();
            fillingUpSFXSequence
                .Append(DOTween.To(() => realFillingValue, x => fillingLoopSFX.setParameterByName("FillUpDown", x),
                        filling ? 1 : 0, time)
                    .SetEase(Ease.Linear)).OnComplete(
                    () =>
                    {   
                        if(filling)
                        {
                            StopLoopingSFX(false);
                            RuntimeManager.PlayOneShot(OnFilledSFX);
                        }
                        // Runs whether filling or emptying, and completes the shake so the window
                        // snaps back.
                        shakeRectSequence?.Kill(true);
                    });
        }

        protected virtual void StopLoopingSFX(bool allowFadeout)
        {
            // Kill() without completing, so the fill tween's OnComplete and its filled sound do
            // not fire.
            fillingUpSFXSequence?.Kill();
            if (!fillingLoopSFX.isValid())
            {
                return;
            }
            fillingLoopSFX.stop(allowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            // release lets FMOD free the instance once it has stopped.
            fillingLoopSFX.release();
        }
        
    }
