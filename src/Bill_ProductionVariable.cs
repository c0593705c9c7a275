/*
 * A production bill whose target count comes from a shared variable plus a per-bill offset, with
 * an optional pause threshold taken the same way. When its repeat mode is the variable mode def,
 * ShouldDoNow, the config row, the status line and the details dialog use the variable logic; in
 * any other mode each override defers to Bill_Production. The variable choices and offsets are
 * saved with the bill and copied on Clone.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BillVariables
{
    public class Bill_ProductionVariable : Bill_Production, IVariableBill
    {
        /// <summary>
        /// These wrap the public fields below so that the shared UI code can treat this class and
        /// the Uft variant alike through IVariableBill.
        /// </summary>
        public PlanVariable SelectedVariable { get => selectedVariable; set => selectedVariable = value; }
        public int VariableOffset { get => variableOffset; set => variableOffset = value; }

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
                // With useVarForUnpause off this is the vanilla threshold; with it on, a variable
                // of 20 and an offset of -5 give 15, while an offset of -30 gives 0 after the
                // clamp.
                if (!useVarForUnpause) return unpauseWhenYouHave;
                int raw = BillVariablesMod.Settings?.GetValue(unpauseVariable) ?? 0;
                return Mathf.Max(0, raw + unpauseVarOffset);
            }
        }

        private static BillRepeatModeDef _varModeDef;

        /// <summary>
        /// The def is looked up by defName on first use and cached in a static field; GetNamed
        /// reports an error if the def is absent.
        /// </summary>
        public static BillRepeatModeDef VarModeDef
        {
            get
            {
                if (_varModeDef == null)
                    _varModeDef = DefDatabase<BillRepeatModeDef>.GetNamed("BillVariables_VariableCount");
                return _varModeDef;
            }
        }

        public int ComputedTarget
        {
            get
            {
                int raw = BillVariablesMod.Settings?.GetValue(selectedVariable) ?? 0;
                // Example: AA at 50 with offset +10 gives 60; an offset of -60 would give -10,
                // which clamps to 0, so current < target cannot hold for a non-negative count.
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
                // Renders as, for example, "12/60 (AA+10)", or "(15) 12/60 (AA+10)" with the
                // unpause threshold in front when pausing is on; a negative offset shows as
                // "AA-5".
                string info = $"{current}/{target} ({varLabel}{offsetStr})";
                if (pauseWhenSatisfied)
                    info = $"({ComputedUnpause}) {info}";
                return info;
            }
        }

        public Bill_ProductionVariable() { }

        public Bill_ProductionVariable(RecipeDef recipe, Precept_ThingStyle precept = null)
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
            // Outside variable mode a leftover paused flag is cleared, except in TargetCount,
            // where vanilla uses the flag itself.
            if (repeatMode != VarModeDef)
            {
                if (repeatMode != BillRepeatModeDefOf.TargetCount)
                    paused = false;
                return base.ShouldDoNow();
            }

            if (suspended) return false;

            int current = recipe.WorkerCounter.CountProducts(this);
            int target  = ComputedTarget;

            // Pausing is set first and can be cleared again in the same call: with target 60 and
            // threshold 40, a count of 60 pauses, 50 stays paused, and 40 unpauses and returns
            // true because 40 < 60.
            if (pauseWhenSatisfied && current >= target)
                paused = true;

            // Turning pauseWhenSatisfied off clears any stored pause here.
            if (current <= ComputedUnpause || !pauseWhenSatisfied)
                paused = false;
            if (paused) return false;

            return current < target;
        }

        public override void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients)
        {
            // In variable mode only the recipe worker is notified, so the base implementation does
            // not run; pausing for this mode is handled in ShouldDoNow.
            if (repeatMode == VarModeDef)
                recipe.Worker.Notify_IterationCompleted(billDoer, ingredients);
            else
                base.Notify_IterationCompleted(billDoer, ingredients);
        }

        protected override Window GetBillDialog()
            => new Dialog_BillConfig_Variable(this, ((Thing)billStack.billGiver).Position);

        protected override void DoConfigInterface(Rect baseRect, Color baseColor)
        {
            if (repeatMode != VarModeDef) { base.DoConfigInterface(baseRect, baseColor); return; }
            // The two IW helper calls bracket the shared drawing and must stay before and after
            // it; the lambdas put off building the dialog and the menu until their buttons are
            // clicked.
            IWBillConfigHelper.UnblockButtonDraw();
            BillVariableUI.DoConfigInterface(this, baseRect, baseColor, () => GetBillDialog(), () => MakeVariableRepeatMenu());
            IWBillConfigHelper.CallDoConfigInterfacePostfix(this, baseRect, baseColor);
        }

        private void MakeVariableRepeatMenu()
            => BillVariableUI.MakeRepeatMenu(this);

        protected override string StatusString
        {
            get
            {
                if (repeatMode == VarModeDef && paused)
                    return " " + "Paused".Translate().CapitalizeFirst();
                return base.StatusString;
            }
        }

        protected override float StatusLineMinHeight
        {
            get
            {
                // Reserves 24 px so that the Unpause button drawn below has room.
                if (repeatMode == VarModeDef && paused && pauseWhenSatisfied)
                    return 24f;
                return base.StatusLineMinHeight;
            }
        }

        public override void DoStatusLineInterface(Rect rect)
        {
            // The button shows only while the count is still under target; after a click,
            // ShouldDoNow does not pause again until the count reaches the target.
            if (repeatMode == VarModeDef && paused && pauseWhenSatisfied && recipe.WorkerCounter.CountProducts(this) < ComputedTarget)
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
            // The cast relies on base.Clone returning this class; the five variable fields are
            // copied here so that a duplicated bill keeps the same variables, offsets and unpause
            // choice.
            var clone = (Bill_ProductionVariable)base.Clone();
            clone.selectedVariable  = selectedVariable;
            clone.variableOffset    = variableOffset;
            clone.unpauseVariable   = unpauseVariable;
            clone.unpauseVarOffset  = unpauseVarOffset;
            clone.useVarForUnpause  = useVarForUnpause;
            return clone;
        }
    }
}
