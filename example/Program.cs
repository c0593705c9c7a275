/*
 * The start, as the host does it: load the given mod folders (About, Defs, Languages, Assemblies),
 * create their Mod classes, run the [StaticConstructorOnStartup] classes and start a game with its
 * GameComponents. The log goes to the console.
 */
using Verse;

namespace BillVariables.Example
{
    public static class Program
    {
        public static void Main(string[] modFolders)
        {
            LoadedModManager.LoadMods(modFolders.Length > 0 ? modFolders : new[] { "." });
            StaticConstructorOnStartupUtility.CallAll();
            Current.Game = new Game();
            Current.Game.InitNewGame();
            Log.Message("Game started with " + Current.Game.components.Count + " component(s).");
        }
    }
}
