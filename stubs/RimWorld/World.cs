/*
 * Stand-in for the game: a game with its GameComponents, one map holding a simple stock of things,
 * and game saves. A new Game creates every GameComponent subclass through its (Game) constructor;
 * GameDataSaveLoader saves the components to an XML file and loads them back into a new Game.
 * Maps are not saved.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    /// <summary>
    /// Unlike the game's GenSpawn.Spawn, which also runs the thing's spawn setup and registers it
    /// with the map's other trackers, this stub only sets the position and map and adds the thing
    /// to the map's thing list, so spawned stock is counted through ThingsOfDef at once.
    /// </summary>
    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
    }

    public class ThingDef : Def
    {
        public List<string> weaponTags;
        public ApparelProperties apparel;
        public bool useHitPoints = true;
        public List<CompProperties> comps = new List<CompProperties>();
        public List<string> stuffCategories;

        public bool IsWeapon => weaponTags != null;
        public bool IsApparel => apparel != null;
        public bool MadeFromStuff => !stuffCategories.NullOrEmpty();
        public bool HasComp(System.Type compClass) => comps.Any(c => c.compClass == compClass);
    }

    public class ApparelProperties
    {
        public bool careIfWornByCorpse = true;
    }

    public class CompProperties
    {
        public System.Type compClass;
    }

    public class ThingComp { }

    public class Thing
    {
        public ThingDef def;
        public int stackCount = 1;
        public IntVec3 Position;
        public Map Map { get; internal set; }
        public virtual string LabelCap => def.LabelCap;
    }

    public class Pawn : Thing
    {
        public string LabelShortCap => LabelCap;
    }

    public class ListerThings
    {
        public readonly List<Thing> AllThings = new List<Thing>();
        public List<Thing> ThingsOfDef(ThingDef def) => AllThings.Where(t => t.def == def).ToList();
    }

    public class Map
    {
        public readonly ListerThings listerThings = new ListerThings();
        public readonly List<ISlotGroup> slotGroups = new List<ISlotGroup>();
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
        {
            newThing.Position = loc;
            newThing.Map = map;
            map.listerThings.AllThings.Add(newThing);
            return newThing;
        }
    }

    public static class GenStuff
    {
        /// <summary>The stand-in has no stuff defs, so no thing has a default stuff.</summary>
        public static ThingDef DefaultStuffFor(ThingDef def) => null;
    }

    public abstract class GameComponent : IExposable
    {
        public virtual void ExposeData() { }
        public virtual void FinalizeInit() { }
        public virtual void GameComponentOnGUI() { }
        public virtual void GameComponentTick() { }
        public virtual void GameComponentUpdate() { }
    }

    public class Game : IExposable
    {
        public List<GameComponent> components = new List<GameComponent>();
        public readonly List<Map> Maps = new List<Map>();
        /// <summary>
        /// The first map is always taken as the current one here, whereas the game keeps an index
        /// of the map the player is viewing.
        /// </summary>
        public Map CurrentMap => Maps.FirstOrDefault();

        public Game() { FillComponents(); }

        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

        private void FillComponents()
        {
            foreach (System.Type t in GenTypes.AllTypes.Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(GameComponent))))
                if (!components.Any(c => c.GetType() == t))
                    components.Add((GameComponent)System.Activator.CreateInstance(t, this));
        }

        /// <summary>
        /// Only the components are written and read here; the game also saves its maps, world and
        /// other state with the game.
        /// </summary>
        public void ExposeData()
        {
            Scribe_Collections.Look(ref components, "components", LookMode.Deep, this);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                components = components ?? new List<GameComponent>();
                FillComponents();
            }
        }

        /// <summary>Starts a new game on one empty map.</summary>
        public void InitNewGame()
        {
            Maps.Add(new Map());
            FinalizeInit();
        }

        public void FinalizeInit()
        {
            foreach (GameComponent c in components)
                c.FinalizeInit();
        }
    }

    public static class Current
    {
        public static Game Game { get; set; }
    }

    public static class GameDataSaveLoader
    {
        public static void SaveGame(string path)
        {
            Game game = Current.Game;
            Scribe.InitSaving(path, "savegame");
            Scribe_Deep.Look(ref game, "game");
            Scribe.FinalizeSaving();
        }

        public static void LoadGame(string path)
        {
            Game game = null;
            Scribe.InitLoading(path);
            Scribe_Deep.Look(ref game, "game");
            Scribe.FinalizeLoading();
            Current.Game = game;
            game.FinalizeInit();
        }
    }
}

namespace RimWorld.Planet
{
    /// <summary>Only here because the mod imports this namespace.</summary>
    public class World { }
}
