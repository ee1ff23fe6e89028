/*
 * Runs the radar plugin through a scripted session in the example scene and prints what a player
 * would see. Main looks up the plugin's addon and prints its settings and legend. It then switches
 * on one control, advances frames and lists each tracked marker. Next it hovers the large map at
 * each marker's point. Last, it applies a server policy, runs a frame and lists the markers again,
 * destroys the plugin's GameObject to show whether the map overlays are emptied, and reports the
 * plugin's perf slot.
 */
using System;
using LanlaNia.Components;
using LanlaNia.Core;
using LanlaNia.Net;
using UnityEngine;

namespace LanlaNia.Radar.Example
{
    // Starts the plugin in the example scene, runs a few frames and prints what the player would see.
    static class Program
    {
        static void Main()
        {
            Scene scene = new Scene();
            // All is indexed directly, so this throws KeyNotFoundException unless an addon was
            // registered under RadarPlugin.Guid while the Scene was built.
            Addons.Addon addon = Addons.All[RadarPlugin.Guid];
            Console.WriteLine(addon.Name + " loaded.");
            PrintSettings(addon);
            Console.WriteLine("Legend:");
            foreach (Addons.LegendEntry e in addon.Legend)
                Console.WriteLine("  " + e.Name + ": " + e.Shape.name + ", " + Hex(e.Colour) + ", size " + e.Size.ToString("0.0")
                    + (e.Badge != null ? ", badge " + e.Badge.name + " " + Hex(e.BadgeColour) : ""));

            // Set returns false and changes nothing while the control is disabled; index 6 depends
            // on the order in which the addon added its controls.
            Console.WriteLine("Turning on " + addon.Controls[6].Label + ": " + addon.Controls[6].Set(1f));
            scene.Frames(4);
            PrintMarkers(scene, true);

            Console.WriteLine("Pointing at the large map:");
            for (int i = 0; i < scene.Blips.Count; i++)
            {
                // Only markers shown on the large map are hovered, each at the point where it
                // stands.
                Vector2? at = scene.Dot(scene.Blips.Large, i);
                if (at != null) PrintHover(at.Value);
            }
            PrintHover(new Vector2(5f, 5f));

            Console.WriteLine("The server sets its policy: minimap only, 40 m, no monsters.");
            // One frame follows, so a LateUpdate is delivered after the policy changes and before
            // the second listing, which leaves out the large map.
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.MinimapOnly, 40f, false, "This server limits the radar.");
            scene.Frames(1);
            PrintSettings(addon);
            PrintMarkers(scene, false);

            // Destroy acts at once and sends OnDestroy to each component of the plugin's object,
            // so the child counts read next already reflect it.
            UnityEngine.Object.Destroy(scene.Plugin.gameObject);
            Console.WriteLine("Plugin destroyed: corner map overlay " + (scene.Map.m_mapImageSmall.transform.childCount == 0 ? "gone" : "still there")
                + ", large map overlay " + (scene.Map.m_mapImageLarge.transform.childCount == 0 ? "gone" : "still there") + ".");
            Console.WriteLine("Perf slot addon.radar: " + Perf.Count(RadarPlugin.PerfSlot) + " frames, " + Perf.Time(RadarPlugin.PerfSlot).TotalMilliseconds.ToString("0.0") + " ms.");
        }

        static void PrintSettings(Addons.Addon addon)
        {
            Console.WriteLine("Settings:");
            foreach (Addons.Control c in addon.Controls)
                Console.WriteLine("  " + c.Label + ": " + c.Shown + (c.Enabled ? "" : " (disabled: " + c.Why + ")"));
            Console.WriteLine("Note: " + (addon.Note ?? "(none)"));
        }

        static void PrintMarkers(Scene scene, bool large)
        {
            Blips blips = scene.Blips;
            Console.WriteLine(blips.Count + " tracked:");
            for (int i = 0; i < blips.Count; i++)
                Console.WriteLine("  " + blips.Who(i).gameObject.name + " (" + Blips.KindName(blips.KindOf(i)) + "): corner map " + Where(scene, blips.Small, i)
                    + (large ? ", large map " + Where(scene, blips.Large, i) : ""));
        }

        static string Where(Scene scene, Blips.Layer layer, int i)
        {
            Vector2? at = scene.Dot(layer, i);
            if (at == null) return "hidden";
            return at + (scene.Blips.KindOf(i) == Blips.Swimmer ? " turned " + layer.Anchor(i).localEulerAngles.z.ToString("0") + "°" : "");
        }

        static void PrintHover(Vector2 screen)
        {
            RectTransform anchor = Addons.Hover(screen, out Tip tip);
            if (anchor == null) { Console.WriteLine("  " + screen + ": nothing"); return; }
            Console.WriteLine("  " + screen + ": " + tip.Title + (tip.Icon != null ? " [" + tip.Icon.name + "]" : "") + " - " + tip.Sub);
            foreach (Tip.Row row in tip.Rows) Console.WriteLine("      " + row.Label + ": " + row.Value);
        }

        static string Hex(Color c)
        {
            // Each channel is scaled to 0–255 and rounded by adding 0.5 before truncating: r = 0.5
            // gives 127.5 + 0.5 = 128, written 80. Alpha is left out.
            return "#" + ((int)(c.r * 255f + 0.5f)).ToString("X2") + ((int)(c.g * 255f + 0.5f)).ToString("X2") + ((int)(c.b * 255f + 0.5f)).ToString("X2");
        }
    }
}
