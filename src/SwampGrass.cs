using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

/// <summary>
/// Just if there's a differentiation between a short grass and a tall grass
/// </summary>
public class SwampGrass : AIUsable
{
    [Header("Swamp Grass")]

    [SerializeField] private GrassSize size;
    [Space]
    [SerializeField] private bool randomSize;
    [Range(0f, 1f), SerializeField] private float tallProbability;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (randomSize)
        {
            float r = UnityEngine.Random.value;
            // tallProbability is the chance of tall grass; for example, 0.3 means a roll above 0.3
            // (70 percent) gives short grass.
            size = (r > tallProbability) ? GrassSize.SHORT : GrassSize.TALL;
        }

        if (size == GrassSize.SHORT)
        {
            // Short grass is shown through the animator's BROKEN state.
            Animator.Play("BROKEN");
        }
    }

    private enum GrassSize
    {
        SHORT,
        TALL
    }
}
