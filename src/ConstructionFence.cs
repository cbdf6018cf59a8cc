/*
 * Builds a row of fence sprites under this object, from local x 0 rightwards until the length is
 * nearly covered, then ends it with the right-edge sprite. Each segment uses a random sprite.
 */
using UnityEngine;

public class ConstructionFence : MonoBehaviour
{
    [SerializeField] Sprite[] fenceSprites;
    [SerializeField] Sprite rightEdgeSprite;
    [SerializeField] Material materialToUse;
    GameObject lastFence;

    public void GenerateFence(float length)
    {
        // The edge piece is created first, so it is the first child, and it is positioned only
        // after the loop.
        GameObject rightFence = new GameObject("Right_Fence");
        SpriteRenderer rightFenceRenderer = rightFence.AddComponent<SpriteRenderer>();
        rightFenceRenderer.sprite = rightEdgeSprite;
        rightFenceRenderer.sortingLayerName = "Outside";
        rightFenceRenderer.material = materialToUse;
        rightFence.transform.SetParent(transform);
        rightFence.transform.localScale = Vector3.one;
        rightFence.transform.rotation = Quaternion.identity;

        float distanceTraveled = 0f;

        // The loop stops once the remaining length is smaller than the edge sprite. For length 5,
        // edge width 1 and segments 1.5 wide, segments go at 0, 1.5 and 3, and the edge goes at
        // 4.5.
        while (distanceTraveled < length - rightFenceRenderer.sprite.bounds.size.x)
        {
            GameObject newFence = new GameObject("Fence");
            SpriteRenderer newFenceRenderer = newFence.AddComponent<SpriteRenderer>();
            newFenceRenderer.sprite = fenceSprites[Random.Range(0, fenceSprites.Length)];
            newFenceRenderer.sortingLayerName = "Outside";
            newFenceRenderer.material = materialToUse;
            newFence.transform.SetParent(transform);
            newFence.transform.localScale = Vector3.one;
            newFence.transform.rotation = Quaternion.identity;
            newFence.transform.localPosition = new Vector3(distanceTraveled, 0f, 0f);
            distanceTraveled += newFenceRenderer.sprite.bounds.size.x;
        }

        // Place the right fence edge after the last spawned fence
        rightFence.transform.localPosition = new Vector3(distanceTraveled, 0f, 0f);
    }
}
