namespace DV.SpriteToolkit
{
    /// <summary>
    /// Where a <see cref="SpriteToolkitReference"/> takes its effect values from.
    /// </summary>
    public enum ToolkitSource
    {
        /// <summary>A SpriteToolkit component.</summary>
        Component,
        /// <summary>A shared SpriteToolkitProfile asset.</summary>
        Profile
    }
}
