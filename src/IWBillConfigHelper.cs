/*
 * Calls three public static members of another assembly, which it finds by type name at runtime,
 * so this mod's bill dialogs can run that add-on's drawing code without a compile-time reference.
 * Each public wrapper first returns unless `Compatibility_ImprovedWorkbenches.IWActive` is true,
 * then calls `ResolveAll`, which looks up each member once and caches the result. A member that
 * cannot be found makes its wrapper do nothing. Exceptions thrown while setting the field or
 * invoking a method are logged as warnings and do not propagate.
 */
using System;
using System.Reflection;
using UnityEngine;
using Verse;
using HarmonyLib;
using RimWorld;

namespace BillVariables
{
    /// <summary>
    /// Goes through reflection to call IW's static helpers.
    /// IW internal: ImprovedWorkbenches.BillStack_DoListing_Detour.BlockButtonDraw
    ///              ImprovedWorkbenches.BillConfig_DoWindowContents_Patch.DrawFilters
    ///              ImprovedWorkbenches.Bill_Production_DoConfigInterface_Detour.Postfix
    /// </summary>
    public static class IWBillConfigHelper
    {
        // BlockButtonDraw
        private static FieldInfo _blockButtonDrawField;
        /// <summary>
        /// Each resolved flag records that a lookup was attempted, not that it succeeded, so a
        /// missing member is looked up only once.
        /// </summary>
        private static bool _blockFieldResolved;

        // BillConfig_DoWindowContents_Patch.DrawFilters(Dialog_BillConfig dialog, Rect inRect)
        private static MethodInfo _drawFiltersMI;
        private static bool _drawFiltersResolved;

        // Bill_Production_DoConfigInterface_Detour.Postfix(Bill_Production bill, Rect baseRect, Color baseColor)
        private static MethodInfo _doConfigPostfixMI;
        private static bool _doConfigResolved;

        private static void ResolveAll()
        {
            if (!_blockFieldResolved)
            {
                // The flag is set before the lookup, so when the type is absent the cached null
                // stays and later calls skip the search.
                _blockFieldResolved = true;
                Type t = GenTypes.GetTypeInAnyAssembly("ImprovedWorkbenches.BillStack_DoListing_Detour");
                // `t?.` leaves the field null when the type is not loaded; `UnblockButtonDraw`
                // then does nothing.
                _blockButtonDrawField = t?.GetField("BlockButtonDraw",
                    BindingFlags.Public | BindingFlags.Static);
            }

            if (!_drawFiltersResolved)
            {
                _drawFiltersResolved = true;
                // BillConfig_DoWindowContents_Patch is a Harmony patch container; the method is on the class
                Type t = GenTypes.GetTypeInAnyAssembly("ImprovedWorkbenches.BillConfig_DoWindowContents_Patch");
                // Only a public static `DrawFilters` matches; any other signature or visibility
                // leaves `_drawFiltersMI` null.
                _drawFiltersMI = t?.GetMethod("DrawFilters",
                    BindingFlags.Public | BindingFlags.Static);
            }

            if (!_doConfigResolved)
            {
                _doConfigResolved = true;
                Type t = GenTypes.GetTypeInAnyAssembly("ImprovedWorkbenches.Bill_Production_DoConfigInterface_Detour");
                _doConfigPostfixMI = t?.GetMethod("Postfix",
                    BindingFlags.Public | BindingFlags.Static);
            }
        }

        // ── Public wrappers ───────────────────────────────────────────

        /// <summary>Turn off IW's BlockButtonDraw (no-op if not installed).</summary>
        public static void UnblockButtonDraw()
        {
            if (!Compatibility_ImprovedWorkbenches.IWActive) return;
            ResolveAll();
            // The field is static, so the target object is null; `?.` turns a missing field into a
            // silent no-op.
            try { _blockButtonDrawField?.SetValue(null, false); }
            catch (Exception ex) { Log.Warning($"[BillVariables] IW UnblockButtonDraw failed: {ex.Message}"); }
        }

        /// <summary>Calls IW's Bill_Production_DoConfigInterface_Detour.Postfix.</summary>
        public static void CallDoConfigInterfacePostfix(Bill_Production bill, Rect baseRect, Color baseColor)
        {
            if (!Compatibility_ImprovedWorkbenches.IWActive) return;
            ResolveAll();
            if (_doConfigPostfixMI == null) return;
            // The argument array must follow the target's parameter order (bill, baseRect,
            // baseColor).
            try { _doConfigPostfixMI.Invoke(null, new object[] { bill, baseRect, baseColor }); }
            catch (Exception ex) { Log.Warning($"[BillVariables] IW DoConfigInterface Postfix failed: {ex.Message}"); }
        }

        /// <summary>
        /// Calls IW's BillConfig_DoWindowContents_Patch.DrawFilters.
        /// inRect must be the DrawUIContents rect (DoWindowContents rect with offsetY = 0).
        /// </summary>
        public static void CallDrawFilters(Dialog_BillConfig dialog, Rect inRect)
        {
            if (!Compatibility_ImprovedWorkbenches.IWActive) return;
            ResolveAll();
            if (_drawFiltersMI == null) return;
            // The dialog and rect are passed unchanged, so the caller is responsible for giving
            // the rect described above.
            try { _drawFiltersMI.Invoke(null, new object[] { dialog, inRect }); }
            catch (Exception ex) { Log.Warning($"[BillVariables] IW DrawFilters failed: {ex.Message}"); }
        }
    }
}
