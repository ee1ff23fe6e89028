// Replacement for the UI mod that the plugin is an addon of (LanlaNia.Core, .Net, .Theme, .Components):
// only the members that the plugin calls, doing their work, and what its panel, legend and large map
// read of them, for the host.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BepInEx.Configuration;
using LanlaNia.Components;
using LanlaNia.Net;
using UnityEngine;
using UnityEngine.UI;

namespace LanlaNia.Core
{
    /// <summary>Named timing slots: how often each was run and for how long.</summary>
    public static class Perf
    {
        static readonly List<string> Names = new List<string>();
        static readonly List<long> Ticks = new List<long>();
        static readonly List<int> Counts = new List<int>();

        public static int Slot(string name)
        {
            int i = Names.IndexOf(name);
            if (i >= 0) return i;
            Names.Add(name); Ticks.Add(0); Counts.Add(0);
            return Names.Count - 1;
        }

        public static long Begin() { return Stopwatch.GetTimestamp(); }

        public static void End(int slot, long start)
        {
            Ticks[slot] += Stopwatch.GetTimestamp() - start;
            Counts[slot]++;
        }

        public static int Count(int slot) { return Counts[slot]; }
        public static TimeSpan Time(int slot) { return Stopwatch.GetElapsedTime(0, Ticks[slot]); }
    }

    /// <summary>Texts by language, read from "key = value" lines.</summary>
    public static class Loc
    {
        const string English = "en";
        static readonly Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>();
        static string _language = English;

        public const string M = "m";

        /// <summary>Changes whenever the texts are extended or the language changes.</summary>
        public static int Stamp { get; private set; }

        public static string Language
        {
            get { return _language; }
            set { _language = value; Stamp++; }
        }

        public static void Extend(string language, string text)
        {
            if (!Texts.TryGetValue(language, out Dictionary<string, string> texts)) Texts[language] = texts = new Dictionary<string, string>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || eq < 0) continue;
                texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            Stamp++;
        }

        public static string T(string key)
        {
            foreach (string language in new[] { _language, English })
                if (Texts.TryGetValue(language, out Dictionary<string, string> texts) && texts.TryGetValue(key, out string s)) return s;
            return key;
        }

        public static string Dist(float metres) { return Mathf.RoundToInt(metres) + " " + M; }
    }

    public static class Palette
    {
        public static readonly Color Gold = Hex(0xE6B84A, 1f);
        public static readonly Color Parchment = Rgba(239, 230, 211, 1f);

        public static Color Rgba(int r, int g, int b, float alpha) { return new Color(r / 255f, g / 255f, b / 255f, alpha); }
        public static Color Hex(int rgb, float alpha) { return Rgba(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255, alpha); }
    }

    /// <summary>The addons of the panel, their legends, and the large map's hover handlers.</summary>
    public static class Addons
    {
        public delegate RectTransform MapHoverHandler(Vector2 screen, out Func<Tip> tip);

        static readonly List<MapHoverHandler> Hovers = new List<MapHoverHandler>();
        public static readonly Dictionary<string, Addon> All = new Dictionary<string, Addon>();

        /// <summary>A new addon for the guid; one registered again replaces the earlier one.</summary>
        public static Addon Register(string guid, string name) { return All[guid] = new Addon(name); }

        public static string WhyServer() { return Policy.Reason ?? "The server has set this."; }

        public static void OnMapHover(MapHoverHandler handler) { Hovers.Add(handler); }

        /// <summary>The large map's hover: the first handler that has an anchor under the point gives its tip.</summary>
        public static RectTransform Hover(Vector2 screen, out Tip tip)
        {
            foreach (MapHoverHandler h in Hovers)
            {
                RectTransform anchor = h(screen, out Func<Tip> make);
                if (anchor == null) continue;
                tip = make?.Invoke();
                return anchor;
            }
            tip = null;
            return null;
        }

        public sealed class Control
        {
            internal Func<string> _label, _shown, _why;
            internal Func<bool> _enabled;
            internal Action<float> _set;

            public string Label { get { return _label(); } }
            public string Shown { get { return _shown(); } }
            public bool Enabled { get { return _enabled(); } }
            public string Why { get { return Enabled ? null : _why(); } }

            /// <summary>Changes the setting, only while the control is enabled.</summary>
            public bool Set(float value)
            {
                if (!Enabled) return false;
                _set(value);
                return true;
            }
        }

        public sealed class LegendEntry
        {
            public Sprite Shape, Badge;
            public Color Colour, BadgeColour;
            public float Size;
            internal Func<string> _name;
            public string Name { get { return _name(); } }
        }

        public sealed class Addon
        {
            Func<string> _note;

            internal Addon(string name) { Name = name; }

            public string Name { get; }
            public List<Control> Controls { get; } = new List<Control>();
            public List<LegendEntry> Legend { get; } = new List<LegendEntry>();
            public string Note { get { return _note?.Invoke(); } }

            public void Notes(Func<string> note) { _note = note; }

            public void Switch(Func<string> label, ConfigEntry<bool> entry, Func<bool> enabled, Func<string> why)
            {
                Controls.Add(new Control { _label = label, _enabled = enabled, _why = why, _shown = () => entry.Value ? "on" : "off", _set = v => entry.Value = v != 0 });
            }

            /// <summary>The value is held between min and the lower of max and limit().</summary>
            public void Slider(Func<string> label, ConfigEntry<float> entry, float min, float max, Func<float, string> format, Func<bool> enabled, Func<float> limit, Func<string> why)
            {
                Func<float, float> hold = v => Mathf.Max(min, Mathf.Min(v, Mathf.Min(max, limit())));
                Controls.Add(new Control { _label = label, _enabled = enabled, _why = why, _shown = () => format(hold(entry.Value)), _set = v => entry.Value = hold(v) });
            }

            public void Marker(Sprite shape, Color colour, float size, Func<string> name, Sprite badge, Color badgeColour)
            {
                Legend.Add(new LegendEntry { Shape = shape, Colour = colour, Size = size, _name = name, Badge = badge, BadgeColour = badgeColour });
            }
        }
    }
}

namespace LanlaNia.Net
{
    /// <summary>What the server allows. With no server policy: Off, Full, 200 and monsters shown.</summary>
    public static class Policy
    {
        public enum Mode { Off, Minimal, NotInstalled, Server }
        public enum RadarMode { Off, MinimapOnly, Full }

        public static Mode State { get; private set; }
        public static RadarMode Radar { get; private set; } = RadarMode.Full;
        public static float MaxRadarRange { get; private set; } = 200f;
        public static bool RadarMonsters { get; private set; } = true;
        public static string Reason { get; private set; }

        /// <summary>Takes the server's policy; with no arguments, that of no server policy.</summary>
        public static void Apply(Mode state = Mode.Off, RadarMode radar = RadarMode.Full, float maxRadarRange = 200f, bool radarMonsters = true, string reason = null)
        {
            State = state; Radar = radar; MaxRadarRange = maxRadarRange; RadarMonsters = radarMonsters; Reason = reason;
        }
    }
}

namespace LanlaNia.Theme
{
    public static class Icons
    {
        static readonly Dictionary<string, Sprite> Made = new Dictionary<string, Sprite>();

        /// <summary>The icon of that name. The art is missing: each is a blank placeholder, made once.</summary>
        public static Sprite Get(string name)
        {
            if (!Made.TryGetValue(name, out Sprite s))
                Made[name] = s = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
            return s;
        }
    }
}

namespace LanlaNia.Components
{
    /// <summary>A tooltip: a title, an icon, a sub line and rows of label and value.</summary>
    public sealed class Tip
    {
        public int Version;
        public string Title, Sub;
        public Color? TitleColor;
        public Sprite Icon;
        public List<Row> Rows { get; } = new List<Row>();

        public Tip Reset(string title, int version)
        {
            Title = title; Version = version; TitleColor = null; Icon = null; Sub = null;
            Rows.Clear();
            return this;
        }

        public Tip AddRow(string label, string value, Sprite icon, Color? labelColor = null, Color? valueColor = null)
        {
            Rows.Add(new Row { Label = label, Value = value, Icon = icon, LabelColor = labelColor, ValueColor = valueColor });
            return this;
        }

        public sealed class Row
        {
            public string Label, Value;
            public Sprite Icon;
            public Color? LabelColor, ValueColor;
        }
    }

    /// <summary>Makes UI nodes.</summary>
    public static class Ui
    {
        public static RectTransform Node(RectTransform parent, string name)
        {
            RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent);
            return rt;
        }

        public static RectTransform Stretch(RectTransform parent, string name, float inset)
        {
            RectTransform rt = Node(parent, name);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = new Vector2(1, 1);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(-2 * inset, -2 * inset);
            return rt;
        }

        public static RectTransform Center(RectTransform parent, string name, float x, float y, float width, float height)
        {
            RectTransform rt = Node(parent, name);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(width, height);
            return rt;
        }

        public static Image Img(RectTransform node, Sprite sprite, Color colour)
        {
            Image img = node.gameObject.AddComponent<Image>();
            img.sprite = sprite;
            img.color = colour;
            return img;
        }
    }
}
