/// <summary>
/// Serializable core save record: play time, scene, player name, renown, time and calendar, NPCs
/// met, recent minigame and order days, camp biome, and encoded strings.
/// </summary>
[System.Serializable]
public class EssentialData
{
    public float playTime;
    public string savedScene;
    public string playerName;
    public int renownLevel;
    public int currentRenownPoints;
    public float timeOfDay;
    public int currentDay;
    public int currentWeek;
    public int currentMonth;
    public int currentYear;

    public string npcsMet;

    public int dayOfLastMinigame;
    public int dayOfLastOrder;
    public string savedCampBiome;
    public string encodedDiscoveredItems;
    public string encodedSkillLevels;
    public string encodedSmelterIn;
    public string encodedSmelterOut; 
}
