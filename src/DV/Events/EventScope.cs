namespace DV.Events
{
    /// <summary>
    /// Which listeners a raise reaches, seen from its origin: the target GameObject the raise names
    /// (for Scene without a target, the sender's GameObject).
    /// <list type="bullet">
    /// <item><b>Global</b>, <b>Any</b>, <b>Everywhere</b>, <b>GameWide</b> (synonyms, Global first so
    /// that <c>default(EventScope)</c> and a new serialized field reach everyone): every listener of
    /// the event, wherever it is. A target is then only handed on in the Context.</item>
    /// <item><b>Scene</b>: listeners in the origin's scene, plus those on objects kept across loads
    /// (DontDestroyOnLoad), which live in every scene; an origin kept across loads counts as in the
    /// active scene. With neither sender nor target: everyone.</item>
    /// <item><b>Self</b>, <b>SelfOnly</b>, <b>Object</b> (synonyms): listeners on the origin object
    /// itself.</item>
    /// <item><b>ParentToChildren</b>: the origin object and everything below it.</item>
    /// <item><b>Containee</b>, <b>CHAPTER</b> (synonyms): the origin object and every object that
    /// contains it, up to its root (a hit collider tells the thing it belongs to).</item>
    /// <item><b>Local</b>: the origin's whole hierarchy, from its root down.</item>
    /// </list>
    /// The object scopes (Self, SelfOnly, Object, ParentToChildren, Containee, CHAPTER, Local) narrow
    /// delivery only when the raise names a target. Without a target the game raises them for
    /// listeners far from the sender (TimeBubblePack gives the player's timer time with Local, the
    /// spawner sets the music with SelfOnly, a checkpoint shows the loading logo's save icon with
    /// Local, enemies tell their wave they died with Object), so they then reach every listener.
    /// </summary>
    public enum EventScope
    {
        Global,
        Any,
        Everywhere,
        GameWide,
        Scene,
        Local,
        Self,
        SelfOnly,
        Object,
        ParentToChildren,
        Containee,
        CHAPTER,
    }
}
