// Stand-in for the UnityEngine.UIElements namespace, which src imports but does not use.
namespace UnityEngine.UIElements
{
    internal static class UIElementsNamespace
    {
    }
}
