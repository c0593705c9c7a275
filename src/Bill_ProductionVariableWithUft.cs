/*
 * The same variable-target bill as Bill_ProductionVariable, built on Bill_ProductionWithUft. Its
 * fields, pause rules and UI match that class, and it recognises variable mode through the def
 * cached by Bill_ProductionVariable.VarModeDef. Its ExposeData uses the same keys, so both classes
 * store their variable settings under identical names. In variable mode it also clears its bound
 * Uft on each completed iteration.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BillVariables
{
    public class Bill_ProductionVariableWithUft : Bill_ProductionWithUft, IVariableBill
    {
        public PlanVariable SelectedVariable { get => selectedVariable; set => selectedVariable = value; }
        public int VariableOffset { get => variableOffset; set => variableOffset = value; }

        /// <summary>
        /// New bills default to AA with offset 0, and so do saves written without these keys, since
        /// ExposeData uses the same defaults.
        /// </summary>
        public PlanVariable selectedVariable = PlanVariable.AA;
        public int variableOffset = 0;

        public PlanVariable UnpauseVariable { get => unpauseVariable; set => unpauseVariable = value; }
        public int UnpauseVarOffset { get => unpauseVarOffset; set => unpauseVarOffset = value; }
        public bool UseVarForUnpause { get => useVarForUnpause; set => useVarForUnpause = value; }

        public PlanVariable unpauseVariable = PlanVariable.AA;
        public int unpauseVarOffset = 0;
        public bool useVarForUnpause = false;

        public int ComputedUnpause
        {
            get
            {
                // Reads through the settings lookup, which prefers the current save's component;
                // with no settings object the raw value is 0, so the threshold is just the offset
                // clamped at 0, and an offset of 8 gives 8.
                if (!useVarForUnpause) return unpauseWhenYouHave;
                int raw = BillVariablesMod.Settings?.GetValue(unpauseVariable) ?? 0;
                return Mathf.Max(0, raw + unpauseVarOffset);
            }
        }

        public int ComputedTarget
        {
            get
            {
                // Uses the same clamp as the threshold: AA at 30 with offset -10 gives 20.
                int raw = BillVariablesMod.Settings?.GetValue(selectedVariable) ?? 0;
                return Mathf.Max(0, raw + variableOffset);
            }
        }

        public string RepeatInfoText
        {
            get
            {
                int current = recipe.WorkerCounter.CountProducts(this);
                int target  = ComputedTarget;
                string varLabel = BillVariablesSettings.VarNames[(int)selectedVariable];
                string offsetStr = variableOffset >= 0 ? "+" + variableOffset : variableOffset.ToString();
                string info = $"{current}/{target} ({varLabel}{offsetStr})";
                if (pauseWhenSatisfied)
                    info = $"({ComputedUnpause}) {info}";
                return info;
            }
        }

        public Bill_ProductionVariableWithUft() { }

        public Bill_ProductionVariableWithUft(RecipeDef recipe, Precept_ThingStyle precept = null)
            : base(recipe, precept) { }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref selectedVariable, "billVar_selectedVariable", PlanVariable.AA);
            Scribe_Values.Look(ref variableOffset,    "billVar_variableOffset",    0);
            Scribe_Values.Look(ref unpauseVariable,   "billVar_unpauseVariable",   PlanVariable.AA);
            Scribe_Values.Look(ref unpauseVarOffset,  "billVar_unpauseVarOffset",  0);
            Scribe_Values.Look(ref useVarForUnpause,  "billVar_useVarForUnpause",  false);
        }

        public override bool ShouldDoNow()
        {
            // Compares against the def cached in Bill_ProductionVariable, so both classes
            // recognise a single repeat mode.
            if (repeatMode != Bill_ProductionVariable.VarModeDef)
            {
                if (repeatMode != BillRepeatModeDefOf.TargetCount)
                    paused = false;
                return base.ShouldDoNow();
            }

            // A suspended bill stays idle whatever the count is.
            if (suspended) return false;

            int current = recipe.WorkerCounter.CountProducts(this);
            int target  = ComputedTarget;

            if (pauseWhenSatisfied && current >= target)
                paused = true;

            // Work resumes at or below the threshold, not only below it: with a threshold of 40, a
            // count of 40 resumes.
            if (current <= ComputedUnpause || !pauseWhenSatisfied)
                paused = false;
            if (paused) return false;

            return current < target;
        }

        public override void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients)
        {
            if (repeatMode == Bill_ProductionVariable.VarModeDef)
            {
                // Base is skipped in variable mode, so the bound Uft is cleared here, before the
                // recipe worker is told of the finished iteration.
                ClearBoundUft();
                recipe.Worker.Notify_IterationCompleted(billDoer, ingredients);
            }
            else
                base.Notify_IterationCompleted(billDoer, ingredients);
        }

        protected override Window GetBillDialog()
            => new Dialog_BillConfig_Variable(this, ((Thing)billStack.billGiver).Position);

        protected override void DoConfigInterface(Rect baseRect, Color baseColor)
        {
            if (repeatMode != Bill_ProductionVariable.VarModeDef) { base.DoConfigInterface(baseRect, baseColor); return; }
            IWBillConfigHelper.UnblockButtonDraw();
            // Calls the shared repeat menu directly, with the same IW bracketing as the other
            // class.
            BillVariableUI.DoConfigInterface(this, baseRect, baseColor, () => GetBillDialog(), () => BillVariableUI.MakeRepeatMenu(this));
            IWBillConfigHelper.CallDoConfigInterfacePostfix(this, baseRect, baseColor);
        }

        protected override string StatusString
        {
            get
            {
                // While paused in variable mode, the status text is the translated, capitalized
                // "Paused" with a leading space.
                if (repeatMode == Bill_ProductionVariable.VarModeDef && paused)
                    return " " + "Paused".Translate().CapitalizeFirst();
                return base.StatusString;
            }
        }

        protected override float StatusLineMinHeight
        {
            get
            {
                if (repeatMode == Bill_ProductionVariable.VarModeDef && paused && pauseWhenSatisfied)
                    return 24f;
                return base.StatusLineMinHeight;
            }
        }

        public override void DoStatusLineInterface(Rect rect)
        {
            // Products are counted again on every draw; the button shows only while the bill is
            // paused below target, and a click clears the flag that ShouldDoNow reads.
            if (repeatMode == Bill_ProductionVariable.VarModeDef && paused && pauseWhenSatisfied && recipe.WorkerCounter.CountProducts(this) < ComputedTarget)
            {
                WidgetRow widgetRow = new WidgetRow(rect.xMax, rect.y, UIDirection.LeftThenUp);
                if (widgetRow.ButtonText("Unpause".Translate()))
                    paused = false;
            }
            else
                base.DoStatusLineInterface(rect);
        }

        public override Bill Clone()
        {
            // The cast is to this class; the base part copies the inherited bill settings and the
            // lines below add the variable ones.
            var clone = (Bill_ProductionVariableWithUft)base.Clone();
            clone.selectedVariable  = selectedVariable;
            clone.variableOffset    = variableOffset;
            clone.unpauseVariable   = unpauseVariable;
            clone.unpauseVarOffset  = unpauseVarOffset;
            clone.useVarForUnpause  = useVarForUnpause;
            return clone;
        }
    }
}
