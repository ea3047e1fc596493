// A stand-in for the game, not the game: what the mod, the example and the tests call.
using System.Collections;
using System.Globalization;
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
    public List<CompProperties> comps;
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

    public float GetStatValue(StatDef stat)
    {
        // A stat missing from statBases starts at 0 here, where the game uses the stat's default
        // base value.
        float value = def.statBases.Find(m => m.stat == stat)?.value ?? 0;
        stat.parts.ForEach(part => part.TransformValue(new StatRequest { Thing = this }, ref value));
        return value;
    }
}

public class ThingWithComps : Thing
{
    public List<ThingComp> comps = new();
    /// <summary>
    /// Only the comps' PostExposeData runs here, while the game also saves the thing's own def,
    /// position and other fields.
    /// </summary>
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

public class Map
{
    public int size;
    public List<Thing> things = new();
    public MapPawns mapPawns => new() { AllPawnsSpawned = things.OfType<Pawn>().ToList() };
}

public class MapPawns
{
    public List<Pawn> AllPawnsSpawned;
}

public struct IntVec3
{
    public int x, y, z;
    public IntVec3(int x, int y, int z) => (this.x, this.y, this.z) = (x, y, z);

    public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.size && z < map.size;
    public int DistanceToSquared(IntVec3 other) => (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z);
    public List<Thing> GetThingList(Map map) => map.things.ToLookup(t => (t.Position.x, t.Position.z))[(x, z)].ToList();
}

public static class GenSpawn
{
    public static void Spawn(Thing thing, IntVec3 loc, Map map)
    {
        (thing.Map, thing.Position) = (map, loc);
        // Unlike the game, no SpawnSetup runs here, so neither the thing nor its comps get a spawn
        // call.
        map.things.Add(thing);
    }
}

public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def)
    {
        var thing = (ThingWithComps)Activator.CreateInstance(def.thingClass);
        thing.def = def;
        foreach (CompProperties props in def.comps)
        {
            thing.comps.Add((ThingComp)Activator.CreateInstance(props.compClass));
            thing.comps.Last().props = props;
        }

        return thing;
    }
}

// Saving writes what Look is handed; loading reads it back.
public static class Scribe_Values
{
    public static Dictionary<string, object> save = new();
    public static bool loading;

    public static void Look<T>(ref T value, string label, T defaultValue) =>
        value = !loading ? (T)(save[label] = value) : save.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
}

public abstract class GameComponent
{
    public virtual void GameComponentTick()
    {
    }
}

public class Game
{
    // Each GameComponent type is made with its Game, as the game does.
    public Game()
    {
        Find.Maps = new();
        Find.TickManager = new() { components = LoadedModManager.Types.Where(t => t.IsSubclassOf(typeof(GameComponent))).Select(t => (GameComponent)Activator.CreateInstance(t, this)).ToList() };
    }
}

public static class Find
{
    public static TickManager TickManager;
    public static List<Map> Maps;
}

public class TickManager
{
    public int TicksGame;
    public List<GameComponent> components;

    public void DoSingleTick()
    {
        // Only game components tick here, while the game also ticks maps and things.
        TicksGame++;
        components.ForEach(component => component.GameComponentTick());
    }
}

public static class DefDatabase<T> where T : Def
{
    /// <summary>
    /// A missing name throws here, while the game logs an error and returns null.
    /// </summary>
    public static T GetNamed(string defName) => LoadedModManager.defs.OfType<T>().First(d => d.defName == defName);
}

public static class LoadedModManager
{
    public static List<Assembly> assemblies = new() { typeof(Def).Assembly };
    public static List<Def> defs = new();
    public static Dictionary<string, string> keyed;
    public static IEnumerable<Type> Types => assemblies.SelectMany(a => a.GetTypes());

    // As the game loads a mod folder, beside its own Insulation_Cold.
    public static void LoadMod(string folder)
    {
        assemblies.AddRange(Directory.GetFiles(folder + "/Assemblies", "*.dll").Select(Assembly.LoadFrom));
        var doc = XDocument.Parse("<Defs><StatDef><defName>Insulation_Cold</defName><parts /></StatDef></Defs>");
        doc.Root.Add(Xml(folder, "Defs"));
        // Only PatchOperationAdd is applied here, while the game runs every patch operation class.
        foreach (XElement op in Xml(folder, "Patches").Where(op => (string)op.Attribute("Class") == "PatchOperationAdd"))
        {
            doc.XPathSelectElements(op.Element("xpath").Value).ToList().ForEach(target => target.Add(op.Element("value").Elements()));
        }

        foreach (XElement xml in doc.Root.Elements())
        {
            defs.Add((Def)Build(xml, FindType(xml.Name.LocalName)));
        }

        keyed = Xml(folder, "Languages/English/Keyed").ToDictionary(xml => xml.Name.LocalName, xml => xml.Value);
    }

    private static IEnumerable<XElement> Xml(string folder, string sub) => Directory.GetFiles(folder + "/" + sub).SelectMany(file => XElement.Load(file).Elements());

    public static string Translate(this string key, params object[] args) => string.Format(keyed[key], args);

    private static Type FindType(string name) => Types.FirstOrDefault(t => t.FullName == name || t.Name == name);

    // Fields by element name; li list items; Class names the type; statBases as <Stat>value</Stat>.
    private static object Build(XElement xml, Type type)
    {
        type = FindType((string)xml.Attribute("Class")) ?? type;
        object built = type == typeof(Type) ? FindType(xml.Value)
            : type.IsPrimitive || type == typeof(string) ? Convert.ChangeType(xml.Value, type, CultureInfo.InvariantCulture) : Activator.CreateInstance(type);
        foreach (XElement child in xml.Elements())
        {
            if (built is IList list)
            {
                list.Add(built is List<StatModifier> ? new StatModifier { stat = DefDatabase<StatDef>.GetNamed(child.Name.LocalName), value = (float)Build(child, typeof(float)) } : Build(child, type.GetGenericArguments()[0]));
            }
            else if (type.GetField(child.Name.LocalName) is FieldInfo field)
            {
                field.SetValue(built, Build(child, field.FieldType));
            }
        }

        return built;
    }
}
