/// <summary>
/// Serializable world map state: opened and tutorial flags, camp setup, and encoded tiles and camp
/// positions.
/// </summary>
[System.Serializable]
public class WorldMapData
{
    public bool wasMapOpened;

    public bool wasShownInteractionsTutorial;
    public bool wasShownCampTutorial;

    public string encodedRevealedTiles;
    public string encodedTerraformedTiles;

    public bool isCampSetup;
    public string encodedCampPosition;
    public string encodedLastSorrowCampPosition;
}
