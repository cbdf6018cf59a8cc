/*
 * Shows a single alert popup above the current player and keeps it horizontally with them. Show
 * picks the error or regular layout, sizes the error text for the world map scene, places the
 * window at the player plus a per-type height, and fills an optional image block and the message.
 * It optionally plays an FMOD sound tagged with the alert type, then activates the window. After
 * that, LateUpdate tracks only the player's x position, so the height set by Show stays fixed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FMODUnity;
using FMOD.Studio;

public class AlertWindow : MonoBehaviour
{
    [Header("UI Elements")]
    public CanvasGroup canvas;
    [SerializeField] private GameObject regularAlert;
    [SerializeField] private GameObject errorAlert;
    [SerializeField] private TextMeshProUGUI regularText;
    [SerializeField] private TextMeshProUGUI errorText;
    [SerializeField] private LayoutElement errorLayout;
    public GameObject imageSection;
    [SerializeField] private Image imageMask;
    [SerializeField] private Image backgroundImage;
    public Image itemImage;
    [SerializeField] private Image backgroundColor;
    [SerializeField] private TextMeshProUGUI inImageText;

    public Alert linkedAlert;

    [Header("Settings")]
    [SerializeField] private float yOffsetError = 1.65f;
    [SerializeField] private float yOffsetAlert = 1.65f;
    [SerializeField] private bool shouldFollowTarget = true;

    [Header("Sound Settings")]
    [SerializeField] private EventReference alertSFX;

    /// <summary>
    /// Falls back to the PlayerPawn singleton when no PlayerController instance exists.
    /// </summary>
    public Transform CurrentPlayer => PlayerController.Instance == null ? PlayerPawn.Instance.transform : PlayerController.Instance.transform;
    /// <summary>
    /// In the PlayerPawn fallback the anchor is shifted half a unit right; the PlayerController
    /// position is used unchanged.
    /// </summary>
    public Vector3 CurrentPlayerPos => PlayerController.Instance == null ? PlayerPawn.Instance.transform.position + new Vector3(.5f, 0, 0) : PlayerController.Instance.transform.position;
    public void Show(Alert alert)
    {
        linkedAlert = alert;
        // change alert between error and non error
        regularAlert.SetActive(alert.type != Alert.AlertType.ERROR);
        errorAlert.SetActive(alert.type == Alert.AlertType.ERROR);
        // The world map gets larger error text and a wider error box (24 pt and 350 wide, against
        // 20 pt and 250 elsewhere).
        bool isWorldMap=SceneHandler.GetCurrentScene().name == "WorldMap";
        errorText.fontSize = isWorldMap ? 24 : 20;
        errorLayout.preferredWidth = isWorldMap ? 350 : 250;
        TextMeshProUGUI messageText = (alert.type == Alert.AlertType.ERROR) ? errorText : regularText;
        float offset = (alert.type == Alert.AlertType.ERROR) ? this.yOffsetError : yOffsetAlert;
        transform.position = CurrentPlayerPos + new Vector3(0, offset, 0);

        // Both the section and the mask are toggled on the same image test, and that mask state
        // decides whether the image block below runs at all.
        imageSection.SetActive(alert.image != null);
        imageMask.gameObject.SetActive(alert.image != null);

        if (alert.playSFX)
        {
            PlayAlertSFX(alert);
        }

        // activeSelf follows the image flag set above, so the image block runs even while the
        // window itself is still inactive.
        if (imageMask.gameObject.activeSelf)
        {
            if (alert.background == null)
            {
                // With no background, the item sprite fills the mask and colour layers too, at a
                // fixed 64 by 64 size, and the separate background layer is hidden.
                itemImage.sprite = imageMask.sprite = backgroundColor.sprite = alert.image;
                Vector2 size = new Vector2(64, 64);
                imageMask.rectTransform.sizeDelta = itemImage.rectTransform.sizeDelta = size;
                backgroundImage.gameObject.SetActive(false);
            }
            else
            {
                backgroundColor.sprite = imageMask.sprite = backgroundImage.sprite = alert.background;
                itemImage.sprite = alert.image;

                // cast to sprite's bounds.size to the size we want it width-wise
                Vector2 length = alert.background.bounds.size * alert.background.pixelsPerUnit;
                itemImage.rectTransform.sizeDelta = backgroundImage.rectTransform.sizeDelta = imageMask.rectTransform.sizeDelta = length;
                // The item is then clamped to leave 16 pixels of margin inside the background, for
                // example a 128x96 background with a 200x50 image gives an item of 112x50.
                itemImage.rectTransform.sizeDelta = new Vector2(
                    Mathf.Clamp(alert.image.bounds.size.x * alert.image.pixelsPerUnit, 0, length.x - 16),
                    Mathf.Clamp(alert.image.bounds.size.y * alert.image.pixelsPerUnit, 0, length.y - 16));
                backgroundImage.gameObject.SetActive(true);
            }
            // NEGATIVE alerts tint the colour layer red; every other type resets it to white.
            backgroundColor.color = alert.type == Alert.AlertType.NEGATIVE ? Color.red : Color.white;
        }

        // The message goes to the normal text unless there is an image and the message is at most
        // one character, so an image alert with "3" shows the 3 inside the image instead.
        messageText.text = alert.image == null || alert.message.Length > 1 ? alert.message : "";
        // This is the exact complement of the line above, so at most one of the two text fields
        // holds the message.
        inImageText.text = alert.image == null || alert.message.Length > 1 ? "" : alert.message;

        if (alert.type == Alert.AlertType.ERROR)
        {
            messageText.color = Color.red;
        }

        // Text objects left empty by the split above are hidden so they take no layout space.
        messageText.gameObject.SetActive(!string.IsNullOrEmpty(messageText.text));
        inImageText.gameObject.SetActive(!string.IsNullOrEmpty(inImageText.text));

        gameObject.SetActive(true);
    }

    private void LateUpdate()
    {
        if (shouldFollowTarget) FollowAlertTarget();
    }

    /// <summary>
    /// Only x is copied from the player; y and z keep the values set when Show placed the window.
    /// </summary>
    private void FollowAlertTarget()
    {
        float xPosition = CurrentPlayerPos.x;
        transform.position = new Vector3(xPosition, transform.position.y, transform.position.z);
    }

    private void PlayAlertSFX(Alert alert) 
    {
        // A fresh instance is created per alert and attached to the player so the sound follows
        // them.
        EventInstance alertSFXEvent = RuntimeManager.CreateInstance(alertSFX);
        RuntimeManager.AttachInstanceToGameObject(alertSFXEvent, CurrentPlayer);
        // The "AlertType" parameter is set by label using the enum member name, so labels in the
        // FMOD event must match those names.
        alertSFXEvent.setParameterByNameWithLabel("AlertType", alert.type.ToString());
        alertSFXEvent.start();
        // Releasing right after start lets FMOD free the instance once playback ends, without
        // keeping a handle.
        alertSFXEvent.release();
    }
}
