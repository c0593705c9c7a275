/*
 * Stand-in for the mod Improved Workbenches, written from BillVariables' calls only: the bill
 * mirroring that BillVariables patches, the flag that blocks the row buttons, the extra filters of
 * the bill dialog and the extra button of a bill's row.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;

namespace ImprovedWorkbenches
{
    public class ExtendedBillDataStorage
    {
        /// <summary>Gives the destination bill the source bill's vanilla settings.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MirrorBills(Bill_Production sourceBill, Bill_Production destinationBill)
        {
            destinationBill.repeatMode = sourceBill.repeatMode;
            destinationBill.repeatCount = sourceBill.repeatCount;
            destinationBill.targetCount = sourceBill.targetCount;
            destinationBill.pauseWhenSatisfied = sourceBill.pauseWhenSatisfied;
            destinationBill.unpauseWhenYouHave = sourceBill.unpauseWhenYouHave;
            destinationBill.includeEquipped = sourceBill.includeEquipped;
            destinationBill.includeTainted = sourceBill.includeTainted;
            destinationBill.hpRange = sourceBill.hpRange;
            destinationBill.qualityRange = sourceBill.qualityRange;
            destinationBill.limitToAllowedStuff = sourceBill.limitToAllowedStuff;
            destinationBill.suspended = sourceBill.suspended;
            destinationBill.ingredientFilter.CopyAllowancesFrom(sourceBill.ingredientFilter);
            destinationBill.SetStoreMode(sourceBill.GetStoreMode(), sourceBill.GetSlotGroup());
            destinationBill.SetIncludeGroup(sourceBill.GetIncludeSlotGroup());
        }
    }

    public static class BillStack_DoListing_Detour
    {
        /// <summary>While true, a bill row gets no extra buttons.</summary>
        public static bool BlockButtonDraw;
    }

    public static class Bill_Production_DoConfigInterface_Detour
    {
        private static readonly ExtendedBillDataStorage Storage = new ExtendedBillDataStorage();

        /// <summary>Adds a copy button to the bill's row; the copy mirrors the bill into its stack.</summary>
        public static void Postfix(Bill_Production __instance, Rect baseRect, Color baseColor)
        {
            if (BillStack_DoListing_Detour.BlockButtonDraw) return;
            if (!new WidgetRow(baseRect.x, baseRect.y).ButtonText("Copy")) return;
            var copy = (Bill_Production)__instance.recipe.MakeNewBill();
            Storage.MirrorBills(__instance, copy);
            __instance.billStack.AddBill(copy);
        }
    }

    public static class BillConfig_DoWindowContents_Patch
    {
        /// <summary>For a bill that counts toward a target, the filter of what is counted.</summary>
        public static void DrawFilters(Dialog_BillConfig dialog, Rect inRect)
        {
            var bill = (Bill_Production)typeof(Dialog_BillConfig).GetField("bill", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
            if (bill.repeatMode != BillRepeatModeDefOf.TargetCount) return;
            Widgets.CheckboxLabeled(new Rect(inRect.x, inRect.yMax - 30f, 300f, 24f), "Count equipped", ref bill.includeEquipped);
        }
    }
}
