/*
 * A window for editing the ten named values and their notes, opened from the order settings
 * button. It sizes itself from fixed row and header constants. Text buffers for the numbers are
 * filled once when the window opens. Each frame it writes edits straight into the game component's
 * values and notes arrays, and draws nothing when no component instance exists.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace BillVariables
{
    public class Dialog_ModSettings_BillVariables : Window
    {
        private const float TitleH = 38f;
        private const float NoticeH = 40f; // room for 2-line /i label at Small font
        private const float HeaderH = 28f;
        private const float RowH = 32f;
        private const float RowGap = 4f;
        private const float PadBot = 16f;

        // 10 rows
        public override Vector2 InitialSize
        {
            get
            {
                // Ten rows of 32+4 = 360 pixels. The total adds title 38, notice 40, header 28,
                // the close button height and 16 padding twice; the width is fixed at 580.
                float rows = BillVariablesSettings.VarCount * (RowH + RowGap);
                float total = TitleH + NoticeH + HeaderH + rows + Window.CloseButSize.y + PadBot + PadBot;
                return new Vector2(580f, total);
            }
        }

        /// <summary>
        /// Text buffers for the ten numeric fields, filled from the current values when the window
        /// opens, or "0" when no component exists.
        /// </summary>
        private string[] _bufs = new string[BillVariablesSettings.VarCount];

        public Dialog_ModSettings_BillVariables() : base()
        {
            doCloseX = true;
            doCloseButton = true;
            forcePause = false;
            absorbInputAroundWindow = false;
            closeOnClickedOutside = true;

            var comp = BillVariablesGameComp.Instance;
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
                _bufs[i] = (comp?.values[i] ?? 0).ToString();
        }

        public override void DoWindowContents(Rect inRect)
        {
            float y = 0f;

            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(0f, y, inRect.width, TitleH), "BillVar_SettingsTitle".Translate());
            Text.Font = GameFont.Small;
            y += TitleH;

            // Notice about how the values are saved.
            GUI.color = new Color(1f, 1f, 0.5f, 0.9f);
            // The notice height is measured from its text here, while the NoticeH constant only
            // feeds the window size.
            float noticeH = Text.CalcHeight("BillVar_SavedPerGame".Translate(), inRect.width);
            Widgets.Label(new Rect(0f, y, inRect.width, noticeH), "BillVar_SavedPerGame".Translate());
            GUI.color = Color.white;
            y += noticeH + 4f;

            // The row area ends above the close button and its bottom padding.
            var area = new Rect(0f, y, inRect.width, inRect.height - y - Window.CloseButSize.y - PadBot);
            var comp = BillVariablesGameComp.Instance;
            if (comp != null) DrawRows(area, _bufs, comp);
        }

        private void DrawRows(Rect area, string[] bufs, BillVariablesGameComp comp)
        {
            float colIdx = 60f;
            float colVal = 90f;
            float colNote = area.width - colIdx - colVal - 12f;
            float y = area.y;

            // Header
            GUI.color = Color.gray;
            Widgets.Label(new Rect(area.x, y, colIdx, 22f), "Variable");
            Widgets.Label(new Rect(area.x + colIdx, y, colVal, 22f), "BillVar_VarValue".Translate());
            Widgets.Label(new Rect(area.x + colIdx + colVal + 8f, y, colNote, 22f), "BillVar_VarNote".Translate());
            GUI.color = Color.white;
            // The header's 22 pixels plus the 6 after the rule add up to HeaderH (28).
            y += 22f;
            Widgets.DrawLineHorizontal(area.x, y, area.width);
            y += 6f;

            // Rows
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
            {
                // Row i starts 36 pixels below the previous one. For example, row 3 is at y + 108.
                float ry = y + i * (RowH + RowGap);

                Text.Anchor = TextAnchor.MiddleLeft;
                Widgets.Label(new Rect(area.x, ry, colIdx, RowH), $"<b>{BillVariablesSettings.VarNames[i]}</b>");
                // Numbers are clamped to 0–99999 and written straight into the component's values
                // array.
                Widgets.TextFieldNumeric(new Rect(area.x + colIdx, ry + 3f, colVal - 8f, 26f), ref comp.values[i], ref bufs[i], 0, 99999);
                // A null note is shown as empty and is replaced by the field's string once the row
                // is drawn.
                comp.notes[i] = Widgets.TextField(new Rect(area.x + colIdx + colVal + 8f, ry + 3f, colNote, 26f), comp.notes[i] ?? "");
            }
            // The anchor was set to middle-left for the name labels and is restored so that later
            // drawing is not shifted.
            Text.Anchor = TextAnchor.UpperLeft;
        }

        public override void PostClose()
        {
            base.PostClose();
        }
    }
}
