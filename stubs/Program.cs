// Stand-in for the game: loads the mod folder and drives the mod as the game would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;
using Verse;

public static class Program
{
    /// <summary>
    /// Takes the mod folder and, optionally, the word click.
    /// </summary>
    static void Main(string[] args)
    {
        List<Mod> mods = Load(args[0]);
        PawnRenderer colonist = Renderer(new Pawn { RaceProps = { Humanlike = true } });
        Render(colonist);
        foreach (Mod mod in mods)
        {
            Console.WriteLine("Settings window: " + mod.SettingsCategory());
            Listing_Standard.clicks = args.Length > 1 && args[1] == "click" ? 1 : 0;
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
            mod.WriteSettings();
        }
        Render(colonist);
    }

    /// <summary>
    /// Loads the mod folder as the game does at its start; the tests load it here too.
    /// </summary>
    public static List<Mod> Load(string modFolder)
    {
        XmlDocument about = new XmlDocument();
        about.Load(Path.Combine(modFolder, "About/About.xml"));
        ModContentPack pack = new ModContentPack { name = about.DocumentElement["name"].InnerText };
        foreach (string file in Directory.GetFiles(Path.Combine(modFolder, "Languages/English/Keyed"), "*.xml"))
        {
            XmlDocument keyed = new XmlDocument();
            keyed.Load(file);
            foreach (XmlNode entry in keyed.DocumentElement.SelectNodes("*"))
            {
                Translator.keyed[entry.Name] = entry.InnerText;
            }
        }
        List<Mod> mods = new List<Mod>();
        List<Type> startups = new List<Type>();
        foreach (string file in Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll"))
        {
            foreach (Type type in Assembly.LoadFrom(file).GetTypes())
            {
                if (type.IsSubclassOf(typeof(Mod)))
                {
                    mods.Add((Mod)Activator.CreateInstance(type, pack));
                }
                if (type.IsDefined(typeof(StaticConstructorOnStartup), false))
                {
                    startups.Add(type);
                }
            }
        }
        foreach (Type type in startups)
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }
        while (LongEventHandler.queued.Count > 0)
        {
            LongEventHandler.queued.Dequeue()();
        }
        return mods;
    }

    /// <summary>
    /// Gives the pawn a body, a head and hair, and no hat.
    /// </summary>
    public static PawnRenderer Renderer(Pawn pawn)
    {
        PawnRenderer renderer = new PawnRenderer(pawn);
        renderer.graphics.nakedGraphic = new Graphic("Body");
        renderer.graphics.headGraphic = new Graphic("Head");
        renderer.graphics.hairGraphic = new Graphic("Hair");
        return renderer;
    }

    /// <summary>
    /// Renders the colonist as one whose head was destroyed, and prints what was drawn.
    /// </summary>
    static void Render(PawnRenderer renderer)
    {
        UnityEngine.Graphics.drawn.Clear();
        renderer.RenderPawnInternal(new Vector3(), Quaternion.identity, true, Rot4.South, Rot4.South, RotDrawMode.Fresh, false, true);
        Console.WriteLine("Rendered a colonist whose head was destroyed:");
        foreach (KeyValuePair<string, Vector3> draw in UnityEngine.Graphics.drawn)
        {
            Console.WriteLine("  " + draw.Key + " at " + draw.Value);
        }
    }
}
