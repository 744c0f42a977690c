/*
 * Registers the mod with a settings page holding one checkbox, which is stored in
 * MyLostHeadSettings.doTweak. That value is mirrored into Suppresser.doTweak both when settings
 * are loaded and each time the window is drawn.
 */
using Verse;
using RimWorld;
using System.Linq;
using UnityEngine;

namespace MyLostHead
{
    class MyLostHead : Mod
    {
        public MyLostHead(ModContentPack pack) : base(pack)
        {
        }

        public override string SettingsCategory()
        {
            return "MyLostHeadName".Translate();
        }

        public override void WriteSettings()
        {
            base.WriteSettings();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Rect rect = new Rect(inRect.x, inRect.y, 350, inRect.height);

            Listing_Standard listing_Standard = new Listing_Standard();

            listing_Standard.Begin(rect);

            MyLostHeadSettings settings = GetSettings<MyLostHeadSettings>();
            bool on = settings.doTweak;
            listing_Standard.CheckboxLabeled(
                "MyLostHeadLabel".Translate(),
                ref on,
                "MyLostHeadTooltip".Translate()
                );
            settings.doTweak = on;
            // Copied to Suppresser on every frame the window draws, so a toggle changes pawn
            // rendering at once rather than after the settings are saved.
            Suppresser.doTweak = on;

            listing_Standard.End();

        }
    }

    //Setting
    class MyLostHeadSettings : ModSettings
    {
        public Mod Mod {
            get
            {
                return LoadedModManager.GetMod<MyLostHead>();
            }
            set
            {

            }
        }

        public bool doTweak = true;

        // Read settings from xml
        public override void ExposeData()
        {
            // The third argument is the value assigned when the key is absent on load, so a
            // missing entry yields false rather than the field's initial true.
            Scribe_Values.Look(ref doTweak, "MyLostHead_DoTweak", false);
            Suppresser.doTweak = doTweak;
        }
    }

}
