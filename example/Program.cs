// The start: does the game's part.
using System;
using RimWorld;
using Verse;

namespace HandWarmersFans.Example;

public static class Program
{
    // The mod (loaded once), a game, its map, the pawn and a powered conduit 3 cells away.
    public static (Pawn pawn, Apparel item, PowerNet net) Setup(string folder)
    {
        // The defs list is static, so the mod loads only while it is empty, and each later Setup
        // call reuses the defs already loaded.
        if (LoadedModManager.defs.Count == 0)
        {
            LoadedModManager.LoadMod(folder);
        }

        var map = new Map { size = 20 };
        // The Game comes after LoadMod because its constructor makes components from the loaded
        // assemblies' types, and it resets Find.Maps, so the map can only be added after it.
        new Game();
        Find.Maps.Add(map);
        var item = (Apparel)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("HW_HandWarmers"));
        // The item is only worn, never spawned, so its Map stays null.
        var pawn = new Pawn { apparel = { WornApparel = { item } } };
        GenSpawn.Spawn(pawn, new IntVec3(7, 0, 10), map);
        var net = new PowerNet { HasActivePowerSource = true };
        GenSpawn.Spawn(new ThingWithComps { def = new() { building = new() { isPowerConduit = true } }, comps = { new CompPower { PowerNet = net } } }, new IntVec3(10, 0, 10), map);
        return (pawn, item, net);
    }

    public static void Main(string[] args)
    {
        var (pawn, item, _) = Setup(".");
        var cold = DefDatabase<StatDef>.GetNamed("Insulation_Cold");
        for (int i = 0; i < args.Length; i++)
        {
            // Arguments alternate awake and asleep: with args 2 3, the pawn runs awake for the
            // first 2 and asleep for the next 3.
            pawn.jobs.curDriver.asleep = i % 2 == 1;
            for (int tick = 0; tick < int.Parse(args[i]) * 2500; tick++)
            {
                Find.TickManager.DoSingleTick();
            }

            Console.WriteLine($"{args[i]} h: {item.comps[0].CompInspectStringExtra()}\nInsulation_Cold {item.GetStatValue(cold)}: {cold.parts[0].ExplanationPart(new StatRequest { Thing = item })}");
        }

        Console.WriteLine($"Loaded charge: {((dynamic)SaveAndLoad(item).comps[0]).Charge}");
    }

    // Loads a save of the item into a new item of its def.
    public static Apparel SaveAndLoad(Apparel item)
    {
        // loading stays true on return, so a later ExposeData call reads from the save instead of
        // writing to it.
        Scribe_Values.loading = false;
        item.ExposeData();
        var loaded = (Apparel)ThingMaker.MakeThing(item.def);
        Scribe_Values.loading = true;
        loaded.ExposeData();
        return loaded;
    }
}
