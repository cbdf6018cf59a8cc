/*
 * Moves a layer relative to the camera's travel since Start, scaled by parallaxValue, optionally
 * on x only, and moves its "Outside" sprites to the "Background" sorting layer.
 */
using UnityEngine;
using Cinemachine;

public class Parallax : MonoBehaviour
{
    public Camera cam;

    private Vector2 startPosition;
    public float parallaxValue;
    public bool blockVerticalParallax;

    /// <summary>
    /// This is the camera's displacement from this object's starting position.
    /// </summary>
    private Vector2 travel => (Vector2)cam.transform.position - startPosition;

    /// <summary>
    /// Grab initial position
    /// </summary>
    public void Start()
    {
        startPosition = transform.position;

        if (cam == null)
            cam = Camera.main;

        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();

        foreach(SpriteRenderer sprite in sprites)
        {
            if (sprite.sortingLayerName == "Outside")
                sprite.sortingLayerName = "Background";
        }
    }

    /// <summary>
    /// Position based on travel
    /// </summary>
    public void Update()
    {
        // For example, with parallaxValue 0.5, a camera that moves 4 units right moves the layer 2
        // units right.
        transform.position = blockVerticalParallax ? new Vector2(startPosition.x + travel.x * parallaxValue, startPosition.y) : startPosition + travel * parallaxValue;
    }
}
