// Stand-in for the engine's Localization package, not available here: namespaces that the game only
// imports (UnityEngine.Localization.Components and .PropertyVariants.TrackedProperties); nothing of them
// is used.
namespace UnityEngine.Localization.Components
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Localization.PropertyVariants.TrackedProperties
{
    internal static class NamespacePlaceholder
    {
    }
}
