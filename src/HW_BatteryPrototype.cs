/*
 * Keeps a battery charge on each worn item that has the battery comp, and zeroes a stat once that
 * charge runs out. Every 250 ticks, HandBatteryGameComponent visits each spawned pawn on each map
 * and calls TickWorn on its worn battery items. TickWorn recharges the battery while the wearer
 * sleeps within range of a powered conduit. Otherwise it drains the battery, and it then clamps
 * the charge. The stat part and the inspect string both test HasCharge, so they agree on when an
 * item counts as empty.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace HandWarmersFans
{
    public sealed class CompProperties_HandBattery : CompProperties
    {
        public float maxCharge = 30f;
        public float drainPerHour = 1f;
        public float sleepRechargePerHour = 5f;
        public float rechargeRadius = 7f;

        public CompProperties_HandBattery()
        {
            compClass = typeof(CompHandBattery);
        }
    }

    public sealed class CompHandBattery : ThingComp
    {
        /// <summary>
        /// A value of -1 means the charge has not been set yet. EnsureInitialized turns any
        /// negative value into maxCharge, so new items start full.
        /// </summary>
        private float charge = -1f;

        public CompProperties_HandBattery Props => (CompProperties_HandBattery)props;
        public float Charge
        {
            get
            {
                EnsureInitialized();
                return charge;
            }
        }

        /// <summary>
        /// Charges at or below 0.001 count as empty, so a tiny leftover charge already disables the
        /// stat.
        /// </summary>
        public bool HasCharge => Charge > 0.001f;

        public void TickWorn(Pawn wearer, int ticks)
        {
            if (wearer == null)
            {
                return;
            }

            EnsureInitialized();
            // Uses 2500 ticks per hour. With 250-tick calls this is 0.1 hours, so the defaults
            // drain 0.1 or recharge 0.5 per call.
            float hours = ticks / 2500f;
            if (IsSleeping(wearer) && HasPoweredConduitInRange(wearer, Props.rechargeRadius))
            {
                charge += Props.sleepRechargePerHour * hours;
            }
            else
            {
                charge -= Props.drainPerHour * hours;
            }

            // Clamping to zero keeps the charge from going negative. A negative charge would be
            // read as unset and refilled to maxCharge.
            charge = Mathf.Clamp(charge, 0f, Props.maxCharge);
        }

        public override void PostExposeData()
        {
            // When a save has no stored value, the charge loads as -1 and is refilled to full on
            // its next read.
            Scribe_Values.Look(ref charge, "charge", -1f);
        }

        public override string CompInspectStringExtra()
        {
            EnsureInitialized();
            var builder = new System.Text.StringBuilder();
            builder.Append("HW_BatteryInspect".Translate(charge.ToString("0.#"), Props.maxCharge.ToString("0.#")));
            if (!HasCharge)
            {
                builder.AppendLine();
                builder.Append("HW_BatteryInactive".Translate());
            }

            return builder.ToString();
        }

        private void EnsureInitialized()
        {
            if (charge < 0f)
            {
                charge = Props.maxCharge;
            }
        }

        private static bool IsSleeping(Pawn pawn)
        {
            var driver = pawn.jobs?.curDriver;
            return driver != null && driver.asleep;
        }

        private static bool HasPoweredConduitInRange(Pawn pawn, float radius)
        {
            if (pawn?.Map == null || !pawn.Spawned)
            {
                return false;
            }

            // Scans a square of 2*ceil(radius)+1 cells per side and skips cells outside the
            // circle. The default radius of 7 gives 225 cells per check.
            int cells = Mathf.CeilToInt(radius);
            float radiusSquared = radius * radius;
            IntVec3 center = pawn.Position;
            Map map = pawn.Map;

            for (int dx = -cells; dx <= cells; dx++)
            {
                for (int dz = -cells; dz <= cells; dz++)
                {
                    IntVec3 cell = new IntVec3(center.x + dx, center.y, center.z + dz);
                    if (!cell.InBounds(map) || cell.DistanceToSquared(center) > radiusSquared)
                    {
                        continue;
                    }

                    List<Thing> things = cell.GetThingList(map);
                    for (int i = 0; i < things.Count; i++)
                    {
                        Thing thing = things[i];
                        if (thing?.def?.building?.isPowerConduit == true && IsPowered(thing))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private static bool IsPowered(Thing thing)
        {
            CompPower power = thing.TryGetComp<CompPower>();
            PowerNet net = power?.PowerNet;
            // A conduit counts as powered if its net has an active source, or stored energy or a
            // gain rate above 0.01.
            return net != null && (net.HasActivePowerSource || net.CurrentStoredEnergy() > 0.01f || net.CurrentEnergyGainRate() > 0.01f);
        }
    }

    public sealed class HandBatteryGameComponent : GameComponent
    {
        private const int TickInterval = 250;

        public HandBatteryGameComponent(Game game)
        {
        }

        public override void GameComponentTick()
        {
            // Acts only on ticks that are multiples of TickInterval. The same constant is passed
            // to TickWorn, so the hours it counts match the real gap between calls.
            if (Find.TickManager.TicksGame % TickInterval != 0)
            {
                return;
            }

            List<Map> maps = Find.Maps;
            for (int mapIndex = 0; mapIndex < maps.Count; mapIndex++)
            {
                IReadOnlyList<Pawn> pawns = maps[mapIndex].mapPawns.AllPawnsSpawned;
                for (int pawnIndex = 0; pawnIndex < pawns.Count; pawnIndex++)
                {
                    TickPawn(pawns[pawnIndex]);
                }
            }
        }

        private static void TickPawn(Pawn pawn)
        {
            List<Apparel> worn = pawn?.apparel?.WornApparel;
            if (worn == null)
            {
                return;
            }

            for (int i = 0; i < worn.Count; i++)
            {
                worn[i].TryGetComp<CompHandBattery>()?.TickWorn(pawn, TickInterval);
            }
        }
    }

    public sealed class StatPart_HandBatteryPowered : StatPart
    {
        public override void TransformValue(StatRequest req, ref float val)
        {
            CompHandBattery battery = GetBattery(req);
            // Items without the comp are left unchanged. An empty battery overwrites whatever
            // value earlier parts produced.
            if (battery != null && !battery.HasCharge)
            {
                val = 0f;
            }
        }

        public override string ExplanationPart(StatRequest req)
        {
            CompHandBattery battery = GetBattery(req);
            if (battery == null)
            {
                // Returning null adds no explanation line for items without a battery.
                return null;
            }

            return battery.HasCharge ? "HW_BatteryStatActive".Translate() : "HW_BatteryStatEmpty".Translate();
        }

        private static CompHandBattery GetBattery(StatRequest req)
        {
            if (!req.HasThing)
            {
                return null;
            }

            // A thing that is not a ThingWithComps gives null here, so it is treated as having no
            // battery.
            ThingWithComps thing = req.Thing as ThingWithComps;
            return thing?.TryGetComp<CompHandBattery>();
        }
    }
}
