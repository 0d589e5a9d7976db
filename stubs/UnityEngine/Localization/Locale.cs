// Stand-in for the engine's Localization package (UnityEngine.Localization), not available here: Locale,
// LocaleIdentifier and the DisplayName attribute of startup selectors.
using System;

namespace UnityEngine.Localization
{
    /// <summary>A language code such as "en" or "pt-BR".</summary>
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField] string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code;
        }

        public string Code => m_Code;

        public bool Equals(LocaleIdentifier other) => string.Equals(m_Code ?? "", other.m_Code ?? "");

        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);

        public override int GetHashCode() => (m_Code ?? "").GetHashCode();

        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);

        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);

        public override string ToString() => m_Code ?? "";
    }

    /// <summary>A language the game is translated into (an asset).</summary>
    public class Locale : ScriptableObject
    {
        [SerializeField] LocaleIdentifier m_Identifier;
        [SerializeField] string m_LocaleName;

        public LocaleIdentifier Identifier
        {
            get => m_Identifier;
            set => m_Identifier = value;
        }

        internal static Locale Create(string code, string localeName)
        {
            var locale = CreateInstance<Locale>();
            locale.m_Identifier = new LocaleIdentifier(code);
            locale.m_LocaleName = localeName;
            locale.name = localeName + " (" + code + ")";
            return locale;
        }

        public override string ToString() => string.IsNullOrEmpty(m_LocaleName) ? m_Identifier.Code : m_LocaleName;
    }

    /// <summary>The name a startup locale selector shows in the settings.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name)
        {
        }
    }
}
