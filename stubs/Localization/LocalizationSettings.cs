// Stand-in for Unity Localization's runtime (UnityEngine.Localization.Settings and the async handle
// of UnityEngine.ResourceManagement.AsyncOperations): the string tables are read from CSV files, one per
// table (`<TableName>.csv`, header `Key,en,fr`, a column per locale code), in TablesFolder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Localization.Tables;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// An operation a coroutine can yield on: it waits while the operation is not done.
    /// </summary>
    public struct AsyncOperationHandle : IEnumerator
    {
        readonly Func<bool> _isDone;
        internal AsyncOperationHandle(Func<bool> isDone) { _isDone = isDone; }
        public bool IsDone => _isDone == null || _isDone();
        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }
    }
}

namespace UnityEngine.Localization.Settings
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    /// <summary>
    /// The project's localization: the locales found in the tables, the selected one, and the strings.
    /// Initialization reads every table file and completes on the frame after it was first asked for.
    /// </summary>
    public static class LocalizationSettings
    {
        static string _folder;
        static List<Locale> _locales;
        static Locale _selected;
        static int _initFrame = -1;
        internal static readonly Dictionary<string, Dictionary<string, StringTable>> tables = new Dictionary<string, Dictionary<string, StringTable>>();

        static LocalizationSettings() { EngineLoop.OnReset += Clear; }

        /// <summary>Where the table files are read from; by default the `Localization` folder next to the program.</summary>
        public static string TablesFolder
        {
            get => _folder ?? Path.Combine(AppContext.BaseDirectory, "Localization");
            set { _folder = value; _locales = null; tables.Clear(); }
        }

        public static event Action<Locale> SelectedLocaleChanged;

        public static AsyncOperationHandle InitializationOperation
        {
            get
            {
                Load();
                if (_initFrame < 0) _initFrame = Time.frameCount;
                return new AsyncOperationHandle(() => Time.frameCount > _initFrame);
            }
        }

        public static LocalesProvider AvailableLocales { get { Load(); return new LocalesProvider(_locales); } }

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>The first locale of the tables unless another was chosen; setting a different one raises SelectedLocaleChanged.</summary>
        public static Locale SelectedLocale
        {
            get { Load(); return _selected; }
            set
            {
                Load();
                if (_selected == value) return;
                _selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        static void Clear()
        {
            _locales = null; _selected = null; _initFrame = -1; tables.Clear();
            SelectedLocaleChanged = null; StringDatabase.warned.Clear();
        }

        /// <summary>Reads every table file of the folder once; the locales are their columns, in order.</summary>
        internal static void Load()
        {
            if (_locales != null) return;
            _locales = new List<Locale>();
            string folder = TablesFolder;
            if (!Directory.Exists(folder))
                Debug.LogWarning("[Localization] no table folder at " + folder);
            else
                foreach (string file in Directory.GetFiles(folder, "*.csv").OrderBy(f => f, StringComparer.Ordinal))
                    LoadTable(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
            _selected = _locales.FirstOrDefault();
        }

        static void LoadTable(string name, string text)
        {
            List<List<string>> rows = ParseCsv(text);
            if (rows.Count == 0) return;
            var byLocale = new Dictionary<string, StringTable>();
            List<string> header = rows[0];
            for (int col = 1; col < header.Count; col++)
            {
                string code = header[col].Trim();
                if (code.Length == 0) continue;
                if (!_locales.Any(l => l.Identifier.Code == code)) _locales.Add(new Locale(code));
                var table = new StringTable();
                foreach (List<string> row in rows.Skip(1))
                    if (row.Count > col && row[0].Length > 0 && row[col].Length > 0)
                        table.entries[row[0]] = new StringTableEntry(row[col]);
                byLocale[code] = table;
            }
            tables[name] = byLocale;
        }

        /// <summary>CSV rows: fields split by commas, "..." quoting with "" for a quote (commas and newlines kept inside).</summary>
        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                    continue;
                }
                if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>(); field.Clear(); any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }

    /// <summary>
    /// The locales the project offers.
    /// </summary>
    public class LocalesProvider
    {
        public List<Locale> Locales { get; }
        internal LocalesProvider(List<Locale> locales) { Locales = locales; }
    }

    /// <summary>
    /// The string tables, read for the selected locale unless another is given.
    /// </summary>
    public class LocalizedStringDatabase
    {
        internal readonly HashSet<string> warned = new HashSet<string>();

        /// <summary>The tables are read at initialization, so this is done at once; a missing table is reported.</summary>
        public AsyncOperationHandle PreloadTables(TableReference table, Locale locale = null)
        {
            if (GetTable(table, locale) == null) Warn("table " + table + " for " + Code(locale) + " not found");
            return new AsyncOperationHandle(null);
        }

        /// <summary>The table for the locale, or null when there is none.</summary>
        public StringTable GetTable(TableReference table, Locale locale = null)
        {
            LocalizationSettings.Load();
            string code = Code(locale);
            if (code == null || table.TableCollectionName == null) return null;
            return LocalizationSettings.tables.TryGetValue(table.TableCollectionName, out var byLocale)
                && byLocale.TryGetValue(code, out StringTable t) ? t : null;
        }

        /// <summary>The entry's text; a missing entry shows its key (and is reported once).</summary>
        public string GetLocalizedString(TableReference table, TableEntryReference entry, Locale locale = null)
        {
            StringTableEntry e = GetTable(table, locale)?.GetEntry(entry.Key);
            if (e != null) return e.GetLocalizedString();
            Warn("no translation for '" + entry.Key + "' in " + table + " (" + Code(locale) + ")");
            return entry.Key;
        }

        static string Code(Locale locale) => (locale ?? LocalizationSettings.SelectedLocale)?.Identifier.Code;

        void Warn(string message)
        {
            if (warned.Add(message)) Debug.LogWarning("[Localization] " + message);
        }
    }
}
