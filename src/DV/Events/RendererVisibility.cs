namespace DV.Events
{
    /// <summary>
    /// Payload of RendererVisibilityGameEvent: whether the renderer is now in view.
    /// </summary>
    [System.Serializable]
    public struct RendererVisibility
    {
        public bool visible;
    }
}
