/*
 * Stand-in for the game: the log, defs, translation and mod loading. LoadedModManager.LoadMods reads
 * mod folders the way the game does (About/About.xml, Assemblies/*.dll, Defs/*.xml,
 * Languages/English/Keyed/*.xml) and creates each Mod subclass; StaticConstructorOnStartupUtility
 * then runs the [StaticConstructorOnStartup] classes. Mod settings are XML files in
 * GenFilePaths.ConfigFolderPath, written and read through Scribe.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public static class Log
    {
        /// <summary>Every line logged since the start, in order.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static void Message(string text) => Write(text);
        public static void Warning(string text) => Write("Warning: " + text);
        public static void Error(string text) => Write("Error: " + text);
        private static void Write(string line) { Lines.Add(line); Console.WriteLine(line); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    public static class StaticConstructorOnStartupUtility
    {
        public static void CallAll()
        {
            foreach (Type t in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute), false)))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }
    }

    public class Def
    {
        public string defName, label, description;
        public TaggedString LabelCap => label.CapitalizeFirst();
        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();
        public static IEnumerable<T> AllDefs => defs;
        public static void Add(T def) { defs.RemoveAll(d => d.defName == def.defName); defs.Add(def); }
        public static T GetNamedSilentFail(string defName) => defs.FirstOrDefault(d => d.defName == defName);
        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail)
                Log.Error("Failed to find " + typeof(T).Name + " named " + defName);
            return def;
        }
    }

    public struct TaggedString
    {
        private readonly string rawText;
        public TaggedString(string rawText) { this.rawText = rawText; }
        public string RawText => rawText ?? "";
        /// <summary>
        /// Returns the raw text unchanged, while the game's Resolve also processes the tags inside
        /// it, such as colour and name tags.
        /// </summary>
        public string Resolve() => RawText;
        public TaggedString CapitalizeFirst() => RawText.CapitalizeFirst();
        public override string ToString() => RawText;
        public static implicit operator string(TaggedString s) => s.RawText;
        public static implicit operator TaggedString(string s) => new TaggedString(s);
        public static TaggedString operator +(TaggedString a, string b) => new TaggedString(a.RawText + b);
        public static TaggedString operator +(string a, TaggedString b) => new TaggedString(a + b.RawText);
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> Keyed = new Dictionary<string, string>();

        /// <summary>A key that no loaded language file holds comes back as itself.</summary>
        public static TaggedString Translate(this string key) => Keyed.TryGetValue(key, out string text) ? text : key;

        public static TaggedString Translate(this string key, params object[] args) => string.Format(Translate(key), args);
    }

    public static class GenText
    {
        public static string CapitalizeFirst(this string s) => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
        public static bool NullOrEmpty(this string s) => string.IsNullOrEmpty(s);
        public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
        public static string ToStringCached(this int i) => i.ToString();
        public static string ToStringWorkAmount(this float workAmount) => Math.Ceiling(workAmount / 60f).ToString(CultureInfo.InvariantCulture);
    }

    public static class GenTypes
    {
        /// <summary>The host's types and those of every loaded mod assembly.</summary>
        public static IEnumerable<Type> AllTypes =>
            LoadedModManager.RunningMods.SelectMany(m => m.assemblies).Prepend(typeof(Def).Assembly).Distinct().SelectMany(TypesOf);

        private static IEnumerable<Type> TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static Type GetTypeInAnyAssembly(string typeName) => AllTypes.FirstOrDefault(t => t.FullName == typeName);
    }

    public static class ModsConfig
    {
        public static bool IsActive(string packageId) =>
            LoadedModManager.RunningMods.Any(m => string.Equals(m.PackageId, packageId, StringComparison.OrdinalIgnoreCase));
        public static bool IdeologyActive => IsActive("ludeon.rimworld.ideology");
        public static bool BiotechActive => IsActive("ludeon.rimworld.biotech");
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// A folder under the system temp path, while the game keeps its Config folder under its
        /// own save-data folder.
        /// </summary>
        public static string ConfigFolderPath = Path.Combine(Path.GetTempPath(), "RimWorldStandIn", "Config");
    }

    public class ModContentPack
    {
        public readonly string RootDir, PackageId, Name;
        public readonly List<Assembly> assemblies = new List<Assembly>();
        public string FolderName => Path.GetFileName(RootDir.TrimEnd('/', '\\'));

        public ModContentPack(string rootDir)
        {
            RootDir = Path.GetFullPath(rootDir);
            XElement about = XDocument.Load(Path.Combine(RootDir, "About", "About.xml")).Root;
            PackageId = (string)about.Element("packageId");
            Name = (string)about.Element("name");
        }

        internal IEnumerable<string> Files(string folder, string pattern)
        {
            string dir = Path.Combine(RootDir, folder);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        internal void LoadAssemblies()
        {
            foreach (string file in Files("Assemblies", "*.dll"))
            {
                string name = AssemblyName.GetAssemblyName(file).Name;
                // An assembly already in the process (the host, Harmony) is reused, not loaded twice.
                assemblies.Add(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(file));
            }
        }

        internal void LoadDefs()
        {
            foreach (XElement node in Files("Defs", "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
            {
                // Each child element sets the def's public field of that name from its text; the
                // game's loader also applies patches, Name and ParentName inheritance and
                // cross-references resolved after all defs load, none of which happen here.
                Type type = GenTypes.AllTypes.FirstOrDefault(t => t.Name == node.Name.LocalName && typeof(Def).IsAssignableFrom(t));
                if (type == null) { Log.Error("Unknown def type " + node.Name.LocalName); continue; }
                object def = Activator.CreateInstance(type);
                foreach (XElement field in node.Elements())
                {
                    FieldInfo fi = type.GetField(field.Name.LocalName);
                    if (fi == null) Log.Error("No field " + field.Name.LocalName + " in " + type.Name);
                    else fi.SetValue(def, ScribeExtractor.FromString(field.Value, fi.FieldType));
                }
                typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new[] { def });
            }
        }

        internal void LoadKeyed()
        {
            // Only the English Keyed files are read, while the game reads those of the active
            // language and falls back to English.
            foreach (XElement entry in Files(Path.Combine("Languages", "English", "Keyed"), "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
                Translator.Keyed[entry.Name.LocalName] = entry.Value.Replace("\\n", "\n");
        }
    }

    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new List<ModContentPack>();
        public static readonly List<Mod> ModHandles = new List<Mod>();

        static LoadedModManager()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == new AssemblyName(e.Name).Name);
        }

        /// <summary>Loads the given mod folders in order, as the game loads its active mods.</summary>
        public static void LoadMods(params string[] folders)
        {
            // The game's own defs (the DefOf classes of the stand-in) come first.
            foreach (Type t in typeof(Def).Assembly.GetTypes().Where(t => t.Name.EndsWith("DefOf")))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            List<ModContentPack> packs = folders.Select(f => new ModContentPack(f)).ToList();
            RunningMods.AddRange(packs);
            foreach (ModContentPack pack in packs)
                pack.LoadAssemblies();
            foreach (ModContentPack pack in packs)
                foreach (Type t in pack.assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(Mod))))
                    ModHandles.Add((Mod)Activator.CreateInstance(t, pack));
            foreach (ModContentPack pack in packs)
            {
                pack.LoadDefs();
                pack.LoadKeyed();
            }
        }

        private static string SettingsPath(string modIdentifier, string modHandleName) =>
            Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + modIdentifier + "_" + modHandleName + ".xml");

        public static T ReadModSettings<T>(string modIdentifier, string modHandleName) where T : ModSettings, new()
        {
            string path = SettingsPath(modIdentifier, modHandleName);
            T settings = null;
            if (File.Exists(path))
            {
                // A file that fails to load throws here, while the game catches the exception,
                // logs a warning and uses new settings.
                Scribe.InitLoading(path);
                Scribe_Deep.Look(ref settings, "ModSettings");
                Scribe.FinalizeLoading();
            }
            return settings ?? new T();
        }

        public static void WriteModSettings(string modIdentifier, string modHandleName, ModSettings settings)
        {
            Scribe.InitSaving(SettingsPath(modIdentifier, modHandleName), "SettingsBlock");
            Scribe_Deep.Look(ref settings, "ModSettings");
            Scribe.FinalizeSaving();
        }
    }

    public abstract class Mod
    {
        private ModSettings modSettings;
        public ModContentPack Content { get; }

        public Mod(ModContentPack content) { Content = content; }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(Content.FolderName, GetType().Name);
                modSettings.Mod = this;
            }
            // Asking for a different T than the first call did throws an InvalidCastException
            // here, while the game logs an error and returns null.
            return (T)modSettings;
        }

        public virtual void WriteSettings() => modSettings?.Write();
        public virtual string SettingsCategory() => "";
        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod { get; internal set; }
        public virtual void ExposeData() { }
        public void Write() => LoadedModManager.WriteModSettings(Mod.Content.FolderName, Mod.GetType().Name, this);
    }
}
