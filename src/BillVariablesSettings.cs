/*
 * Keeps a global fallback set of the ten variable values and notes in mod settings, and supplies
 * the editing rows for both that set and the per-save GameComp set. GetValue is the lookup every
 * bill uses: it goes to the save's component when one exists and otherwise reads these settings.
 * BillVariablesMod loads the settings once in its constructor, repairs their arrays, and seeds one
 * text buffer per variable from the loaded values.
 */
using UnityEngine;
using Verse;

namespace BillVariables
{
    public class BillVariablesSettings : ModSettings
    {
        /// <summary>
        /// VarCount, VarNames and the PlanVariable values must agree: variable i is displayed as
        /// VarNames[i] and stored at index i in both value stores.
        /// </summary>
        public const int VarCount = 10;
        public static readonly string[] VarNames = { "AA", "BB", "CC", "DD", "EE", "FF", "GG", "HH", "II", "JJ" };

        public int[]    values = new int[VarCount];
        /// <summary>
        /// Ten empty strings so that notes start non-null and match VarCount; changing VarCount
        /// means changing this list too.
        /// </summary>
        public string[] notes  = new string[] { "", "", "", "", "", "", "", "", "", "" };

        public int GetValue(PlanVariable v)
        {
            // 優先讀 GameComponent（存檔內記錄）
            if (BillVariablesGameComp.Instance != null)
                return BillVariablesGameComp.Instance.GetValue(v);
            // fallback 用 ModSettings（選單用，或尚未進遊戲）
            int idx = (int)v;
            return (idx >= 0 && idx < VarCount) ? values[idx] : 0;
        }

        public override void ExposeData()
        {
            for (int i = 0; i < VarCount; i++)
            {
                // Keys take the form "value_AA", which differs from the component's "gameVar_AA".
                Scribe_Values.Look(ref values[i], "value_" + VarNames[i], 0);
                Scribe_Values.Look(ref notes[i],  "note_" + VarNames[i],  "");
            }
        }
    }

    public class BillVariablesMod : Mod
    {
        public static BillVariablesSettings Settings { get; private set; }
        /// <summary>
        /// One edit buffer per variable, holding the typed text of each numeric field between
        /// frames.
        /// </summary>
        private string[] _bufs = new string[BillVariablesSettings.VarCount];

        public BillVariablesMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<BillVariablesSettings>();
            // GetSettings has already run ExposeData, so the repair happens after loading and
            // before the buffers read the values.
            EnsureArrays();
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
                _bufs[i] = Settings.values[i].ToString();
        }

        private void EnsureArrays()
        {
            if (Settings.notes  == null || Settings.notes.Length  != BillVariablesSettings.VarCount)
                Settings.notes  = new string[BillVariablesSettings.VarCount];
            if (Settings.values == null || Settings.values.Length != BillVariablesSettings.VarCount)
                Settings.values = new int[BillVariablesSettings.VarCount];
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
                if (Settings.notes[i] == null) Settings.notes[i] = "";
        }

        /// <summary>
        /// The standard settings window lists the mod under this category and draws the fallback
        /// rows below, with the buffers seeded in the constructor.
        /// </summary>
        public override string SettingsCategory() => "BillVar_SettingsTitle".Translate();

        public override void DoSettingsWindowContents(Rect inRect) => DrawSettingsRows(inRect, _bufs);

        // 模組選單：讀寫 ModSettings
        public static void DrawSettingsRows(Rect inRect, string[] bufs)
        {
            // The columns are 60 px for the name, 90 px for the value and the rest for the note,
            // minus 12 px of gaps; with a 500 px rect the note column is 338 px wide and starts
            // 158 px in.
            float labelW = 60f, valW = 90f, noteW = inRect.width - labelW - valW - 12f;
            float y = inRect.y;
            string desc = "BillVar_SettingsDesc".Translate();
            float descH = Text.CalcHeight(desc, inRect.width);
            Widgets.Label(new Rect(inRect.x, y, inRect.width, descH), desc);
            y += descH + 8f;

            // GUI.color stays in effect for later widgets, which is why it is set back to white
            // right after the gray header.
            GUI.color = Color.gray;
            Widgets.Label(new Rect(inRect.x,        y, labelW, 22f), "Variable");
            Widgets.Label(new Rect(inRect.x + labelW, y, valW,  22f), "BillVar_VarValue".Translate());
            Widgets.Label(new Rect(inRect.x + labelW + valW + 8f, y, noteW, 22f), "BillVar_VarNote".Translate());
            GUI.color = Color.white;
            y += 22f;
            Widgets.DrawLineHorizontal(inRect.x, y, inRect.width);
            y += 6f;

            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
            {
                float rowY = y + i * 34f;
                Text.Anchor = TextAnchor.MiddleLeft;
                Widgets.Label(new Rect(inRect.x, rowY, labelW, 30f), "<b>" + BillVariablesSettings.VarNames[i] + "</b>");

                // The field clamps input to 0..99999, so variables set here are never negative;
                // bufs[i] keeps the partly typed text, so the caller must pass the same array
                // every frame.
                Widgets.TextFieldNumeric(new Rect(inRect.x + labelW, rowY + 3f, valW - 8f, 24f), ref Settings.values[i], ref bufs[i], 0f, 99999f);

                Settings.notes[i] = Widgets.TextField(new Rect(inRect.x + labelW + valW + 8f, rowY + 3f, noteW, 24f), Settings.notes[i] ?? "");
            }
            // Text.Anchor is shared drawing state and is reset so that later labels are not drawn
            // middle-left.
            Text.Anchor = TextAnchor.UpperLeft;
        }

        // 遊戲內：讀寫 GameComp
        public static void DrawGameCompRows(Rect inRect, string[] bufs, BillVariablesGameComp comp)
        {
            // Uses the same layout as DrawSettingsRows, but values and notes go straight into the
            // given component and so land in the current save; comp must be non-null and bufs must
            // have VarCount entries.
            float labelW = 60f, valW = 90f, noteW = inRect.width - labelW - valW - 12f;
            float y = inRect.y;
            string desc = "BillVar_SettingsDesc".Translate();
            float descH = Text.CalcHeight(desc, inRect.width);
            Widgets.Label(new Rect(inRect.x, y, inRect.width, descH), desc);
            y += descH + 8f;

            GUI.color = Color.gray;
            Widgets.Label(new Rect(inRect.x,        y, labelW, 22f), "Variable");
            Widgets.Label(new Rect(inRect.x + labelW, y, valW,  22f), "BillVar_VarValue".Translate());
            Widgets.Label(new Rect(inRect.x + labelW + valW + 8f, y, noteW, 22f), "BillVar_VarNote".Translate());
            GUI.color = Color.white;
            y += 22f;
            Widgets.DrawLineHorizontal(inRect.x, y, inRect.width);
            y += 6f;

            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
            {
                float rowY = y + i * 34f;
                Text.Anchor = TextAnchor.MiddleLeft;
                Widgets.Label(new Rect(inRect.x, rowY, labelW, 30f), "<b>" + BillVariablesSettings.VarNames[i] + "</b>");

                Widgets.TextFieldNumeric(new Rect(inRect.x + labelW, rowY + 3f, valW - 8f, 24f), ref comp.values[i], ref bufs[i], 0f, 99999f);

                comp.notes[i] = Widgets.TextField(new Rect(inRect.x + labelW + valW + 8f, rowY + 3f, noteW, 24f), comp.notes[i] ?? "");
            }
            Text.Anchor = TextAnchor.UpperLeft;
        }
    }
}
