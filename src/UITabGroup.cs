using System.Collections.Generic;
using UnityEngine;

public class UITabGroup : MonoBehaviour
{
	public List<UITabButton> tabButtons;

	[SerializeField] private Transform windowParent;
	public Transform WindowsParent { get => windowParent; }

	public UITabButton SelectedTab { get; set; }

	public Transform OpenWindow
	{
		get
		{
			// Assumes a tab's sibling index equals its window's child index, and that SelectedTab
			// is set.
			return WindowsParent.GetChild(SelectedTab.transform.GetSiblingIndex());
		}
	}

	private void OnEnable()
	{
		// Every window starts hidden, so one only appears once a tab is selected.
		if (windowParent != null)
		{
			foreach (Transform t in windowParent)
				t.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Subscribes the button to the tab group.
	/// </summary>
	/// <param name="button">Button to subscribe.</param>
	public void Subscribe(UITabButton button)
	{
		if (tabButtons == null)
			tabButtons = new List<UITabButton>();

		tabButtons.Add(button);
	}

	/// <summary>
	/// Deselects all tabs beside selected one.
	/// </summary>
	public void ResetTabs()
	{
		foreach (var button in tabButtons)
		{
			// When no tab is selected, every button is deselected.
			if (SelectedTab != null && button == SelectedTab) { continue; }
			button.Deselect();
		}
	}
}
