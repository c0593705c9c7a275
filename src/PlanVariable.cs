/*
 * Ten selectable plan variables that bills can base their amounts on.
 */
namespace BillVariables
{
    public enum PlanVariable
    {
        AA, BB, CC, DD, EE, FF, GG, HH, II, JJ
    }
}
