/*
 * Fills one status effect row by picking a malus or bonus sprite from the sign of the value, and
 * loading the matching localized name or description.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PixelCrushers.DialogueSystem;

public class StatusEffectListItem : MonoBehaviour
{
	[SerializeField] private Image icon;
	[SerializeField] private TextMeshProUGUI text;

	public void Set(PlayerStats.StatusEffect status, int value, bool longList)
	{
		// Zero counts as a bonus, and the enum value indexes both sprite arrays.
		icon.sprite = value < 0 ? GameManager.Instance.PlayerStats.malusesSprites[(int)status] : GameManager.Instance.PlayerStats.bonusesSprites[(int)status];
		// A status X with value -2 and longList false looks up the key "X_Malus_Name".
		text.text = DialogueManager.GetLocalizedText(status.ToString() + (value < 0 ? "_Malus" : "_Bonus") + (!longList ? "_Name" : "_Description"));
	}
}
