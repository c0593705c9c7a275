/*
 * Opens the shared bill dialog with the bill's IVariableBill view attached; a bill that is not one
 * passes null.
 */
using UnityEngine;
using Verse;
using RimWorld;

namespace BillVariables
{
    /// <summary>BillVariables's own dialog.</summary>
    public class Dialog_BillConfig_Variable : Dialog_BillConfig_Variable_Core
    {
        public Dialog_BillConfig_Variable(Bill_Production bill, IntVec3 pos)
            : base(bill, pos, vbill: bill as IVariableBill) { }
    }
}
