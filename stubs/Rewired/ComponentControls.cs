// Stand-in for Rewired's on-screen component controls (Rewired.ComponentControls), not available
// here. src/CinematicItem.cs only imports the namespace and uses none of its types, so it holds just
// this placeholder.
namespace Rewired.ComponentControls
{
    /// <summary>Placeholder so the namespace exists.</summary>
    public static class ComponentControlsPlaceholder
    {
    }
}
