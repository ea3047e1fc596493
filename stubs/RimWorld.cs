// A stand-in for the game, not the game.
using Verse;

namespace RimWorld;

public class Apparel : ThingWithComps
{
}

public class Pawn_ApparelTracker
{
    public List<Apparel> WornApparel = new();
}

public class CompPower : ThingComp
{
    public PowerNet PowerNet;
}

public class PowerNet
{
    /// <summary>
    /// These are set fields here, while the game computes them from the net's batteries and comps.
    /// </summary>
    public bool HasActivePowerSource;
    public float storedEnergy, gainRate;
    public float CurrentStoredEnergy() => storedEnergy;
    public float CurrentEnergyGainRate() => gainRate;
}

public class StatDef : Def
{
    public List<StatPart> parts;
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
}

public class StatModifier
{
    public StatDef stat;
    public float value;
}
