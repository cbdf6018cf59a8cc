/*
 * Spawns decorative background NPCs into several layer transforms, one per frame after a short
 * delay, and destroys them all when the component is disabled. Start resets the list of used
 * appearances and launches the spawning coroutine. Each spawn gets an animator override, a random
 * x inside the collider's first path, and a sorting value that counts down from the layer's top
 * level.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class BackgroundNPCRandomizer : MonoBehaviour
{
    [SerializeField] private PolygonCollider2D boundaries; //Cheating solution to get a random point inside boundaries

    [SerializeField] private AnimatorOverrideController[] possibleNPCs; //Different control scripts from animation
    [SerializeField] private GameObject backgroundNPCPrefab;

    [SerializeField] private Transform[] layers;
    /// <summary>
    /// Indexed in step with layers, like topLevelsPerLayer, so both must be at least as long as
    /// layers.
    /// </summary>
    [SerializeField] private int[] amountPerLayers;
    [SerializeField] private int[] topLevelsPerLayer;

    /// <summary>
    /// Appearances already handed out; emptied once every entry of possibleNPCs has been used.
    /// </summary>
    private System.Collections.Generic.List<AnimatorOverrideController> npcsGenerated;

    private void Start()
    {
        npcsGenerated = new System.Collections.Generic.List<AnimatorOverrideController>();
        StartCoroutine(GenerateNPCs());
    }

    private void OnDisable()
    {
        foreach (Transform layer in layers)
        {
            foreach (Transform child in layer)
            {
                Destroy(child.gameObject);
            }
        }
    }

    private IEnumerator GenerateNPCs()
    {
        yield return new WaitForSeconds(.05f); //Prevent Unity warning with physics if collider boundaries not loaded yet

        for (int layerIndex = 0; layerIndex < layers.Length; layerIndex++)
        {
            for (int amountIndex = 0; amountIndex < amountPerLayers[layerIndex]; amountIndex++)
            {
                // With A, B and C available, five spawns give A, B, C, then a random one after the
                // reset (say B), then A, the first not yet in the fresh list.
                AnimatorOverrideController npc = possibleNPCs.FirstOrDefault((x) => !npcsGenerated.Contains(x));

                if (npc == null)
                {
                    npcsGenerated = new System.Collections.Generic.List<AnimatorOverrideController>();
                    npc = possibleNPCs[Random.Range(0, possibleNPCs.Length)];
                }

                npcsGenerated.Add(npc);

                Vector2[] boundaryPath = boundaries.GetPath(0);

                // The first two path points act as the right and left edges, each inset by 2.5
                // units, and the same range is passed on as the movement limits.
                float randomX = Random.Range(boundaryPath[1].x + 2.5f, boundaryPath[0].x - 2.5f);
                Vector3 spawnPosition = new Vector3(randomX, 0);

                // Later spawns in a layer get lower values, so a top level of 10 gives 10, 9, 8.
                Instantiate(backgroundNPCPrefab, spawnPosition, Quaternion.identity, layers[layerIndex])
                    .GetComponent<SimpleAgent>()
                    .StartMovement(npc, topLevelsPerLayer[layerIndex] - amountIndex, boundaryPath[1].x + 2.5f, boundaryPath[0].x - 2.5f);
                yield return null;
            }
        }
    }
}
