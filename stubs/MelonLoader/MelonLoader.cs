// Stand-in for MelonLoader's API: the mod's lifecycle, its logger and its preferences
// (UserData/MelonPreferences.cfg under the current folder, kept as TOML through Tomlet).
using System;
using System.Collections.Generic;
using System.IO;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnLateInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnApplicationQuit() { }
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Writes only to the console, stamped with the time. MelonLoader also tags each line with
        /// the mod's name and writes it to its log file.
        /// </summary>
        public static void Msg(string txt) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {txt}");
        public static void Warning(string txt) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] [WARNING] {txt}");
    }

    public static class MelonPreferences
    {
        internal static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");

        internal static TomlDocument ReadFile() =>
            File.Exists(FilePath) ? TomlParser.ParseFile(FilePath) : TomlDocument.CreateEmpty();

        /// <summary>
        /// display_name is ignored here. MelonLoader keeps it as the category's display name.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string identifier, string display_name) =>
            new MelonPreferences_Category(identifier);
    }

    public class MelonPreferences_Category
    {
        private readonly string _identifier;
        private readonly TomlTable _stored;
        private readonly List<(string Identifier, Func<TomlValue> Serialize, string DisplayName)> _entries = new();

        internal MelonPreferences_Category(string identifier)
        {
            _identifier = identifier;
            var document = MelonPreferences.ReadFile();
            _stored = document.ContainsKey(identifier) ? document.GetSubTable(identifier) : new TomlTable();
        }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name)
        {
            // A value already in the file wins over the default.
            var entry = new MelonPreferences_Entry<T>
            {
                Value = _stored.TryGetValue(identifier, out var stored) ? TomletMain.To<T>(stored) : default_value
            };
            _entries.Add((identifier, () => TomletMain.ValueFrom(entry.Value), display_name));
            return entry;
        }

        public void SaveToFile(bool printmsg = true)
        {
            var document = MelonPreferences.ReadFile();
            var table = new TomlTable();
            foreach (var (identifier, serialize, displayName) in _entries)
            {
                var value = serialize();
                value.Comments.PrecedingComment = displayName;
                table.PutValue(identifier, value);
            }
            document.PutValue(_identifier, table);
            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
            File.WriteAllText(MelonPreferences.FilePath, document.SerializedValue);
            if (printmsg) MelonLogger.Msg("Saved preferences to " + MelonPreferences.FilePath);
        }
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }
    }
}
