// Stand-in for Unity Localization's locales, string tables and localized strings (namespaces
// UnityEngine.Localization, .Tables and .Components), backed by the tables LocalizationSettings reads.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    /// <summary>
    /// A locale's code ("en").
    /// </summary>
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
        public override string ToString() => Code;
    }

    /// <summary>
    /// A language of the tables, named after its code ("French (fr)").
    /// </summary>
    public class Locale
    {
        public LocaleIdentifier Identifier { get; }
        public string LocaleName { get; }

        public Locale(string code)
        {
            Identifier = new LocaleIdentifier(code);
            string english = code;
            try { english = CultureInfo.GetCultureInfo(code).EnglishName; }
            catch (CultureNotFoundException) { }
            LocaleName = english == code ? code : english + " (" + code + ")";
        }

        public override string ToString() => LocaleName;
    }

    /// <summary>
    /// A table and key, read in the selected locale when asked.
    /// </summary>
    public class LocalizedString
    {
        public TableReference TableReference { get; }
        public TableEntryReference TableEntryReference { get; }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public string GetLocalizedString()
            => LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);
    }
}

namespace UnityEngine.Localization.Tables
{
    /// <summary>
    /// Names a string table.
    /// </summary>
    public struct TableReference
    {
        public string TableCollectionName { get; }
        public TableReference(string tableCollectionName) { TableCollectionName = tableCollectionName; }
        public static implicit operator TableReference(string name) => new TableReference(name);
        public override string ToString() => TableCollectionName;
    }

    /// <summary>
    /// Names an entry of a table by its key.
    /// </summary>
    public struct TableEntryReference
    {
        public string Key { get; }
        public TableEntryReference(string key) { Key = key; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference(key);
        public override string ToString() => Key;
    }

    /// <summary>
    /// One table's strings in one locale.
    /// </summary>
    public class StringTable
    {
        internal readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();

        /// <summary>The entry of that key, or null.</summary>
        public StringTableEntry GetEntry(string key)
            => key != null && entries.TryGetValue(key, out StringTableEntry e) ? e : null;
    }

    /// <summary>
    /// One string of a table.
    /// </summary>
    public class StringTableEntry
    {
        public string LocalizedValue { get; }
        internal StringTableEntry(string value) { LocalizedValue = value; }
        public string GetLocalizedString() => LocalizedValue;
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>
    /// A component showing a localized string on its object; the scripts only import its namespace.
    /// </summary>
    public class LocalizeStringEvent : MonoBehaviour { }
}
