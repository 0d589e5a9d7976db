// Stand-in for DOTween (DG.Tweening), not available here: its sub-namespaces that src files import.
// DG.Tweening.Core holds the getter/setter delegates of DOTween.To; src uses nothing from the others,
// so each innermost one holds an internal placeholder that lets its `using` compile (DG.Tweening.Plugins
// exists through the two inside it).
namespace DG.Tweening.Core
{
    /// <summary>Reads the current value of what DOTween.To tweens.</summary>
    public delegate T DOGetter<T>();

    /// <summary>Writes a new value of what DOTween.To tweens.</summary>
    public delegate void DOSetter<T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    internal static class NamespacePlaceholder { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    internal static class NamespacePlaceholder { }
}
