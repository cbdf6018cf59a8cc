/*
 * Covers every map tile that isn't revealed with a cloud sprite, tracked by cell in the static
 * Clouds dictionary. GenerateCover first fills the area around the camera with a 15-cell margin,
 * sets Generated, then fills the rest of the map in the background a few cells per frame. Clouds
 * outside a padded camera rectangle are deactivated and re-checked whenever the camera moves more
 * than half a unit. LiftCloud slides and fades one cloud away, then removes it from the
 * dictionary. The static Hide temporarily fades the clouds around the player.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Collections;
using DG.Tweening;
using FMODUnity;

public class CloudCover : MonoBehaviour
{
    #region STATIC

    /// <summary>
    /// Keyed by tile cell. The value is the child SpriteRenderer, while its parent transform is
    /// what LiftCloud moves and destroys.
    /// </summary>
    public static Dictionary<Vector3Int, SpriteRenderer> Clouds = new ();

    public static GameObject CoverObject = null;

    /// <summary>
    /// False while generation runs; RevealTileOnActivation waits for this to become true before
    /// lifting clouds.
    /// </summary>
    public static bool Generated = false;


    public delegate void CloudLift();
    public static event CloudLift OnCloudLift;
    
    /// <summary>
    /// Clouds faded by Hide(true), kept so Hide(false) can fade exactly those back in.
    /// </summary>
    public static List<SpriteRenderer> HiddenClouds = new ();

    /// <summary>
    /// For debugging purposes
    /// </summary>
    public static bool RevealAllClouds;

    #endregion

    [Header("Cloud")]
    [SerializeField] GameObject[] cloudCoverPrefabs;


    [Header("Lift Cloud Animation")]
    [SerializeField] float fadeStart;
    [SerializeField] float fadeDuration;
    [SerializeField] float slideDuration;

    [Space]
    [SerializeField] EventReference OnLiftSFX;

    Coroutine totalGenerationCoroutine;

    Camera mainCam;
    Vector3 camPos;
    Vector3 lowerLeftScreenPt = Vector3.zero;
    Vector3 upperRightScreenPt = Vector3.zero;

    void Awake()
    {
        // A second cover destroys its own GameObject when another one is already registered.
        if (CoverObject != null && CoverObject != this)
        {
            Destroy(gameObject);
        }

        CoverObject = gameObject;

        // Reset so anything waiting on Generated blocks until this instance finishes its first
        // pass.
        Generated = false;
        mainCam = Camera.main;

        SetViewportPoints();
    }

    void SetViewportPoints()
    {
        // World corners of the main camera view, widened by 2 units toward the lower left and 1
        // unit toward the upper right.
        lowerLeftScreenPt = mainCam.ViewportToWorldPoint(new Vector3(0, 0, 0));
        upperRightScreenPt = mainCam.ViewportToWorldPoint(new Vector3(1, 1, 0));

        lowerLeftScreenPt -= new Vector3(2, 2, 0);
        upperRightScreenPt += new Vector3(1, 1, 0);

    }

    bool IsOnscreen(Vector3 pos)
    {
        // Inclusive bounds test against the padded corners from SetViewportPoints. Callers must
        // refresh those corners after the camera moves.
        if (pos.x < lowerLeftScreenPt.x || pos.x > upperRightScreenPt.x || pos.y < lowerLeftScreenPt.y || pos.y > upperRightScreenPt.y)
        {
            return false;
        }
        return true;
    }

    void UpdateVisibility()
    {

        foreach (var cloud in Clouds.Values)
        {
            if (!IsOnscreen(cloud.transform.position))
            {
                //Disabled the object to gain performance
                //Rendered objects outside of the main cam is wasteful

                cloud.gameObject.SetActive(false);
                continue;
            }
            cloud.gameObject.SetActive(true);

        }

        // Recorded here so Update measures camera movement from the last visibility pass.
        camPos = mainCam.gameObject.transform.position;

    }

    private void Update()
    {
        // Because camPos starts at zero, the first pass happens on the first frame the camera is
        // more than 0.5 units from the origin.
        if (Vector3.Distance(mainCam.gameObject.transform.position, camPos) > 0.5f)
        {
            SetViewportPoints();
            UpdateVisibility();
        }
    }

    void OnDisable()
    {
        // Stop the generation coroutine if there is one currently ongoing
        if (totalGenerationCoroutine != null)
        {
            StopCoroutine(totalGenerationCoroutine);
        }
    }
    public void GenerateCover()
    {
        //Runs even if gameobject is innactive
        MapManager.Instance.StartCoroutine(SlowCoverGeneration());
    }

    IEnumerator SlowCoverGeneration()
    {
        Generated = false;
        yield return new WaitForSeconds(.5f);

        Camera cam = Camera.main;
        Vector3 camPos = cam.transform.position;
        float camSize = cam.orthographicSize;
        float aspectRatio = (float)Screen.width / Screen.height;

        // View size comes from the orthographic size. For example, size 5 at 16:9 gives a height
        // of 10 and a width of about 17.8 world units.
        Bounds cameraBounds = new Bounds(camPos, new Vector3(camSize * aspectRatio * 2, camSize * 2, 0));

        Vector3Int lower_left_cell = MapManager.Instance.Map.WorldToCell(cameraBounds.min);
        Vector3Int upper_right_cell = MapManager.Instance.Map.WorldToCell(cameraBounds.max);

        // Adds 15 cells on each side, clamped to the tilemap's cell bounds. The loops below treat
        // the max values as exclusive.
        int xMin = Mathf.Clamp(lower_left_cell.x - 15, MapManager.Instance.Map.cellBounds.xMin, MapManager.Instance.Map.cellBounds.xMax);
        int xMax = Mathf.Clamp(upper_right_cell.x + 15, MapManager.Instance.Map.cellBounds.xMin, MapManager.Instance.Map.cellBounds.xMax);
        int yMin = Mathf.Clamp(lower_left_cell.y - 15, MapManager.Instance.Map.cellBounds.yMin, MapManager.Instance.Map.cellBounds.yMax);
        int yMax = Mathf.Clamp(upper_right_cell.y + 15, MapManager.Instance.Map.cellBounds.yMin, MapManager.Instance.Map.cellBounds.yMax);

        for (int j = yMin; j < yMax; j++)
        {
            for (int i = xMin; i < xMax; i++)
            {
                TryToCreateCloud(i, j);
            }
            // Yields a frame on each row index that is a multiple of 10, which includes row 0 and
            // negative multiples.
            if (j % 10 == 0)
            {
                yield return null;
            }
        }

        // Generated becomes true here, before the full-map pass finishes. Cells already filled
        // near the camera are skipped there by the Clouds key check.
        totalGenerationCoroutine = StartCoroutine(TotalGeneration());
        Generated = true;
        SetViewportPoints();
        UpdateVisibility();
    }
    // Generate cloud slowly, even across ticks
    IEnumerator TotalGeneration()
    {
        float cloudsGenerated = 0;
        // Yields after every 50 cells visited, counting cells that were skipped as well as clouds
        // created.
        float generationPace = 50f;

        for (int j = MapManager.Instance.Map.cellBounds.yMin; j < MapManager.Instance.Map.cellBounds.yMax; j++)
        {
            for (int i = MapManager.Instance.Map.cellBounds.xMin; i < MapManager.Instance.Map.cellBounds.xMax; i++)
            {
                TryToCreateCloud(i, j);
                cloudsGenerated++;
                if (cloudsGenerated % generationPace == 0)
                {
                    yield return null;
                }
            }
        }
        UpdateVisibility();
    }

    void TryToCreateCloud(int x, int y)
    {
        Vector3Int pos = new Vector3Int(x, y, 0);

        // If there is not tile at this position or a cloud is already revealed there
        if (!MapManager.Instance.Map.HasTile(pos) || MapManager.Instance.RevealedTilePositions.Contains(pos) || Clouds.ContainsKey(pos))
        {
            return;
        }

        // Debug mode marks the tile revealed and counts it in the recap instead of spawning a
        // cloud.
        if (RevealAllClouds)
        {
            MapManager.Instance.RevealedTilePositions.Add(pos);
            DailyRecap.AddRecapEntry(RecapCategory.RecapType.Clouds, null, 1);
            return;
        }

        // The integer Random.Range excludes its upper bound, so every prefab can be picked. The
        // cell coordinates are used directly as the world position.
        GameObject newCloud = Instantiate(cloudCoverPrefabs[Random.Range(0, cloudCoverPrefabs.Length)], pos, Quaternion.identity, transform);
        newCloud.name = newCloud.name + MapManager.Instance.Map.name;

        // The integer range -10..10 divided by 100 jitters the sprite by up to 0.1 units on each
        // axis.
        float offsetX = Random.Range(-10, 11) / 100f;
        float offsetY = Random.Range(-10, 11) / 100f;
        SpriteRenderer newSprite = newCloud.GetComponentInChildren<SpriteRenderer>();
        newSprite.transform.localPosition = new Vector3(offsetX, offsetY, 0);

        Clouds.Add(pos, newSprite);

        // New clouds start hidden when off screen, which matters during the background pass.
        if (!IsOnscreen(newSprite.transform.position))
        {
            newSprite.gameObject.SetActive(false);
        }

    }

    public void LiftCloud(Vector3Int pos, bool fromIndicator = false)
    {
        Sequence coloredImageMotion = DOTween.Sequence();

        // Unknown cells return quietly, for example a cell that is revealed or has no tile.
        if (!Clouds.ContainsKey(pos))
        {
            return;
        }

        SpriteRenderer cloud = Clouds[pos];

        Transform cloudTransform = cloud.transform.parent;

        RuntimeManager.PlayOneShot(OnLiftSFX);

        // Mirrors the player through the cloud. With the cloud at (5,5) and the player at (4,5),
        // the destination is (6,5), one player-distance farther away.
        Vector3 slideDestination = (2 * cloudTransform.position) - PlayerPawn.Instance.transform.position;
        coloredImageMotion.Insert(0f, cloudTransform.DOMove(slideDestination, slideDuration));
        // The fade is inserted at fadeStart within the same sequence, so it can overlap the slide.
        coloredImageMotion.Insert(fadeStart, cloud.DOFade(0.0f, fadeDuration));

        coloredImageMotion.OnComplete(() =>
        {
            // Checked again because the entry may be gone when the tween ends, for example after
            // OnDestroy has replaced Clouds.
            if (!Clouds.ContainsKey(pos))
            {
                return;
            }

            if (HiddenClouds.Contains(Clouds[pos]))
            {
                HiddenClouds.Remove(Clouds[pos]);
            }
            Clouds.Remove(pos);
            Destroy(cloudTransform.gameObject);

            // Lifts triggered with fromIndicator skip the recap entry.
            if (!fromIndicator)
            {
                DailyRecap.AddRecapEntry(RecapCategory.RecapType.Clouds, null, 1);
            }

            OnCloudLift?.Invoke();
        });

    }


    private void OnDestroy()
    {
        // Gives the next instance an empty dictionary and a free singleton slot. HiddenClouds and
        // Generated are not reset here.
        Clouds = new();
        CoverObject = null;
    }


    public static void Hide(bool hide, float fadeTime)
    {
        if (hide)
        {
            Vector3Int playerCell = PlayerPawn.Instance.CurrentPosition;

            // Scans 41 by 31 cells centred on the player's cell, 20 across and 15 up or down.
            for (int j = -15; j <= 15; j++)
            {
                for (int i = -20; i <= 20; i++)
                {
                    Vector3Int currentCell = new Vector3Int(playerCell.x + i, playerCell.y + j, 0);

                    //If no cloud found at position
                    if (!Clouds.ContainsKey(currentCell))
                    {
                        continue;
                    }

                    SpriteRenderer cloudSr = Clouds[currentCell];

                    HiddenClouds.Add(cloudSr);
                    cloudSr.DOFade(0f, fadeTime);

                }
            }
        }
        else
        {
            foreach (var data in HiddenClouds)
            {
                // Restores full alpha on every recorded cloud, whether or not it was lifted in the
                // meantime.
                data.DOFade(1f, fadeTime);
            }
            HiddenClouds.Clear();
        }
    }
}
