// Stand-in for MelonLoader, the mod loader: the mod base class, the logger, settings read from
// UserData/MelonPreferences.cfg under the working folder, and loading a mod assembly as the
// loader does (its MelonInfo names the class to create) and running its hooks frame by frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Tomlet;
using Tomlet.Models;
using UnityEngine;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
            public void Warning(string text) => Console.WriteLine($"[{_name}] {text}");
            public void Error(string text) => Console.WriteLine($"[{_name}] {text}");
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; internal set; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public class MelonPreferences_Entry<T>
    {
        internal MelonPreferences_Entry(string identifier, T value) { Identifier = identifier; Value = value; }
        public string Identifier { get; }
        public T Value { get; set; }
    }

    public class MelonPreferences_Category
    {
        private readonly Dictionary<string, object> _entries = new();
        internal MelonPreferences_Category(string identifier) { Identifier = identifier; }
        public string Identifier { get; }

        /// <summary>An entry whose value is the settings file's, where it sets one, else the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null,
            string description = null)
        {
            if (_entries.TryGetValue(identifier, out var had)) return (MelonPreferences_Entry<T>)had;
            var value = default_value;
            var file = MelonPreferences.Read();
            if (file != null && file.ContainsKey(Identifier) && file.GetSubTable(Identifier).TryGetValue(identifier, out var v))
            {
                object read = v switch
                {
                    TomlBoolean b => b.Value, TomlDouble d => d.Value, TomlLong l => l.Value, TomlString s => s.Value, _ => default_value,
                };
                value = (T)Convert.ChangeType(read, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            var entry = new MelonPreferences_Entry<T>(identifier, value);
            _entries[identifier] = entry;
            return entry;
        }
    }

    public static class MelonPreferences
    {
        private static readonly Dictionary<string, MelonPreferences_Category> Categories = new();
        public static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");

        internal static TomlDocument Read() => File.Exists(FilePath) ? TomlParser.ParseFile(FilePath) : null;

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
        {
            if (!Categories.TryGetValue(identifier, out var c)) Categories[identifier] = c = new MelonPreferences_Category(identifier);
            return c;
        }

        public static MelonPreferences_Category GetCategory(string identifier) =>
            Categories.TryGetValue(identifier, out var c) ? c : null;
    }

    /// <summary>The loader's part: loads mods and runs the engine's frame around their hooks.</summary>
    public static class MelonHost
    {
        private static readonly List<MelonMod> Mods = new();

        public static MelonMod Load(string path) => Load(Assembly.LoadFrom(path));

        public static MelonMod Load(Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>()
                       ?? throw new InvalidOperationException(assembly.GetName().Name + " has no MelonInfo.");
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            Mods.Add(mod);
            mod.OnInitializeMelon();
            return mod;
        }

        /// <summary>One frame of dt seconds: time moves, delayed destroys fall due, then each mod's
        /// OnUpdate and OnGUI run; the keys and clicks given for the frame are then released.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            Time.Step(dt);
            UnityEngine.Object.DestroyDue();
            foreach (var m in Mods) m.OnUpdate();
            GUI.BeginFrame();
            foreach (var m in Mods) m.OnGUI();
            Input.EndFrame();
        }
    }
}
