// Stand-in for the engine's Localization package (UnityEngine.Localization.Tables), not available here:
// references to a string table and to an entry of it, by name.
using System;

namespace UnityEngine.Localization.Tables
{
    /// <summary>A string table, by its name.</summary>
    [Serializable]
    public struct TableReference
    {
        [SerializeField] string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName ?? "";

        public bool IsEmpty => string.IsNullOrEmpty(m_TableCollectionName);

        public static implicit operator TableReference(string tableCollectionName)
            => new TableReference { m_TableCollectionName = tableCollectionName };

        public override string ToString() => TableCollectionName;
    }

    /// <summary>An entry of a string table, by its key.</summary>
    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField] string m_Key;

        public string Key => m_Key ?? "";

        public bool IsEmpty => string.IsNullOrEmpty(m_Key);

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public override string ToString() => Key;
    }
}
