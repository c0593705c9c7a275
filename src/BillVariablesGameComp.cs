/*
 * Keeps the per-save copy of the ten variable values and notes, in two arrays indexed by the
 * PlanVariable value. The most recently constructed or initialized component is published through
 * a static Instance, which BillVariablesSettings.GetValue reads before its own settings. The
 * constructor, save/load and FinalizeInit each re-check both arrays for null or a wrong length and
 * force every note to a non-null string.
 */
using Verse;

namespace BillVariables
{
    // GameComponent：存檔內記錄變數值與備註
    public class BillVariablesGameComp : GameComponent
    {
        // 靜態存取屬性
        private static BillVariablesGameComp _instance;
        public static BillVariablesGameComp Instance => _instance;

        /// <summary>
        /// Index i holds the value shown as BillVariablesSettings.VarNames[i]; DrawGameCompRows in
        /// BillVariablesMod edits these arrays in place by reference.
        /// </summary>
        public int[] values = new int[BillVariablesSettings.VarCount];
        public string[] notes = new string[BillVariablesSettings.VarCount];

        public BillVariablesGameComp(Game game)
        {
            _instance = this;
            values = new int[BillVariablesSettings.VarCount];
            notes = new string[BillVariablesSettings.VarCount];
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
                notes[i] = "";
        }

        public int GetValue(PlanVariable v)
        {
            int idx = (int)v;
            // An out-of-range index, for example an enum value cast from 12, reads as 0 instead of
            // throwing.
            return idx >= 0 && idx < BillVariablesSettings.VarCount ? values[idx] : 0;
        }

        public override void ExposeData()
        {
            // Both arrays need exactly VarCount slots before the loop below passes their elements
            // by ref.
            if (notes == null || notes.Length != BillVariablesSettings.VarCount)
                notes = new string[BillVariablesSettings.VarCount];
            if (values == null || values.Length != BillVariablesSettings.VarCount)
                values = new int[BillVariablesSettings.VarCount];

            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
            {
                // Keys are built from the variable name, for example "gameVar_AA"; a save that
                // lacks a key loads 0 and an empty note.
                Scribe_Values.Look(ref values[i], "gameVar_" + BillVariablesSettings.VarNames[i], 0);
                Scribe_Values.Look(ref notes[i], "gameNote_" + BillVariablesSettings.VarNames[i], "");
                if (notes[i] == null) notes[i] = "";
            }
        }

        public override void FinalizeInit()
        {
            _instance = this;
            if (notes == null || notes.Length != BillVariablesSettings.VarCount)
                notes = new string[BillVariablesSettings.VarCount];
            if (values == null || values.Length != BillVariablesSettings.VarCount)
                values = new int[BillVariablesSettings.VarCount];
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
                if (notes[i] == null) notes[i] = "";
        }

        public override void GameComponentOnGUI() { }
        public override void GameComponentTick() { }
        public override void GameComponentUpdate() { }
    }
}
