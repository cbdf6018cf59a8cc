// Stand-in for uGUI's ScrollRect and layout components: they keep what is set; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float horizontalNormalizedPosition, verticalNormalizedPosition = 1f;

        // The wheel moves the view along the enabled axes, so the content moves the other way.
        public virtual void OnScroll(PointerEventData data)
        {
            Vector2 d = data.scrollDelta;
            if (content != null)
                content.anchoredPosition -= new Vector2(horizontal ? d.x : 0f, vertical ? d.y : 0f);
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1f;
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
