/*
 * Harmony postfix on BillUtility.MakeNewBill that swaps a newly created plain production bill for
 * a matching variable variant. It builds the variant from the same recipe and precept, copies over
 * the settings the plain bill already holds, and returns the variant in place of the original
 * result.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace BillVariables
{
    /// <summary>
    /// Fires on the vanilla-instantiated bill, replacing it with our variable
    /// variants.
    /// </summary>
    [HarmonyPatch(typeof(BillUtility), nameof(BillUtility.MakeNewBill))]
    public static class Patch_BillUtility_MakeNewBill
    {
        [HarmonyPostfix]
        private static void Postfix(RecipeDef recipe, ref Bill __result, Precept_ThingStyle precept)
        {
            // A result that is already a variant is left as is, so it is not wrapped a second
            // time.
            if (__result is IVariableBill) return;

            // The exact type comparison means other subclasses of Bill_Production are not swapped,
            // and a null result matches neither branch.
            if (__result?.GetType() == typeof(Bill_Production))
            {
                Bill_Production p = (Bill_Production)__result;
                Bill_ProductionVariable v = new Bill_ProductionVariable(recipe, precept);
                CopyProductionFields(p, v);
                __result = v;
            }
            else if (__result?.GetType() == typeof(Bill_ProductionWithUft))
            {
                Bill_ProductionWithUft u = (Bill_ProductionWithUft)__result;
                Bill_ProductionVariableWithUft v = new Bill_ProductionVariableWithUft(recipe, precept);
                CopyProductionFields(u, v);
                __result = v;
            }
        }

        /// <summary>
        /// The variant is built fresh from the recipe, so without this copy the settings already on
        /// the original bill would fall back to defaults.
        /// </summary>
        private static void CopyProductionFields(Bill_Production src, Bill_Production dst)
        {
            dst.repeatMode = src.repeatMode;
            dst.repeatCount = src.repeatCount;
            dst.targetCount = src.targetCount;
            dst.pauseWhenSatisfied = src.pauseWhenSatisfied;
            dst.unpauseWhenYouHave = src.unpauseWhenYouHave;
            dst.includeEquipped = src.includeEquipped;
            dst.includeTainted = src.includeTainted;
            dst.hpRange = src.hpRange;
            dst.qualityRange = src.qualityRange;
            dst.limitToAllowedStuff = src.limitToAllowedStuff;
            // The allowances are copied into the variant's own filter rather than the original
            // filter object being reassigned.
            dst.ingredientFilter.CopyAllowancesFrom(src.ingredientFilter);
            dst.ingredientSearchRadius = src.ingredientSearchRadius;
            dst.allowedSkillRange = src.allowedSkillRange;
            dst.suspended = src.suspended;
        }
    }
}
