/*
 * Applies every Harmony patch in this assembly once at game startup, then logs a build message.
 */
using HarmonyLib;
using Verse;

namespace BillVariables
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatches
    {
        static HarmonyPatches()
        {
            var harmony = new Harmony("ModAuthor.BillVariables");
            harmony.PatchAll();
            Log.Message("[BillVariables] Build #55");
        }
    }
}
