/*
 * Manages one building plot in the village. It restores the plot's building asset, level and built
 * branches from save data, spawns the building prefab and its villagers, and swaps exterior and
 * interior art to match the level. Init pulls the saved data, makes sure a building child exists,
 * finds the BuildingLocation and applies the current level. QueueConstruction changes level and
 * branches at once, then queues the visual change; StartConstruction coroutines run one at a time,
 * raising a fence, playing smoke and sound, sinking and raising the building, then starting the
 * next queued entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Elendow.SpritedowAnimator;
using FMODUnity;
using PixelCrushers;
using FMOD.Studio;
using DG.Tweening;

/// <summary>
/// Logic associated with the area on the map for a building.
/// </summary>
public class BuildingZone : Saver
{
    public delegate void UpdatedBuilding();

    /// <summary>
    /// Static, so any zone's upgrade notifies every subscriber; it is raised in QueueConstruction
    /// before the construction animation plays.
    /// </summary>
    public static event UpdatedBuilding OnUpdatedBuilding;

    [Header("Building Zone")]
    [SerializeField] SpriteAnimator OutsideBuilding;
    [Tooltip("Used to calculate how far off the travel sign should be if this is the last zone active")]
    [Space]
    public float zoneSize = 10f;
    [Tooltip("-1 for build, input the expected value of the level for testing")]
    [SerializeField] private int buildingLevel = -1;
    public int BuildingLevel { get { return buildingLevel; } }
    [Space]
    public Building LinkedBuilding;
    /// <summary>
    /// Holds every branch string passed to QueueConstruction, appended in order; UpdateZone removes
    /// the ';' characters before using it.
    /// </summary>
    public string branchesBuilt;
    protected BuildingLocation buildingInZone;

    /// <summary>
    /// Once Init has run, ApplyData returns at once, so later restore calls cannot overwrite levels
    /// changed by construction.
    /// </summary>
    private bool hasPerformedInit;

    private BuildingZoneData bz_data = new BuildingZoneData();
    public override string RecordData()
    {
        // The building is stored by asset name so ApplyData can reload it from the Resources
        // "Buildings/" folder.
        bz_data.linkedBuildingName = LinkedBuilding != null ? LinkedBuilding.name : null;
        bz_data.linkedBuildingLevel = buildingLevel;
        bz_data.branchesBuilt = branchesBuilt;
        return SaveSystem.Serialize(bz_data);
    }
    public override void ApplyData(string s)
    {
        if (hasPerformedInit) { return; }

        // The current bz_data is passed as the object to fill; a null result leaves every field as
        // it was.
        var data = SaveSystem.Deserialize<BuildingZoneData>(s, bz_data);
        if (data == null) { return; }
        else { bz_data = data; }

        // A building already assigned in the inspector takes priority over the saved name.
        if (LinkedBuilding == null && !string.IsNullOrEmpty(bz_data.linkedBuildingName))
        {
            string resourcePath = "Buildings/" + bz_data.linkedBuildingName;
            LinkedBuilding = Resources.Load<Building>(resourcePath);
        }
        branchesBuilt = bz_data.branchesBuilt;
        // For example, inspector level 2 and saved level 1 keeps 2, while the default -1 and saved
        // level 3 gives 3.
        if (bz_data.linkedBuildingLevel > buildingLevel) { buildingLevel = bz_data.linkedBuildingLevel; }
    }
    private Queue<KeyValuePair<int, string>> constructionQueued;
    /// <summary>
    /// Non-null while a construction coroutine runs; PlayNextConstruction uses it as a lock.
    /// </summary>
    private Coroutine currentConstruction;
    private EventInstance currentConstructionSFX;
    #region GenerateQueued

    public virtual void Init()
    {
        // ApplyData must run first because it may load LinkedBuilding, which the prefab check on
        // the next line needs.
        ApplyData(SaveSystem.currentSavedGameData.GetData(key));

        // No children means no building has been spawned yet; passing false skips the shake,
        // achievement and village expansion. Otherwise the width comes from the existing exterior
        // sprite.
        if (transform.childCount <= 0 && LinkedBuilding != null && LinkedBuilding.BuildingPrefab != null) { SetNewBuilding(LinkedBuilding, false); }
        else if (OutsideBuilding != null) { zoneSize = OutsideBuilding.SpriteBounds.size.x; }
        buildingInZone = GetComponentInChildren<BuildingLocation>();
        UpdateZone(buildingLevel, branchesBuilt);
        InstantiateCharacters();
        hasPerformedInit = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Guards against the default instance when no construction sound was ever created.
        if (currentConstructionSFX.isValid())
        {
            currentConstructionSFX.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            currentConstructionSFX.release();
        }
    }

    public void InstantiateCharacters()
    {
        if (LinkedBuilding == null || LinkedBuilding.charactersToInstantiate == null) return;

        foreach (var character in LinkedBuilding.charactersToInstantiate)
        {
            // Each villager is spawned at the zone's position under the village's villagers
            // parent; the name is reset to the prefab name.
            GameObject newVillager = Instantiate(character, transform.position, Quaternion.identity, PlayerVillageManager.Village.VillagersParent);
            newVillager.name = character.name;

            bool shouldActivateAtEnd = true;
            var checkPresence = newVillager.GetComponent<CheckObjectScenePresence>();
            if (checkPresence != null)
            {
                checkPresence.CheckPresence();
                // CheckPresence may deactivate the villager, and in that case it is left inactive.
                shouldActivateAtEnd = newVillager.activeInHierarchy;
            }
            if (shouldActivateAtEnd)
            {
                // Needed to kickstart some villagers that otherwise don't end up triggering their Start and OnEnable
                newVillager.SetActive(false);
                newVillager.SetActive(true);
            }
        }
    }
    public virtual void SetNewBuilding(Building building, bool fromAnimation = true)
    {
        // The old building is expected at index 0 because each new one is moved there below.
        if (transform.childCount > 1) { Destroy(transform.GetChild(0).gameObject); }
        LinkedBuilding = building;
        GameObject newBuilding = Instantiate(LinkedBuilding.BuildingPrefab, transform);
        newBuilding.name = LinkedBuilding.BuildingPrefab.name;
        newBuilding.transform.SetAsFirstSibling();
        // The new building is the first child, so its animator is found before those of later
        // children.
        OutsideBuilding = GetComponentInChildren<SpriteAnimator>();

        zoneSize = OutsideBuilding.SpriteBounds.size.x;
        buildingInZone = GetComponentInChildren<BuildingLocation>();
        buildingInZone.Init();

        if (fromAnimation)
        {
            float buildingHeight = OutsideBuilding.SpriteBounds.size.y;
            // The building starts one sprite-height below its origin; a height of 6 puts it at
            // local y -6.
            newBuilding.transform.localPosition = new Vector3(newBuilding.transform.localPosition.x, -buildingHeight, 0f);
            OutsideBuilding.transform.parent.GetComponent<Animator>().Play("Shake");
            GameManager.Instance.AchievementTracker.UpdateIndividualBuildingAchievement(building.name);
            PlayerVillageManager.ExpandVillage(this);
        }
    }
    protected virtual void UpdateZone(int level, string branch = null)
    {
        if (buildingInZone == null) { return; }
        // The entrance is hidden while the level is 0.
        if (buildingInZone.entrance != null) { buildingInZone.entrance.gameObject.SetActive(level != 0); }

        if (LinkedBuilding != null)
        {
            // For building "Mill" at level 2 with branch "A;", the key becomes "Mill_Level_2A".
            string animationKeyName = LinkedBuilding.name + "_Level_" + level.ToString();
            if (!string.IsNullOrEmpty(branch))
            {
                if (branch.Contains(";"))
                {
                    // Init passes the whole branchesBuilt, so "A;B;" becomes "AB", while
                    // StartConstruction passes a single branch.
                    branch = branch.Replace(";", "");
                }
                animationKeyName += branch;
            }
            OutsideBuilding.Play(animationKeyName);
            if (LinkedBuilding.HasExteriorForeground)
            {
                // Should have the same name as the building
                OutsideBuilding.transform.parent.Find("Foreground").GetComponent<SpriteAnimator>().Play(animationKeyName + "_Foreground");
            }
            // The interior sprite arrays are indexed by level - 1, so level 1 uses element 0 and
            // level 0 leaves the interior untouched.
            if (buildingInZone.insideEnvironment != null && level > 0)
            {
                buildingInZone.insideEnvironment.transform.Find("Interior Background").GetComponent<SpriteRenderer>().sprite = LinkedBuilding.InteriorBackgroundSprites[level - 1];

                if (LinkedBuilding.HasInteriorForeground)
                {
                    buildingInZone.insideEnvironment.transform.Find("Interior Foreground").GetComponent<SpriteRenderer>().sprite = LinkedBuilding.InteriorForegroundSprites[level - 1];
                }
            }
        }

        // Inactive children are included so hidden unlockables can switch themselves on.
        var objectsToUnlock = buildingInZone.GetComponentsInChildren<UnlockableObject>(true);
        if (objectsToUnlock != null)
        {
            foreach (var upgradableObject in objectsToUnlock)
            {
                upgradableObject.CheckPresenceInScene();
            }
        }
    }
    public void QueueConstruction(int newLevel, string branch, bool withTearDown)
    {
        if (LinkedBuilding == null) { return; }
        // State changes here rather than after the animation, so saves and event listeners see the
        // new level at once.
        buildingLevel = newLevel;
        // A building whose name contains "Forge" counts as completed at level 3 and triggers a
        // separate named achievement at 4 or above; other buildings count once they reach
        // MaxLevel.
        if (LinkedBuilding.name.Contains("Forge"))
        {
            if (buildingLevel == 3)
            {
                GameManager.Instance.AchievementTracker.UpdateBuildingsCompleted();
            }
            else if (buildingLevel >= 4)
            {
                GameManager.Instance.TriggerAchievement("ACH_UPGRADE_DRYSTAN");
            }
        }
        else if (buildingLevel >= LinkedBuilding.MaxLevel)
        {
            GameManager.Instance.AchievementTracker.UpdateBuildingsCompleted();
        }

        // Branches accumulate rather than replace; a null branch adds nothing.
        branchesBuilt += branch;
        OnUpdatedBuilding?.Invoke();

        if (constructionQueued == null)
        {
            constructionQueued = new Queue<KeyValuePair<int, string>>();
        }

        constructionQueued.Enqueue(new KeyValuePair<int, string>(newLevel, branch));
        // withTearDown only applies if nothing is already running; a waiting entry is later
        // started with the default value, which tears down.
        PlayNextConstruction(withTearDown);
    }
    private void PlayNextConstruction(bool withTearDown = true)
    {
        if (currentConstruction != null) { return; }
        if (constructionQueued.Count <= 0) { return; }

        currentConstruction = StartCoroutine(StartConstruction(constructionQueued.Dequeue(), withTearDown));
    }
    /// <summary>
    /// With tear-down the sequence lasts about 15.35 seconds: fence 2, pause 0.25, smoke 0.1, sink
    /// 4.5, rise 4.5, wait 2, fence 2. Without it, the 4.5 sink becomes a 1-second wait.
    /// </summary>
    IEnumerator StartConstruction(KeyValuePair<int, string> level, bool withTearDown)
    {
        if (buildingInZone == null)
        {
            Init();
        }
        // Hide the interactable entrance
        if (buildingInZone != null && buildingInZone.entrance != null)
        {
            buildingInZone.entrance.interactable.gameObject.SetActive(false);
        }
        if (OutsideBuilding == null)
        {
            OutsideBuilding = GetComponentInChildren<SpriteAnimator>();
        }

        // Width comes from the current exterior sprite and falls back to zoneSize.
        float buildingWidth = OutsideBuilding != null ? OutsideBuilding.SpriteRenderer.sprite.bounds.size.x : zoneSize;
        Vector3 baseFencePosition = new Vector3(OutsideBuilding != null ? OutsideBuilding.SpriteRenderer.transform.position.x : transform.position.x, 0f, 0f);

        GameObject fence = GenerateFence(baseFencePosition, buildingWidth);
        GameObject smoke = GenerateSmoke(baseFencePosition, buildingWidth);
        currentConstructionSFX = StartConstructionAudio(fence.transform);

        // The fence is created 2 units below the base and rises 2 units over 2 seconds.
        yield return fence.transform.DOMoveY(fence.transform.position.y + 2f, 2f).WaitForCompletion();
        yield return new WaitForSeconds(0.25f);

        smoke.GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(0.1f);

        if (withTearDown)
        {
            float buildingHeight = OutsideBuilding.SpriteRenderer.sprite.bounds.size.y;
            OutsideBuilding.SpriteRenderer.transform.parent.GetComponent<Animator>().Play("Shake");

            // The "Building Construction Step" parameter moves through 0 to 3 as the phases
            // progress.
            currentConstructionSFX.setParameterByName("Building Construction Step", 1);
            Transform constructionDestroyTarget = buildingInZone == null ? transform.GetChild(0) : buildingInZone.transform;
            // Sinks the building to world y -height over 4.5 seconds.
            yield return constructionDestroyTarget.DOMoveY(-buildingHeight, 4.5f).SetEase(Ease.InSine).WaitForCompletion();
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }

        // The art is swapped while the building is out of view below ground.
        UpdateZone(level.Key, level.Value);
        // Raises the building back to world y 0.
        yield return buildingInZone.transform.DOMoveY(0f, 4.5f).SetEase(Ease.OutSine).WaitForCompletion();

        currentConstructionSFX.setParameterByName("Building Construction Step", 2);
        OutsideBuilding.transform.parent.GetComponent<Animator>().Play("Idle");

        smoke.GetComponent<ParticleSystem>().Stop();
        yield return new WaitForSeconds(2);
        currentConstructionSFX.setParameterByName("Building Construction Step", 3);

        yield return fence.transform.DOMoveY(fence.transform.position.y - 2f, 2f).WaitForCompletion();
        // Show the interactable entrance again
        if (buildingInZone.entrance != null) { buildingInZone.entrance.interactable.gameObject.SetActive(true); }
        Destroy(smoke);
        Destroy(fence);
        // Releasing the sound, clearing the lock and calling PlayNextConstruction lets the next
        // queued entry start.
        currentConstructionSFX.release();
        currentConstruction = null;
        PlayNextConstruction();
    }
    private GameObject GenerateFence(Vector3 position, float buildingWidth)
    {
        // The fence is parented with its world position kept, then placed 2 units below the given
        // base.
        GameObject fence = Instantiate(PlayerVillageManager.Village.FencePrefab, this.transform, true);
        fence.transform.position = position + new Vector3(0f, -2f, 0f);
        fence.GetComponent<ConstructionFence>().GenerateFence(buildingWidth);
        return fence;
    }
    private GameObject GenerateSmoke(Vector3 position, float buildingWidth)
    {
        GameObject smoke = Instantiate(PlayerVillageManager.Village.SmokePrefab, this.transform, true);
        // For a width of 8, the smoke sits 4.5 right of the base and its shape is scaled to 3.5
        // wide.
        smoke.transform.position = position + new Vector3((buildingWidth / 2f) + 0.5f, 0f, 0f);
        var smokeShape = smoke.GetComponent<ParticleSystem>().shape;
        smokeShape.scale = new Vector3((buildingWidth / 2f) - 0.5f, 0f, 0f);
        return smoke;
    }
    private EventInstance StartConstructionAudio(Transform fence)
    {
        var instance = RuntimeManager.CreateInstance("event:/Actions/Building/Building Construction");
        // The sound follows the fence child at index ceil(count / 2); 7 children gives index 4.
        RuntimeManager.AttachInstanceToGameObject(instance, fence.GetChild(Mathf.CeilToInt(fence.childCount / 2f)));
        instance.start();
        instance.setParameterByName("Building Construction Step", 0);
        return instance;
    }
    #endregion
}
