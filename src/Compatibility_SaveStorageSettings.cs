/*
 * When a type named `SaveStorageSettings.IOUtil` is loaded, the static constructor patches three
 * of its methods with Harmony. A transpiler on the bill loader makes it construct this mod's
 * variable bill subclasses and fill in the variable repeat mode from the stored key. The save
 * postfix appends a marker-delimited block of per-bill variable fields to the file that was just
 * written. The load postfix reads that block back and matches each entry to a loaded bill by
 * recipe defName and by the order of occurrence. Save and load must agree on the `key:value` line
 * format and the `---` separator between entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Verse;
using RimWorld;
using HarmonyLib;

namespace BillVariables
{
    /// <summary>
    /// Bills_Variable + Bill_ProductionVariable string file support.
    /// SSS TryCreateBill transpiler switches Bill_Production → Bill_ProductionVariable and handles the BillVariables_VariableCount repeatMode.
    /// Transpiler uses the existing kv local inside the kv loop — never uses a new local.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class Compatibility_SaveStorageSettings
    {
        /// <summary>
        /// These markers enclose the appended block; the loader searches for the start marker and
        /// stops reading at the end marker.
        /// </summary>
        private const string BV_SECTION_MARKER = "BV_DATA_START";
        private const string BV_SECTION_END    = "BV_DATA_END";
        private const string BREAK             = "---";

        /// <summary>
        /// Becomes true as soon as the IOUtil type is found, whether or not any of the three
        /// patches is applied.
        /// </summary>
        public static bool SSSActive { get; private set; }

        static Compatibility_SaveStorageSettings()
        {
            Type ioUtilType = AccessTools.TypeByName("SaveStorageSettings.IOUtil");
            if (ioUtilType == null) return;
            SSSActive = true;
            Log.Message("[BillVariables] SSS detected. Compatibility mode active.");

            var harmony = new Harmony("East.BillVariables.SSS");

            // TryCreateBill: var bill = new Bill_Production(...) redirected to Bill_ProductionVariable
            MethodInfo tryCreate = AccessTools.Method(
                ioUtilType, "TryCreateBill",
                new[] { typeof(StreamReader), typeof(Bill_Production).MakeByRefType() });
            // Each patch is applied independently; a method missing under the expected signature
            // only logs a warning and skips that patch.
            if (tryCreate != null)
                harmony.Patch(tryCreate,
                    transpiler: new HarmonyMethod(typeof(Compatibility_SaveStorageSettings), nameof(TryCreateBill_Transpiler)));
            else
                Log.Warning("[BillVariables] SSS: TryCreateBill not found.");

            // SaveCraftingSettings — appends BV_DATA_START/END data block (postfix)
            MethodInfo saveM = AccessTools.Method(
                ioUtilType, "SaveCraftingSettings",
                new[] { typeof(BillStack), typeof(FileInfo) });
            if (saveM != null)
                harmony.Patch(saveM,
                    postfix: new HarmonyMethod(typeof(Compatibility_SaveStorageSettings), nameof(SaveCraftingSettings_Postfix)));
            else
                Log.Warning("[BillVariables] SSS: SaveCraftingSettings not found.");

            // LoadCraftingBills — restores BV fields from data block (postfix)
            MethodInfo loadM = AccessTools.Method(
                ioUtilType, "LoadCraftingBills",
                new[] { typeof(FileInfo) });
            if (loadM != null)
                harmony.Patch(loadM,
                    postfix: new HarmonyMethod(typeof(Compatibility_SaveStorageSettings), nameof(LoadCraftingBills_Postfix)));
            else
                Log.Warning("[BillVariables] SSS: LoadCraftingBills not found.");
        }

        // ── TryCreateBill Transpiler ──────────────────────────────────

        /// <summary>
        /// Pass 1: replace `new Bill_Production(rd, style)` → `MakeBill(rd, style)` (static factory)
        ///         replace `new Bill_ProductionWithUft(rd, style)` → `MakeUftBill(rd, style)`
        ///         immediately (so no new locals are needed).
        ///
        /// Pass 2: before the first `ldfld repeatMode`, insert a
        ///         `TryFillRepeatMode(bill, kv[1])` call
        ///         using the existing kv local → no new locals introduced.
        /// </summary>
        static IEnumerable<CodeInstruction> TryCreateBill_Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // The instructions are copied into a list so the scan below can look one instruction
            // back and one ahead by index.
            List<CodeInstruction> il = instructions.ToList();

            // Constructors are matched by exact signature (RecipeDef, Precept_ThingStyle); a
            // `newobj` of any other overload passes through untouched.
            ConstructorInfo bpCtor  = AccessTools.Constructor(typeof(Bill_Production),
                                        new[] { typeof(RecipeDef), typeof(Precept_ThingStyle) });
            ConstructorInfo bpUftCtor = AccessTools.Constructor(typeof(Bill_ProductionWithUft),
                                        new[] { typeof(RecipeDef), typeof(Precept_ThingStyle) });

            MethodInfo makeBill       = AccessTools.Method(typeof(Compatibility_SaveStorageSettings), nameof(MakeBill));
            MethodInfo makeUftBill    = AccessTools.Method(typeof(Compatibility_SaveStorageSettings), nameof(MakeUftBill));
            MethodInfo tryFillRepeat  = AccessTools.Method(typeof(Compatibility_SaveStorageSettings), nameof(TryFillRepeatMode));

            FieldInfo repeatModeField = AccessTools.Field(typeof(Bill_Production), nameof(Bill_Production.repeatMode));

            // ── Detect the kv local from the kv[1] access site ──
            // IL pattern: <ldloc> ; ldc.i4.1 ; ldelem.ref  (kv[1])
            int kvLocalIndex = -1;
            // Finds the first `ldloc; ldc 1; ldelem.ref` sequence, which reads element 1 of an
            // array local. For example, `ldloc.2; ldc.i4.1; ldelem.ref` sets kvLocalIndex to 2.
            // The bounds 1 and Count-1 keep both i-1 and i+1 inside the list.
            for (int i = 1; i < il.Count - 1; i++)
            {
                // The constant 1 may also be encoded as `ldc.i4.s 1`, so both forms are accepted.
                bool isLdc1 = il[i].opcode == OpCodes.Ldc_I4_1 ||
                              (il[i].opcode == OpCodes.Ldc_I4_S && Convert.ToInt32(il[i].operand) == 1);
                if (!isLdc1 || il[i + 1].opcode != OpCodes.Ldelem_Ref) continue;

                CodeInstruction prev = il[i - 1];
                if      (prev.opcode == OpCodes.Ldloc_0) { kvLocalIndex = 0; break; }
                else if (prev.opcode == OpCodes.Ldloc_1) { kvLocalIndex = 1; break; }
                else if (prev.opcode == OpCodes.Ldloc_2) { kvLocalIndex = 2; break; }
                else if (prev.opcode == OpCodes.Ldloc_3) { kvLocalIndex = 3; break; }
                else if (prev.opcode == OpCodes.Ldloc_S)
                {
                    // Under Harmony the operand may be a LocalBuilder or a raw index, so both
                    // forms are converted to the local's index.
                    kvLocalIndex = prev.operand is LocalBuilder lb ? lb.LocalIndex : Convert.ToInt32(prev.operand);
                    break;
                }
                else if (prev.opcode == OpCodes.Ldloc)
                {
                    kvLocalIndex = prev.operand is LocalBuilder lb ? lb.LocalIndex : Convert.ToInt32(prev.operand);
                    break;
                }
            }

            bool fieldInjected = false;

            for (int i = 0; i < il.Count; i++)
            {
                CodeInstruction inst = il[i];

                // Replace new Bill_Production(rd, style) → call MakeBill(rd, style)
                if (inst.opcode == OpCodes.Newobj && inst.operand is ConstructorInfo ci && ci == bpCtor)
                {
                    // The factory takes the same two arguments as the constructor and leaves one
                    // reference on the stack, so swapping `newobj` for `call` keeps the stack
                    // balanced. Because the factory returns a subclass, code after it that is
                    // typed as Bill_Production still verifies.
                    yield return new CodeInstruction(OpCodes.Call, makeBill);
                    continue;
                }
                if (inst.opcode == OpCodes.Newobj && inst.operand is ConstructorInfo ci2 && ci2 == bpUftCtor)
                {
                    yield return new CodeInstruction(OpCodes.Call, makeUftBill);
                    continue;
                }

                // Before the first ldfld bill.repeatMode, inject TryFillRepeatMode(bill, kv[1])
                if (!fieldInjected && kvLocalIndex >= 0 &&
                    inst.opcode == OpCodes.Ldfld && inst.operand is FieldInfo fi && fi == repeatModeField)
                {
                    // Runs only at the first `ldfld repeatMode`, while the bill reference is on
                    // top of the stack. `Dup` copies it; TryFillRepeatMode consumes that copy and
                    // kv[1] and returns nothing, so the original reference is left for the
                    // `ldfld`, which then reads the value that may just have been filled in.
                    fieldInjected = true;
                    yield return new CodeInstruction(OpCodes.Dup);                      // keep bill for ldfld
                    yield return LdlocOf(kvLocalIndex);                                 // kv local
                    yield return new CodeInstruction(OpCodes.Ldc_I4_1);
                    yield return new CodeInstruction(OpCodes.Ldelem_Ref);               // kv[1]
                    yield return new CodeInstruction(OpCodes.Call, tryFillRepeat);
                }

                yield return inst;
            }

            // These warnings are logged only after Harmony has enumerated the whole sequence,
            // because the iterator body runs lazily.
            if (kvLocalIndex < 0)
                Log.Warning("[BillVariables] SSS Transpiler: kv local not found.");
            if (!fieldInjected)
                Log.Warning("[BillVariables] SSS Transpiler: TryFillRepeatMode injection failed.");
        }

        /// <summary>
        /// Uses the short opcodes for locals 0–3, `ldloc.s` with a byte operand up to 255, and
        /// plain `ldloc` above that.
        /// </summary>
        static CodeInstruction LdlocOf(int idx) => idx switch
        {
            0   => new CodeInstruction(OpCodes.Ldloc_0),
            1   => new CodeInstruction(OpCodes.Ldloc_1),
            2   => new CodeInstruction(OpCodes.Ldloc_2),
            3   => new CodeInstruction(OpCodes.Ldloc_3),
            <= 255 => new CodeInstruction(OpCodes.Ldloc_S, (byte)idx),
            _      => new CodeInstruction(OpCodes.Ldloc, idx),
        };

        // ── Static factory methods called by Transpiler ───────────────

        public static Bill_Production MakeBill(RecipeDef def, Precept_ThingStyle precept) =>
            new Bill_ProductionVariable(def, precept);

        /// <summary>
        /// Both factories match the replaced constructors' parameters exactly, which lets the
        /// transpiler emit a plain `call` in place of `newobj`.
        /// </summary>
        public static Bill_ProductionWithUft MakeUftBill(RecipeDef def, Precept_ThingStyle precept) =>
            new Bill_ProductionVariableWithUft(def, precept);

        /// <summary>
        /// Only intervenes when the bill has no repeatMode yet and the stored defName is BillVariables_VariableCount.
        /// </summary>
        public static void TryFillRepeatMode(Bill_Production bill, string defName)
        {
            // A repeat mode that is already set is kept, and a null bill is ignored.
            if (bill == null || bill.repeatMode != null) return;
            // Only this exact key selects the variable mode; any other value leaves the bill
            // unchanged.
            if (defName == "BillVariables_VariableCount")
                bill.repeatMode = Bill_ProductionVariable.VarModeDef;
        }

        // ── BV data block save / restore ─────────────────────────────

        static void SaveCraftingSettings_Postfix(BillStack bills, FileInfo fi, bool __result)
        {
            // The block is appended only when the original save reports success.
            if (!__result) return;
            try
            {
                // Append mode places the block after the file's existing content; `using` flushes
                // and closes the writer before the method returns.
                using var sw = new StreamWriter(fi.FullName, append: true);
                sw.WriteLine(BV_SECTION_MARKER);

                // Entries follow the bill stack's order, and the loader relies on that order to
                // tell apart several bills that share a recipe. Bills that are not IVariableBill
                // get no entry.
                foreach (Bill bill in bills)
                {
                    if (bill is not IVariableBill vb) continue;
                    sw.WriteLine($"recipe:{bill.recipe.defName}");
                    // Enums are written by name and bools as True/False, which are the forms
                    // Enum.TryParse and bool.TryParse read back.
                    sw.WriteLine($"bv_selectedVariable:{vb.SelectedVariable}");
                    sw.WriteLine($"bv_variableOffset:{vb.VariableOffset}");
                    sw.WriteLine($"bv_unpauseVariable:{vb.UnpauseVariable}");
                    sw.WriteLine($"bv_unpauseVarOffset:{vb.UnpauseVarOffset}");
                    sw.WriteLine($"bv_useVarForUnpause:{vb.UseVarForUnpause}");
                    sw.WriteLine(BREAK);
                }

                sw.WriteLine(BV_SECTION_END);
            }
            catch (Exception ex)
            {
                Log.Warning($"[BillVariables] SSS save BV data failed: {ex.Message}");
            }
        }

        static void LoadCraftingBills_Postfix(List<Bill> __result, FileInfo fi)
        {
            // When no bills were loaded there is nothing to restore into, so the file is not read.
            if (__result == null || __result.Count == 0) return;
            try
            {
                if (!fi.Exists) return;
                string[] lines = File.ReadAllLines(fi.FullName);

                int startLine = -1;
                for (int i = 0; i < lines.Length; i++)
                {
                    // Only the first start marker counts; startLine points to the line after it.
                    if (lines[i].Trim() == BV_SECTION_MARKER) { startLine = i + 1; break; }
                }
                if (startLine < 0) return;

                // Counts entries per recipe so that the nth `recipe:X` entry goes to the nth
                // loaded Bill_Production with recipe X. For example, two entries for recipe A go
                // to the first and the second A bill in __result.
                var recipeBillCounters = new Dictionary<string, int>();
                int idx = startLine;

                while (idx < lines.Length)
                {
                    string trimmed = lines[idx++].Trim();
                    // An end marker or a blank line ends the whole section.
                    if (trimmed == BV_SECTION_END || string.IsNullOrEmpty(trimmed)) break;
                    // Lines outside an entry are skipped until the next `recipe:` line.
                    if (!trimmed.StartsWith("recipe:")) continue;

                    string recipeName = trimmed.Substring("recipe:".Length);
                    if (!recipeBillCounters.TryGetValue(recipeName, out int occIdx)) occIdx = 0;

                    Bill_Production   target         = null;
                    IVariableBill     targetVariable = null;
                    int               matchCount     = 0;
                    foreach (Bill b in __result)
                    {
                        if (!(b is Bill_Production bp) || bp.recipe.defName != recipeName) continue;
                        // Post-increment compares before counting: with occIdx 1, the first match
                        // tests 0 and the second tests 1 and becomes the target.
                        if (matchCount++ == occIdx) { target = bp; break; }
                    }
                    // The counter advances even when no bill matched, so later entries for the
                    // same recipe keep their positions.
                    recipeBillCounters[recipeName] = occIdx + 1;
                    while (idx < lines.Length)
                    {
                        string l = lines[idx++].Trim();
                        if (l == BREAK || l == BV_SECTION_END) break;

                        // Field lines are still consumed when there is no target, or the target is
                        // not an IVariableBill, so reading stays aligned with entry boundaries.
                        if (target == null || (targetVariable = target as IVariableBill) == null) continue;

                        // Splits at the first colon; a line without a colon is ignored.
                        int colon = l.IndexOf(':');
                        if (colon < 0) continue;
                        string key = l.Substring(0, colon);
                        string val = l.Substring(colon + 1);

                        // Unknown keys are ignored, and a value that fails to parse leaves the
                        // field unchanged.
                        switch (key)
                        {
                            case "bv_selectedVariable":
                                if (Enum.TryParse<PlanVariable>(val, out var selectedVar))
                                    targetVariable.SelectedVariable = selectedVar;
                                break;
                            case "bv_variableOffset":
                                if (int.TryParse(val, out int offset))
                                    targetVariable.VariableOffset = offset;
                                break;
                            case "bv_unpauseVariable":
                                if (Enum.TryParse<PlanVariable>(val, out var unpauseVar))
                                    targetVariable.UnpauseVariable = unpauseVar;
                                break;
                            case "bv_unpauseVarOffset":
                                if (int.TryParse(val, out int unpauseOffset))
                                    targetVariable.UnpauseVarOffset = unpauseOffset;
                                break;
                            case "bv_useVarForUnpause":
                                if (bool.TryParse(val, out bool useVar))
                                    targetVariable.UseVarForUnpause = useVar;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the rest of the restore; bills updated before it keep their
                // new values.
                Log.Warning($"[BillVariables] SSS load BV data failed: {ex.Message}");
            }
        }
    }
}
