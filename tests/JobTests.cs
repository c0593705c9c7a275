/*
 * One test for each job of shared/JOBS.md, in its order, through the mod as the host joins it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ImprovedWorkbenches;
using RimWorld;
using SaveStorageSettings;
using StandIn;
using Verse;
using Xunit;

namespace BillVariables.Tests
{
    public class JobTests : HostTest
    {
        /// <summary>
        /// The label of the variable repeat mode, used both to pick it from the repeat-mode menu
        /// and to find its button in the bill row.
        /// </summary>
        private const string VarMode = "Do until you have variable";

        [Fact]
        public void ModStart_LoadsSettingsAppliesPatchesAndDetectsTheOtherMods()
        {
            Assert.Equal(10, BillVariablesMod.Settings.values.Length);
            Assert.All(BillVariablesMod.Settings.notes, note => Assert.NotNull(note));
            Assert.Contains("[BillVariables] Build #55", Log.Lines);
            Assert.Contains("[BillVariables] BWM detected. Compatibility mode active.", Log.Lines);
            Assert.Contains("[BillVariables] SSS detected. Compatibility mode active.", Log.Lines);
            Assert.Contains("[BillVariables] BillIngredientSource detected. Compatibility mode active.", Log.Lines);
            // A detected Save Storage Settings must not produce any warning line from the mod, so
            // the integration is expected to find everything it hooks.
            Assert.DoesNotContain(Log.Lines, line => line.StartsWith("Warning: [BillVariables] SSS"));
        }

        [Fact]
        public void NewBill_BecomesAVariableBill()
        {
            Bill_Production bill = NewBill(Recipe("Stew"));
            Assert.IsType<Bill_ProductionVariable>(bill);
            Assert.Equal("Stew", bill.recipe.defName);
            // A recipe with an unfinished thing must yield the unfinished-thing subclass, not the
            // plain variable bill.
            Assert.IsType<Bill_ProductionVariableWithUft>(NewBill(Recipe("Rifle", uft: true)));
        }

        [Fact]
        public void RepeatModeMenu_OffersTheVariableMode_RefusedForUncountableProducts()
        {
            Bill_Production bill = NewBill(Recipe("Meal"));
            BillRepeatModeUtility.MakeConfigFloatMenu(bill);
            Screen.Click(VarMode);
            Screen.Frame();
            Assert.Same(Bill_ProductionVariable.VarModeDef, bill.repeatMode);

            // With countable false the recipe has no products, so there is nothing to count
            // against a target.
            Bill_Production art = NewBill(Recipe("Art", countable: false));
            BillRepeatModeUtility.MakeConfigFloatMenu(art);
            Screen.Click(VarMode);
            Screen.Frame();
            // The choice is refused: the bill stays in RepeatCount, the mode a new bill starts
            // with in the game, and a message is drawn instead.
            Assert.Same(BillRepeatModeDefOf.RepeatCount, art.repeatMode);
            Assert.True(WasDrawn("message RecipeCannotHaveTargetCount"));
        }

        [Fact]
        public void WorkDecision_RunsUntilVariablePlusOffset()
        {
            RecipeDef recipe = Recipe("Pie");
            Bill_Production bill = VarBill(recipe, 50, 10);
            // Worked case: target is AA 50 plus offset 10, so 60; with 59 in stock the bill still
            // has work to do.
            Stock(recipe, 59);
            Assert.True(bill.ShouldDoNow());
            // A suspended bill never runs, even below its target.
            bill.suspended = true;
            Assert.False(bill.ShouldDoNow());
            bill.suspended = false;
            // One more item brings the stock to 60, equal to the target, so the bill stops.
            Stock(recipe, 1);
            Assert.False(bill.ShouldDoNow());

            var uftBill = (Bill_ProductionWithUft)VarBill(Recipe("Blade", uft: true), 50, 10);
            // Completing an iteration must release the bound unfinished thing and leave
            // repeatCount at 1.
            uftBill.SetBoundUft(new UnfinishedThing());
            uftBill.Notify_IterationCompleted(null, new List<Thing>());
            Assert.Null(uftBill.BoundUft);
            Assert.Equal(1, uftBill.repeatCount);
        }

        [Fact]
        public void BillRow_ShowsProgressAndButtons()
        {
            RecipeDef recipe = Recipe("Soup");
            Bill_Production bill = VarBill(recipe, 50, 10);
            Stock(recipe, 12);
            Draw(bill);
            // The row label reads stock/target with the variable and offset: 12 in stock against
            // 50 + 10 = 60.
            Assert.True(WasDrawn("label 12/60 (AA+10)"));
            Assert.True(WasDrawn("button " + VarMode));
            // Each of these buttons must lie wholly inside the 400-wide row.
            foreach (string button in new[] { "Details...", VarMode, "Plus", "Minus" })
                Assert.InRange(Screen.Placed[button].x, 0f, 400f - Screen.Placed[button].width);
            Screen.Click("Plus");
            Screen.Click("Details...");
            Draw(bill);
            // Plus raises the offset by one, from 10 to 11, so the target becomes 61.
            Assert.Equal(11, ((IVariableBill)bill).VariableOffset);
            Assert.NotNull(Open<Dialog_BillConfig_Variable>());

            bill.pauseWhenSatisfied = true;
            bill.paused = true;
            // When paused, the text leads with the unpause threshold, here 5, which is the game's
            // default for unpauseWhenYouHave, then 12/61 for the new offset.
            Assert.Equal("(5) 12/61 (AA+11)", bill.RepeatInfoText);
            Screen.Click("Unpause");
            Draw(bill);
            Assert.True(WasDrawn("label  Paused"));
            Assert.InRange(Screen.Placed["Unpause"].x, 0f, 400f - Screen.Placed["Unpause"].width);
            Assert.False(bill.paused);

            // A bill with an unfinished thing must draw the same Unpause button, also inside the
            // row.
            Bill_Production uftBill = VarBill(Recipe("Stew", uft: true), 50, 10);
            uftBill.pauseWhenSatisfied = uftBill.paused = true;
            Draw(uftBill);
            Assert.True(WasDrawn("button Unpause"));
            Assert.InRange(Screen.Placed["Unpause"].x, 0f, 400f - Screen.Placed["Unpause"].width);
        }

        [Fact]
        public void DetailsDialog_EditsTheVariableBill()
        {
            Bill_Production bill = VarBill(Recipe("Bread"), 50, 10);
            var vb = (IVariableBill)bill;
            // BB at index 1 is given 30 so that choosing it in the dialog changes the target.
            BillVariablesGameComp.Instance.values[1] = 30;
            Find.WindowStack.Add(new Dialog_BillConfig_Variable(bill, new IntVec3()));
            Screen.Click("AA = 50");
            Screen.Type("Offset:", "-5");
            Screen.Click("NotSuspended");
            Screen.Click("Rename");
            Screen.Click("OpenInspector");
            Screen.Frame();
            // The choice between variables offers BB with its value; picking it replaces AA.
            Screen.Click("BB = 30");
            Screen.Frame();
            Screen.Frame();
            Assert.Equal(PlanVariable.BB, vb.SelectedVariable);
            Assert.Equal(-5, vb.VariableOffset);
            Assert.True(bill.suspended);
            Assert.NotNull(Open<Dialog_RenameBill>());
            Assert.NotNull(Open<Dialog_ModSettings_BillVariables>());
            // No stock is on this map, and the target is BB 30 with offset -5, so 25.
            Assert.True(WasDrawn("label CurrentlyHave: 0 / 25  (BB(30)-5)"));

            // Outside the variable mode the dialog falls back to the game's repeat-count row.
            bill.repeatMode = BillRepeatModeDefOf.RepeatCount;
            Screen.Frame();
            Assert.True(WasDrawn("label RepeatCount"));
        }

        [Fact]
        public void PerSaveEditor_EditsTheGameValues_SavedWithTheGame()
        {
            Find.WindowStack.Add(new Dialog_ModSettings_BillVariables());
            // The first field labelled DD holds its value; the one marked #2 is its note. DD sits
            // at index 3, after AA, BB and CC.
            Screen.Type("<b>DD</b>", "42");
            Screen.Type("<b>DD</b>#2", "steel bars");
            Screen.Frame();
            string save = Path.GetTempFileName();
            GameDataSaveLoader.SaveGame(save);
            // Each per-game value is written under its own element named after the variable.
            Assert.Contains("<gameVar_DD>42</gameVar_DD>", File.ReadAllText(save));
            // Loading builds a new Game, so the values read back come from the loaded component
            // and not the one that was edited.
            GameDataSaveLoader.LoadGame(save);
            Assert.Equal(42, BillVariablesGameComp.Instance.values[3]);
            Assert.Equal("steel bars", BillVariablesGameComp.Instance.notes[3]);
        }

        [Fact]
        public void ModSettingsWindow_EditsTheFallbackValues_SavedInTheSettingsFile()
        {
            // The last handle is taken because other tests add more BillVariablesMod handles to
            // the same list.
            BillVariablesMod mod = LoadedModManager.ModHandles.OfType<BillVariablesMod>().Last();
            Find.WindowStack.Add(new Dialog_ModSettings(mod));
            Screen.Type("<b>CC</b>", "33");
            Screen.Frame();
            Assert.True(WasDrawn("label Bill Variables"));
            // One value label for each of the ten variables.
            Assert.Equal(10, Screen.Drawn.Count(line => line.StartsWith("label <b>")));
            Screen.Click("CloseButton");
            Screen.Frame();

            // A new mod instance reads the settings file again, so 33 at index 2 shows that
            // closing the window wrote it.
            LoadedModManager.ModHandles.Add(new BillVariablesMod(mod.Content));
            Assert.Equal(33, BillVariablesMod.Settings.values[2]);
            // With no game, GetValue falls back to the mod settings instead of the per-game
            // values.
            EndGame();
            Assert.Equal(33, BillVariablesMod.Settings.GetValue(PlanVariable.CC));
        }

        [Fact]
        public void BillSaveLoadAndClone_KeepTheVariableFields()
        {
            // Both the plain variable bill and its unfinished-thing form are checked.
            foreach (Bill_Production bill in new[] { NewBill(Recipe("Chair")), NewBill(Recipe("Bow", uft: true)) })
            {
                var vb = (IVariableBill)bill;
                vb.SelectedVariable = PlanVariable.EE;
                vb.VariableOffset = -3;
                vb.UnpauseVariable = PlanVariable.FF;
                vb.UnpauseVarOffset = 4;
                vb.UseVarForUnpause = true;
                string file = Path.GetTempFileName();
                Bill saved = bill, loaded = null;
                Scribe.InitSaving(file, "bill");
                Scribe_Deep.Look(ref saved, "bill");
                Scribe.FinalizeSaving();
                Scribe.InitLoading(file);
                Scribe_Deep.Look(ref loaded, "bill");
                Scribe.FinalizeLoading();
                Assert.Contains("<billVar_selectedVariable>EE</billVar_selectedVariable>", File.ReadAllText(file));
                // The loaded copy and an in-memory clone must both keep the bill's type and all
                // five variable fields.
                foreach (Bill copy in new[] { loaded, bill.Clone() })
                {
                    Assert.IsType(bill.GetType(), copy);
                    Assert.Equal(Fields(bill), Fields(copy));
                }
            }
        }

        [Fact]
        public void PlainBillInVariableMode_NeverRuns_AndOpensTheWrapperDialog()
        {
            RecipeDef recipe = Recipe("Plank");
            // Made directly rather than through MakeNewBill, this bill is a plain Bill_Production
            // that only carries the variable mode.
            var bill = new Bill_Production(recipe) { repeatMode = Bill_ProductionVariable.VarModeDef };
            // It joins the stack of a work table made for another bill of the same recipe.
            NewBill(recipe).billStack.AddBill(bill);
            // Without variable fields the repeat text is just the mode's label, and the bill never
            // runs.
            Assert.Equal(VarMode, bill.RepeatInfoText);
            Assert.False(bill.ShouldDoNow());
            Screen.Click("Details...");
            Draw(bill);
            Assert.NotNull(Open<Dialog_BillConfig_VanillaWrapper>());
        }

        [Fact]
        public void ImprovedWorkbenches_MirrorsVariableFields_AndReachesItsMembers()
        {
            RecipeDef recipe = Recipe("Shirt");
            Bill_Production source = VarBill(recipe, 20, 7);
            ((IVariableBill)source).SelectedVariable = PlanVariable.GG;
            ((IVariableBill)source).UseVarForUnpause = true;
            Bill_Production destination = NewBill(recipe);
            // Mirroring must copy the variable repeat mode as well as the five variable fields.
            new ExtendedBillDataStorage().MirrorBills(source, destination);
            Assert.Same(Bill_ProductionVariable.VarModeDef, destination.repeatMode);
            Assert.Equal(Fields(source), Fields(destination));

            Find.WindowStack.Add(new Dialog_BillConfig(source, new IntVec3()));
            Screen.Frame();
            Screen.Frame();
            // Opening the game's dialog for a variable bill leaves the variable dialog as the only
            // window.
            Assert.IsType<Dialog_BillConfig_Variable>(Assert.Single(Find.WindowStack.Windows));
            // The Improved Workbenches checkbox must still be drawn inside the variable dialog.
            Assert.True(WasDrawn("checkbox Count equipped = True"));

            // After Copy and a redraw the flag is clear again, and the last bill in the stack
            // carries the source's variable fields.
            BillStack_DoListing_Detour.BlockButtonDraw = true;
            Screen.Click("Copy");
            Draw(source);
            Assert.False(BillStack_DoListing_Detour.BlockButtonDraw);
            Assert.Equal(Fields(source), Fields(source.billStack.Last()));
        }

        [Fact]
        public void SaveStorageSettings_ExportAndImport_KeepVariableBills()
        {
            RecipeDef recipe = Recipe("Tunic");
            Bill_Production first = VarBill(recipe, 0, 1);
            Bill_Production second = NewBill(recipe, first.billStack);
            second.repeatMode = Bill_ProductionVariable.VarModeDef;
            ((IVariableBill)second).SelectedVariable = PlanVariable.HH;
            ((IVariableBill)second).VariableOffset = 2;
            var file = new FileInfo(Path.GetTempFileName());
            Assert.True(IOUtil.SaveCraftingSettings(first.billStack, file));
            // The exported file must carry the mod's marked data block next to the bills.
            Assert.Contains("BV_DATA_START", File.ReadAllText(file.FullName));

            List<Bill> loaded = IOUtil.LoadCraftingBills(file);
            Assert.Equal(new[] { Fields(first), Fields(second) }, loaded.Select(Fields));
            // The stub's VanillaRepeatMode knows only the game's three modes and turns any other
            // to RepeatCount, so the variable mode here can only come from the mod's data block.
            Assert.All(loaded, bill => Assert.Same(Bill_ProductionVariable.VarModeDef, ((Bill_Production)bill).repeatMode));
        }

        [Fact]
        public void BillIngredientSource_DrawsItsOptionInTheVariableDialog()
        {
            Bill_Production bill = VarBill(Recipe("Stool"), 5, 0);
            Find.WindowStack.Add(new Dialog_BillConfig_Variable(bill, new IntVec3()));
            Screen.Click("Ingredients from stockpiles only");
            Screen.Frame();
            Assert.True(WasDrawn("checkbox Ingredients from stockpiles only = True"));
            // Ticking the option must record the bill in that mod's own list.
            Assert.Contains(bill, BillIngredientSource.Patch_Dialog_BillConfig_DoWindowContents.StockpilesOnly);
        }
    }
}
