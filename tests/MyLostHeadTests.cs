// The mod's jobs, through the mod folder loaded as the stand-in game loads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests share static state that the stubs keep (Graphics.drawn, Log.lines,
/// Listing_Standard.clicks, the loaded settings), so parallel runs are turned off for the assembly,
/// and each test that renders a lost head first sets the tweak itself instead of relying on test
/// order.
/// </summary>
public class MyLostHeadTests
{
    /// <summary>
    /// The detour is for the whole process, so the mod folder is loaded once for all tests.
    /// </summary>
    static readonly Mod mod = Load();

    static Mod Load()
    {
        // Settings go to a Config folder beside the test binaries, deleted first so that
        // GetSettings reads no file from an earlier run.
        Mod.configFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
        if (Directory.Exists(Mod.configFolder))
        {
            Directory.Delete(Mod.configFolder, true);
        }
        // The mod folder is four levels above the output folder; Single throws unless the
        // assemblies there hold exactly one Mod subclass.
        return Program.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..")).Single();
    }

    static PawnRenderer Colonist()
    {
        return Program.Renderer(new Pawn { RaceProps = { Humanlike = true } });
    }

    /// <summary>
    /// Gives the names of what was drawn, in order.
    /// </summary>
    static List<string> Render(PawnRenderer renderer, Rot4 facing, RotDrawMode drawType, bool portrait, bool headStump)
    {
        UnityEngine.Graphics.drawn.Clear();
        // The body is always rendered, and head and body share one facing.
        renderer.RenderPawnInternal(new Vector3(), Quaternion.identity, true, facing, facing, drawType, portrait, headStump);
        // Only names are returned; Height reads positions from Graphics.drawn, so it must follow
        // the render it checks.
        return UnityEngine.Graphics.drawn.Select(draw => draw.Key).ToList();
    }

    static List<string> RenderLostHead()
    {
        return Render(Colonist(), Rot4.South, RotDrawMode.Fresh, false, true);
    }

    static float Height(string material)
    {
        // Single throws if the material was drawn never or more than once, so each height names
        // exactly one draw.
        return UnityEngine.Graphics.drawn.Single(draw => draw.Key == material).Value.y;
    }

    /// <summary>
    /// Draws the settings window with that many clicks on its checkbox, and gives what it printed.
    /// </summary>
    static string Window(int clicks)
    {
        // Console output is redirected to read the printed checkbox line, then the earlier writer
        // is put back.
        TextWriter console = Console.Out;
        StringWriter window = new StringWriter();
        Console.SetOut(window);
        Listing_Standard.clicks = clicks;
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
        Console.SetOut(console);
        return window.ToString();
    }

    static void SetTweak(bool on)
    {
        // A draw with no click reads the state; if it is not the one wanted, a draw with one click
        // flips it. Example: on wanted, Window(0) prints "[ ]", Contains gives false, which
        // differs from true, so Window(1) turns it on.
        if (Window(0).Contains("[X]") != on)
        {
            Window(1);
        }
    }

    /// <summary>
    /// A new instance of the mod class reads its settings file, as at the next start.
    /// </summary>
    static void Restart()
    {
        // The Mod constructor registers the new instance in LoadedModManager.running under its
        // type, replacing the loaded one; the name gives the file MyLostHead.xml.
        Mod restarted = (Mod)Activator.CreateInstance(mod.GetType(), new ModContentPack { name = "MyLostHead" });
        // GetSettings is called by reflection because the settings type is only known in the mod's
        // assembly, and the type name used here must match it.
        typeof(Mod).GetMethod("GetSettings")
            .MakeGenericMethod(mod.GetType().Assembly.GetType("MyLostHead.MyLostHeadSettings"))
            .Invoke(restarted, null);
    }

    static ApparelGraphicRecord Worn(string name, ApparelLayer layer)
    {
        // The nested initializers set the layer on the Apparel and ThingDef objects the record
        // already creates.
        return new ApparelGraphicRecord { graphic = new Graphic(name), sourceApparel = { def = { apparel = { LastLayer = layer } } } };
    }

    [Fact]
    public void LoadingLogsAndDetoursTheRenderer()
    {
        SetTweak(true);
        Assert.Contains("[MyLostHead] Inject event queued.", Log.lines);
        Assert.Contains("[MyLostHead] Detour complete.", Log.lines);
        List<string> drawn = RenderLostHead();
        Assert.Contains("Head", drawn);
        Assert.DoesNotContain("HeadStump", drawn);
    }

    [Fact]
    public void LostHeadIsDrawnWholeWithHairAboveIt()
    {
        SetTweak(true);
        // The whole sequence is compared, so any extra, missing or reordered draw fails.
        Assert.Equal(new[] { "Body", "Wounds", "Head", "Hair", "Equipment", "StatusOverlays" }, RenderLostHead());
        Assert.Equal(0.0328125f, Height("Hair"), 6);
    }

    [Fact]
    public void SettingsCheckboxTurnsTheTweakOffAtOnce()
    {
        SetTweak(true);
        Assert.Equal("My Lost Head", mod.SettingsCategory());
        Assert.Contains("[ ] Draw lost heads whole", Window(1));
        List<string> drawn = RenderLostHead();
        Assert.Contains("HeadStump", drawn);
        Assert.DoesNotContain("Hair", drawn);
    }

    [Fact]
    public void SavedSettingIsReadAtTheNextStart()
    {
        SetTweak(true);
        mod.WriteSettings();
        string file = Path.Combine(Mod.configFolder, "MyLostHead.xml");
        Assert.Contains("<MyLostHead_DoTweak>True</MyLostHead_DoTweak>", File.ReadAllText(file));
        // This click turns the tweak off only in memory; the file still holds True, so the hair
        // seen after Restart comes from the file.
        Window(1);
        Restart();
        Assert.Contains("Hair", RenderLostHead());
        // With the setting missing, Look falls back to its default, and the stump then drawn shows
        // the tweak off.
        File.WriteAllText(file, "<SettingsBlock />");
        Restart();
        Assert.Contains("HeadStump", RenderLostHead());
    }

    [Fact]
    public void OverheadApparelHidesHairUnlessItIsSkippedInAPortrait()
    {
        PawnRenderer renderer = Colonist();
        renderer.graphics.apparelGraphics.Add(Worn("Hat", ApparelLayer.Overhead));
        List<string> onMap = Render(renderer, Rot4.South, RotDrawMode.Fresh, false, false);
        Assert.Contains("Hat", onMap);
        Assert.DoesNotContain("Hair", onMap);
        // HatsOnlyOnMap is process-wide, so it is reset straight after the portrait render, before
        // any assertion can fail.
        Prefs.HatsOnlyOnMap = true;
        List<string> portrait = Render(renderer, Rot4.South, RotDrawMode.Fresh, true, false);
        Prefs.HatsOnlyOnMap = false;
        Assert.DoesNotContain("Hat", portrait);
        Assert.Contains("Hair", portrait);
    }

    [Fact]
    public void ShellIsDrawnAboveTheHeadOnlyFacingNorth()
    {
        PawnRenderer renderer = Colonist();
        renderer.graphics.apparelGraphics.Add(Worn("Shell", ApparelLayer.Shell));
        Render(renderer, Rot4.North, RotDrawMode.Fresh, false, false);
        Assert.True(Height("Shell") > Height("Head"));
        Render(renderer, Rot4.South, RotDrawMode.Fresh, false, false);
        Assert.True(Height("Shell") < Height("Head"));
    }

    [Fact]
    public void DessicatedAnimalDrawsItsDessicatedGraphicAndItsPack()
    {
        Pawn animal = new Pawn { RaceProps = { Animal = true } };
        animal.inventory.innerContainer.Add(new object());
        PawnRenderer renderer = Program.Renderer(animal);
        renderer.graphics.dessicatedGraphic = new Graphic("Dessicated");
        renderer.graphics.packGraphic = new Graphic("Pack");
        List<string> drawn = Render(renderer, Rot4.South, RotDrawMode.Dessicated, false, false);
        Assert.Contains("Dessicated", drawn);
        Assert.DoesNotContain("Body", drawn);
        Assert.Contains("Pack", drawn);
    }

    [Fact]
    public void PortraitDrawsNoEquipmentWornExtrasOrStatusOverlays()
    {
        Pawn pawn = new Pawn { RaceProps = { Humanlike = true } };
        pawn.apparel.WornApparel.Add(new Apparel());
        PawnRenderer renderer = Program.Renderer(pawn);
        string[] extras = { "Equipment", "WornExtras", "StatusOverlays" };
        // Intersect keeps the order of the first list, so the map render must draw the three
        // extras in exactly this order, while the portrait draws none of them.
        Assert.Equal(extras, Render(renderer, Rot4.South, RotDrawMode.Fresh, false, false).Intersect(extras));
        Assert.Empty(Render(renderer, Rot4.South, RotDrawMode.Fresh, true, false).Intersect(extras));
    }
}
