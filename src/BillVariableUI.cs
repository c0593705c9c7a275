/*
 * Drawing and menu code shared by both variable bill classes, which reach it as Bill_Production
 * plus IVariableBill. DoConfigInterface draws a faded progress label and a row of Details,
 * repeat-mode, plus and minus buttons. GetRepeatInfoText builds that label, and MakeRepeatMenu
 * offers every repeat mode def.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BillVariables
{
    // 共用的 UI 邏輯，避免兩個 Bill class 重複寫
    public static class BillVariableUI
    {
        public static void DoConfigInterface(Bill_Production bill, Rect baseRect, Color baseColor, System.Func<Window> getDialog, System.Action openRepeatMenu)
        {
            // A bill that is not an IVariableBill gets an empty label.
            string repeatInfo = (bill is IVariableBill vb)
                ? GetRepeatInfoText(vb, bill)
                : "";

            Rect labelRect = new Rect(28f, 32f, 100f, 30f);
            // 65% alpha fades the label; baseColor is restored afterwards so that the row buttons
            // draw normally.
            GUI.color = new Color(1f, 1f, 1f, 0.65f);
            Widgets.Label(labelRect, repeatInfo);
            GUI.color = baseColor;

            WidgetRow widgetRow = new WidgetRow(baseRect.xMax, baseRect.y + 29f, UIDirection.LeftThenUp);
            if (widgetRow.ButtonText("Details".Translate() + "..."))
                Find.WindowStack.Add(getDialog());
            // The label is padded to 20 characters so that short mode names still get a wide
            // button.
            if (widgetRow.ButtonText(bill.repeatMode.LabelCap.Resolve().PadRight(20)))
                openRepeatMenu();
            if (widgetRow.ButtonIcon(TexButton.Plus, null))
            {
                if (bill is IVariableBill plusBill)
                    plusBill.VariableOffset += GenUI.CurrentAdjustmentMultiplier();
                SoundDefOf.DragSlider.PlayOneShotOnCamera();
            }
            if (widgetRow.ButtonIcon(TexButton.Minus, null))
            {
                if (bill is IVariableBill minusBill)
                    minusBill.VariableOffset -= GenUI.CurrentAdjustmentMultiplier();
                SoundDefOf.DragSlider.PlayOneShotOnCamera();
            }
        }

        public static string GetRepeatInfoText(IVariableBill vb, Bill_Production bill)
        {
            int current = bill.recipe.WorkerCounter.CountProducts(bill);
            int target  = vb.ComputedTarget;
            string varLabel  = BillVariablesSettings.VarNames[(int)vb.SelectedVariable];
            string offsetStr = vb.VariableOffset >= 0 ? "+" + vb.VariableOffset : vb.VariableOffset.ToString();
            // Example: 12 made, AA at 50 and offset +10 read "12/60 (AA+10)"; the "+" is added
            // only for zero or positive offsets, because negative numbers carry their own sign.
            string info = $"{current}/{target} ({varLabel}{offsetStr})";
            if (bill.pauseWhenSatisfied)
                info = $"({vb.ComputedUnpause}) {info}";
            return info;
        }

        public static void MakeRepeatMenu(Bill_Production bill)
        {
            BillRepeatModeDef varMode = Bill_ProductionVariable.VarModeDef;
            var options = new System.Collections.Generic.List<FloatMenuOption>();
            foreach (var localDef in DefDatabase<BillRepeatModeDef>.AllDefs.OrderBy(d => d.listOrder))
            {
                // Target-like modes are the two known defs, or any def whose lowercased defName
                // contains "threshold" or "target".
                bool isTargetType = localDef == BillRepeatModeDefOf.TargetCount ||
                                    localDef == varMode ||
                                    localDef.defName.ToLower().Contains("threshold") ||
                                    localDef.defName.ToLower().Contains("target");
                if (isTargetType)
                {
                    options.Add(new FloatMenuOption(localDef.LabelCap, () =>
                    {
                        // Such a mode is refused with a rejection message when the recipe's
                        // products cannot be counted, and the current mode stays unchanged.
                        if (!bill.recipe.WorkerCounter.CanCountProducts(bill))
                            Messages.Message("RecipeCannotHaveTargetCount".Translate(), MessageTypeDefOf.RejectInput, false);
                        else
                            bill.repeatMode = localDef;
                    }));
                }
                else
                {
                    options.Add(new FloatMenuOption(localDef.LabelCap, () => bill.repeatMode = localDef));
                }
            }
            Find.WindowStack.Add(new FloatMenu(options));
        }
    }
}
