/*
 * Harmony prefixes redirect vanilla production-bill behaviour for the variable repeat mode. The
 * repeat-mode menu is always built by BillVariableUI instead of vanilla. For a bill in the
 * variable mode, the code here handles the info text, the scheduling check and the config dialog.
 * Bills implementing IVariableBill fall through to the normal path for scheduling and the dialog,
 * while plain bills left in that mode never start and open a wrapper dialog.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace BillVariables
{
    [HarmonyPatch(typeof(BillRepeatModeUtility), nameof(BillRepeatModeUtility.MakeConfigFloatMenu))]
    public static class Patch_BillRepeatModeUtility_MakeConfigFloatMenu
    {
        [HarmonyPrefix]
        private static bool Prefix(Bill_Production bill)
        {
            BillVariableUI.MakeRepeatMenu(bill);
            // Returning false skips the vanilla menu for every bill and every mode.
            return false;
        }
    }

    [HarmonyPatch(typeof(Bill_Production), nameof(Bill_Production.RepeatInfoText), MethodType.Getter)]
    public static class Patch_Bill_Production_RepeatInfoText
    {
        [HarmonyPrefix]
        private static bool Prefix(Bill_Production __instance, ref string __result)
        {
            // Other modes keep vanilla text. In the variable mode a variant shows the text
            // BillVariableUI computes, while a plain bill shows only the mode label, or "Var" when
            // the def is null.
            if (__instance.repeatMode != Bill_ProductionVariable.VarModeDef) return true;
            IVariableBill v = __instance as IVariableBill;
            __result = v != null
                ? BillVariableUI.GetRepeatInfoText(v, __instance)
                : (string)(Bill_ProductionVariable.VarModeDef?.LabelCap ?? "Var");
            return false;
        }
    }

    [HarmonyPatch(typeof(Bill_Production), nameof(Bill_Production.ShouldDoNow))]
    public static class Patch_Bill_Production_ShouldDoNow
    {
        [HarmonyPrefix]
        private static bool Prefix(Bill_Production __instance, ref bool __result)
        {
            if (__instance is IVariableBill) return true;
            // A plain bill in the variable mode has no computed target, so it reports false
            // whether or not it is suspended.
            if (__instance.repeatMode == Bill_ProductionVariable.VarModeDef)
            {
                if (__instance.suspended)
                {
                    __result = false;
                    return false;
                }
                __result = false;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(Bill_Production), "GetBillDialog")]
    public static class Patch_Bill_Production_GetBillDialog
    {
        [HarmonyPrefix]
        private static bool Prefix(Bill_Production __instance, ref Window __result)
        {
            if (__instance is IVariableBill) return true;   // instance is already a variant; let normal path run
            if (__instance.repeatMode == Bill_ProductionVariable.VarModeDef)
            {
                // The wrapper receives the bill giver's position.
                __result = new Dialog_BillConfig_VanillaWrapper(__instance, ((Thing)__instance.billStack.billGiver).Position);
                return false;
            }
            return true;
        }
    }
}
