/// <summary>
/// Serializable record of the name of the item a recipient holds.
/// </summary>
[System.Serializable]
public class ItemRecipientData
{
    public string ItemContained;
}
