// A stand-in for the game, not the game: only the members the mod, the example and the tests call.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public class Apparel : ThingWithComps
    {
    }

    public class Pawn_ApparelTracker
    {
        public List<Apparel> WornApparel = new List<Apparel>();
    }

    public class CompPower : ThingComp
    {
        public PowerNet PowerNet;
    }

    public class PowerNet
    {
        public bool HasActivePowerSource;
        public float storedEnergy;
        public float gainRate;

        public float CurrentStoredEnergy() => storedEnergy;
        public float CurrentEnergyGainRate() => gainRate;
    }

    public class StatDef : Def
    {
        public List<StatPart> parts = new List<StatPart>();
    }

    public abstract class StatPart
    {
        public abstract void TransformValue(StatRequest req, ref float val);
        public abstract string ExplanationPart(StatRequest req);
    }

    public struct StatRequest
    {
        public Thing Thing;
        public bool HasThing => Thing != null;

        public static StatRequest For(Thing thing) => new StatRequest { Thing = thing };
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }
}
