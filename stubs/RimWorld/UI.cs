/*
 * Stand-in for the game: its UI with no renderer. Every widget records what it shows in
 * StandIn.Screen.Drawn ("label X", "button X", "field NAME = TEXT", "checkbox X = True", "message X",
 * "window TYPE"), and each button's rect in StandIn.Screen.Placed; it answers the clicks and typed
 * text that a caller queued by label with Screen.Click and Screen.Type. Screen.Frame draws each
 * open window once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RimWorld;
using StandIn;
using UnityEngine;
using Verse;

namespace StandIn
{
    public static class Screen
    {
        public static readonly List<string> Drawn = new List<string>();
        /// <summary>Where each button label was drawn last.</summary>
        public static readonly Dictionary<string, Rect> Placed = new Dictionary<string, Rect>();
        private static readonly List<string> clicks = new List<string>();
        private static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        private static string lastLabel = "";
        private static int fieldsSinceLabel;

        /// <summary>The next button, checkbox or menu option drawn with this label is clicked.</summary>
        public static void Click(string label) => clicks.Add(label);

        /// <summary>
        /// Types text into the next field named so: a field is named by the label drawn before it,
        /// and the second, third... field after one label by "LABEL#2", "LABEL#3".
        /// </summary>
        public static void Type(string fieldName, string text) => typed[fieldName] = text;

        /// <summary>Draws every open window once, topmost last, with its close button.</summary>
        public static void Frame()
        {
            Drawn.Clear();
            foreach (Window w in Find.WindowStack.Windows.ToList())
            {
                if (!Find.WindowStack.Windows.Contains(w)) continue;
                Record("window " + w.GetType().Name);
                Vector2 size = w.InitialSize;
                w.DoWindowContents(new Rect(0f, 0f, size.x, size.y));
                if (w.doCloseButton && Find.WindowStack.Windows.Contains(w) && Widgets.ButtonText(new Rect(), "CloseButton".Translate()))
                    w.Close();
            }
        }

        internal static void Record(string line) => Drawn.Add(line);

        internal static void Label(string text)
        {
            Record("label " + text);
            lastLabel = text;
            fieldsSinceLabel = 0;
        }

        internal static bool Button(string label, Rect rect = default)
        {
            Record("button " + label);
            Placed[label] = rect;
            return clicks.Remove(label);
        }

        internal static string Field(string content)
        {
            fieldsSinceLabel++;
            string name = fieldsSinceLabel == 1 ? lastLabel : lastLabel + "#" + fieldsSinceLabel;
            if (typed.TryGetValue(name, out string text))
            {
                typed.Remove(name);
                content = text;
            }
            Record("field " + name + " = " + content);
            return content;
        }
    }
}

namespace Verse
{
    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        /// <summary>
        /// Font is stored but nothing here reads it, so CalcHeight gives the same height for every
        /// font. In the game, text height follows the font.
        /// </summary>
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;

        /// <summary>22 px a line, at 7 px a character.</summary>
        public static float CalcHeight(string text, float width) =>
            22f * (text ?? "").Split('\n').Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * 7f / Math.Max(width, 1f))));
    }

    public static class TexButton
    {
        public static readonly Texture2D Plus = new Texture2D("Plus"), Minus = new Texture2D("Minus"),
            Rename = new Texture2D("Rename"), OpenInspector = new Texture2D("OpenInspector");
    }

    public static class GenUI
    {
        /// <summary>With no key held, one step; the stand-in has no keyboard.</summary>
        public static int CurrentAdjustmentMultiplier() => 1;
    }

    public class SoundDef : Def { }

    public abstract class Window
    {
        public static readonly Vector2 CloseButSize = new Vector2(120f, 40f);
        public bool doCloseX, doCloseButton, forcePause, absorbInputAroundWindow, closeOnClickedOutside;
        public virtual Vector2 InitialSize => new Vector2(500f, 500f);
        public abstract void DoWindowContents(Rect inRect);
        public virtual void PreClose() { }
        public virtual void PostClose() { }
        public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this, doCloseSound);
    }

    public class WindowStack
    {
        private readonly List<Window> windows = new List<Window>();
        public IList<Window> Windows => windows.AsReadOnly();
        /// <summary>
        /// Add only appends the window and calls no PreOpen or PostOpen hook, which the game's
        /// stack calls on each window it opens.
        /// </summary>
        public void Add(Window window) => windows.Add(window);
        public T WindowOfType<T>() where T : Window => windows.OfType<T>().FirstOrDefault();

        /// <summary>
        /// doCloseSound is ignored because the stub has no audio. The game plays the window's close
        /// sound when it is true.
        /// </summary>
        public bool TryRemove(Window window, bool doCloseSound = true)
        {
            if (!windows.Contains(window)) return false;
            window.PreClose();
            windows.Remove(window);
            window.PostClose();
            return true;
        }
    }

    public static class Find
    {
        public static readonly WindowStack WindowStack = new WindowStack();
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;
        public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
    }

    /// <summary>Draws its options as buttons; a clicked one runs and closes the menu.</summary>
    public class FloatMenu : Window
    {
        public readonly List<FloatMenuOption> options;
        public FloatMenu(List<FloatMenuOption> options) { this.options = options; }

        public override void DoWindowContents(Rect inRect)
        {
            foreach (FloatMenuOption option in options)
                if (Widgets.ButtonText(inRect, option.Label))
                {
                    Close();
                    option.action?.Invoke();
                    return;
                }
        }
    }

    public static class Messages
    {
        /// <summary>
        /// Only the text is kept; def and historical are ignored. The game shows the message on
        /// screen and, when historical, keeps it in the message history.
        /// </summary>
        public static void Message(string text, MessageTypeDef def, bool historical = true) => Screen.Record("message " + text);
    }

    public static class Widgets
    {
        public struct DropdownMenuElement<Payload>
        {
            public FloatMenuOption option;
            public Payload payload;
        }

        public static void Label(Rect rect, string label) => Screen.Label(label);
        public static void DrawLineHorizontal(float x, float y, float length) { }
        public static bool ButtonText(Rect rect, string label) => Screen.Button(label, rect);
        public static bool ButtonImage(Rect butRect, Texture2D tex, bool doMouseoverSound = true) => Screen.Button(tex.name, butRect);
        /// <summary>
        /// It only answers a queued click. The game draws an info icon and opens the thing's info
        /// card when it is clicked.
        /// </summary>
        public static bool InfoCardButton(float x, float y, ThingDef thingDef, ThingDef stuffDef) => Screen.Button("InfoCard " + thingDef.defName);
        public static string TextField(Rect rect, string text) => Screen.Field(text);
        /// <summary>
        /// The scroll view does nothing here, so contents keep their own coordinates and nothing is
        /// clipped. The game offsets and clips them by scrollPosition.
        /// </summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) { }
        public static void EndScrollView() { }

        /// <summary>A typed number sets the value clamped to min..max; other text stays in the buffer only.</summary>
        public static void TextFieldNumeric<T>(Rect rect, ref T val, ref string buffer, float min = 0f, float max = 1E+09f) where T : struct
        {
            buffer = buffer ?? Convert.ToString(val, CultureInfo.InvariantCulture);
            string text = Screen.Field(buffer);
            if (text == buffer) return;
            buffer = text;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                val = (T)Convert.ChangeType(Mathf.Clamp(f, min, max), typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// multiplier is ignored and only the text field is drawn. The game also draws minus and
        /// plus buttons that step the value by multiplier.
        /// </summary>
        public static void IntEntry(Rect rect, ref int value, ref string editBuffer, int multiplier = 1) =>
            TextFieldNumeric(rect, ref value, ref editBuffer, -1E+09f);

        public static void CheckboxLabeled(Rect rect, string label, ref bool checkOn)
        {
            if (Screen.Button(label)) checkOn = !checkOn;
            Screen.Record("checkbox " + label + " = " + checkOn);
        }

        /// <summary>
        /// These range widgets only record a line and never change range. In the game they are
        /// sliders that the player drags to change it.
        /// </summary>
        public static void FloatRange(Rect rect, int id, ref FloatRange range, float min = 0f, float max = 1f, string labelKey = null, ToStringStyle valueStyle = ToStringStyle.FloatTwo) =>
            Screen.Record("range " + labelKey + " = " + range);

        public static void QualityRange(Rect rect, int id, ref QualityRange range) => Screen.Record("range Quality = " + range);

        public static void IntRange(Rect rect, int id, ref IntRange range, int min = 0, int max = 100) => Screen.Record("range = " + range);

        public static void Dropdown<Target, Payload>(Rect rect, Target target, Func<Target, Payload> getPayload,
            Func<Target, IEnumerable<DropdownMenuElement<Payload>>> menuGenerator, string buttonLabel = null)
        {
            if (ButtonText(rect, buttonLabel))
                Find.WindowStack.Add(new FloatMenu(menuGenerator(target).Select(e => e.option).ToList()));
        }
    }

    public class Listing_Standard
    {
        public float verticalSpacing = 2f;
        private Rect rect;
        private float curY;

        public void Begin(Rect rect) { this.rect = rect; curY = 0f; }
        public void End() { }
        public void Gap(float gapHeight = 12f) => curY += gapHeight;

        public Rect GetRect(float height)
        {
            var r = new Rect(rect.x, rect.y + curY, rect.width, height);
            curY += height;
            return r;
        }

        public void Label(string label)
        {
            Widgets.Label(GetRect(Text.CalcHeight(label, rect.width)), label);
            Gap(verticalSpacing);
        }

        public bool ButtonText(string label)
        {
            bool clicked = Widgets.ButtonText(GetRect(30f), label);
            Gap(verticalSpacing);
            return clicked;
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            Widgets.CheckboxLabeled(GetRect(24f), label, ref checkOn);
            Gap(verticalSpacing);
        }

        public void IntEntry(ref int val, ref string editBuffer, int multiplier = 1, int min = 0)
        {
            Widgets.IntEntry(GetRect(24f), ref val, ref editBuffer, multiplier);
            if (val < min)
            {
                val = min;
                editBuffer = val.ToString();
            }
            Gap(verticalSpacing);
        }

        public void IntRange(ref IntRange range, int min, int max) => Widgets.IntRange(GetRect(28f), 0, ref range, min, max);

        public Listing_Standard BeginSection(float height)
        {
            var section = new Listing_Standard();
            section.Begin(GetRect(height + 8f));
            return section;
        }

        public void EndSection(Listing_Standard listing) => listing.End();
    }

    public enum UIDirection { RightThenUp, LeftThenUp }

    /// <summary>Lays its buttons side by side from (x, y), 4 px apart, rightward or leftward.</summary>
    public class WidgetRow
    {
        private float curX;
        private readonly float curY;
        private readonly UIDirection growDirection;

        public WidgetRow(float x, float y, UIDirection growDirection = UIDirection.RightThenUp)
        {
            curX = x;
            curY = y;
            this.growDirection = growDirection;
        }

        public bool ButtonText(string label, string tooltip = null) => Widgets.ButtonText(Next(label.Length * 7f + 16f), label);
        public bool ButtonIcon(Texture2D tex, string tooltip = null) => Widgets.ButtonImage(Next(24f), tex);

        private Rect Next(float width)
        {
            if (growDirection == UIDirection.LeftThenUp) curX -= width;
            var rect = new Rect(curX, curY, width, 24f);
            curX = growDirection == UIDirection.LeftThenUp ? curX - 4f : curX + width + 4f;
            return rect;
        }
    }

    /// <summary>The game's settings window of one mod; closing it writes the mod's settings.</summary>
    public class Dialog_ModSettings : Window
    {
        private readonly Mod mod;

        public Dialog_ModSettings(Mod mod)
        {
            this.mod = mod;
            doCloseButton = true;
        }

        public override Vector2 InitialSize => new Vector2(900f, 700f);

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(new Rect(0f, 0f, inRect.width, 35f), mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(0f, 40f, inRect.width, inRect.height - 40f - CloseButSize.y));
        }

        public override void PreClose() => mod.WriteSettings();
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        /// <summary>The stand-in has no audio.</summary>
        public static void PlayOneShotOnCamera(this SoundDef soundDef, Map onlyThisMap = null) { }
    }
}
