// Stand-in for Dialogue System namespaces that src imports without using their types.
namespace PixelCrushers.DialogueSystem.Wrappers
{
    internal static class NamespacePlaceholder { }
}

namespace PixelCrushers.DialogueSystem.UnityGUI
{
    internal static class NamespacePlaceholder { }
}
