// Stand-in for the game's RimWorld namespace: only what the mod, the example and the tests call.
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RimWorld
{
    /// <summary>
    /// Draws a WornExtras mesh for all apparel; the game's base apparel draws nothing.
    /// </summary>
    public enum ApparelLayer
    {
        Shell,
        Overhead
    }

    public class ApparelProperties
    {
        public ApparelLayer LastLayer;
    }

    public class ThingDef
    {
        public ApparelProperties apparel = new ApparelProperties();
    }

    public class Apparel
    {
        public ThingDef def = new ThingDef();

        public void DrawWornExtras()
        {
            GenDraw.DrawMeshNowOrLater(null, new Vector3(), Quaternion.identity, new Material("WornExtras"), false);
        }
    }

    public class ApparelGraphicRecord
    {
        public Graphic graphic;
        public Apparel sourceApparel = new Apparel();
    }

    public class Pawn_ApparelTracker
    {
        public List<Apparel> WornApparel = new List<Apparel>();
    }
}
