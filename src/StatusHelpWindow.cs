using UnityEngine;
using DG.Tweening;
using TMPro;
using PixelCrushers.DialogueSystem;

public class StatusHelpWindow : MonoBehaviour
{
	/// <summary>
	/// Text that has the title "Status Effects".
	/// </summary>
	[SerializeField] private TextMeshProUGUI title;

	/// <summary>
	/// Parent of the status effect list.
	/// </summary>
	[SerializeField] private Transform list;

	/// <summary>
	/// Prefab that contains the info of the status effect.
	/// </summary>
	[SerializeField] private GameObject shortStatusEffect;

	/// <summary>
	/// Animation for open/close 
	/// </summary>
	private Sequence animationSequence;

	/// <summary>
	/// Rect Transform for the animation.
	/// </summary>
	private RectTransform rectTransform;

	/// <summary>
	/// Shows the window with the list of status effects.
	/// </summary>
	public void ShowWindow()
	{
		// Old entries are cleared first so repeated opens never stack duplicate rows.
		foreach (Transform t in list)
			Destroy(t.gameObject);

		// Cached here because AnimateWindow reads it, so ShowWindow has to run before any close
		// animation.
		rectTransform = transform as RectTransform;

		//If player does not have any status, hide the window.
		if (PlayerStats.ActiveStatuses == null || PlayerStats.ActiveStatuses.Count == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		title.text = DialogueManager.GetLocalizedText("Active_Statuses_Title");

		foreach (var effect in PlayerStats.ActiveStatuses)
		{
			// Statuses whose value has dropped to zero stay in the dictionary but get no row.
			if (effect.Value == 0)
				continue;

			Instantiate(shortStatusEffect, list).GetComponent<StatusEffectListItem>().Set(effect.Key, effect.Value, false);
		}

		AnimateWindow(true);
		gameObject.SetActive(true);
	}

	#region Animations

	/// <summary>
	/// Animation to make the information appear/dissapear from the sides of the screen.
	/// </summary>
	/// <param name="show">To open/close the window.</param>
	public void AnimateWindow(bool show)
	{
		animationSequence?.Kill();
		animationSequence = DOTween.Sequence();

		if (show)
			rectTransform.anchoredPosition = new Vector2(-rectTransform.sizeDelta.x, rectTransform.anchoredPosition.y);

		// Closing slides back to minus the panel width over a quarter second, and the window is
		// disabled only when that tween completes.
		animationSequence.Append(rectTransform.DOAnchorPosX(show ? 0f : -rectTransform.sizeDelta.x, 0.25f));

		if (!show)
			animationSequence.OnComplete(() => gameObject.SetActive(false));
	}
	#endregion

	#region Input Calls
	public void CloseWindow()
	{
		AnimateWindow(false);
	}
	#endregion
}
