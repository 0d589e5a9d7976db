// Stand-in for the engine's Localization package (UnityEngine.Localization.LocalizedString), not
// available here: a reference to a string table entry, resolved against the selected locale from the
// tables registered through LocalizationStandIn (a missing entry gives its key).
using System;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] TableReference m_TableReference;
        [SerializeField] TableEntryReference m_TableEntryReference;

        [NonSerialized] ChangeHandler changeHandlers;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        /// <summary>True when the table or the entry is not set.</summary>
        public bool IsEmpty => m_TableReference.IsEmpty || m_TableEntryReference.IsEmpty;

        /// <summary>The entry in the selected locale; its key when the table has none.</summary>
        public string GetLocalizedString()
            => LocalizationSettings.Instance.GetStringDatabase().GetLocalizedString(m_TableReference, m_TableEntryReference);

        /// <summary>Called with the current string when a handler is added, and again each time the selected locale changes.</summary>
        public event ChangeHandler StringChanged
        {
            add
            {
                if (value == null) return;
                if (changeHandlers == null) LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
                changeHandlers += value;
                value(GetLocalizedString());
            }
            remove
            {
                if (changeHandlers == null) return;
                changeHandlers -= value;
                if (changeHandlers == null) LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
            }
        }

        void OnSelectedLocaleChanged(Locale locale) => changeHandlers?.Invoke(GetLocalizedString());

        public override string ToString() => "[" + m_TableReference + "]" + m_TableEntryReference;
    }
}
