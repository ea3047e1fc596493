// The jobs through the mod folder loaded and the game set up as the example does it.
using HandWarmersFans.Example;
using Verse;
using Xunit;

namespace HandWarmersFans.Tests;

public class JobTests
{
    private readonly (Pawn pawn, RimWorld.Apparel item, RimWorld.PowerNet net) game = Program.Setup("../../../..");

    private float Run(int ticks)
    {
        for (int tick = 0; tick < ticks; tick++)
        {
            Find.TickManager.DoSingleTick();
        }

        return ((dynamic)game.item.comps[0]).Charge;
    }

    [Fact]
    public void WornBatteryDrains()
    {
        Assert.Equal(29f, Run(2500), 3);
    }
}
