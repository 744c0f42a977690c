// Stand-in for the game's Verse namespace: only what the mod, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public static class Log
    {
        public static readonly List<string> lines = new List<string>();

        public static void Message(string text)
        {
            lines.Add(text);
            Console.WriteLine(text);
        }

        public static void Error(string text)
        {
            Message("[Error] " + text);
        }
    }

    public static class LongEventHandler
    {
        public static readonly Queue<Action> queued = new Queue<Action>();

        public static void QueueLongEvent(Action action, string textKey, bool doAsynchronously, Action<Exception> exceptionHandler)
        {
            // Only queues the action and ignores the text key, the async flag and the handler; the
            // action runs when Program.Load drains the queue after the static constructors.
            queued.Enqueue(action);
        }
    }

    public static class Translator
    {
        public static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static string Translate(this string key)
        {
            string text;
            return keyed.TryGetValue(key, out text) ? text : key;
        }
    }

    public class ModContentPack
    {
        public string name;
    }

    public static class LoadedModManager
    {
        internal static readonly Dictionary<Type, Mod> running = new Dictionary<Type, Mod>();

        public static T GetMod<T>() where T : Mod
        {
            return (T)running[typeof(T)];
        }
    }

    public abstract class Mod
    {
        public static string configFolder = "Config";

        readonly ModContentPack content;
        ModSettings settings;

        protected Mod(ModContentPack content)
        {
            this.content = content;
            LoadedModManager.running[GetType()] = this;
        }

        string SettingsFile
        {
            get
            {
                return Path.Combine(configFolder, content.name + ".xml");
            }
        }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (settings == null)
            {
                settings = new T();
                if (File.Exists(SettingsFile))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(SettingsFile);
                    Scribe_Values.Expose(settings, document.DocumentElement, false);
                }
            }
            return (T)settings;
        }

        public virtual void WriteSettings()
        {
            if (settings != null)
            {
                XmlDocument document = new XmlDocument();
                Scribe_Values.Expose(settings, (XmlElement)document.AppendChild(document.CreateElement("SettingsBlock")), true);
                Directory.CreateDirectory(configFolder);
                document.Save(SettingsFile);
            }
        }

        public virtual string SettingsCategory()
        {
            return "";
        }

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public static class Scribe_Values
    {
        static XmlElement node;
        static bool saving;

        internal static void Expose(ModSettings settings, XmlElement into, bool save)
        {
            node = into;
            saving = save;
            settings.ExposeData();
        }

        public static void Look<T>(ref T value, string label, T defaultValue)
        {
            if (saving)
            {
                // Writes every value, even one equal to defaultValue, unlike the game, whose Look
                // by default skips saving a value that equals its default.
                node.AppendChild(node.OwnerDocument.CreateElement(label)).InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else
            {
                XmlNode saved = node[label];
                value = saved == null ? defaultValue : (T)Convert.ChangeType(saved.InnerText, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    public class Listing_Standard
    {
        /// <summary>
        /// Clicks that the game's part has queued on the next checkbox drawn.
        /// </summary>
        public static int clicks;

        public void Begin(Rect rect)
        {
        }

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip)
        {
            // Each queued click toggles the value once and clicks ends at zero, so only the first
            // checkbox drawn after clicks is set receives them.
            for (; clicks > 0; clicks--)
            {
                checkOn = !checkOn;
            }
            Console.WriteLine("  [" + (checkOn ? "X" : " ") + "] " + label + " - " + tooltip);
        }

        public void End()
        {
        }
    }

    public enum RotDrawMode
    {
        Fresh,
        Dessicated
    }

    public struct Rot4
    {
        readonly int rotInt;

        public static readonly Rot4 North = new Rot4(0);
        public static readonly Rot4 South = new Rot4(2);

        public Rot4(int rotInt)
        {
            this.rotInt = rotInt;
        }

        public static bool operator ==(Rot4 a, Rot4 b)
        {
            return a.rotInt == b.rotInt;
        }

        public static bool operator !=(Rot4 a, Rot4 b)
        {
            return a.rotInt != b.rotInt;
        }
    }

    public static class Prefs
    {
        public static bool HatsOnlyOnMap;
    }

    public static class GenDraw
    {
        public static void DrawMeshNowOrLater(Mesh mesh, Vector3 loc, Quaternion quat, Material mat, bool drawNow)
        {
            // drawNow is ignored, so every draw lands in Graphics.drawn; the game draws at once
            // when drawNow is true.
            UnityEngine.Graphics.DrawMesh(mesh, loc, quat, mat, 0);
        }
    }

    public class GraphicMeshSet
    {
        public Mesh MeshAt(Rot4 rot)
        {
            return new Mesh();
        }
    }

    public static class MeshPool
    {
        public static readonly GraphicMeshSet humanlikeBodySet = new GraphicMeshSet();
        public static readonly GraphicMeshSet humanlikeHeadSet = new GraphicMeshSet();
    }

    public class Graphic
    {
        readonly Material material;

        public Graphic(string name)
        {
            material = new Material(name);
        }

        public Material MatAt(Rot4 rot, Pawn thing)
        {
            return material;
        }

        public Mesh MeshAt(Rot4 rot)
        {
            return new Mesh();
        }

        public void Draw(Vector3 loc, Rot4 rot, Pawn thing)
        {
            GenDraw.DrawMeshNowOrLater(MeshAt(rot), loc, Quaternion.identity, MatAt(rot, thing), false);
        }
    }

    public class DamageFlasher
    {
        public Material GetDamagedMat(Material baseMat)
        {
            // Returns the material unchanged; the game's flasher can swap in a damage-flash
            // material.
            return baseMat;
        }
    }

    public class PawnGraphicSet
    {
        public bool AllResolved;
        public Graphic nakedGraphic;
        public Graphic headGraphic;
        public Graphic hairGraphic;
        public Graphic dessicatedGraphic;
        public Graphic packGraphic;
        public List<ApparelGraphicRecord> apparelGraphics = new List<ApparelGraphicRecord>();
        public DamageFlasher flasher = new DamageFlasher();
        public GraphicMeshSet HairMeshSet = new GraphicMeshSet();

        /// <summary>
        /// The game's part sets the graphics, so nothing is left to resolve.
        /// </summary>
        public void ResolveAllGraphics()
        {
            AllResolved = true;
        }

        public List<Material> MatsBodyBaseAt(Rot4 facing, RotDrawMode bodyCondition)
        {
            return new List<Material> { nakedGraphic.MatAt(facing, null) };
        }

        public Material HeadMatAt(Rot4 facing, RotDrawMode bodyCondition, bool stump)
        {
            return stump ? new Material("HeadStump") : headGraphic.MatAt(facing, null);
        }

        public Material HairMatAt(Rot4 facing)
        {
            return hairGraphic.MatAt(facing, null);
        }
    }

    public class PawnWoundDrawer
    {
        public void RenderOverBody(Vector3 drawLoc, Mesh bodyMesh, Quaternion quat, bool forPortrait)
        {
            GenDraw.DrawMeshNowOrLater(bodyMesh, drawLoc, quat, new Material("Wounds"), forPortrait);
        }
    }

    public class PawnHeadOverlays
    {
        public void RenderStatusOverlays(Vector3 bodyLoc, Quaternion quat, Mesh headMesh)
        {
            GenDraw.DrawMeshNowOrLater(headMesh, bodyLoc, quat, new Material("StatusOverlays"), false);
        }
    }

    public class PawnRenderer
    {
        public PawnGraphicSet graphics = new PawnGraphicSet();
        readonly Pawn pawn;
        readonly PawnWoundDrawer woundOverlays = new PawnWoundDrawer();
        readonly PawnHeadOverlays statusOverlays = new PawnHeadOverlays();

        public PawnRenderer(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public Vector3 BaseHeadOffsetAt(Rot4 rotation)
        {
            // The same offset for every facing, unlike the game, which varies it with rotation.
            return new Vector3(0f, 0f, 0.34f);
        }

        void DrawEquipment(Vector3 rootLoc)
        {
            GenDraw.DrawMeshNowOrLater(null, rootLoc, Quaternion.identity, new Material("Equipment"), false);
        }

        /// <summary>
        /// A head that is gone draws as a stump with no hair. Never inlined, so that every call
        /// reaches the native code where the detour lands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenderPawnInternal(Vector3 rootLoc, Quaternion quat, bool renderBody, Rot4 bodyFacing, Rot4 headFacing, RotDrawMode bodyDrawType, bool portrait, bool headStump)
        {
            // Draws only the head, or a stump, and then hair; the game's method also draws body,
            // wounds, apparel, equipment and overlays.
            GenDraw.DrawMeshNowOrLater(null, rootLoc, quat, graphics.HeadMatAt(headFacing, bodyDrawType, headStump), portrait);
            if (!headStump)
            {
                GenDraw.DrawMeshNowOrLater(null, rootLoc, quat, graphics.HairMatAt(headFacing), portrait);
            }
        }
    }

    public class RaceProperties
    {
        public bool Humanlike;
        public bool Animal;
    }

    public class Pawn_InventoryTracker
    {
        public List<object> innerContainer = new List<object>();
    }

    public class Pawn
    {
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_InventoryTracker inventory = new Pawn_InventoryTracker();
        public Pawn_ApparelTracker apparel = new Pawn_ApparelTracker();
        public Rot4 Rotation;
    }
}
