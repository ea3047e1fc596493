// The jobs, on the game as the example sets it up.
using HandWarmersFans.Example;
using RimWorld;
using Verse;
using Xunit;

namespace HandWarmersFans.Tests;

public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so Setup builds a fresh Game, map and pawn every
    /// time while the defs stay loaded.
    /// </summary>
    private readonly (Pawn pawn, Apparel item, PowerNet net) game = Program.Setup("../../../..");
    private readonly StatDef cold = DefDatabase<StatDef>.GetNamed("Insulation_Cold");

    private float Run(int ticks)
    {
        for (int tick = 0; tick < ticks; tick++)
        {
            Find.TickManager.DoSingleTick();
        }

        // Returns the charge after the ticks, so Run(0) only reads it.
        return ((dynamic)game.item.comps[0]).Charge;
    }

    private string Line(Thing thing) => cold.parts[0].ExplanationPart(new StatRequest { Thing = thing });

    [Fact]
    public void ModLoadsFullAndStaysFull()
    {
        game.pawn.jobs.curDriver.asleep = true;
        // Asleep 9 squared cells from the powered conduit, the battery holds at 30 for 2500 ticks.
        Assert.Equal(30, Run(2500));
        Assert.Equal("Battery: 30 / 30", game.item.comps[0].CompInspectStringExtra());
        Assert.Equal(8, game.item.GetStatValue(cold));
        Assert.Equal("Battery charged", Line(game.item));
    }

    [Fact]
    public void WornBatteryDrainsOnEvery250thTick()
    {
        Assert.Equal(30, Run(249));
        // Charge is still 30 after tick 249, and after 2500 ticks in all it is 29, so ten drains
        // take off 0.1 each.
        Assert.Equal(29, Run(2251), 3);
    }

    // From 28, one call in the given state.
    [Theory]
    [InlineData(true, 3, true, 0, 0, 28.5)]
    [InlineData(false, 3, true, 0, 0, 27.9)]
    [InlineData(true, 6, true, 0, 0, 27.9)]
    [InlineData(true, 3, false, 0, 0, 27.9)]
    [InlineData(true, 3, false, 1, 0, 28.5)]
    [InlineData(true, 3, false, 0, 1, 28.5)]
    public void RechargesAsleepNearPower(bool asleep, int d, bool source, int stored, int gain, double charge)
    {
        // Twenty awake drains bring the charge to 28, and the pawn then stands at (10-d, 10-d),
        // which gives squared distances of 18 for d=3 and 72 for d=6.
        Run(5000);
        game.pawn.jobs.curDriver.asleep = asleep;
        game.pawn.Position = new IntVec3(10 - d, 0, 10 - d);
        (game.net.HasActivePowerSource, game.net.storedEnergy, game.net.gainRate) = (source, stored, gain);
        Assert.Equal(charge, Run(250), 3);
    }

    [Fact]
    public void ChargeIsSavedAndLoaded()
    {
        Run(2500);
        Assert.Equal(29, ((dynamic)Program.SaveAndLoad(game.item).comps[0]).Charge, 3);
        Scribe_Values.save.Clear();
        // With the save cleared and loading left true by SaveAndLoad, ExposeData reads the
        // default, so Charge goes back to 30.
        game.item.ExposeData();
        Assert.Equal(30, Run(0));
    }

    [Fact]
    public void EmptyBatteryShowsInactiveAndZeroesItsStat()
    {
        // 80000 ticks give 320 drains, more than the 300 that take 30 down at 0.1 each, and the
        // charge ends at 0, not below it.
        Assert.Equal(0, Run(80000));
        Assert.Equal("Battery: 0 / 30\nInactive: battery empty.", game.item.comps[0].CompInspectStringExtra());
        Assert.Equal(0, game.item.GetStatValue(cold));
        Assert.Equal("Battery empty", Line(game.item));
        float value = 5;
        // The pawn has no battery comp, so the part leaves the value unchanged and gives no
        // explanation.
        cold.parts[0].TransformValue(new StatRequest { Thing = game.pawn }, ref value);
        Assert.Equal(5, value);
        Assert.Null(Line(game.pawn));
    }
}
