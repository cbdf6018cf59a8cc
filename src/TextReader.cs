using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using PixelCrushers.DialogueSystem;
using FMODUnity;

public class TextReader : SimpleUIWindow
{
	#region Book
	[SerializeField] private Image backgroundParent;
	[SerializeField] private float alphaWhenOpen;

	[Header("Book")]
	[SerializeField] private GameObject bookParent;
	[SerializeField] private TextMeshProUGUI[] bookTexts;
	[SerializeField] private Image bookImage;
	[SerializeField] private Button closeBook;
	[Space]
	[SerializeField] private EventReference OnOpenBookSFX;
	[SerializeField] private EventReference OnCloseBookSFX;

	[Header("Letter")]
	[SerializeField] private GameObject letterParent;
	[SerializeField] private TextMeshProUGUI letterText;
	[SerializeField] private Image letterImage;
	[SerializeField] private Button closeLetter;
	[Space]
	[SerializeField] private EventReference OnOpenLetterSFX;
	[SerializeField] private EventReference OnCloseLetterSFX;

	[Header("Note")]
	[SerializeField] private GameObject noteParent;
	[SerializeField] private TextMeshProUGUI noteText;
	[SerializeField] private Image noteImage;
	[SerializeField] private Button closeNote;
	[Space]
	[SerializeField] private EventReference OnOpenNoteSFX;
	[SerializeField] private EventReference OnCloseNoteSFX;

	public GameObject SelectAfterClose { get; set; }
	private GameObject activeReader;
	private Button activeButton;

	private Sequence backgroundFade;

	public bool ShowingText { get; private set; }


	/// <summary>
	/// Open the book and sets up buttons.
	/// </summary>
	/// <param name="type">Letter/Book of document to open or read.</param>
	/// <param name="objectName">Name of the text asset</param>
	/// <param name="image">Image to show with the text.</param>
	/// <param name="action">To set inside the close button.</param>
	#region Text
	public void ShowText(TextType type, string objectName, Sprite image = null, UnityEvent action = null)
	{
		ShowingText = true;

		// The background starts fully transparent and fades in to alphaWhenOpen.
		backgroundParent.color = new Color(0, 0, 0, 0);
		backgroundParent.gameObject.SetActive(true);

		backgroundFade?.Kill();
		backgroundFade = DOTween.Sequence();
		backgroundFade.Append(backgroundParent.DOFade(alphaWhenOpen, 0.25f));

		//Setup inicial
		bookParent.SetActive(false);
		letterParent.SetActive(false);
		noteParent.SetActive(false);
		activeButton = null;

		//To make sure there is a string name even if it does not have it.
		string textKey = objectName.Replace("_Opened", "") + "_Text";
		string str = DialogueManager.GetLocalizedText(textKey);

		switch (type)
		{
			case TextType.BOOK:
				RuntimeManager.PlayOneShot(OnOpenBookSFX);

				activeReader = bookParent;
				ShowComplicatedText(str, image);
				activeButton = closeBook;
				break;
			case TextType.LETTER:
				RuntimeManager.PlayOneShot(OnOpenLetterSFX);

				activeReader = letterParent;
				// If the lookup returns the key itself, the text is treated as absent and hidden,
				// leaving only the image.
				ShowSimpleText(letterText, str, letterImage, image, str == textKey);
				activeButton = closeLetter;
				break;
			case TextType.NOTE:
				RuntimeManager.PlayOneShot(OnOpenNoteSFX);

				activeReader = noteParent;
				ShowSimpleText(noteText, str, noteImage, image, str == textKey);
				activeButton = closeNote;
				break;
		}

		OpenUI();
	}

	/// <summary>
	/// Shows text and image on the selected UI.
	/// </summary>
	/// <param name="textToUse">Text component editing.</param>
	/// <param name="text">String to use.</param>
	/// <param name="imageToUse">Image parent to work with.</param>
	/// <param name="image">Image to put in to the parent.</param>
	/// <param name="hideText">If should show text.</param>
	private void ShowSimpleText(TextMeshProUGUI textToUse, string text, Image imageToUse, Sprite image, bool hideText)
    {
		activeReader.SetActive(true);
        textToUse.text = text;
        textToUse.gameObject.SetActive(!hideText);
        imageToUse.gameObject.SetActive(image != null);
        // The reader was activated above, so activeInHierarchy follows image != null here.
        if (imageToUse.gameObject.activeInHierarchy)
        {
            imageToUse.sprite = image;
            imageToUse.SetNativeSize();
            // After native sizing the width is kept and the height is scaled, by four for notes
            // and three for letters.
            imageToUse.rectTransform.sizeDelta = new Vector2(imageToUse.rectTransform.sizeDelta.x, activeReader == noteParent ? imageToUse.rectTransform.sizeDelta.y * 4 : imageToUse.rectTransform.sizeDelta.y * 3);
        }
    }

	/// <summary>
	/// Sets up the book, image and makes the text entry fit a page.
	/// </summary>
	/// <param name="text">String to show.</param>
	/// <param name="image">Background image of the text.</param>
	private void ShowComplicatedText(string text, Sprite image = null)
    {
		activeReader.SetActive(true);
		bookImage.gameObject.SetActive(image != null);
		if (image != null)
		{
			bookImage.sprite = image;
			bookImage.SetNativeSize();
			// Book images keep their native width, and their height is tripled.
			bookImage.rectTransform.sizeDelta = new Vector2(bookImage.rectTransform.sizeDelta.x, bookImage.rectTransform.sizeDelta.y * 3);
		}

		bookTexts[0].text = text;
		// Forces the layout to be rebuilt now, so the font size read on the next line reflects the
		// current text.
		bookTexts[0].ForceMeshUpdate();
		// The second page copies the first page's font size so both pages match.
		bookTexts[1].fontSize = bookTexts[0].fontSize;
    }
	#endregion
	#endregion

	/// <summary>
	/// Closes the reader.
	/// </summary>
	public override void CloseUI()
	{
		// Close requests made in the same frame the window opened are ignored.
		if (firstFrame)
			return;

		// The close sound follows whichever reader was opened last.
		if (activeReader == bookParent)
			RuntimeManager.PlayOneShot(OnCloseBookSFX);
		else if (activeReader == letterParent)
			RuntimeManager.PlayOneShot(OnCloseLetterSFX);
		else if (activeReader == noteParent)
			RuntimeManager.PlayOneShot(OnCloseNoteSFX);

		//To prevent the open sound to be called more than once if the player likes to spam.
		Invoke("UnblockShowingText", 0.1f);

		if (PlayerController.Instance != null && PlayerController.Instance.Animator.GetBool("IsUsingItem"))
			PlayerController.Instance.Animator.SetBool("IsUsingItem", false);

		// The close button's listener was added in FirstFrameSetup and is removed here so it is
		// never attached twice.
		activeButton.onClick.RemoveAllListeners();

		backgroundFade?.Kill();
		backgroundFade = DOTween.Sequence();
		// The background object is disabled only after the fade out finishes, so a new ShowText
		// kills this sequence and re-enables it.
		backgroundFade.Append(backgroundParent.DOFade(0, 0.25f)).OnComplete(() => backgroundParent.gameObject.SetActive(false));


		base.CloseUI();

		// Focus is restored after base.CloseUI, so the handoff target is selected last.
		if (SelectAfterClose != null)
			EventSystem.current.SetSelectedGameObject(SelectAfterClose);
	}

	/// <summary>
	/// Called after a tenth of a second to let player interact with the UI again.
	/// </summary>
	private void UnblockShowingText()
    {
		ShowingText = false;
    }

    public override bool PerformSetupAfterAnimation()
    {
        // Always true, so setup for this window waits until its open animation has finished.
        return true;
    }
    public override void FirstFrameSetup()
    {
		//We don't want it to break :3
		if (activeButton == null)
			return;

        base.FirstFrameSetup();
		activeButton.onClick.RemoveAllListeners();
		// CloseUI is attached only after the first frame, together with the firstFrame check in
		// CloseUI, so the press that opened the reader cannot also close it.
		activeButton.onClick.AddListener(CloseUI);
		EventSystem.current.SetSelectedGameObject(activeButton.gameObject);
	}

    #region Animations
    protected override void OpenAnimation()
	{
		// Scales whichever reader ShowText chose, so activeReader must be set before this runs.
		ScaleFromCenter(activeReader.transform as RectTransform, true);
	}

	protected override void CloseAnimation()
	{
		ScaleFromCenter(activeReader.transform as RectTransform, false);
	}
	#endregion

	public enum TextType
	{
		LETTER,
		NOTE,
		BOOK
	}
}
