/*
 * Opens the shared bill dialog with no variable bill attached, so only the standard bill settings
 * are edited.
 */
using RimWorld;
using Verse;

namespace BillVariables
{
    /// <summary>
    /// Core dialog without a variable bill, so it behaves like the vanilla Dialog_BillConfig.
    /// </summary>
    public class Dialog_BillConfig_VanillaWrapper : Dialog_BillConfig_Variable_Core
    {
        public Dialog_BillConfig_VanillaWrapper(Bill_Production bill, IntVec3 pos)
            : base(bill, pos, vbill: null) { }
    }
}
