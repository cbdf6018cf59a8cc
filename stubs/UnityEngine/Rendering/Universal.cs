// Stand-in for URP's Volume and Light2D: values kept and answered.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2DBase : MonoBehaviour
    {
    }

    public class Light2D : Light2DBase
    {
        public enum LightType { Parametric, Freeform, Sprite, Point, Global }

        public LightType lightType = LightType.Point;
        public float intensity = 1f;
        public Color color = Color.white;

        public Vector3[] shapePath { get; private set; } = new Vector3[0];

        // The project's own addition to URP: the sorting layers this light applies to.
        public int[] targetSortingLayers { get; private set; } = new int[0];

        public void SetShapePath(Vector3[] path) => shapePath = path;

        public void SetLayers(int layerA, int layerB) => targetSortingLayers = new[] { layerA, layerB };
    }
}
