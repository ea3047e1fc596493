// A stand-in for the game, not the game: only the members the mod, the example and the tests call.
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

namespace Verse;

public class Def
{
    public string defName;
}

public class ThingDef : Def
{
    public Type thingClass;
    public List<CompProperties> comps = new();
    public List<StatModifier> statBases;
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
        float value = def.statBases.Find(m => m.stat == stat)?.value ?? 0f;
        stat.parts.ForEach(part => part.TransformValue(new StatRequest { Thing = this }, ref value));
        return value;
    }
}

public class ThingWithComps : Thing
{
    public List<ThingComp> comps = new();
    public void ExposeData() => comps.ForEach(comp => comp.PostExposeData());
}

public class Pawn : ThingWithComps
{
    public Pawn_JobTracker jobs = new();
    public Pawn_ApparelTracker apparel = new();
}

public class Pawn_JobTracker
{
    public JobDriver curDriver = new();
}

public class JobDriver
{
    public bool asleep;
}

// A square map of the given size; things on it keep their own cell.
public class Map
{
    public int size;
    public List<Thing> things = new();
    public MapPawns mapPawns => new MapPawns { AllPawnsSpawned = things.OfType<Pawn>().ToList() };
}

public class MapPawns
{
    public List<Pawn> AllPawnsSpawned;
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

    public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.size && z < map.size;
    public int DistanceToSquared(IntVec3 other) => (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z);
    public List<Thing> GetThingList(Map map) => map.things.ToLookup(t => (t.Position.x, t.Position.z))[(x, z)].ToList();
}

public static class GenSpawn
{
    public static void Spawn(Thing thing, IntVec3 loc, Map map)
    {
        (thing.Map, thing.Position) = (map, loc);
        map.things.Add(thing);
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
            thing.comps.Add(comp);
        }

        return thing;
    }
}

// A save of named values: saving writes what Look is handed, loading reads it back.
public static class Scribe_Values
{
    public static Dictionary<string, object> save = new();
    public static bool loading;

    public static void Look<T>(ref T value, string label, T defaultValue)
    {
        if (!loading)
        {
            save[label] = value;
        }

        value = save.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
    }
}

public static class Translator
{
    public static Dictionary<string, string> keyed = new();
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
    public List<Map> Maps = new();
    public TickManager tickManager = new();
    public List<GameComponent> components;

    // Each GameComponent of the loaded assemblies is made with its Game, as the game does.
    public Game()
    {
        Find.Game = this;
        components = LoadedModManager.assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(GameComponent)))
            .Select(t => (GameComponent)Activator.CreateInstance(t, this)).ToList();
    }
}

public static class Find
{
    public static Game Game;
    public static TickManager TickManager => Game.tickManager;
    public static List<Map> Maps => Game.Maps;
}

public class TickManager
{
    public int TicksGame;

    public void DoSingleTick()
    {
        TicksGame++;
        Find.Game.components.ForEach(component => component.GameComponentTick());
    }
}

public static class DefDatabase<T> where T : Def
{
    public static T GetNamed(string defName) => LoadedModManager.defs.OfType<T>().First(d => d.defName == defName);
}

public static class LoadedModManager
{
    public static List<Assembly> assemblies = new List<Assembly> { typeof(Def).Assembly };
    public static List<Def> defs = new();

    // As the game loads a mod folder: its assemblies, its defs beside the game's own
    // Insulation_Cold, its patches (PatchOperationAdd only) applied, the defs built, its strings.
    public static void LoadMod(string folder)
    {
        assemblies.AddRange(Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll").Select(Assembly.LoadFrom));
        XDocument doc = XDocument.Parse("<Defs><StatDef><defName>Insulation_Cold</defName><parts /></StatDef></Defs>");
        doc.Root.Add(Xml(folder, "Defs").Elements());
        foreach (XElement op in Xml(folder, "Patches").Elements().Where(op => (string)op.Attribute("Class") == "PatchOperationAdd"))
        {
            doc.XPathSelectElements(op.Element("xpath").Value).ToList().ForEach(target => target.Add(op.Element("value").Elements()));
        }

        foreach (XElement xml in doc.Root.Elements())
        {
            defs.Add((Def)Build(xml, FindType(xml.Name.LocalName)));
        }

        foreach (XElement xml in Xml(folder, "Languages/English/Keyed").Elements())
        {
            Translator.keyed[xml.Name.LocalName] = xml.Value;
        }
    }

    private static IEnumerable<XElement> Xml(string folder, string sub) =>
        Directory.GetFiles(Path.Combine(folder, sub), "*.xml").Select(file => XElement.Load(file));

    private static Type FindType(string name) => assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);

    // Fields by element name, unknown ones skipped; li list items; Class names the type to make;
    // statBases as <StatDefName>value</StatDefName>.
    private static object Build(XElement xml, Type type)
    {
        type = FindType((string)xml.Attribute("Class")) ?? type;
        if (type == typeof(Type) || type.IsPrimitive || type == typeof(string))
        {
            return type == typeof(Type) ? FindType(xml.Value) : Convert.ChangeType(xml.Value, type, CultureInfo.InvariantCulture);
        }

        object built = Activator.CreateInstance(type);
        foreach (XElement child in xml.Elements())
        {
            FieldInfo field = type.GetField(child.Name.LocalName);
            if (built is IList list)
            {
                list.Add(built is List<StatModifier> ? new StatModifier { stat = DefDatabase<StatDef>.GetNamed(child.Name.LocalName), value = (float)Build(child, typeof(float)) } : Build(child, type.GetGenericArguments()[0]));
            }
            else
            {
                field?.SetValue(built, Build(child, field.FieldType));
            }
        }

        return built;
    }
}
