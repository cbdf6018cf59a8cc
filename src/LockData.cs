/// <summary>
/// Serializable lock state: a stored lock index and whether save data exists.
/// </summary>
[System.Serializable]
public class LockData
{
    public bool hasSaveData;
    public int lockIndex;
}
