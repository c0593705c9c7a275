/*
 * Copies this mod's variable settings from one bill to another, with the signature of a postfix
 * for EBDS's MirrorBills. Copying happens only when both bills implement IVariableBill. When the
 * source uses the variable repeat mode, the repeat mode and the stock-counting options are copied
 * as well.
 */
using RimWorld;
using Verse;

namespace BillVariables
{
    /// <summary>
    /// Postfix for EBDS's MirrorBills.
    /// Copies BV-owned variable fields from the source bill to the destination bill.
    /// </summary>
    public static class Patch_ExtendedBillDataStorage_MirrorBills
    {
        public static void Postfix(Bill_Production sourceBill, Bill_Production destinationBill)
        {
            // If either bill lacks IVariableBill, nothing is copied, including the repeat mode and
            // the counting options.
            if (sourceBill is not IVariableBill src) return;
            if (destinationBill is not IVariableBill dst) return;

            // All five variable fields are copied together, so the target and the unpause settings
            // stay consistent with each other.
            dst.SelectedVariable   = src.SelectedVariable;
            dst.VariableOffset     = src.VariableOffset;
            dst.UnpauseVariable    = src.UnpauseVariable;
            dst.UnpauseVarOffset   = src.UnpauseVarOffset;
            dst.UseVarForUnpause   = src.UseVarForUnpause;

            if (sourceBill.repeatMode == Bill_ProductionVariable.VarModeDef)
                destinationBill.repeatMode = Bill_ProductionVariable.VarModeDef;

            // The counting options (pause and unpause thresholds, equipped, tainted, HP, quality,
            // stuff, include group) are copied only under the variable repeat mode.
            if (sourceBill.repeatMode == Bill_ProductionVariable.VarModeDef)
            {
                destinationBill.repeatMode        = sourceBill.repeatMode;
                destinationBill.pauseWhenSatisfied  = sourceBill.pauseWhenSatisfied;
                destinationBill.unpauseWhenYouHave  = sourceBill.unpauseWhenYouHave;
                destinationBill.includeEquipped    = sourceBill.includeEquipped;
                destinationBill.includeTainted     = sourceBill.includeTainted;
                destinationBill.hpRange            = sourceBill.hpRange;
                destinationBill.qualityRange       = sourceBill.qualityRange;
                destinationBill.limitToAllowedStuff = sourceBill.limitToAllowedStuff;
                // The include group is copied through its getter and setter rather than by
                // assigning a field.
                destinationBill.SetIncludeGroup(sourceBill.GetIncludeSlotGroup());
            }
        }
    }
}
