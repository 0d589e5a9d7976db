// Stand-in for engine namespaces that src/ imports but uses nothing from (UnityEngine.Tilemaps,
// UnityEngine.Assertions, UnityEngine.UIElements, UnityEngine.Analytics; not available here): each
// holds one internal placeholder so that its `using` compiles.
namespace UnityEngine.Tilemaps
{
    internal static class TilemapsPlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class AssertionsPlaceholder
    {
    }
}

namespace UnityEngine.UIElements
{
    internal static class UIElementsPlaceholder
    {
    }
}

namespace UnityEngine.Analytics
{
    internal static class AnalyticsPlaceholder
    {
    }
}
