/*
 * Replaces the production order settings window for bills in the variable repeat mode, and falls
 * back to the base dialog for other modes or when no variable interface was given. Each frame it
 * draws the recipe text and suspend toggle on the left, the ingredient pane on the right, and a
 * scrollable middle column. The middle column holds the variable and offset pickers, a status
 * line, count filters, pause and resume settings, and the output and worker choices. Edits go
 * straight onto the bill or through IVariableBill, whose ComputedTarget and ComputedUnpause supply
 * the numbers shown and cap the resume threshold. Text buffers kept as fields hold partly typed
 * numbers between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BillVariables
{
    public abstract class Dialog_BillConfig_Variable_Core : Dialog_BillConfig
    {
        // Variable interface of the bill; null when the bill has no variable support.
        private IVariableBill _ivb;
        /// <summary>
        /// Text buffer for the offset field. It keeps partial input such as a lone "-" across
        /// frames, because the int alone cannot hold that.
        /// </summary>
        private string _offBuf = "0";
        private string _unpauseBuf = "";
        private string _unpauseOffBuf = "0";

        private Vector2 _scrollPos = Vector2.zero;

        /// <summary>
        /// Seeds the three text buffers from the bill's current values, so the fields open showing
        /// the stored numbers rather than blanks or stale zeros.
        /// </summary>
        protected Dialog_BillConfig_Variable_Core(Bill_Production bill, IntVec3 pos, IVariableBill vbill)
            : base(bill, pos)
        {
            _ivb = vbill;
            if (_ivb != null)
            {
                _offBuf       = _ivb.VariableOffset.ToString();
                _unpauseOffBuf = _ivb.UnpauseVarOffset.ToString();
            }
            _unpauseBuf = bill.unpauseWhenYouHave.ToString();
        }

        // Unified computed target — delegated to IVariableBill.
        private int ComputedTarget => _ivb?.ComputedTarget ?? 0;

        // -----------------------------------------------------------------
        // Main window contents
        // -----------------------------------------------------------------
        public override void DoWindowContents(Rect inRect)
        {
            // Non-variable repeat modes, or bills without variable support,
            // use the vanilla dialog.
            if (bill.repeatMode != Bill_ProductionVariable.VarModeDef || _ivb == null)
            {
                base.DoWindowContents(inRect);
                return;
            }

            // The state returned here is handed back to CallPostfix further down, so the two calls
            // bracket the title, column and button drawing.
            float bisState = BISHelper.CallPrefix(this, inRect);

            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(40f, 0f, 400f, 34f), bill.LabelCap);

            // Two 17-pixel gaps (34 in all) are removed before the width is split three ways, and
            // the cast truncates. For example, width 800 gives (800-34)/3 = 255.33, so 255.
            float colWidth = (int)((inRect.width - 34f) / 3f);

            Rect leftRect   = new Rect(0f, 80f, colWidth, inRect.height - 80f);
            // The middle and right columns start at y 50 while the left starts at 80, and both
            // stop above the close button.
            Rect middleRect = new Rect(leftRect.xMax + 17f, 50f, colWidth, inRect.height - 50f - Window.CloseButSize.y);
            Rect rightRect  = new Rect(middleRect.xMax + 17f, 50f, 0f, inRect.height - 50f - Window.CloseButSize.y);
            // Setting xMax after construction stretches the right column to the window's right
            // edge, whatever is left after the first two columns.
            rightRect.xMax  = inRect.xMax;

            Text.Font = GameFont.Small;

            DrawMiddleColumnScrollable(middleRect);

            float ingredientY = rightRect.y;
            DoIngredientConfigPane(rightRect.x, ref ingredientY, rightRect.width, rightRect.height);

            DrawLeftColumn(leftRect);

            // -----------------------------------------------------------------
            // Info card, rename and variable settings buttons
            float topY = inRect.yMin + 50f;

            {
                float iconX = 0f;
                // The info card button appears only for recipes with exactly one product, and it
                // shifts the rename button 28 pixels right.
                if (bill.recipe.products.Count == 1)
                {
                    ThingDef product = bill.recipe.products[0].thingDef;
                    Widgets.InfoCardButton(iconX, topY, product, GenStuff.DefaultStuffFor(product));
                    iconX += 28f;
                }
                if (Widgets.ButtonImage(new Rect(iconX, topY, 24f, 24f), TexButton.Rename))
                    Find.WindowStack.Add(new Dialog_RenameBill(bill));

                // With one product, rename sits at x 28 and the settings button at 56; with none,
                // at 0 and 28. When IWActive is true, the button is pinned at 155 instead.
                float sX = Compatibility_ImprovedWorkbenches.IWActive ? 155f : 28f + iconX;

                if (Widgets.ButtonImage(new Rect(sX, topY, 24f, 24f), TexButton.OpenInspector))
                {
                    // Opens the table where the ten values and their notes are edited.
                    Find.WindowStack.Add(new Dialog_ModSettings_BillVariables());
                }
            }

            BISHelper.CallPostfix(this, inRect, bisState);

            // -- Filters are drawn while the bill temporarily reports TargetCount
            BillRepeatModeDef realMode = bill.repeatMode;
            // The repeat mode is swapped to TargetCount only for the filter drawing call, and then
            // put back to the variable mode in the next steps.
            bill.repeatMode = BillRepeatModeDefOf.TargetCount;

            IWBillConfigHelper.CallDrawFilters(this, inRect);

            bill.repeatMode = realMode;
        }

        // -----------------------------------------------------------------
        // Middle column wrapper — handles scrolling
        // -----------------------------------------------------------------
        private void DrawMiddleColumnScrollable(Rect colRect)
        {
            // The estimate is floored at 800. The extra 138 covers the 30- and 96-pixel output and
            // worker sections plus gaps. For example, a 390 estimate gives max(800, 528) = 800, so
            // scrolling starts whenever the column is shorter than 800.
            float estimatedHeight = Mathf.Max(800f, EstimateRepeatSectionHeight() + 30f + 4f + 96f + 8f);
            bool needsScroll = estimatedHeight > colRect.height;
            // When scrolling, the content is 16 pixels narrower to leave room for the vertical
            // scroll bar.
            Rect viewRect = needsScroll
                ? new Rect(0f, 0f, colRect.width - 16f, estimatedHeight)
                : new Rect(0f, 0f, colRect.width, estimatedHeight);

            // The Begin and End calls must be paired by the same needsScroll test, either a scroll
            // view or a plain group.
            if (needsScroll)
                Widgets.BeginScrollView(colRect, ref _scrollPos, viewRect);
            else
                GUI.BeginGroup(colRect);

            DrawMiddleColumnContent(viewRect);

            if (needsScroll)
                Widgets.EndScrollView();
            else
                GUI.EndGroup();
        }

        /// <summary>
        /// Adds a fixed height for each optional control that DrawMiddleColumnContent will show.
        /// For example, a weapon with hit points, quality and stuff, with pause off:
        /// 180+28+34+36+36+28+28 = 370, plus 20 = 390.
        /// </summary>
        private float EstimateRepeatSectionHeight()
        {
            float h = 180f;
            ThingDef product = bill.recipe.ProducedThingDef;
            if (product != null)
            {
                if (product.IsWeapon || product.IsApparel) h += 28f;
                if (product.IsApparel && product.apparel.careIfWornByCorpse) h += 28f;
                h += 34f;
                if (bill.recipe.products.Any(p => p.thingDef.useHitPoints)) h += 36f;
                if (product.HasComp(typeof(CompQuality))) h += 36f;
                if (product.MadeFromStuff) h += 28f;
            }
            h += 28f; // PauseWhenSatisfied checkbox
            // The 60 extra pixels cover the resume threshold controls that appear only while
            // pause-when-satisfied is on.
            if (bill.pauseWhenSatisfied) h += 60f;
            return h + 20f;
        }

        // -----------------------------------------------------------------
        // Middle column content — Variable UI + full vanilla Repeat mode
        // -----------------------------------------------------------------
        private void DrawMiddleColumnContent(Rect viewRect)
        {
            Listing_Standard ls = new Listing_Standard();
            ls.Begin(viewRect);

            // -- Repeat mode selector
            if (ls.ButtonText(bill.repeatMode.LabelCap))
                BillVariableUI.MakeRepeatMenu(bill);

            ls.Gap(12f);

            // -- Variable selector
            ls.Label("BillVar_SelectVariable".Translate() + ":");
            if (ls.ButtonText(BuildVarLabel(_ivb.SelectedVariable)))
                OpenVarDropdown();

            ls.Gap(4f);

            // -- Status: have / target (variable(value)offset)
            int varValue       = BillVariablesMod.Settings?.GetValue(_ivb.SelectedVariable) ?? 0;
            int computedTarget = ComputedTarget;
            int countNow       = bill.recipe.WorkerCounter.CountProducts(bill);
            string varName     = BillVariablesSettings.VarNames[(int)_ivb.SelectedVariable];
            // Gives positive and zero offsets an explicit sign. For example, 3 becomes "+3", 0
            // becomes "+0" and -5 stays "-5", so a value of 20 with offset -5 reads
            // "(name(20)-5)".
            string offString   = _ivb.VariableOffset >= 0
                ? "+" + _ivb.VariableOffset.ToString()
                : _ivb.VariableOffset.ToString();

            string status = "CurrentlyHave".Translate() + ": " + countNow.ToString() + " / " + computedTarget.ToString()
                + string.Format("  ({0}({1}){2})", varName, varValue, offString);

            string productsDesc = bill.recipe.WorkerCounter.ProductsDescription(bill);
            if (!productsDesc.NullOrEmpty())
                status += "\n" + "CountingProducts".Translate() + ": " + productsDesc.CapitalizeFirst();

            ls.Label(status);

            // -- Offset box (always visible)
            ls.Label("BillVar_Offset".Translate() + ":");
            {
                Rect offsetRect = ls.GetRect(24f);
                // The offset is copied into a local because a property cannot be passed by ref;
                // the edited value is written back after the entry call.
                int  tempOffset = _ivb.VariableOffset;
                Widgets.IntEntry(offsetRect, ref tempOffset, ref _offBuf);
                _ivb.VariableOffset = tempOffset;
                // Adds the spacing that GetRect leaves out, so the next row does not touch the
                // field.
                ls.Gap(ls.verticalSpacing);
            }

            // Tiny note below the offset field: negative offsets are allowed.
            Text.Font = GameFont.Tiny;
            // Half-transparent tiny text. Color and font are reset right after, so later labels
            // are unaffected.
            GUI.color = new Color(1f, 1f, 1f, 0.5f);
            ls.Label("BillVar_NegativeOffsetAllowed".Translate());
            GUI.color = Color.white;
            Text.Font = GameFont.Small;

            ls.Gap(4f);
            {
                ThingDef product = bill.recipe.ProducedThingDef;
                if (product != null)
                {
                    if (product.IsWeapon || product.IsApparel)
                        ls.CheckboxLabeled("IncludeEquipped".Translate(), ref bill.includeEquipped);
                    if (product.IsApparel && product.apparel.careIfWornByCorpse)
                        ls.CheckboxLabeled("IncludeTainted".Translate(), ref bill.includeTainted);

                    // Store destination
                    string destLabel = bill.GetIncludeSlotGroup() == null
                        ? "IncludeFromAll".Translate()
                        : "IncludeSpecific".Translate(SlotGroup.GetGroupLabel(bill.GetIncludeSlotGroup()));
                    if (ls.ButtonText(destLabel))
                    {
                        var opts = new List<FloatMenuOption>();
                        opts.Add(new FloatMenuOption(
                            "IncludeFromAll".Translate(),
                            () => bill.SetIncludeGroup(null)));
                        // The base dialog's stockpile options are appended after the "from all"
                        // choice, and selecting one sets the include group.
                        CallFillOutputDropdown(ref opts, "IncludeSpecific".Translate(),
                            slot => bill.SetIncludeGroup(slot));
                        Find.WindowStack.Add(new FloatMenu(opts));
                    }

                    if (bill.recipe.products.Any(p => p.thingDef.useHitPoints))
                    {
                        Widgets.FloatRange(ls.GetRect(32f), 975643279, ref bill.hpRange,
                            0f, 1f, "HitPoints", ToStringStyle.PercentZero);
                        // Both ends are rounded to whole percents. For example, 0.456 becomes
                        // 45.6, rounds to 46, and is stored as 0.46.
                        bill.hpRange.min = Mathf.Round(bill.hpRange.min * 100f) / 100f;
                        bill.hpRange.max = Mathf.Round(bill.hpRange.max * 100f) / 100f;
                    }
                    if (product.HasComp(typeof(CompQuality)))
                        Widgets.QualityRange(ls.GetRect(32f), 1098906561, ref bill.qualityRange);
                    if (product.MadeFromStuff)
                        ls.CheckboxLabeled("LimitToAllowedStuff".Translate(), ref bill.limitToAllowedStuff);
                }
            }

            // -- Pause when satisfied (before unpause config)
            ls.CheckboxLabeled("PauseWhenSatisfied".Translate(), ref bill.pauseWhenSatisfied);

            // -- Unpause threshold (visible when PauseWhenSatisfied is on)
            if (bill.pauseWhenSatisfied)
            {
                if (_ivb != null)
                {
                    // Same local-copy pattern as the offset, because the flag is a property.
                    bool useVar = _ivb.UseVarForUnpause;
                    ls.CheckboxLabeled("BillVar_UseVarForUnpause".Translate(), ref useVar);
                    _ivb.UseVarForUnpause = useVar;

                    if (_ivb.UseVarForUnpause)
                    {
                        // Variable selector for unpause
                        ls.Label("BillVar_UnpauseVariable".Translate() + ":");
                        string upLabel = BuildVarLabel(_ivb.UnpauseVariable);
                        if (ls.ButtonText(upLabel))
                            OpenUnpauseVarDropdown();

                        // Offset box for unpause
                        ls.Label("BillVar_Offset".Translate() + ":");
                        {
                            Rect offsetRect = ls.GetRect(24f);
                            int  tempO = _ivb.UnpauseVarOffset;
                            Widgets.IntEntry(offsetRect, ref tempO, ref _unpauseOffBuf);
                            _ivb.UnpauseVarOffset = tempO;
                            ls.Gap(ls.verticalSpacing);
                        }

                        int computedU = _ivb.ComputedUnpause;
                        string offLabelU = BillVariablesSettings.VarNames[(int)_ivb.UnpauseVariable];
                        string offStringU = _ivb.UnpauseVarOffset >= 0
                            ? $"+{_ivb.UnpauseVarOffset}"
                            : $"{_ivb.UnpauseVarOffset}";
                        ls.Label($"{"UnpauseWhenYouHave".Translate()}: {computedU}  ({offLabelU}{offStringU})");
                        // Rewritten every frame: the variable-based resume count is kept below the
                        // target and not below zero. For example, computed 50 with target 40 gives
                        // min(50, 39) = 39; target 0 gives max(0, -1) = 0.
                        bill.unpauseWhenYouHave = Mathf.Max(0, Mathf.Min(computedU, ComputedTarget - 1));
                    }
                    else
                    {
                        ls.Label("UnpauseWhenYouHave".Translate() + ": " + bill.unpauseWhenYouHave.ToString("F0"));
                        // Steps by the recipe's target adjustment, with 0 as the lower bound.
                        ls.IntEntry(ref bill.unpauseWhenYouHave, ref _unpauseBuf, bill.recipe.targetCountAdjustment, 0);
                        int unpauseLimit = ComputedTarget;
                        // A resume count at or above the target is pulled to target-1, and the
                        // buffer is rewritten so the field shows the clamped number. For example,
                        // target 10 with 12 entered becomes 9.
                        if (bill.unpauseWhenYouHave >= unpauseLimit)
                        {
                            bill.unpauseWhenYouHave = Mathf.Max(0, unpauseLimit - 1);
                            _unpauseBuf = bill.unpauseWhenYouHave.ToStringCached();
                        }
                    }
                }
                else
                {
                    ls.Label("UnpauseWhenYouHave".Translate() + ": " + bill.unpauseWhenYouHave.ToString("F0"));
                    ls.IntEntry(ref bill.unpauseWhenYouHave, ref _unpauseBuf,
                        bill.recipe.targetCountAdjustment, 0);
                    int unpauseLimit = ComputedTarget;
                    if (bill.unpauseWhenYouHave >= unpauseLimit)
                    {
                        bill.unpauseWhenYouHave = Mathf.Max(0, unpauseLimit - 1);
                        _unpauseBuf = bill.unpauseWhenYouHave.ToStringCached();
                    }
                }
            }

            // -- Output to drop off (Store)
            ls.Gap();
            Listing_Standard outputListing = ls.BeginSection(30f);
            // The store mode's label is used as a format string, with the slot group's label, or
            // an empty string when none is set, filling its placeholder.
            string outLabel = string.Format(
                bill.GetStoreMode().LabelCap,
                bill.GetSlotGroup() != null ? SlotGroup.GetGroupLabel(bill.GetSlotGroup()) : ""
            );
            // An output stockpile that cannot hold the products gets an "incompatible" suffix and
            // tiny text. The font is reset before the menu opens and again after the button.
            if (bill.GetSlotGroup() != null && !bill.recipe.WorkerCounter.CanPossiblyStore(bill, bill.GetSlotGroup()))
            {
                outLabel += " (" + "IncompatibleLower".Translate() + ")";
                Text.Font = GameFont.Tiny;
            }
            if (outputListing.ButtonText(outLabel))
            {
                Text.Font = GameFont.Small;
                List<FloatMenuOption> opts = new List<FloatMenuOption>();
                // Store modes are listed by listOrder. The specific-stockpile mode is expanded
                // through the base dialog's helper, while every other mode becomes one option with
                // no slot group.
                foreach (BillStoreModeDef localDef in from x in DefDatabase<BillStoreModeDef>.AllDefs
                                                      orderby x.listOrder
                                                      select x)
                {
                    if (localDef == BillStoreModeDefOf.SpecificStockpile)
                    {
                        CallFillOutputDropdown(ref opts,
                            BillStoreModeDefOf.SpecificStockpile.LabelCap,
                            slot => bill.SetStoreMode(BillStoreModeDefOf.SpecificStockpile, slot));
                    }
                    else
                    {
                        opts.Add(new FloatMenuOption(
                            localDef.LabelCap,
                            delegate { bill.SetStoreMode(localDef, null); }
                        ));
                    }
                }
                Find.WindowStack.Add(new FloatMenu(opts));
            }
            Text.Font = GameFont.Small;
            ls.EndSection(outputListing);

            // -- Worker selector
            ls.Gap();
            Listing_Standard workersListing = ls.BeginSection(96f);

            // Label precedence: a named pawn first, then slaves-only (Ideology), mechs-only,
            // non-mechs-only (both Biotech), and otherwise any worker.
            string pawnRestrictionLabel = bill.PawnRestriction != null
                ? bill.PawnRestriction.LabelShortCap
                : (ModsConfig.IdeologyActive  && bill.SlavesOnly    ? (string)"AnySlave".Translate()
                : (ModsConfig.BiotechActive   && bill.MechsOnly     ? (string)"AnyMech".Translate()
                : (ModsConfig.BiotechActive   && bill.NonMechsOnly  ? (string)"AnyNonMech".Translate()
                : (string)"AnyWorker".Translate())));

            Widgets.Dropdown(
                workersListing.GetRect(30f),
                bill,
                b => b.PawnRestriction,
                b => CallGeneratePawnRestrictionOptions(),
                pawnRestrictionLabel);

            // The skill range from 0 to 20 is offered only when no pawn is named, the recipe has a
            // work skill, and the bill is not mechs-only.
            if (bill.PawnRestriction == null && bill.recipe.workSkill != null && !bill.MechsOnly)
            {
                workersListing.Label("AllowedSkillRange".Translate(bill.recipe.workSkill.label) + ":");
                workersListing.IntRange(ref bill.allowedSkillRange, 0, 20);
            }

            ls.EndSection(workersListing);

            ls.End();
        }

        // -----------------------------------------------------------------
        // Helpers
        // -----------------------------------------------------------------
        private string BuildVarLabel(PlanVariable v)
        {
            // The enum value is cast to an index into the ten names, values and notes. With no
            // game component, the value shows as 0 with no note. For example, value 12 with note
            // "meals" gives "name = 12  [meals]".
            string name = BillVariablesSettings.VarNames[(int)v];
            int    val  = BillVariablesGameComp.Instance?.values[(int)v] ?? 0;
            string note = BillVariablesGameComp.Instance?.notes  [(int)v] ?? "";
            return string.IsNullOrEmpty(note)
                ? $"{name} = {val}"
                : $"{name} = {val}  [{note}]";
        }

        private void OpenVarDropdown()
        {
            var opts = new List<FloatMenuOption>();
            // One option for each of the ten variables. idx is copied so that each lambda keeps
            // its own index instead of the final loop value.
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
            {
                int idx = i;
                opts.Add(new FloatMenuOption(
                    BuildVarLabel((PlanVariable)idx),
                    () => { if (_ivb != null) _ivb.SelectedVariable = (PlanVariable)idx; }
                ));
            }
            Find.WindowStack.Add(new FloatMenu(opts));
        }

        private void OpenUnpauseVarDropdown()
        {
            var opts = new List<FloatMenuOption>();
            for (int i = 0; i < BillVariablesSettings.VarCount; i++)
            {
                int idx = i;
                opts.Add(new FloatMenuOption(
                    BuildVarLabel((PlanVariable)idx),
                    () => { if (_ivb != null) _ivb.UnpauseVariable = (PlanVariable)idx; }
                ));
            }
            Find.WindowStack.Add(new FloatMenu(opts));
        }

        /// <summary>
        /// Calls the base dialog's non-public option builder by reflection. When it cannot be found
        /// or throws, a warning is logged where applicable and the public utility builds the
        /// options instead.
        /// </summary>
        private IEnumerable<Widgets.DropdownMenuElement<Pawn>> CallGeneratePawnRestrictionOptions()
        {
            try
            {
                MethodInfo mi = typeof(Dialog_BillConfig).GetMethod(
                    "GeneratePawnRestrictionOptions",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (mi != null)
                    return mi.Invoke(this, null) as IEnumerable<Widgets.DropdownMenuElement<Pawn>>;
            }
            catch (Exception ex)
            {
                Log.Warning("[BillVariables] GeneratePawnRestrictionOptions failed: " + ex.Message);
            }
            // Fallback: use the public static API directly
            return BillDialogUtility.GetPawnRestrictionOptionsForBill(bill);
        }

        // -----------------------------------------------------------------
        private void CallFillOutputDropdown(ref List<FloatMenuOption> opts, string prefix,
            Action<ISlotGroup> selected)
        {
            // Asks the base dialog's non-public method to append slot-group options to opts. If
            // the method is not found, nothing is added; if it throws, a warning is logged and the
            // list keeps whatever it already had.
            try
            {
                MethodInfo mi = typeof(Dialog_BillConfig).GetMethod(
                    "FillOutputDropdownOptions",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                mi?.Invoke(this, new object[] { opts, prefix, selected });
            }
            catch (Exception ex)
            {
                Log.Warning("[BillVariables] FillOutputDropdownOptions failed: " + ex.Message);
            }
        }

        // -----------------------------------------------------------------
        private void DrawLeftColumn(Rect rect)
        {
            Listing_Standard leftListing = new Listing_Standard();
            leftListing.Begin(rect);

            // The button shows the current state, and clicking it flips bill.suspended and plays a
            // click.
            if (bill.suspended)
            {
                if (leftListing.ButtonText("Suspended".Translate()))
                { bill.suspended = false; SoundDefOf.Click.PlayOneShotOnCamera(); }
            }
            else
            {
                if (leftListing.ButtonText("NotSuspended".Translate()))
                { bill.suspended = true; SoundDefOf.Click.PlayOneShotOnCamera(); }
            }

            StringBuilder recipeText = new StringBuilder();
            if (bill.recipe.description != null)
            {
                recipeText.AppendLine(bill.recipe.description);
                recipeText.AppendLine();
            }
            recipeText.AppendLine("WorkAmount".Translate() + ": " + bill.recipe.WorkAmountTotal(null).ToStringWorkAmount());
            recipeText.AppendLine("BillRequires".Translate() + ": ");
            // Ingredients whose filter summary is empty are skipped.
            foreach (var ic in bill.recipe.ingredients)
                if (!ic.filter.Summary.NullOrEmpty())
                    recipeText.AppendLine(" - " + bill.recipe.IngredientValueGetter.BillRequirementsDescription(bill.recipe, ic));
            if (!bill.recipe.skillRequirements.NullOrEmpty())
            {
                recipeText.AppendLine("MinimumSkills".Translate());
                recipeText.AppendLine(bill.recipe.MinSkillString);
            }
            Text.Font = GameFont.Small;
            string recipeStr = recipeText.ToString();
            // The text is measured at Small size and dropped to Tiny if it is taller than the
            // column. The font is restored after the label.
            if (Text.CalcHeight(recipeStr, rect.width) > rect.height)
                Text.Font = GameFont.Tiny;
            leftListing.Label(recipeStr);
            Text.Font = GameFont.Small;
            leftListing.End();
        }
    }
}
