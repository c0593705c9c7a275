/*
 * Stand-in for the mod Bill Ingredient Source, written from BillVariables' calls only: the prefix
 * and postfix of the bill dialog that draw a bill's ingredient-source option. The prefix hands the
 * y of the option's row to the postfix.
 */
using System.Collections.Generic;
using System.Reflection;
using RimWorld;
using UnityEngine;
using Verse;

namespace BillIngredientSource
{
    public static class Patch_Dialog_BillConfig_DoWindowContents
    {
        /// <summary>The bills that take their ingredients from stockpiles only.</summary>
        public static readonly HashSet<Bill> StockpilesOnly = new HashSet<Bill>();

        public static void Prefix(Dialog_BillConfig __instance, Rect inRect, ref float __state) =>
            __state = inRect.yMax - Window.CloseButSize.y - 30f;

        public static void Postfix(Dialog_BillConfig __instance, Rect inRect, float __state)
        {
            if (__state < 0f) return;
            var bill = (Bill)typeof(Dialog_BillConfig).GetField("bill", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(__instance);
            bool on = StockpilesOnly.Contains(bill);
            Widgets.CheckboxLabeled(new Rect(inRect.x, __state, 300f, 24f), "Ingredients from stockpiles only", ref on);
            if (on) StockpilesOnly.Add(bill);
            else StockpilesOnly.Remove(bill);
        }
    }
}
