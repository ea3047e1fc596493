// The start: does the game's part, with the hours given awake and asleep in turn.
using System;
using RimWorld;
using Verse;

namespace HandWarmersFans.Example;

public static class Program
{
    // The mod (loaded once), a new game, and a map with the pawn and a powered conduit 3 cells away.
    public static (Pawn pawn, Apparel item, PowerNet net) Setup(string folder)
    {
        if (LoadedModManager.defs.Count == 0)
        {
            LoadedModManager.LoadMod(folder);
        }

        var map = new Map { size = 20 };
        new Game().Maps.Add(map);
        var pawn = new Pawn();
        var item = (Apparel)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("HW_HandWarmers"));
        pawn.apparel.WornApparel.Add(item);
        GenSpawn.Spawn(pawn, new IntVec3(7, 0, 10), map);
        var conduit = new ThingWithComps { def = new ThingDef { building = new() { isPowerConduit = true } } };
        var net = new PowerNet { HasActivePowerSource = true };
        conduit.comps.Add(new CompPower { PowerNet = net });
        GenSpawn.Spawn(conduit, new IntVec3(10, 0, 10), map);
        return (pawn, item, net);
    }

    public static void Main(string[] args)
    {
        var (pawn, item, _) = Setup(".");
        StatDef cold = DefDatabase<StatDef>.GetNamed("Insulation_Cold");
        for (int i = 0; i < args.Length; i++)
        {
            pawn.jobs.curDriver.asleep = i % 2 == 1;
            for (int tick = 0; tick < int.Parse(args[i]) * 2500; tick++)
            {
                Find.TickManager.DoSingleTick();
            }

            Console.WriteLine($"{args[i]} h, asleep {pawn.jobs.curDriver.asleep}: {item.comps[0].CompInspectStringExtra()}");
            Console.WriteLine($"Insulation_Cold {item.GetStatValue(cold)}: {cold.parts[0].ExplanationPart(new StatRequest { Thing = item })}");
        }

        // Saved, then loaded into a new item of the same def.
        Scribe_Values.loading = false;
        item.ExposeData();
        var loaded = (Apparel)ThingMaker.MakeThing(item.def);
        Scribe_Values.loading = true;
        loaded.ExposeData();
        Console.WriteLine($"Loaded charge: {((dynamic)loaded.comps[0]).Charge}");
    }
}
