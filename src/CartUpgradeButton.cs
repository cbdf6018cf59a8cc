/*
 * Drives one cart upgrade slot. SetButton checks whether the slot's GameObject name is already
 * recorded in the player's cart upgrades and shows the built or locked state. A press-and-hold
 * runs a border fill that completes the purchase through CartUpgradeUI.BuildSelected, and
 * releasing early reverses the fill. CartUpgradeUI also calls the same AnimateUpgrade from
 * non-pointer input.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class CartUpgradeButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private CartUpgrade linkedCartUpgrade;

    [Space, SerializeField]
    private GameObject inputPrompt;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image cartImage;
    [SerializeField]
    private Image builtBorder;

    [Space, SerializeField]
    private float timeToFillButton = 2f;

    [Space, SerializeField]
    private GameObject builtParent;
    [SerializeField]
    private GameObject lockParent;

    private Sequence currentBuildingAnimation;

    public CartUpgrade LinkedUpgrade { get { return linkedCartUpgrade; } }
    /// <summary>
    /// The border fill alone defines built, so finishing the fill is what marks the slot as built.
    /// </summary>
    public bool Built { get { return builtBorder.fillAmount >= 0.99f; } }

    public bool CanBuild
    {
        get
        {
            // An optional Dialogue System Lua expression gates the upgrade before the cost is
            // checked. It is wrapped in return (...) so the expression's value comes back as a
            // bool.
            if (!string.IsNullOrEmpty(LinkedUpgrade.requiredCondition))
            {
                if (!Lua.Run("return (" + linkedCartUpgrade.requiredCondition + ")").asBool)
                    return false;
            }

            if (GameManager.Instance.PlayerInventory.CoinAmount < linkedCartUpgrade.upgradeCost.coinAmount)
                return false;

            foreach (ItemQuantityCombo combo in linkedCartUpgrade.upgradeCost.itemsRequired)
            {
                if (GameManager.Instance.PlayerInventory.CheckInventoryForItem(combo.item) < combo.quantity)
                    return false;
            }

            return true;
        }
    }

    public void SetButton()
    {
        bool built = PlayerPawn.CartUpgrades.Contains(name);

        builtBorder.fillAmount = (built ? 1 : 0);
        cartImage.sprite = linkedCartUpgrade.artwork;

        builtParent.SetActive(built);

        // Built slots and slots with no condition return here, leaving lockParent as it was.
        if (built || string.IsNullOrEmpty(LinkedUpgrade.requiredCondition))
            return;

        //Check if the upgradeable is locked or not 
        bool unlocked = Lua.Run("return (" + linkedCartUpgrade.requiredCondition + ")").asBool;
        lockParent.SetActive(!unlocked);
    }

    public void OnSelect(BaseEventData eventData)
    {
        UIManager.Instance.CartUpgradeUI.SetUI(this);
        // The prompt appears for any unbuilt slot, even one the player cannot yet afford or
        // unlock.
        inputPrompt.SetActive(!Built);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        inputPrompt.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (UIManager.Instance.CurrentWindow.GetType() == typeof(ModalWindow) ||
            UIManager.Instance.CurrentWindow.GetType() == typeof(HelpWindow))
            return;

        EventSystem.current.SetSelectedGameObject(gameObject);
        hoveringButton = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hoveringButton = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press counts only while hovered, as set in OnPointerEnter, and only on an unbuilt
        // slot.
        if (!hoveringButton || Built)
            return;

        if (!CanBuild)
            return;

        AnimateUpgrade(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (Built)
            return;

        AnimateUpgrade(false);
    }

    private bool hoveringButton;

    public void AnimateUpgrade(bool installing)
    {
        currentBuildingAnimation?.Kill();
        currentBuildingAnimation = DOTween.Sequence();

        // Duration scales with the fill left. With timeToFillButton 2 and the border at 0.25,
        // installing takes 1.5 s and cancelling takes 0.5 s.
        float time = installing ? timeToFillButton * (1 - builtBorder.fillAmount) : timeToFillButton * builtBorder.fillAmount;
        
        currentBuildingAnimation.Append(builtBorder.DOFillAmount((installing ? 1 : 0), time).SetEase(Ease.Linear));
       
        // Shake and sound get the same time, so they match the visible fill.
        UIManager.Instance.CartUpgradeUI.ShakeUI(installing);
        UIManager.Instance.CartUpgradeUI.PlayLoopingSFX(installing, time);

        if (installing)
        {
            currentBuildingAnimation.OnComplete(() =>
            {
                builtParent.SetActive(true);
                UIManager.Instance.CartUpgradeUI.BuildSelected(this);
            });
        }
    }
}
