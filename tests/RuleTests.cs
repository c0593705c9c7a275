/*
 * The rules the jobs rest on: the target and unpause arithmetic, the pause branches of
 * ShouldDoNow, the dialog's unpause limit and the Save Storage Settings data block.
 */
using System.IO;
using System.Linq;
using RimWorld;
using SaveStorageSettings;
using StandIn;
using Verse;
using Xunit;

namespace BillVariables.Tests
{
    public class RuleTests : HostTest
    {
        [Fact]
        public void TargetAndUnpause_AreVariablePlusOffset_ClampedAtZero_GameBeforeSettings()
        {
            IVariableBill bill = null;
            foreach (bool uft in new[] { false, true })
            {
                // Worked case: 50 - 60 = -10, which is clamped to a target of 0.
                bill = (IVariableBill)VarBill(Recipe("Nail" + uft, uft: uft), 50, -60);
                Assert.Equal(0, bill.ComputedTarget);
                bill.VariableOffset = 10;
                Assert.Equal(60, bill.ComputedTarget);

                ((Bill_Production)bill).unpauseWhenYouHave = 7;
                // Until UseVarForUnpause is set, the bill's own threshold of 7 is used.
                Assert.Equal(7, bill.ComputedUnpause);
                bill.UseVarForUnpause = true;
                bill.UnpauseVariable = PlanVariable.BB;
                BillVariablesGameComp.Instance.values[1] = 20;
                bill.UnpauseVarOffset = -5;
                // BB 20 with unpause offset -5 gives 15; -30 would give -10, clamped to 0.
                Assert.Equal(15, bill.ComputedUnpause);
                bill.UnpauseVarOffset = -30;
                Assert.Equal(0, bill.ComputedUnpause);
            }

            // While a game exists its AA of 50 wins over the settings value, so the target stays
            // 60.
            BillVariablesMod.Settings.values[0] = 7;
            Assert.Equal(60, bill.ComputedTarget);
            EndGame();
            // With no game, AA comes from the settings: 7 + 10 = 17.
            Assert.Equal(17, bill.ComputedTarget);
            // The settings are static and shared by all tests, so the value is put back.
            BillVariablesMod.Settings.values[0] = 0;
        }

        [Fact]
        public void ShouldDoNow_PausesAtTarget_UnpausesAtTheThresholdOrTheSecondVariable()
        {
            foreach (bool uft in new[] { false, true })
            {
                RecipeDef recipe = Recipe("Cloth" + uft, uft: uft);
                Bill_Production bill = VarBill(recipe, 10, 0);
                bill.pauseWhenSatisfied = true;
                bill.unpauseWhenYouHave = 4;
                Thing stock = Stock(recipe, 10);
                // Stock 10 meets the target 10, so the bill pauses.
                Assert.False(bill.ShouldDoNow());
                Assert.True(bill.paused);
                stock.stackCount = 5;
                // At 5 it is still above the threshold 4 and stays paused; at 4 it resumes.
                Assert.False(bill.ShouldDoNow());
                stock.stackCount = 4;
                Assert.True(bill.ShouldDoNow());

                // Stock at the target again pauses the bill before the unpause source is switched
                // to BB.
                stock.stackCount = 10;
                bill.ShouldDoNow();
                ((IVariableBill)bill).UseVarForUnpause = true;
                ((IVariableBill)bill).UnpauseVariable = PlanVariable.BB;
                BillVariablesGameComp.Instance.values[1] = 6;
                stock.stackCount = 7;
                // With BB at 6 and no offset, 7 keeps the bill paused and 6 resumes it.
                Assert.False(bill.ShouldDoNow());
                stock.stackCount = 6;
                Assert.True(bill.ShouldDoNow());

                stock.stackCount = 10;
                bill.ShouldDoNow();
                // With pauseWhenSatisfied off, the paused flag is cleared even with stock at the
                // target.
                bill.pauseWhenSatisfied = false;
                bill.ShouldDoNow();
                Assert.False(bill.paused);
            }
        }

        [Fact]
        public void DetailsDialog_KeepsTheUnpauseThresholdBelowTheTarget()
        {
            Bill_Production bill = VarBill(Recipe("Rope"), 10, 0);
            bill.pauseWhenSatisfied = true;
            Find.WindowStack.Add(new Dialog_BillConfig_Variable(bill, new IntVec3()));
            Screen.Type("UnpauseWhenYouHave: 5", "12");
            Screen.Frame();
            // The threshold is held below the target of 10, so the typed 12 becomes 9.
            Assert.Equal(9, bill.unpauseWhenYouHave);

            ((IVariableBill)bill).UseVarForUnpause = true;
            ((IVariableBill)bill).UnpauseVariable = PlanVariable.BB;
            BillVariablesGameComp.Instance.values[1] = 3;
            Screen.Frame();
            // With BB as the unpause source, each frame writes its value 3 into the threshold; 50
            // is again limited to 9.
            Assert.Equal(3, bill.unpauseWhenYouHave);
            BillVariablesGameComp.Instance.values[1] = 50;
            Screen.Frame();
            Assert.Equal(9, bill.unpauseWhenYouHave);
        }

        [Fact]
        public void SaveStorageSettingsBlock_SkipsPlainBillsAndUnknownKeys()
        {
            RecipeDef hat = Recipe("Hat"), cap = Recipe("Cap");
            Bill_Production variable = VarBill(cap, 0, 8);
            variable.billStack.AddBill(new Bill_Production(hat) { repeatMode = BillRepeatModeDefOf.Forever });
            var file = new FileInfo(Path.GetTempFileName());
            IOUtil.SaveCraftingSettings(variable.billStack, file);
            Assert.DoesNotContain("recipe:Hat", File.ReadAllText(file.FullName));
            // An unknown key is put just before the offset line, which must still be read.
            File.WriteAllText(file.FullName, File.ReadAllText(file.FullName).Replace("bv_variableOffset:8", "bv_unknown:1\nbv_variableOffset:8"));

            var loaded = IOUtil.LoadCraftingBills(file).Cast<Bill_Production>().ToList();
            Bill_Production loadedHat = loaded.Single(b => b.recipe == hat);
            Assert.Same(BillRepeatModeDefOf.Forever, loadedHat.repeatMode);
            // The plain bill keeps its Forever mode and the offset default of 0.
            Assert.Equal(0, ((IVariableBill)loadedHat).VariableOffset);
            Assert.Equal(8, ((IVariableBill)loaded.Single(b => b.recipe == cap)).VariableOffset);
        }
    }
}
