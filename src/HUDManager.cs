/*
 * Keeps the player HUD in step with game state: energy, coin count, status effects, a day/night
 * sundial, the mailbox icon and camp icons. Energy, coin and status changes arrive through static
 * PlayerStats and PlayerInventoryManager events, subscribed only while the component is enabled.
 * The sundial and camp icons are polled every fixed step. Start snaps the energy fill once, and
 * later energy changes tween it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.SceneManagement;
using PixelCrushers.QuestMachine;

public class HUDManager : MonoBehaviour
{
    public enum Visibility
    {
        Visible,
        Partial,
        Hidden
    }
    /// <summary>
    /// Static flag written by HoverHUDButtonSetter on pointer enter and exit; this class only
    /// declares it.
    /// </summary>
    public static bool HoveringHUDElement;

    [SerializeField] private UnityUIQuestHUD questHUD;
    public UnityUIQuestHUD QuestHUD { get { return questHUD; } }

    [SerializeField] private float energyEmptyingDuration = 1f;

    [Header("Character Info Panel")]
    [SerializeField] Image energyFill;
    [Space]
    [SerializeField] TextMeshProUGUI energyCount;
    [SerializeField] TextMeshProUGUI moneyCount;
    [Space]
    [SerializeField] RectTransform sundial;
    [SerializeField] RectTransform daySundial;
    [SerializeField] RectTransform nightSundial;
    [Space]
    [SerializeField] Image[] effectImages;
    [SerializeField] GameObject mailboxFullIcon;
    [Space]
    [SerializeField] GameObject smallCampIcon;
    [SerializeField] GameObject largeCampIcon;

    void OnEnable()
    {
        // Each subscription is paired with a removal in OnDisable, so a disabled or destroyed HUD
        // stops receiving the static events.
        PlayerInventoryManager.OnNewCoinAmount += UpdateMoneyCount;
        PlayerStats.OnNewEnergyAmount += AnimatedEnergyUpdate;
        PlayerStats.OnStatusChanged += UpdateStatusDisplay;
    }
    void OnDisable()
    {
        PlayerInventoryManager.OnNewCoinAmount -= UpdateMoneyCount;
        PlayerStats.OnNewEnergyAmount -= AnimatedEnergyUpdate;
        PlayerStats.OnStatusChanged -= UpdateStatusDisplay;
    }

    void Start()
    {
        SetEnergy(true);
        UpdateMoneyCount();
    }
    void FixedUpdate()
    {
        UpdateSundialPosition();
        // Once no MapManager instance exists, both camp icons are hidden; checking the large icon
        // stops this from repeating every step.
        if(MapManager.Instance == null && largeCampIcon.activeInHierarchy)
        {
            ShowCartIcons(false);
        }
    }

    /// <summary>
    /// Writes the energy text and returns the energy fraction. The text rounds both values up, so
    /// 12.3 of 50 reads "13/50". Only init sets the fill directly, clamped to 0..1.
    /// </summary>
    public float SetEnergy(bool init = false)
    {
        float currentEnergy = GameManager.Instance.PlayerStats.Energy.GetEnergyPercentage();

        energyCount.text = Mathf.CeilToInt(GameManager.Instance.PlayerStats.Energy.CurrentEnergy).ToString() +
                                            "/" +
                                            Mathf.CeilToInt(GameManager.Instance.PlayerStats.Energy.MaxEnergy).ToString();
        
        if(init)
        {
            energyFill.fillAmount = Mathf.Clamp(currentEnergy, 0, 1);
        }

        return currentEnergy;
    }
    public void ShowCartIcons(bool show)
    {
        smallCampIcon.SetActive(show);
        largeCampIcon.SetActive(show);
    }
    void AnimatedEnergyUpdate()
    {
        // Tweens the fill to the unclamped fraction from SetEnergy over energyEmptyingDuration, on
        // the fixed update loop.
        energyFill.DOFillAmount(SetEnergy(), energyEmptyingDuration).SetUpdate(UpdateType.Fixed);
    }

    void UpdateMoneyCount()
    {
        moneyCount.text = GameManager.Instance.PlayerInventory.CoinAmount.ToString();
    }

    void UpdateSundialPosition()
    {
        if(TimeManager.Instance == null || SceneHandler.GetCurrentScene().name.Contains("Loading"))
        {
            return;
        }
        float timeOfDay = TimeManager.Instance.TimeOfDay;
        // Hours below 12 or from 24 on count as night. At 18, progress is (18 % 12) / 12 = 0.5, so
        // the day dial sits at half its height and the night dial 348 units below it.
        bool isNight = (timeOfDay < 12f || timeOfDay >= 24f);

        float timeProgress = (timeOfDay % 12) / 12f;

        RectTransform target = isNight ? nightSundial : daySundial;
        RectTransform other = isNight ? daySundial : nightSundial;

        target.anchoredPosition = new Vector2(0, target.sizeDelta.y * timeProgress);
        other.anchoredPosition = target.anchoredPosition - new Vector2(0, 348);
    }

    public void UpdateStatusDisplay()
    {
        // Slot i is shown only while more than i statuses are active. It is then hidden again if
        // its entry is neutral: Tiredness needs a positive value, and other effects need any
        // non-zero value. Positive values take bonusesSprites, negative ones malusesSprites,
        // indexed by the enum value.
        for(int i = 0; i < effectImages.Length; i++)
        {
            effectImages[i].gameObject.SetActive(PlayerStats.ActiveStatuses.Count > i);
        
            if(effectImages[i].gameObject.activeInHierarchy)
            {
                KeyValuePair<PlayerStats.StatusEffect, int> value = PlayerStats.ActiveStatuses.ElementAt(i);

                effectImages[i].gameObject.SetActive(    value.Key != PlayerStats.StatusEffect.Tiredness && value.Value != 0 ||
                                                    value.Key == PlayerStats.StatusEffect.Tiredness && value.Value > 0);
                
                if(effectImages[i].gameObject.activeInHierarchy)
                {
                    effectImages[i].sprite = value.Value > 0 ? GameManager.Instance.PlayerStats.bonusesSprites[(int)value.Key] :
                    GameManager.Instance.PlayerStats.malusesSprites[(int)value.Key];
                }
            }
        }
    }

    public void UpdateLetterIcon(bool show)
    {
        mailboxFullIcon.SetActive(show);
    }
}
