/*
 * Stand-in for the mod Save Storage Settings, written from BillVariables' calls only: a bill stack
 * saved to a text file and loaded back as new bills. Each bill is a BILL line, key:value lines and
 * an END line; loading stops at the first line that starts no bill.
 */
using System.Collections.Generic;
using System.IO;
using RimWorld;
using Verse;

namespace SaveStorageSettings
{
    public static class IOUtil
    {
        public static bool SaveCraftingSettings(BillStack bills, FileInfo fi)
        {
            using (var writer = new StreamWriter(fi.FullName))
                foreach (Bill b in bills)
                {
                    if (!(b is Bill_Production bill)) continue;
                    writer.WriteLine("BILL");
                    writer.WriteLine("recipeDefName:" + bill.recipe.defName);
                    writer.WriteLine("repeatMode:" + bill.repeatMode.defName);
                    writer.WriteLine("repeatCount:" + bill.repeatCount);
                    writer.WriteLine("targetCount:" + bill.targetCount);
                    writer.WriteLine("pauseWhenSatisfied:" + bill.pauseWhenSatisfied);
                    writer.WriteLine("unpauseWhenYouHave:" + bill.unpauseWhenYouHave);
                    writer.WriteLine("suspended:" + bill.suspended);
                    writer.WriteLine("END");
                }
            return true;
        }

        public static List<Bill> LoadCraftingBills(FileInfo fi)
        {
            var bills = new List<Bill>();
            using (var reader = new StreamReader(fi.FullName))
                while (reader.ReadLine() == "BILL")
                    if (TryCreateBill(reader, out Bill_Production bill))
                        bills.Add(bill);
            return bills;
        }

        /// <summary>Reads one bill up to its END line; false when its recipe is not loaded.</summary>
        public static bool TryCreateBill(StreamReader reader, out Bill_Production bill)
        {
            bill = null;
            string line;
            while ((line = reader.ReadLine()) != null && line != "END")
            {
                string[] kv = line.Split(':');
                if (kv[0] == "recipeDefName")
                {
                    RecipeDef recipe = DefDatabase<RecipeDef>.GetNamedSilentFail(kv[1]);
                    if (recipe != null)
                        bill = recipe.UsesUnfinishedThing ? new Bill_ProductionWithUft(recipe, null) : new Bill_Production(recipe, null);
                }
                else if (bill == null) continue;
                else if (kv[0] == "repeatMode")
                {
                    bill.repeatMode = VanillaRepeatMode(kv[1]);
                    if (bill.repeatMode == null)
                        bill.repeatMode = BillRepeatModeDefOf.RepeatCount;
                }
                else if (kv[0] == "repeatCount") bill.repeatCount = int.Parse(kv[1]);
                else if (kv[0] == "targetCount") bill.targetCount = int.Parse(kv[1]);
                else if (kv[0] == "pauseWhenSatisfied") bill.pauseWhenSatisfied = bool.Parse(kv[1]);
                else if (kv[0] == "unpauseWhenYouHave") bill.unpauseWhenYouHave = int.Parse(kv[1]);
                else if (kv[0] == "suspended") bill.suspended = bool.Parse(kv[1]);
            }
            return bill != null;
        }

        /// <summary>This mod knows the game's own repeat modes only; any other name gives null.</summary>
        private static BillRepeatModeDef VanillaRepeatMode(string defName)
        {
            foreach (BillRepeatModeDef mode in new[] { BillRepeatModeDefOf.RepeatCount, BillRepeatModeDefOf.TargetCount, BillRepeatModeDefOf.Forever })
                if (mode.defName == defName)
                    return mode;
            return null;
        }
    }
}
