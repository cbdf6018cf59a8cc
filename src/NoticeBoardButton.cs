/*
 * A notice-board job card filled from a generated quest's positional labels. Label 0 is the NPC
 * name, 1 the item name, 2 the quantity, 3 the coin reward, 4 the resource quantity and 5 the
 * resource name. SetOfferContent turns these into the title, NPC portrait, faction stamp,
 * requested item and reward displays. Deselecting the card plays the highlight sound when one is
 * set.
 */
using System.Linq;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class NoticeBoardButton : MonoBehaviour, IDeselectHandler
{
    public Quest LinkedQuest { get; set; }
    public UITextField headingText;
    
    [Space]
    public Image itemRequestedImage;
    public UITextField quantityRequestedText;
    
    [Space]
    public Image npcImage;
    public Image stampImage;
    
    [Space]
    public UITextField rewardTitleText;
    public GameObject coinParent;
    public UITextField coinAmount;
    
    public GameObject resourceParent;
    public UITextField resourceAmount;
    public Image resourceMask;
    public Image resourceImage;
    
    public Image coinImage;

    [Space]
    [SerializeField] 
    private EventReference OnHighlightSFX;
    
    public void SetOfferContent(Quest quest)
    {
        LinkedQuest = quest;
        // First throws if no NPC in BlacksmithManager.AllNPCs has a name equal to label 0.
        var agent =
            BlacksmithManager.AllNPCs.First(x =>
                x.name == quest.labels[0].value);
        
        headingText.text = quest.title.value;
        npcImage.sprite = agent.image;
        stampImage.sprite = (agent.faction as WTIHFaction).Stamp;
        
        rewardTitleText.text = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Quest_Rewards_Title");
        
        string itemString = quest.labels[1].value;
        // Item names containing Recipe_Assembly load from the Recipes resource folder, all others
        // from Items.
        var loadPath = itemString.Contains("Recipe_Assembly") ? "Recipes/" + itemString : "Items/" + itemString;
        Item requestedItem = Resources.Load<Item>(loadPath);
        itemRequestedImage.sprite = requestedItem.artwork;
        quantityRequestedText.text = "x" + quest.labels[2].value;

        // int.Parse throws on non-numeric text, so labels 3 and 4 must hold plain integers.
        int coinReward = int.Parse(quest.labels[3].value);
        
        var resourceQuantity = int.Parse(quest.labels[4].value);
        var resource = quest.labels[5].value;
        Item requiredResource = null;
        // A comma in label 5 marks a recipe reward: no item is loaded, and the recipe sprite is
        // shown with an empty amount.
        var hasRecipe = resource.Contains(",");

        // A resource item is loaded only for a positive quantity without a recipe, so
        // requiredResource stays null in every other case.
        if (resourceQuantity > 0 && !hasRecipe)
        {
            requiredResource = Resources.Load<Item>("Items/" + resource);
        }
        
        bool hasCoin = coinReward > 0;
        bool hasResources = resourceQuantity > 0;

        coinParent.gameObject.SetActive(hasCoin);
        resourceParent.SetActive(hasResources);

        if (hasCoin)
        {
            coinAmount.text = coinReward.ToString();
            // The coin sprite is set only below 150 coins; at 150 or more the image keeps its
            // current sprite.
            if (coinReward < 150)
            {
                coinImage.sprite = GameManager.Instance.PlayerInventory.CoinSprite;
            } 
        }

        if (hasRecipe)
        {
            resourceImage.sprite = GameManager.Instance.PlayerInventory.RecipeSprite;
            resourceAmount.text = "";
        } else if (hasResources)
        {
            resourceImage.sprite = requiredResource.artwork;
            resourceAmount.text = "x" + resourceQuantity.ToString();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (!OnHighlightSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnHighlightSFX);
        }
    }
}
