// A stand-in for the game, not the game: only the members the mod, the example and the tests
// call, with just enough behaviour for them to run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName;
    }

    public class ThingDef : Def
    {
        public Type thingClass;
        public List<CompProperties> comps = new List<CompProperties>();
        public List<StatModifier> statBases = new List<StatModifier>();
        public BuildingProperties building;
    }

    public class BuildingProperties
    {
        public bool isPowerConduit;
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void PostExposeData()
        {
        }

        public virtual string CompInspectStringExtra() => null;
    }

    public class Thing
    {
        public ThingDef def;
        public Map Map;
        public IntVec3 Position;
        public bool Spawned => Map != null;

        public T TryGetComp<T>() where T : ThingComp => (this as ThingWithComps)?.comps.OfType<T>().FirstOrDefault();

        // The def's base value, then each of the stat's parts in turn.
        public float GetStatValue(StatDef stat)
        {
            float value = def.statBases.FirstOrDefault(m => m.stat == stat)?.value ?? 0f;
            foreach (StatPart part in stat.parts)
            {
                part.TransformValue(StatRequest.For(this), ref value);
            }

            return value;
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();
    }

    public class Pawn : ThingWithComps
    {
        public Pawn_JobTracker jobs = new Pawn_JobTracker();
        public Pawn_ApparelTracker apparel = new Pawn_ApparelTracker();
    }

    public class Pawn_JobTracker
    {
        public JobDriver curDriver = new JobDriver();
    }

    public class JobDriver
    {
        public bool asleep;
    }

    public class Map
    {
        public readonly List<Thing>[,] cells;
        public MapPawns mapPawns = new MapPawns();

        public Map(int sizeX, int sizeZ)
        {
            cells = new List<Thing>[sizeX, sizeZ];
        }
    }

    public class MapPawns
    {
        public List<Pawn> AllPawnsSpawned = new List<Pawn>();
    }

    public struct IntVec3
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.cells.GetLength(0) && z < map.cells.GetLength(1);
        public int DistanceToSquared(IntVec3 other) => (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z);
        public List<Thing> GetThingList(Map map) => map.cells[x, z] ?? (map.cells[x, z] = new List<Thing>());
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map)
        {
            thing.Map = map;
            thing.Position = loc;
            loc.GetThingList(map).Add(thing);
            if (thing is Pawn pawn)
            {
                map.mapPawns.AllPawnsSpawned.Add(pawn);
            }

            return thing;
        }
    }

    public static class ThingMaker
    {
        // One comp per entry of the def's comps, of that entry's compClass.
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (ThingWithComps)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            foreach (CompProperties props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.props = props;
                comp.parent = thing;
                thing.comps.Add(comp);
            }

            return thing;
        }
    }

    // A save of named values: saving writes what Look is handed, loading reads it back.
    public static class Scribe
    {
        public static Dictionary<string, object> values;
        public static bool loading;

        public static void Expose(ThingWithComps thing, Dictionary<string, object> save, bool load)
        {
            values = save;
            loading = load;
            foreach (ThingComp comp in thing.comps)
            {
                comp.PostExposeData();
            }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue)
        {
            if (!Scribe.loading)
            {
                Scribe.values[label] = value;
            }
            else
            {
                value = Scribe.values.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
            }
        }
    }

    public static class Translator
    {
        public static Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static string Translate(this string key, params object[] args) => string.Format(keyed[key], args);
    }

    public abstract class GameComponent
    {
        public virtual void GameComponentTick()
        {
        }
    }

    public class Game
    {
        public List<GameComponent> components;
        public List<Map> Maps = new List<Map>();
        public TickManager tickManager = new TickManager();

        // Each GameComponent of the loaded assemblies is created with its Game, as the game does.
        public Game()
        {
            Current.Game = this;
            components = LoadedModManager.assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(GameComponent)) && !t.IsAbstract)
                .Select(t => (GameComponent)Activator.CreateInstance(t, this)).ToList();
        }
    }

    public static class Current
    {
        public static Game Game;
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game.tickManager;
        public static List<Map> Maps => Current.Game.Maps;
    }

    public class TickManager
    {
        public int TicksGame;

        public void DoSingleTick()
        {
            TicksGame++;
            foreach (GameComponent component in Current.Game.components)
            {
                component.GameComponentTick();
            }
        }
    }

    public static class DefDatabase<T> where T : Def
    {
        public static T GetNamed(string defName) => LoadedModManager.defs.OfType<T>().First(d => d.defName == defName);
    }

    public static class LoadedModManager
    {
        public static List<Assembly> assemblies = new List<Assembly> { typeof(Def).Assembly };
        public static List<Def> defs = new List<Def>();

        // As the game loads a mod folder: its assemblies, its defs beside the game's own
        // Insulation_Cold, its patches applied, the defs built, then its English keyed strings.
        public static void LoadMod(string folder)
        {
            assemblies.AddRange(Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll").Select(Assembly.LoadFrom));
            XDocument doc = XDocument.Parse("<Defs><StatDef><defName>Insulation_Cold</defName></StatDef></Defs>");
            foreach (string file in Files(folder, "Defs"))
            {
                doc.Root.Add(XDocument.Load(file).Root.Elements());
            }

            // Only PatchOperationAdd, the one operation the mod uses.
            foreach (XElement op in Files(folder, "Patches").SelectMany(f => XDocument.Load(f).Root.Elements("Operation")))
            {
                foreach (XElement target in doc.XPathSelectElements(op.Element("xpath").Value))
                {
                    if ((string)op.Attribute("Class") == "PatchOperationAdd")
                    {
                        target.Add(op.Element("value").Elements());
                    }
                }
            }

            foreach (XElement xml in doc.Root.Elements())
            {
                defs.Add((Def)Build(xml, FindType(xml.Name.LocalName)));
            }

            foreach (XElement xml in Files(folder, "Languages/English/Keyed").SelectMany(f => XDocument.Load(f).Root.Elements()))
            {
                Translator.keyed[xml.Name.LocalName] = xml.Value;
            }
        }

        private static string[] Files(string folder, string sub) => Directory.GetFiles(Path.Combine(folder, sub), "*.xml", SearchOption.AllDirectories);

        private static Type FindType(string name) => name == null ? null : assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);

        // Fields by element name, unknown ones skipped; li list items; Class names the type to make.
        private static object Build(XElement xml, Type type)
        {
            type = FindType((string)xml.Attribute("Class")) ?? type;
            if (type == typeof(Type))
            {
                return FindType(xml.Value);
            }

            if (type == typeof(string) || type.IsPrimitive)
            {
                return Convert.ChangeType(xml.Value, type, CultureInfo.InvariantCulture);
            }

            object built = Activator.CreateInstance(type);
            foreach (XElement child in xml.Elements())
            {
                if (built is IList list)
                {
                    Type item = type.GetGenericArguments()[0];
                    // statBases are written as <StatDefName>value</StatDefName>.
                    list.Add(item == typeof(StatModifier)
                        ? new StatModifier { stat = DefDatabase<StatDef>.GetNamed(child.Name.LocalName), value = float.Parse(child.Value, CultureInfo.InvariantCulture) }
                        : Build(child, item));
                }
                else
                {
                    FieldInfo field = type.GetField(child.Name.LocalName);
                    field?.SetValue(built, Build(child, field.FieldType));
                }
            }

            return built;
        }
    }
}
