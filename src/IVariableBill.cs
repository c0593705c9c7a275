using RimWorld;
using Verse;

namespace BillVariables
{
    /// <summary>
    /// Contract shared by the variable bill variants: it pairs a selected variable with an offset
    /// for the target, optionally does the same for the unpause amount, and exposes both computed
    /// results.
    /// </summary>
    public interface IVariableBill
    {
        PlanVariable SelectedVariable { get; set; }
        int VariableOffset { get; set; }
        int ComputedTarget { get; }
        PlanVariable UnpauseVariable { get; set; }
        int UnpauseVarOffset { get; set; }
        bool UseVarForUnpause { get; set; }
        int ComputedUnpause { get; }
    }
}
