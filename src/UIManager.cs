/*
 * Keeps one UIManager for the scene: Awake keeps the first live instance, destroys later copies
 * and records every child text's font size. Other code reaches the serialized windows through
 * read-only properties. It sets State, which raises OnUIStateChanged only on a real change, and
 * stores the active window and selectors in the Current properties. Start applies the stored
 * settings through the pause menu, so pauseMenu and its Settings must be assigned before the first
 * frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Holds the screen-space windows, tracks the UI state and the window that has the input.
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// This class never switches between these values itself; callers assign State.
    /// </summary>
    public enum UIState { NONE, UI, SELECTINGITEM, HOLDINGITEM, SELECTINGQUANTITY }

    public delegate void UIStateChanged();
    /// <summary>
    /// Handlers receive no arguments and must read Instance.State to learn the new value.
    /// </summary>
    public static event UIStateChanged OnUIStateChanged;

    private static UIManager instance;
    public static UIManager Instance => instance;

    /// <summary>Base font size of every text in the UI, read when the UI scale setting changes.</summary>
    public static Dictionary<TextMeshProUGUI, float> TextElementsInUI = new Dictionary<TextMeshProUGUI, float>();
    public static bool ShowText = true;

    [Header("Windows")]
    [SerializeField] private StorageUI storageUI;
    [SerializeField] private CraftingManager craftingUI;
    [SerializeField] private PauseMenuManager pauseMenu;
    [SerializeField] private LockWindow lockUI;
    [SerializeField] private VillageUpgradeUI villageUpgradeUI;
    [SerializeField] private TutorialManager tutorialUI;
    [SerializeField] private CollectorUI collectorUI;
    [SerializeField] private ModalWindow modalWindow;
    [SerializeField] private RadialItemSelectorWindow radialItemSelector;
    [SerializeField] private CartUpgradeUI cartUpgradeUI;
    [SerializeField] private DailyRecap dailyRecap;
    [SerializeField] private TextReader textReader;
    [SerializeField] private SelectorSimpleQuantity simpleQuantitySelector;
    [SerializeField] private SelectorItemQuantity itemQuantitySelector;
    [SerializeField] private RepairableItemWindow repairableItemWindow;
    [SerializeField] private AdventurerGuildUI adventurerGuildUI;
    [SerializeField] private AchievementWindow achievementWindow;
    [SerializeField] private BlacksmithApprenticeUI blacksmithApprenticeUI;
    [SerializeField] private ItemsCodexManager itemsCodexManager;
    [SerializeField] private NoticeBoardQuestDialogueUI noticeBoardUI;
    [SerializeField] private WTIHQuestJournalUI questJournal;
    [SerializeField] private LevelUpUI levelUpUI;
    [SerializeField] private RecipeReader recipeReader;
    [SerializeField] private HelpWindow helpWindow;

    [Header("On-screen UI")]
    [SerializeField] private HUDManager inSceneHUD;
    [Tooltip("Hidden on a partial hide; a full hide hides the whole HUD.")]
    [SerializeField] private GameObject[] partiallyHiddenUI;
    [SerializeField] private Button helpButton;
    [SerializeField] private SpriteAtlas uiButtonAtlas;
    public Image cameraFadeImage;
    public RectTransform topBarImage;
    public RectTransform bottomBarImage;

    private UIState state;

    public UIState State
    {
        get => state;
        set
        {
            // Assigning the current value returns early, so setting UI twice in a row fires
            // OnUIStateChanged only once.
            if (state == value) return;
            state = value;
            OnUIStateChanged?.Invoke();
        }
    }

    public IUIWindow CurrentWindow { get; set; }
    public ItemSelector CurrentItemSelector { get; set; }
    public SelectorSimpleQuantity CurrentQuantitySelector { get; set; }
    /// <summary>
    /// False when this object or any of its parents is inactive, even if this object's own active
    /// flag is set.
    /// </summary>
    public bool Active => gameObject.activeInHierarchy;

    public StorageUI StorageUI => storageUI;
    public CraftingManager CraftingUI => craftingUI;
    public PauseMenuManager PauseMenu => pauseMenu;
    public LockWindow LockUI => lockUI;
    public VillageUpgradeUI VillageUpgradeUI => villageUpgradeUI;
    public TutorialManager TutorialUI => tutorialUI;
    public CollectorUI CollectorUI => collectorUI;
    public ModalWindow ModalWindow => modalWindow;
    public RadialItemSelectorWindow RadialItemSelector => radialItemSelector;
    public HUDManager InSceneHUD => inSceneHUD;
    public CartUpgradeUI CartUpgradeUI => cartUpgradeUI;
    public DailyRecap DailyRecap => dailyRecap;
    public TextReader TextReader => textReader;
    public SelectorSimpleQuantity SimpleQuantitySelector => simpleQuantitySelector;
    public SelectorItemQuantity ItemQuantitySelector => itemQuantitySelector;
    public RepairableItemWindow RepairableItemWindow => repairableItemWindow;
    public AdventurerGuildUI AdventurerGuildUI => adventurerGuildUI;
    public AchievementWindow AchievementWindow => achievementWindow;
    public BlacksmithApprenticeUI BlacksmithApprenticeUI => blacksmithApprenticeUI;
    public ItemsCodexManager ItemsCodexManager => itemsCodexManager;
    public NoticeBoardQuestDialogueUI NoticeBoardUI => noticeBoardUI;
    public WTIHQuestJournalUI QuestJournal => questJournal;
    public LevelUpUI LevelUpUI => levelUpUI;
    public RecipeReader RecipeReader => recipeReader;
    public Button HelpButton => helpButton;
    public SpriteAtlas UIButtonAtlas { get => uiButtonAtlas; set => uiButtonAtlas = value; }

    void Awake()
    {
        // Unity's overloaded comparison treats a destroyed earlier instance as null, so a
        // UIManager in a newly loaded scene takes over; only a live other instance causes this one
        // to destroy its GameObject.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        // The dictionary is static, so without clearing it would keep texts from an earlier
        // scene's UIManager.
        TextElementsInUI.Clear();
        // The true argument includes inactive children, so texts inside closed windows are
        // recorded too.
        foreach (TextMeshProUGUI text in GetComponentsInChildren<TextMeshProUGUI>(true))
        {
            TextElementsInUI[text] = text.fontSize;
        }
    }

    // Every stored setting (general, audio, controls) is applied as the scene starts, before its settings window is opened.
    void Start()
    {
        pauseMenu.Settings.SetInitialSettings();
    }

    public static void SetButtonNavigation(Button button, Navigation.Mode mode)
    {
        // A new Navigation struct replaces the old one, so any explicit neighbours set on the
        // button are dropped and only the mode survives.
        button.navigation = new Navigation { mode = mode };
    }

    /// <summary>Shows or hides the on-screen UI; a partial hide leaves the rest of the HUD shown.</summary>
    public void ToggleOnScreenUI(bool on, bool partial = false)
    {
        // With no HUD assigned nothing is toggled, not even the partiallyHiddenUI elements.
        if (inSceneHUD == null) return;
        // A partial hide changes only partiallyHiddenUI and leaves the HUD active; partial is
        // ignored when showing.
        if (!on && partial)
        {
            foreach (GameObject element in partiallyHiddenUI) element.SetActive(false);
            return;
        }

        // A full hide deactivates the HUD itself. The listed elements are toggled too, so a later
        // show also undoes an earlier partial hide.
        inSceneHUD.gameObject.SetActive(on);
        foreach (GameObject element in partiallyHiddenUI) element.SetActive(on);
    }

    public void ShowModalWindow(ModalWindow.Layout layout, string title, Sprite image, string description, UnityEvent[] actions, string[] buttonsText, bool withSFX = false)
    {
        modalWindow.ShowModalWindow(layout, title, image, description, actions, buttonsText, withSFX);
    }

    public void ShowHelpButton(bool show)
    {
        // A missing help button is skipped, whereas ShowHelpWindow needs helpWindow to be
        // assigned.
        if (helpButton != null) helpButton.gameObject.SetActive(show);
    }

    public void ShowHelpWindow()
    {
        helpWindow.OpenUI();
    }
}
