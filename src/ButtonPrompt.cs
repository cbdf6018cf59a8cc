/*
 * Shows the button or key bound to an input action, as a world SpriteRenderer or a UI Image. Each
 * prompt registers itself in static lists so the static world and UI visibility switches can turn
 * every live prompt on or off. Every LateUpdate it checks the current control scheme and, on a
 * change, a rebind or loaded save data, loads a sprite named "<scheme>_<control>" from a cached
 * atlas. It then resizes the prompt to that sprite's aspect ratio. DOTween sequences animate
 * presses and repeated presses around the y position captured on enable.
 */
using DG.Tweening;
using System.Collections.Generic;
using PixelCrushers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.U2D;
using UnityEngine.UI;

public class ButtonPrompt : MonoBehaviour
{
    /// <summary>
    /// Setting this property also updates every registered world prompt right away; the backing
    /// field also applies to prompts registered later.
    /// </summary>
    public static bool ShowWorldPrompts
    {
        get => showWorldPrompts;
        set
        {
            showWorldPrompts = value;
            ShowWorldPromptImages(showWorldPrompts);
        }
    }
    private static bool showWorldPrompts = true;

    public static bool ShowUIPrompts
    {
        get => showUIPrompts;
        set
        {
            showUIPrompts = value;
            ShowUIPromptImages(showUIPrompts);
        }
    }
    private static bool showUIPrompts = true;

    [SerializeField]
    private bool isWorldPrompt = true;

    private static List<UnityEngine.SpriteRenderer> activePromptSprites;
    private static List<UnityEngine.UI.Image> activePromptImages;
    private UnityEngine.SpriteRenderer buttonSprite;
    private UnityEngine.UI.Image buttonImage;
    [SerializeField]
    private bool isTutorialPrompt = false;
    [SerializeField]
    private bool doNotResize = false;

    public InputActionReference actionReference;
    [Tooltip("If this binding is an axis, then you need to specific a control index in order to get the right one")]
    public int bindingIndex;

    [Header("Debug")]
    [SerializeField]
    private string controller;
    [SerializeField]
    float originalYPos;
    Sequence buttonPressedSequenced;
    Sequence buttonSmash;

    /// <summary>
    /// Shared by all prompts; a name is looked up in the atlas once, and only entries still null
    /// are looked up again.
    /// </summary>
    private static Dictionary<string, Sprite> cachedButtonSprites;

    public static Sprite GetSpriteFromAtlas(string spriteName)
    {
        if (cachedButtonSprites == null) cachedButtonSprites = new Dictionary<string, Sprite>();
        // Null results are cached too, so a missing sprite returns null rather than throwing on
        // the dictionary read below.
        if (!cachedButtonSprites.ContainsKey(spriteName)) cachedButtonSprites.Add(spriteName, UIManager.Instance.UIButtonAtlas.GetSprite(spriteName));
        else if (cachedButtonSprites[spriteName] == null) cachedButtonSprites[spriteName] = UIManager.Instance.UIButtonAtlas.GetSprite(spriteName);


        if (GameManager.Instance.DebugMode && cachedButtonSprites[spriteName] == null) Debug.Log(spriteName);
        return cachedButtonSprites[spriteName];
    }

    private void OnEnable()
    {
        // The rest height is captured on every enable; OnDisable restores it so an interrupted
        // animation cannot shift the next captured value.
        originalYPos = transform.localPosition.y;
        RegisterActiveButton();

        RebindingUI.OnRebindingPerformed += UpdateRebind;
        SaveSystem.saveDataApplied += OnSaveDataApplied;
    }

    public void RegisterActiveButton()
    {
        if (activePromptSprites == null) activePromptSprites = new List<SpriteRenderer>();
        if (activePromptImages == null) activePromptImages = new List<Image>();

        // Which renderer is looked up depends on isWorldPrompt; the other one stays null.
        if (isWorldPrompt && buttonSprite == null) buttonSprite = GetComponent<SpriteRenderer>();
        if (!isWorldPrompt && buttonImage == null) buttonImage = GetComponent<Image>();

        if (buttonSprite != null)
        {
            Light2D light = buttonSprite.transform.GetComponentInChildren<Light2D>();
            if (light != null) light.enabled = showWorldPrompts;
            // Tutorial world prompts keep their sprite hidden while their child light still
            // follows the world setting.
            buttonSprite.enabled = showWorldPrompts && !isTutorialPrompt;
            if (!activePromptSprites.Contains(buttonSprite)) activePromptSprites.Add(buttonSprite);
        }
        if (buttonImage != null)
        {
            buttonImage.enabled = showUIPrompts;
            if (!activePromptImages.Contains(buttonImage)) activePromptImages.Add(buttonImage);
        }
    }

    public static void ShowWorldPromptImages(bool show)
    {
        if (activePromptImages == null) return;

        foreach (SpriteRenderer img in activePromptSprites)
        {
            if (img == null) continue;
            img.enabled = show;
            Light2D light = img.transform.GetComponentInChildren<Light2D>();
            if (light != null) light.enabled = show;
        }
    }
    public static void ShowUIPromptImages(bool show)
    {
        if (activePromptImages == null) return;

        foreach (Image img in activePromptImages)
        {
            if (img == null) continue;
            img.enabled = show;
        }
    }

    public void SetAtlas(SpriteAtlas a)
    {
        UIManager.Instance.UIButtonAtlas = a;
    }

    void Start()
    {
        OnSaveDataApplied();
    }

    private void OnSaveDataApplied()
    {
        UpdateButton();
    }

    private void OnDisable()
    {
        if (buttonPressedSequenced != null)
        {
            buttonPressedSequenced.Kill();
        }
        // Snaps back to the rest height, since killing the press sequence can leave the prompt
        // mid-move.
        transform.localPosition = new Vector3(transform.localPosition.x, originalYPos, transform.localPosition.z);

        if (buttonSprite != null && activePromptSprites.Contains(buttonSprite)) activePromptSprites.Remove(buttonSprite);
        if (buttonImage != null && activePromptImages.Contains(buttonImage)) activePromptImages.Remove(buttonImage);

        RebindingUI.OnRebindingPerformed -= UpdateRebind;
        SaveSystem.saveDataApplied -= OnSaveDataApplied;
    }

    private void LateUpdate()
    {
        if (gameObject.activeInHierarchy)
            UpdateButton();
    }

    public void UpdateButton(bool forceUpdate = false)
    {
        // Returns when the action has no control at bindingIndex, for example index 2 on an action
        // with two controls.
        if (actionReference == null || actionReference.action.controls.Count <= bindingIndex) return;
        if (GameManager.Instance.InputHandler == null) return;

        string currentControl = GameManager.Instance.InputHandler.currentControlScheme;
        // LateUpdate calls this every frame, so the early return keeps work to one sprite swap per
        // scheme change unless forced.
        if (!forceUpdate && !string.IsNullOrEmpty(controller) && controller.Equals(currentControl)) return;

        InputControl control = actionReference.action.controls[bindingIndex];
        controller = currentControl;

        string spriteName = BuildSpriteName(controller, control);

        if (isWorldPrompt)
        {
            buttonSprite.sprite = GetSpriteFromAtlas(spriteName);

            buttonSprite.size = GetCorrectSize(buttonSprite.size.y, buttonSprite.sprite, doNotResize);
        }
        else
        {
            buttonImage.sprite = GetSpriteFromAtlas(spriteName);
            buttonImage.rectTransform.sizeDelta = GetCorrectSize(buttonImage.rectTransform.sizeDelta.y, buttonImage.sprite, doNotResize);
        }

    }

    public static string BuildSpriteName(string newController, InputControl control)
    {
        string actionName = control.name;

        // On keyboard schemes modifier keys are reduced to a shared name, so both left and right
        // shift map to "shift". A name containing several of these ends with the last check that
        // matches.
        if (newController.Contains("Keyboard"))
        {
            if (actionName.ToLower().Contains("alt")) actionName = "alt";
            if (actionName.ToLower().Contains("shift")) actionName = "shift";
            if (actionName.ToLower().Contains("ctrl")) actionName = "ctrl";
        }
        else
        {
            // Any gamepad control whose name contains "touchpad" shares one touchpad sprite.
            if (actionName.ToLower().Contains("touchpad")) actionName = "touchpad";
        }

        return newController + "_" + actionName;
    }

    void UpdateRebind()
    {
        UpdateButton(true);
    }

    private static Vector2 GetCorrectSize(float height, Sprite sprite, bool doNotResize)
    {
        // Without a sprite, or when resizing is off, the prompt becomes a square of the current
        // height.
        if (sprite == null | doNotResize) return new Vector2(height, height);

        Vector2 spriteSize = sprite.rect.size;

        // The width scales to keep the sprite's aspect at the current height, for example a 64x32
        // sprite at height 16 gives a ratio of 0.5 and a size of 32x16.
        float ratio = height / spriteSize.y;

        return spriteSize * ratio;
    }

    public void AnimateButton(bool isPressed, bool chainRelease = false, float animationTime = -1, float animationReleaseTime = -1)
    {
        if (!gameObject.activeInHierarchy) return;
        // Killing the previous sequence first stops overlapping presses from fighting over the
        // same position.
        buttonPressedSequenced?.Kill();
        buttonPressedSequenced = DOTween.Sequence();

        float time = animationTime < 0 ? .1f : animationTime;
        // The press depth is 0.05 local units for world prompts and 5 anchored units for UI
        // prompts; times below zero fall back to 0.1 seconds.
        float offset = isWorldPrompt ? originalYPos - 0.05f : originalYPos - 5;
        float animationValue = isPressed ? offset : originalYPos;

        // UI prompts move their anchored position while world prompts move their local transform.
        buttonPressedSequenced.Append(isWorldPrompt == false ? (transform as RectTransform).DOAnchorPosY(animationValue, time) :
                                                                transform.DOLocalMoveY(animationValue, time));

        if (isPressed && chainRelease)
        {
            float releaseTime = animationReleaseTime < 0 ? .1f : animationReleaseTime;
            buttonPressedSequenced.Append(isWorldPrompt == false ? (transform as RectTransform).DOAnchorPosY(originalYPos, releaseTime) :
                                                                    transform.DOLocalMoveY(originalYPos, releaseTime));
        }
    }

    public void ButtonSmashAnimation(bool start)
    {
        // Stopping kills the loop with completion requested; starting kills any earlier loop
        // without completing it before building a new one.
        buttonSmash?.Kill(!start);
        if (!start) return;
        buttonSmash = DOTween.Sequence()
            .Append(transform.DOLocalMoveY(originalYPos - 0.05f, 0.1f))
            .Append(transform.DOLocalMoveY(originalYPos, 0.1f))
            .SetLoops(-1, LoopType.Yoyo).OnComplete(() => transform.localPosition = new Vector3(transform.localPosition.x, originalYPos, transform.localPosition.z));
    }

    public static void CreateButtonPrompt(Transform parent, InputActionReference action, int index, bool isWorldPrompt)
    {
        GameObject obj = new GameObject(action.name + ";" + index);
        // The Image is added before the prompt component so the Image lookup in
        // RegisterActiveButton finds it for a UI prompt.
        obj.AddComponent<Image>();
        obj.transform.SetParent(parent);
        obj.transform.localScale = Vector3.one;
        // AddComponent may already have run OnEnable with default field values, so registration is
        // repeated once the action, index and prompt type are set.
        var prompt = obj.AddComponent<ButtonPrompt>();
        prompt.actionReference = action;
        prompt.bindingIndex = index;
        prompt.isWorldPrompt = isWorldPrompt;
        prompt.RegisterActiveButton();
    }
}
