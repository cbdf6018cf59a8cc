/*
 * On each enable, puts every child particle system's renderer on the base sprite's sorting layer,
 * one order above it, so particles draw in front of that sprite.
 */
using UnityEngine;

public class AutomaticSortingParticleSystem : MonoBehaviour
{
    [SerializeField] private SpriteRenderer baseSpriteRenderer;
    [SerializeField] private ParticleSystem[] particleSystems;

    void OnEnable()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();

        foreach(ParticleSystem ps in particleSystems)
        {
            var renderer = ps.GetComponent<Renderer>();
            renderer.sortingLayerID = baseSpriteRenderer.sortingLayerID;
            renderer.sortingOrder = baseSpriteRenderer.sortingOrder + 1;
        }
    }
}
