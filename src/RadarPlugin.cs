/*
 * Sets up the radar add-on: it binds the radar settings, loads the bundled language texts, patches
 * Trader.Start to record traders, hooks map hover and registers a settings page whose controls are
 * gated by the server's Policy. Each frame LateUpdate advances the shared Blips instance and times
 * it under PerfSlot, and OnDestroy clears it. The dot kinds are also registered as legend markers,
 * each drawn from the same sprite, colour and size tables that Blips exposes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LanlaNia.Core;
using LanlaNia.Net;
using UnityEngine;

namespace LanlaNia.Radar
{
    // Shows the creatures near you as dots on the minimap, and optionally on the large map:
    // hostile ones, animals (pale dots), tamed creatures (green), traders (coin badge),
    // neutral ones such as the Dvergr (blue) and fish. The server can limit or turn it off.
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("talmeVik.valheim.ui", "1.1.7")]
    public sealed class RadarPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Guid serves as the plugin id, the Harmony instance id and the add-on registration key.
        /// </summary>
        public const string Guid = "talmeVik.valheim.ui.radar";
        public const string Name = "TalmeVik UI Radar";
        public const string Version = "1.0.0";

        /// <summary>
        /// Resource names look like this prefix, then a language name, then ".txt". For example
        /// "LanlaNia.Radar.Languages.de.txt" is loaded as "de".
        /// </summary>
        const string Texts = "LanlaNia.Radar.Languages.";

        public static ConfigEntry<bool> On { get; private set; }
        public static ConfigEntry<float> Range { get; private set; }
        public static ConfigEntry<bool> LargeMap { get; private set; }
        public static ConfigEntry<bool> Animals { get; private set; }
        public static ConfigEntry<bool> Tamed { get; private set; }
        public static ConfigEntry<bool> Neutral { get; private set; }
        public static ConfigEntry<bool> Fish { get; private set; }

        /// <summary>
        /// Filled in Awake from Perf.Slot, then used by LateUpdate to record how long each Tick
        /// takes.
        /// </summary>
        public static int PerfSlot { get; private set; }

        void Awake()
        {
            On = Config.Bind("Radar", "Enabled", true, "Show creatures on the minimap.");
            Range = Config.Bind("Radar", "Range", 80f, new ConfigDescription(
                "How far away creatures are shown, in metres. The edge of the minimap and the server's MaxRadarRange limit it too.",
                new AcceptableValueRange<float>(10f, 200f)));
            LargeMap = Config.Bind("Radar", "LargeMap", true,
                "Also show them on the large world map (within the same range around you). Point at one there to see who it is.");
            Animals = Config.Bind("Radar", "Animals", true,
                "Also show animals: deer, hares, birds and other creatures that do not attack (pale dots).");
            Tamed = Config.Bind("Radar", "Tamed", true, "Also show tamed creatures (green dots).");
            Neutral = Config.Bind("Radar", "Neutral", true,
                "Also show traders (coin badge) and creatures that are not hostile to you, such as the Dvergr (blue dots).");
            Fish = Config.Bind("Radar", "Fish", false,
                "Also show fish in the water (small blue fish that turn the way they swim).");

            PerfSlot = Perf.Slot("addon.radar");
            LoadTexts();

            // Keep track of the traders as they start.
            new Harmony(Guid).PatchAll(typeof(TraderPatch));

            // Pointing at a dot on the large map shows who it is.
            Addons.OnMapHover(_blips.MapHover);

            // Most controls are usable only while the local switch is on and the server has not
            // set the radar mode to Off.
            Func<bool> active = () => On.Value && Policy.Radar != Policy.RadarMode.Off;

            Addons.Addon addon = Addons.Register(Guid, Name);
            addon.Notes(Note);
            addon.Switch(() => Loc.T("Radar.Enabled"), On, () => Policy.Radar != Policy.RadarMode.Off, Addons.WhyServer);
            // The slider spans 10 to 200, matching the config range, and Policy.MaxRadarRange caps
            // it further; the label rounds, so 87.6 shows as "88" followed by Loc.M.
            addon.Slider(() => Loc.T("Radar.Range"), Range, 10, 200, v => Mathf.RoundToInt(v) + " " + Loc.M, active,
                () => Policy.MaxRadarRange, Addons.WhyServer);
            // The large-map switch also needs the Full mode, so a server set to MinimapOnly greys
            // it out.
            addon.Switch(() => Loc.T("Radar.LargeMap"), LargeMap, () => active() && Policy.Radar == Policy.RadarMode.Full, Addons.WhyServer);
            addon.Switch(() => Loc.T("Radar.Animals"), Animals, active, Addons.WhyServer);
            addon.Switch(() => Loc.T("Radar.Tamed"), Tamed, active, Addons.WhyServer);
            addon.Switch(() => Loc.T("Radar.Neutral"), Neutral, active, Addons.WhyServer);
            addon.Switch(() => Loc.T("Radar.Fish"), Fish, active, Addons.WhyServer);

            byte[] kinds = { Blips.Hostile, Blips.Hunting, Blips.Elite, Blips.Boss, Blips.Merchant, Blips.Neutral, Blips.Pet, Blips.Animal, Blips.Swimmer };
            foreach (byte kind in kinds)
            {
                // Only bosses get a star badge and merchants a coin badge; every other kind has
                // none, and the gold tint only applies to the boss star.
                Sprite badge = kind == Blips.Boss ? Theme.Icons.Get("star") : kind == Blips.Merchant ? Theme.Icons.Get("coins") : null;
                Color badgeColour = kind == Blips.Boss ? Palette.Gold : Palette.Parchment;
                // Drawn a little bigger than on the minimap, so the legend is easy to read.
                addon.Marker(Blips.SpriteOf(kind), Blips.Colors[kind], Blips.Sizes[kind] * Sprites.Pad * 1.25f,
                    () => Blips.KindName(kind), badge, badgeColour);
            }
        }

        /// <summary>
        /// Returns null when there is nothing to report. For example, with MinimapOnly, a 120 m cap
        /// and monsters allowed, it joins the minimap note and the range note with ", " and wraps
        /// them in NoteLimited.
        /// </summary>
        static string Note()
        {
            if (Policy.State == Policy.Mode.Off) return null;
            // When the radar is off, Minimal and NotInstalled get the plain off note, and any
            // other state gets the server's reason.
            if (Policy.Radar == Policy.RadarMode.Off) return Policy.State == Policy.Mode.Minimal || Policy.State == Policy.Mode.NotInstalled ? Loc.T("Radar.NoteOff") : Addons.WhyServer();

            string limit = "";
            if (Policy.Radar == Policy.RadarMode.MinimapOnly) limit = Loc.T("Radar.NoteMinimap");
            if (Policy.MaxRadarRange < 200f) limit += (limit.Length > 0 ? ", " : "") + string.Format(Loc.T("Radar.NoteRange"), Mathf.RoundToInt(Policy.MaxRadarRange));
            if (!Policy.RadarMonsters) limit += (limit.Length > 0 ? ", " : "") + Loc.T("Radar.NoteNoMonsters");
            return limit.Length > 0 ? string.Format(Loc.T("Radar.NoteLimited"), limit) : null;
        }

        static void LoadTexts()
        {
            Assembly asm = typeof(RadarPlugin).Assembly;
            foreach (string name in asm.GetManifestResourceNames())
            {
                // The substring drops the prefix and the four characters of ".txt", leaving just
                // the language name.
                if (!name.StartsWith(Texts) || !name.EndsWith(".txt")) continue;
                using (Stream s = asm.GetManifestResourceStream(name))
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    Loc.Extend(name.Substring(Texts.Length, name.Length - Texts.Length - 4), r.ReadToEnd());
            }
        }

        /// <summary>
        /// The field initializer runs before Awake, so _blips already exists when Awake hands its
        /// MapHover to Addons.
        /// </summary>
        readonly Blips _blips = new Blips();

        void LateUpdate()
        {
            long perf = Perf.Begin();
            _blips.Tick();
            Perf.End(PerfSlot, perf);
        }

        void OnDestroy()
        {
            // Clears the blips when the plugin is destroyed.
            _blips.Clear();
        }

        [HarmonyPatch(typeof(Trader), "Start")]
        static class TraderPatch
        {
            static void Postfix(Trader __instance)
            {
                // The Contains check keeps the shared trader list from holding the same instance
                // twice.
                if (!Blips.Traders.Contains(__instance)) Blips.Traders.Add(__instance);
            }
        }
    }
}
