/*
 * At startup, after defs load, detects the workbench mod under either of two package ids. If it is
 * found, a postfix is added to its MirrorBills method by reflection, and a missing type or method
 * simply skips the patch. BISHelper.Init runs in either case. The dialog prefix below swaps a
 * vanilla bill dialog for the variable dialog when the bill is in variable mode.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BillVariables
{
    [StaticConstructorOnStartup]
    public static class Compatibility_ImprovedWorkbenches
    {
        public static bool IWActive { get; private set; }

        static Compatibility_ImprovedWorkbenches()
        {
            IWActive = ModsConfig.IsActive("falconne.BWM") || ModsConfig.IsActive("falconne.improvedworkbenches");
            if (IWActive)
            {
                Log.Message("[BillVariables] BWM detected. Compatibility mode active.");
                var harmony = new Harmony("Example.BillVariables.BWM");

                var ebdsType = GenTypes.GetTypeInAnyAssembly("ImprovedWorkbenches.ExtendedBillDataStorage");
                var mirrorMethod = ebdsType?.GetMethod("MirrorBills", BindingFlags.Public | BindingFlags.Instance);
                if (mirrorMethod != null)
                {
                    var postfix = typeof(Patch_ExtendedBillDataStorage_MirrorBills).GetMethod(
                        nameof(Patch_ExtendedBillDataStorage_MirrorBills.Postfix),
                        BindingFlags.Static | BindingFlags.Public);
                    harmony.Patch(mirrorMethod, postfix: new HarmonyMethod(postfix));
                }
            }
            BISHelper.Init();
        }
    }

    [HarmonyPatch(typeof(Dialog_BillConfig), "DoWindowContents")]
    public static class Patch_Dialog_BillConfig_DoWindowContents_IWFix
    {
        [HarmonyPrefix]
        private static bool Prefix(Dialog_BillConfig __instance)
        {
            // Variable dialogs pass through so that the replacement is not itself replaced.
            if (__instance is Dialog_BillConfig_Variable_Core)
                return true;

            // The bill is a non-public field; if it cannot be read, or the bill is not a variable
            // bill in variable mode, the original dialog draws as usual.
            var field = typeof(Dialog_BillConfig).GetField("bill",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null) return true;
            var bill = field.GetValue(__instance) as Bill_Production;
            if (bill == null) return true;
            if (!(bill is IVariableBill)) return true;
            if (bill.repeatMode != Bill_ProductionVariable.VarModeDef) return true;

            var billGiverPos = ((Thing)bill.billStack.billGiver).Position;
            // The dialog is closed without sound and replaced on its first drawn frame; returning
            // false skips the original DoWindowContents.
            __instance.Close(doCloseSound: false);
            Find.WindowStack.Add(new Dialog_BillConfig_Variable(bill, billGiverPos));
            return false;
        }
    }
}
