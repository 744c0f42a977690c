/*
 * Stands in for PawnRenderer.RenderPawnInternal once the detour is in place. It draws a pawn's
 * body, wounds, head, headgear or hair, shell apparel, pack, equipment, worn extras and status
 * overlays in that order. Private renderer state is read through the reflection handles declared
 * at the bottom. When doTweak is set, the head-stump flag is cleared before anything is drawn, so
 * the head material is requested without the stump and hair is not held back by it.
 */
using System.Collections.Generic;
using System.Reflection;
using RimWorld;
using UnityEngine;
using Verse;

namespace MyLostHead
{
    static class Suppresser
    {
        public static string CopyrightStr = "MyLostHead A17,ixvenor,Baidu Tieba&Ludeon forum";
        public static bool doTweak = true;

        /// <summary>
        /// Takes the renderer as an explicit first parameter so that a call to the instance method,
        /// which passes the instance ahead of its arguments, arrives with the parameters in the
        /// same positions.
        /// </summary>
        private static void RenderPawnInternal(this PawnRenderer This, Vector3 rootLoc, Quaternion quat, bool renderBody, Rot4 bodyFacing, Rot4 headFacing, RotDrawMode bodyDrawType, bool portrait, bool headStump)
        {
            Pawn pawn = (Pawn)pawnField.GetValue(This);
            PawnWoundDrawer pawnWoundDrawer = (PawnWoundDrawer)woundOverlaysField.GetValue(This);
            PawnHeadOverlays pawnHeadOverlays = (PawnHeadOverlays)statusOverlaysField.GetValue(This);
            // Clearing the flag here affects both the head material lookup and the hair condition
            // below.
            if (doTweak)
                headStump = false;

            if (!This.graphics.AllResolved)
            {
                This.graphics.ResolveAllGraphics();
            }
            Mesh mesh = null;
            if (renderBody)
            {
                Vector3 loc = rootLoc;
                loc.y += 0.0046875f;
                // Desiccated non-humanlike pawns outside portraits use one whole-body graphic and
                // leave mesh null.
                if (bodyDrawType == RotDrawMode.Dessicated && !pawn.RaceProps.Humanlike && This.graphics.dessicatedGraphic != null && !portrait)
                {
                    This.graphics.dessicatedGraphic.Draw(loc, bodyFacing, pawn);
                }
                else
                {
                    if (pawn.RaceProps.Humanlike)
                    {
                        mesh = MeshPool.humanlikeBodySet.MeshAt(bodyFacing);
                    }
                    else
                    {
                        mesh = This.graphics.nakedGraphic.MeshAt(bodyFacing);
                    }
                    List<Material> list = This.graphics.MatsBodyBaseAt(bodyFacing, bodyDrawType);
                    // Each body material is drawn one y step above the previous one, so three
                    // materials sit at +0.0046875, +0.009375 and +0.0140625 over rootLoc.
                    for (int i = 0; i < list.Count; i++)
                    {
                        Material damagedMat = This.graphics.flasher.GetDamagedMat(list[i]);
                        GenDraw.DrawMeshNowOrLater(mesh, loc, quat, damagedMat, portrait);
                        loc.y += 0.0046875f;
                    }
                    if (bodyDrawType == RotDrawMode.Fresh)
                    {
                        Vector3 vector = rootLoc;
                        // Wounds go at a fixed height over rootLoc, whatever the number of body
                        // materials, and only on fresh bodies.
                        vector.y += 0.01875f;
                        pawnWoundDrawer.RenderOverBody(vector, mesh, quat, portrait);
                    }
                }
            }
            Vector3 shellLoc = rootLoc;
            Vector3 headLoc = rootLoc;
            // For any facing but north, the head is higher than the shell (+0.028125 against
            // +0.0234375). Facing north, the two heights swap and put shell apparel over the head.
            if (bodyFacing != Rot4.North)
            {
                headLoc.y += 0.028125f;
                shellLoc.y += 0.0234375f;
            }
            else
            {
                headLoc.y += 0.0234375f;
                shellLoc.y += 0.028125f;
            }
            if (This.graphics.headGraphic != null)
            {
                Vector3 v = quat * This.BaseHeadOffsetAt(headFacing);
                Material material = This.graphics.HeadMatAt(headFacing, bodyDrawType, headStump);
                if (material != null)
                {
                    GenDraw.DrawMeshNowOrLater(MeshPool.humanlikeHeadSet.MeshAt(headFacing), headLoc + v, quat, material, portrait);
                }
                Vector3 loc2 = rootLoc + v;
                // 0.00546875 × 6 = 0.0328125, so headgear and hair sit above both head heights
                // chosen earlier.
                loc2.y += 0.00546875f * 6f;
                bool overheadDrawn = false;
                // Headgear is skipped only in portraits when the HatsOnlyOnMap preference is on.
                if (!portrait || !Prefs.HatsOnlyOnMap)
                {
                    Mesh mesh2 = This.graphics.HairMeshSet.MeshAt(headFacing);
                    List<ApparelGraphicRecord> apparelGraphics = This.graphics.apparelGraphics;
                    for (int j = 0; j < apparelGraphics.Count; j++)
                    {
                        if (apparelGraphics[j].sourceApparel.def.apparel.LastLayer == ApparelLayer.Overhead)
                        {
                            overheadDrawn = true;
                            Material material2 = apparelGraphics[j].graphic.MatAt(bodyFacing, null);
                            material2 = This.graphics.flasher.GetDamagedMat(material2);
                            GenDraw.DrawMeshNowOrLater(mesh2, loc2, quat, material2, portrait);
                        }
                    }
                }
                // Hair is drawn when no overhead apparel was drawn, the body is not desiccated and
                // headStump is false. With doTweak on, the last condition always holds.
                if (!overheadDrawn && bodyDrawType != RotDrawMode.Dessicated && !headStump)
                {
                    Mesh mesh3 = This.graphics.HairMeshSet.MeshAt(headFacing);
                    Material mat = This.graphics.HairMatAt(headFacing);
                    GenDraw.DrawMeshNowOrLater(mesh3, loc2, quat, mat, portrait);
                }
            }
            if (renderBody)
            {
                for (int k = 0; k < This.graphics.apparelGraphics.Count; k++)
                {
                    ApparelGraphicRecord apparelGraphic = This.graphics.apparelGraphics[k];
                    if (apparelGraphic.sourceApparel.def.apparel.LastLayer == ApparelLayer.Shell)
                    {
                        Material material3 = apparelGraphic.graphic.MatAt(bodyFacing, null);
                        material3 = This.graphics.flasher.GetDamagedMat(material3);
                        // Shell layers reuse the body mesh chosen above, drawn at shellLoc.
                        GenDraw.DrawMeshNowOrLater(mesh, shellLoc, quat, material3, portrait);
                    }
                }
            }

            // Animals carrying any inventory get a pack drawn on the map, sent straight to Unity's
            // Graphics.DrawMesh rather than through GenDraw.
            if (!portrait && pawn.RaceProps.Animal && pawn.inventory != null && pawn.inventory.innerContainer.Count > 0)
            {
                UnityEngine.Graphics.DrawMesh(mesh, shellLoc, quat, This.graphics.packGraphic.MatAt(pawn.Rotation, null), 0);
            }

            if (!portrait)
            {
                // DrawEquipment is private, so it is called through the cached MethodInfo with
                // rootLoc boxed as its single argument.
                drawEquipmentMethod.Invoke(This, new object[] { rootLoc } );

                if (pawn.apparel != null)
                {
                    List<Apparel> wornApparel = pawn.apparel.WornApparel;
                    for (int l = 0; l < wornApparel.Count; l++)
                    {
                        wornApparel[l].DrawWornExtras();
                    }
                }
                Vector3 loc3 = rootLoc;
                // Status overlays use the largest offset in this method, 0.0421875 over rootLoc.
                loc3.y += 0.0421875f;
                pawnHeadOverlays.RenderStatusOverlays(loc3, quat, MeshPool.humanlikeHeadSet.MeshAt(headFacing));
            }
        }

        /// <summary>
        /// Handles for PawnRenderer's private members are looked up by name when the class is
        /// initialised. bflag is declared first because static initialisers run in textual order.
        /// </summary>
        static BindingFlags bflag = BindingFlags.NonPublic | BindingFlags.Instance;
        static FieldInfo pawnField = typeof(PawnRenderer).GetField("pawn", bflag);
        static FieldInfo woundOverlaysField = typeof(PawnRenderer).GetField("woundOverlays", bflag);
        static FieldInfo statusOverlaysField = typeof(PawnRenderer).GetField("statusOverlays", bflag);
        static MethodInfo drawEquipmentMethod = typeof(PawnRenderer).GetMethod("DrawEquipment", bflag);
    }
}
