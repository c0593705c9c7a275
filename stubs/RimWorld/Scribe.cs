/*
 * Stand-in for the game: saving and loading through Scribe, as real XML files. Values, def
 * references, deep-saved objects (with a Class attribute) and lists of them are written as nested
 * elements, and read back from the same shape; a missing element gives the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    /// <summary>
    /// Only these three modes exist here, while the game also runs ResolvingCrossRefs and
    /// PostLoadInit passes. So every object is read in one LoadingVars pass, and ExposeData never
    /// sees the later modes.
    /// </summary>
    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public enum LookMode { Deep }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        internal static XElement curNode;
        private static string filePath;

        public static void InitSaving(string path, string documentElementName)
        {
            filePath = path;
            curNode = new XElement(documentElementName);
            mode = LoadSaveMode.Saving;
        }

        public static void FinalizeSaving()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            curNode.Save(filePath);
            curNode = null;
            mode = LoadSaveMode.Inactive;
        }

        public static void InitLoading(string path)
        {
            curNode = XDocument.Load(path).Root;
            mode = LoadSaveMode.LoadingVars;
        }

        public static void FinalizeLoading()
        {
            curNode = null;
            mode = LoadSaveMode.Inactive;
        }

        /// <summary>Saving makes the child node; loading enters it, or answers false when it is absent.</summary>
        public static bool EnterNode(string nodeName)
        {
            XElement child = curNode.Element(nodeName);
            if (mode == LoadSaveMode.Saving)
                curNode.Add(child = new XElement(nodeName));
            if (child == null) return false;
            curNode = child;
            return true;
        }

        public static void ExitNode() => curNode = curNode.Parent;

        internal static bool IsNull(XElement node) => (string)node.Attribute("IsNull") == "True";
    }

    public static class ScribeExtractor
    {
        /// <summary>Enums by name, numbers in the invariant culture, and types that have a static FromString.</summary>
        public static object FromString(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            MethodInfo fromString = type.GetMethod("FromString", BindingFlags.Public | BindingFlags.Static);
            if (fromString != null) return fromString.Invoke(null, new object[] { text });
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        internal static string ToText(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (!forceSave && Equals(value, defaultValue)) return;
                Scribe.curNode.Add(value == null
                    ? new XElement(label, new XAttribute("IsNull", "True"))
                    : new XElement(label, ScribeExtractor.ToText(value)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curNode.Element(label);
                if (node == null) value = defaultValue;
                else if (Scribe.IsNull(node)) value = default;
                else value = (T)ScribeExtractor.FromString(node.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            string defName = value?.defName;
            Scribe_Values.Look(ref defName, label);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                value = defName == null ? null : DefDatabase<T>.GetNamed(defName);
        }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label, params object[] ctorArgs) where T : IExposable
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.EnterNode(label);
                Write(target);
                Scribe.ExitNode();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curNode.Element(label);
                target = node == null ? default : Read<T>(node, ctorArgs);
            }
        }

        internal static void Write(IExposable target)
        {
            if (target == null) { Scribe.curNode.SetAttributeValue("IsNull", "True"); return; }
            // The Class attribute is written on every object here, with the full type name. The
            // game writes it only when the runtime type differs from the declared type.
            Scribe.curNode.SetAttributeValue("Class", target.GetType().FullName);
            target.ExposeData();
        }

        internal static T Read<T>(XElement node, object[] ctorArgs) where T : IExposable
        {
            if (Scribe.IsNull(node)) return default;
            string className = (string)node.Attribute("Class");
            Type type = className == null ? typeof(T) : GenTypes.GetTypeInAnyAssembly(className);
            var obj = (T)Activator.CreateInstance(type, ctorArgs);
            XElement parent = Scribe.curNode;
            Scribe.curNode = node;
            obj.ExposeData();
            Scribe.curNode = parent;
            return obj;
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// lookMode is ignored and every item is deep-saved, where the game saves items by the mode
        /// asked. A null list throws on the foreach while saving, where the game marks the node
        /// IsNull.
        /// </summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode, params object[] ctorArgs) where T : IExposable
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.EnterNode(label);
                foreach (T item in list)
                {
                    Scribe.EnterNode("li");
                    Scribe_Deep.Write(item);
                    Scribe.ExitNode();
                }
                Scribe.ExitNode();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curNode.Element(label);
                if (node == null) { list = null; return; }
                list = new List<T>();
                foreach (XElement li in node.Elements("li"))
                    list.Add(Scribe_Deep.Read<T>(li, ctorArgs));
            }
        }
    }
}
