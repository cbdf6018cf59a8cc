/*
 * Drives one node of the village building tree. SetButton shows the node as built, available or
 * locked and starts a looping glow. Holding the pointer on an available node the player can afford
 * plays a fill across its connectors and border, and releasing reverses it. Only a finished fill
 * counts as built, and finishing hands the node to VillageUpgradeUI.BuildSelected. SetButton must
 * run before SetScrollValues, because it stores the boundaries and ScrollRect that call reads. The
 * hover flag set on pointer enter gates pointer down.
 */
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class BuildingsTreeButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private BuildingUpgrade linkedBuildingUpgrade;

    [Space, SerializeField]
    private GameObject inputPrompt;
    [SerializeField]
    private Image buildingImage;
    [SerializeField]
    private Image builtBorder;
    [SerializeField]
    private RectTransform glow;

    [Space, SerializeField]
    private GameObject unavailableLock;
    [SerializeField]
    private GameObject builtParent;

    [Space, SerializeField]
    private float timeForConnectors = 0.15f;
    [SerializeField]
    private float timeToFillButton = 1.5f;

    [Space, SerializeField]
    private float timeToScaleUp = 0.5f;
    [SerializeField]
    private float timeToFullyRotate = 10f;

    [SerializeField]
    private BuildingsTreeConnector[] defaultConnectors;
    [SerializeField]
    private BuildingsTreeButton alternatePathButton;
    [SerializeField]
    private BuildingsTreeConnector[] alternateConnectors;



    private WTIHScroll scroll;
    private ScrollRect scrollRect;

    public BuildingUpgrade LinkedUpgrade { get { return linkedBuildingUpgrade; } }
    /// <summary>
    /// A built node stays available even if its lock is shown; otherwise availability comes from
    /// whether the lock object is active in the hierarchy.
    /// </summary>
    public bool Available { get { return (Built || !unavailableLock.activeInHierarchy); } }
    /// <summary>
    /// Built state lives only in the border's fill, so a hold released at 0.98 is not built while
    /// one reaching 0.99 is.
    /// </summary>
    public bool Built { get { return builtBorder.fillAmount >= 0.99f; } }

    private Transform[] boundaries;
    private Vector2 offset;

    /// <summary>
    /// Once the alternate path's button is built, this node fills and clears the alternate
    /// connectors instead of the defaults, so which lines light up depends on that other node's
    /// border.
    /// </summary>
    private BuildingsTreeConnector[] connectors { get { return (alternatePathButton != null && alternatePathButton.Built) ? alternateConnectors : defaultConnectors; } }

    public BuildingZone LinkedZone { get; set; }

    /// <summary>
    /// Checks coins first, then each required item against the player's inventory, and any
    /// shortfall returns false. Unlike the cart upgrade, no scripted condition is tested.
    /// </summary>
    public bool CanBuild
    {
        get
        {
            if (GameManager.Instance.PlayerInventory.CoinAmount < linkedBuildingUpgrade.upgradeCost.coinAmount)
                return false;

            foreach (ItemQuantityCombo combo in linkedBuildingUpgrade.upgradeCost.itemsRequired)
            {
                if (GameManager.Instance.PlayerInventory.CheckInventoryForItem(combo.item) < combo.quantity)
                    return false;
            }

            return true;
        }
    }
    public void SetButton(bool built, bool available, ScrollRect scrollRect, Transform[] boundaries, Vector2 offset, BuildingZone correspondingZone)
    {
        // Being shown as available is enough to mark the linked building as discovered, before it
        // is ever built.
        if (available && !linkedBuildingUpgrade.building.Discovered)
            linkedBuildingUpgrade.building.Discovered = true;

        //Set the BUTTON properties
        this.boundaries = boundaries;
        this.offset = offset;
        this.scrollRect = scrollRect;
        LinkedZone = correspondingZone;

        // Snaps the border fully on or off, discarding any half-finished hold from earlier.
        builtBorder.fillAmount = (built ? 1 : 0);

        buildingImage.sprite = linkedBuildingUpgrade.artwork;
        buildingImage.color = (available || built) ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 0.66f);

        unavailableLock.SetActive(!built && !available);
        builtParent.SetActive(built);

        bool glowing = !built && available;
        glow.gameObject.SetActive(glowing);
        glowSequence?.Kill();

        if (glowing)
        {
            glowSequence = DOTween.Sequence();

            // Affordable nodes glow at full scale and others at two thirds, so the glow size shows
            // whether a hold will work.
            float glowOffset = CanBuild ? 1f : (2f / 3f);
            float glowScaleUp = glowOffset + 0.25f;

            glow.localScale = new Vector3(glowOffset, glowOffset, glowOffset);
            glow.localRotation = Quaternion.identity;

            // The pulse up and back takes twice timeToScaleUp, while the spin inserted at time
            // zero sets the loop length. With the defaults 0.5 and 10, each 10 second loop pulses
            // once during its first second and then only rotates.
            glowSequence.Append(glow.DOScale(glowScaleUp, timeToScaleUp).SetEase(Ease.Linear)).Append(glow.DOScale(glowOffset, timeToScaleUp).SetEase(Ease.Linear)).Insert(0, 
                glow.DOLocalRotate(new Vector3(0, 0, 360), timeToFullyRotate, RotateMode.FastBeyond360).SetEase(Ease.Linear));

            // Minus one loops forever; the sequence is killed on the next SetButton call or in
            // OnDisable.
            glowSequence.SetLoops(-1, LoopType.Restart);
        }

        //Set the CONNECTORS properties
        foreach (BuildingsTreeConnector connector in connectors)
        {
            connector.SetConnector(built);
        }

        // Clears hover left over from an earlier showing, so a pointer down cannot start a build
        // until the pointer enters again.
        hoveringButton = false;
    }

    private void OnDisable()
    {
        glowSequence?.Kill();
        currentBuildingAnimation?.Kill();
    }

    public void SetScrollValues()
    {
        scroll = GetComponent<WTIHScroll>();

        // Expects at least four boundaries: elements 0 and 1 give the x limits, and elements 2 and
        // 3 give the y limits.
        Vector3[] yValues = new Vector3[] { new Vector3(0, boundaries[2].position.y, 0), new Vector3(0, boundaries[3].position.y, 0) };
        Vector3[] xValues = new Vector3[] { new Vector3(boundaries[0].position.x, 0, 0), new Vector3(boundaries[1].position.x, 0, 0) };

        scroll.SetScrollToMe(1f, scrollRect, yValues, xValues, null);

        scroll.clipY = linkedBuildingUpgrade.buildingLevel == 1;
        scroll.clipX = linkedBuildingUpgrade.building.name.Contains("Player");
    }

    public void OnSelect(BaseEventData eventData)
    {
        UIManager.Instance.VillageUpgradeUI.SetUI(this);
        inputPrompt.SetActive(!Built && Available);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        inputPrompt.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Compares exact types, so only these two window classes block hover selection, not their
        // subclasses.
        if (UIManager.Instance.CurrentWindow.GetType() == typeof(ModalWindow) ||
            UIManager.Instance.CurrentWindow.GetType() == typeof(HelpWindow))
            return;

        // Selecting the object fires OnSelect, which refreshes the upgrade panel for this node.
        EventSystem.current.SetSelectedGameObject(gameObject);
        hoveringButton = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hoveringButton = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press only starts a build after the pointer has entered this node and the node is
        // available, unbuilt and affordable.
        if (!hoveringButton || !Available || Built)
            return;

        if(!CanBuild)
            return;

        AnimateBuilding(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (Built)
            return;

        // Releasing before the border reaches full fill plays the fill backwards from wherever it
        // stopped, so the progress is lost.
        AnimateBuilding(false);
    }

    private bool hoveringButton;
    private Sequence currentBuildingAnimation;
    private Sequence glowSequence;

    /// <summary>
    /// Builds one sequence that either fills the connectors and then the border, or drains the
    /// border and then the connectors. Each step's time is scaled by the fill left, so reversing
    /// midway resumes from the current amount. With timeForConnectors 0.15 and three connectors,
    /// each gets 0.05 s, so a connector at 0.4 fill needs 0.03 s to finish. A border at 0.5 with
    /// timeToFillButton 1.5 needs 0.75 s either way.
    /// </summary>
    public void AnimateBuilding(bool building)
    {
        // Killing the previous sequence stops an opposing fill or drain, so only one tween drives
        // the images.
        currentBuildingAnimation?.Kill();
        currentBuildingAnimation = DOTween.Sequence();

        float timeForSingleConnector = timeForConnectors / connectors.Length;
        float timeForConnectorsAnim = 0f;

        if (building)
        {
            //Fill in all the connectors
            foreach (BuildingsTreeConnector connector in connectors)
            {
                float correctTime = timeForSingleConnector * (1 - connector.builtFill.fillAmount);
                timeForConnectorsAnim += correctTime;
                currentBuildingAnimation.Append(connector.builtFill.DOFillAmount(1, correctTime).SetEase(Ease.Linear));
            }
        }

        float timeForBorder = building ? timeToFillButton * (1 - builtBorder.fillAmount) : timeToFillButton * builtBorder.fillAmount;
        currentBuildingAnimation.Append(builtBorder.DOFillAmount((building ? 1 : 0), timeForBorder).SetEase(Ease.Linear));
        // Runs on unscaled time, so the fill advances even while Time.timeScale is zero.
        currentBuildingAnimation.SetUpdate(true);

        if (building)
        {
            // Completion is only hooked for building; a drain simply stops.
            currentBuildingAnimation.OnComplete(() =>
            {
                builtParent.SetActive(true);
                UIManager.Instance.VillageUpgradeUI.BuildSelected(this);
            });
        }
        else
        {
            //Start from the closest connector to the button
            for (int i = connectors.Length - 1; i >= 0; i--)
            {
                float correctTime = timeForSingleConnector * (connectors[i].builtFill.fillAmount);
                timeForConnectorsAnim += correctTime;
                currentBuildingAnimation.Append(connectors[i].builtFill.DOFillAmount(0, correctTime).SetEase(Ease.Linear));
            }
        }

        // The total across connectors and border lets the looping sound ramp over the same span as
        // the visual fill.
        timeForConnectorsAnim += timeForBorder;
        UIManager.Instance.VillageUpgradeUI.ShakeUI(building);
        UIManager.Instance.VillageUpgradeUI.PlayLoopingSFX(building, timeForConnectorsAnim);
    }
}
