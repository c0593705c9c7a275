/*
 * The host's part for the tests: the mod folder and the three stand-in mods are loaded once, as
 * the start does, and each test gets a new game with one empty map and no open window.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BillVariables.Tests
{
    public abstract class HostTest
    {
        private static bool loaded;

        protected HostTest()
        {
            if (!loaded)
            {
                loaded = true;
                string root = Path.Combine(Path.GetDirectoryName(typeof(HostTest).Assembly.Location), "..", "..");
                GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "BillVariablesTests-" + Guid.NewGuid());
                LoadedModManager.LoadMods(root, Path.Combine(root, "stubs", "ImprovedWorkbenches"),
                    Path.Combine(root, "stubs", "SaveStorageSettings"), Path.Combine(root, "stubs", "BillIngredientSource"));
                StaticConstructorOnStartupUtility.CallAll();
            }
            foreach (Window w in Find.WindowStack.Windows.ToList())
                w.Close();
            Current.Game = new Game();
            Current.Game.InitNewGame();
        }

        /// <summary>A recipe of one product (none when it can't be counted), in the def database.</summary>
        protected static RecipeDef Recipe(string defName, bool countable = true, bool uft = false)
        {
            var recipe = new RecipeDef { defName = defName, label = defName.ToLower() };
            if (countable)
                recipe.products.Add(new ThingDefCountClass { thingDef = new ThingDef { defName = defName + "Product", label = "product" } });
            if (uft)
                recipe.unfinishedThingDef = new ThingDef { defName = "Unfinished" + defName };
            DefDatabase<RecipeDef>.Add(recipe);
            return recipe;
        }

        /// <summary>A new bill made as the game makes it, in the given stack or on a new work table of the map.</summary>
        protected static Bill_Production NewBill(RecipeDef recipe, BillStack stack = null)
        {
            stack ??= ((Building_WorkTable)GenSpawn.Spawn(new Building_WorkTable(), new IntVec3(), Current.Game.CurrentMap)).billStack;
            var bill = (Bill_Production)recipe.MakeNewBill();
            stack.AddBill(bill);
            return bill;
        }

        /// <summary>A new bill in the variable mode, with the game's AA at value and the given offset.</summary>
        protected static Bill_Production VarBill(RecipeDef recipe, int value, int offset)
        {
            Bill_Production bill = NewBill(recipe);
            bill.repeatMode = Bill_ProductionVariable.VarModeDef;
            BillVariablesGameComp.Instance.values[0] = value;
            ((IVariableBill)bill).VariableOffset = offset;
            return bill;
        }

        /// <summary>The five variable fields of a variable bill.</summary>
        protected static object Fields(Bill bill)
        {
            var b = (IVariableBill)bill;
            return (b.SelectedVariable, b.VariableOffset, b.UnpauseVariable, b.UnpauseVarOffset, b.UseVarForUnpause);
        }

        /// <summary>Draws the bill's row in its stack as the only thing on the screen.</summary>
        protected static void Draw(Bill bill)
        {
            StandIn.Screen.Drawn.Clear();
            bill.DoInterface(0f, 0f, 400f, 0);
        }

        /// <summary>Back to no game: the mod's component is no longer the current one.</summary>
        protected static void EndGame()
        {
            Current.Game = null;
            typeof(BillVariablesGameComp).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Puts a stack of the recipe's product on the map.</summary>
        protected static Thing Stock(RecipeDef recipe, int count) =>
            GenSpawn.Spawn(new Thing { def = recipe.products[0].thingDef, stackCount = count }, new IntVec3(), Current.Game.CurrentMap);

        protected static bool WasDrawn(string line) => StandIn.Screen.Drawn.Contains(line);

        protected static T Open<T>() where T : Window => Find.WindowStack.WindowOfType<T>();
    }
}
