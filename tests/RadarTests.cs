/*
 * Drives the radar addon through a Scene that loads the plugin, spawns creatures around the player
 * and steps frames, then reads results back from the tracked-blip table. Slot finds a component's
 * index by matching its transform. Kind, Dot and Hover build on that index to read the marker
 * kind, its drawn position on one map layer, or the hover tip at that position. Settings, server
 * policy, texts and the trader list are static. Tests change them mid-run and then step a frame,
 * because kinds, slots and dots change only when the plugin updates.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using LanlaNia.Components;
using LanlaNia.Core;
using LanlaNia.Net;
using LanlaNia.Radar.Example;
using LanlaNia.Theme;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Policy, Loc, the lists of characters, fish and traders, and Harmony's patch are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanlaNia.Radar.Tests
{
    public sealed class RadarTests
    {
        /// <summary>
        /// Looks up the addon record the plugin registered under its own Guid.
        /// </summary>
        static Addons.Addon Addon { get { return Addons.All[RadarPlugin.Guid]; } }

        /// <summary>
        /// Linear search comparing each slot's Who with the component's transform; -1 means
        /// filtered out, out of range, or not yet scanned.
        /// </summary>
        static int Slot(Scene s, Component c)
        {
            for (int i = 0; i < s.Blips.Count; i++) if (s.Blips.Who(i) == c.transform) return i;
            return -1;
        }

        /// <summary>
        /// Untracked components report Blips.Hidden, the same value KindOf gives past the last
        /// slot, so kinds compare without checking the slot first.
        /// </summary>
        static byte Kind(Scene s, Component c)
        {
            int i = Slot(s, c);
            return i < 0 ? Blips.Hidden : s.Blips.KindOf(i);
        }

        /// <summary>
        /// Null when untracked; a tracked creature can still give null from s.Dot when its marker
        /// is clipped off that layer.
        /// </summary>
        static Vector2? Dot(Blips.Layer layer, Scene s, Component c)
        {
            int i = Slot(s, c);
            return i < 0 ? null : s.Dot(layer, i);
        }

        /// <summary>
        /// Hovers exactly on the creature's large-map marker; .Value throws if that marker is not
        /// drawn, and a null from Addons.Hover fails before the tip is used.
        /// </summary>
        static Tip Hover(Scene s, Component c)
        {
            Assert.NotNull(Addons.Hover(Dot(s.Blips.Large, s, c).Value, out Tip tip));
            return tip;
        }

        [Fact]
        public void Load_BindsSettingsLoadsTextsAndRegisters()
        {
            // Taken before the Scene loads, so the later inequality shows that loading the texts
            // moved the stamp.
            int stamp = Loc.Stamp;
            using Scene s = new Scene();
            Assert.Equal(80f, ((ConfigEntry<float>)s.Plugin.Config["Radar", "Range"]).Value);
            foreach (string key in new[] { "Enabled", "LargeMap", "Animals", "Tamed", "Neutral", "Fish" })
                Assert.IsType<ConfigEntry<bool>>(s.Plugin.Config["Radar", key]);
            // The setting is capped: asking for 500 reads back as 200.
            RadarPlugin.Range.Value = 500f;
            Assert.Equal(200f, RadarPlugin.Range.Value);
            Assert.NotEqual(stamp, Loc.Stamp);
            Assert.Equal("Tamed creatures", Loc.T("Radar.Tamed"));
            Assert.Equal(RadarPlugin.PerfSlot, Perf.Slot("addon.radar"));
            Assert.Contains(s.Trader, Blips.Traders);
            Assert.Equal(RadarPlugin.Name, Addon.Name);
        }

        [Fact]
        public void CornerMap_FollowsLivePositionsAndPulsesHunters()
        {
            using Scene s = new Scene();
            s.Frames(1);
            Vector2 deer = Dot(s.Blips.Small, s, s.Animal).Value;
            // 245.76 metres across 200 pixels: the deer stands 20 m east and 10 m north of the player.
            Assert.Equal(100f + 20f / 1.2288f, deer.x, 2);
            Assert.Equal(100f + 10f / 1.2288f, deer.y, 2);
            // Hunters and bosses pulse: their ring grows from frame to frame.
            Transform ring = s.Blips.Small.Anchor(Slot(s, s.Hunter)).GetChild(0);
            float size = ((RectTransform)ring).sizeDelta.x;
            Assert.True(ring.gameObject.activeSelf);
            Assert.False(s.Blips.Small.Anchor(Slot(s, s.Hostile)).GetChild(0).gameObject.activeSelf);
            // Between two scans the marker follows the creature's live position.
            s.Animal.transform.position = new Vector3(132.288f, 0f, 210f);
            // Advancing the clock and calling LateUpdate drives one update; the deer moved 12.288
            // m east, which at 1.2288 m a pixel is exactly 10 pixels.
            Time.time += 0.1f;
            s.Plugin.SendMessage("LateUpdate");
            Assert.Equal(deer.x + 10f, Dot(s.Blips.Small, s, s.Animal).Value.x, 2);
            // The hunter's ring size differs between the two updates, which is the pulse.
            Assert.NotEqual(size, ((RectTransform)ring).sizeDelta.x);
        }

        [Fact]
        public void Overlays_HiddenWhileOffOrNoMapOpen()
        {
            using Scene s = new Scene();
            // Each pair switches the radar off one way and back on; both overlays must hide while
            // it is off, and the corner overlay must return.
            Action<Action, Action> hidden = (off, on) =>
            {
                off();
                s.Frames(1);
                Assert.False(s.Blips.Small.Root.gameObject.activeSelf);
                Assert.False(s.Blips.Large.Root.gameObject.activeSelf);
                on();
                s.Frames(1);
                Assert.True(s.Blips.Small.Root.gameObject.activeSelf);
            };
            s.Frames(1);
            hidden(() => RadarPlugin.On.Value = false, () => RadarPlugin.On.Value = true);
            hidden(() => Policy.Apply(Policy.Mode.Server, Policy.RadarMode.Off), () => Policy.Apply());
            // With both map roots inactive no map is open; reactivating only the corner map brings
            // its overlay back.
            hidden(() => { s.Map.m_smallRoot.SetActive(false); s.Map.m_largeRoot.SetActive(false); }, () => s.Map.m_smallRoot.SetActive(true));
        }

        [Fact]
        public void Kinds_SortedAndFilteredBySettingsAndServer()
        {
            using Scene s = new Scene();
            s.Frames(1);
            Assert.Equal(new[] { Blips.Animal, Blips.Pet, Blips.Neutral, Blips.Hostile, Blips.Hunting, Blips.Elite, Blips.Boss, Blips.Merchant },
                new Component[] { s.Animal, s.Tamed, s.Dverger, s.Hostile, s.Hunter, s.Elite, s.Boss, s.Trader }.Select(c => Kind(s, c)));
            // These get no slot at all, including the fish while its setting is still off.
            Assert.All(new Component[] { s.Dummy, s.Dead, s.Far, s.Player, s.Fish }, c => Assert.Equal(-1, Slot(s, c)));

            // With the three local filters off and the server's fourth argument (false) barring
            // monsters, every default creature is filtered, so the count is 0.
            RadarPlugin.Animals.Value = RadarPlugin.Tamed.Value = RadarPlugin.Neutral.Value = false;
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.Full, 200f, false);
            s.Frames(1);
            Assert.Equal(0, s.Blips.Count);
        }

        [Fact]
        public void Classify_BossThenTamedThenNotEnemyThenAnimalThenElite()
        {
            using Scene s = new Scene();
            Character tamedBoss = s.Spawn<Character>("TamedBoss", 101f, 201f, Character.Faction.ForestMonsters);
            tamedBoss.m_boss = tamedBoss.m_tamed = true;
            Character tamedDverger = s.Spawn<Humanoid>("TamedDverger", 102f, 201f, Character.Faction.Dverger);
            tamedDverger.m_tamed = true;
            Humanoid animalAI = s.Spawn<Humanoid>("Boar", 103f, 201f, Character.Faction.ForestMonsters);
            // Swapping MonsterAI for AnimalAI makes a monster-faction creature classify as Animal.
            UnityEngine.Object.Destroy(animalAI.GetComponent<MonsterAI>());
            animalAI.gameObject.AddComponent<AnimalAI>();
            Humanoid huntingAnimal = s.Spawn<Humanoid>("Fox", 104f, 201f, Character.Faction.AnimalsVeg);
            // An animal-faction creature whose MonsterAI targets the player is Hunting; the Hare
            // below, with no target, stays Animal.
            huntingAnimal.gameObject.AddComponent<MonsterAI>().m_targetCreature = s.Player;
            Character animalFaction = s.Spawn<Character>("Hare", 105f, 201f, Character.Faction.AnimalsVeg);
            animalFaction.gameObject.AddComponent<MonsterAI>();
            Character below = s.Spawn<Character>("Below", 106f, 201f, Character.Faction.ForestMonsters);
            // The elite threshold is inclusive: 499.9 max health stays Hostile, 500 becomes Elite.
            below.m_maxHealth = 499.9f;
            Character exactly = s.Spawn<Character>("Exactly", 107f, 201f, Character.Faction.ForestMonsters);
            exactly.m_maxHealth = 500f;
            // An elite that targets the player takes the combined EliteHunting kind.
            s.Elite.GetComponent<MonsterAI>().m_targetCreature = s.Player;
            s.Frames(1);
            Assert.Equal(new[] { Blips.Boss, Blips.Pet, Blips.Animal, Blips.Hunting, Blips.Animal, Blips.Hostile, Blips.Elite, Blips.EliteHunting },
                new Component[] { tamedBoss, tamedDverger, animalAI, huntingAnimal, animalFaction, below, exactly, s.Elite }.Select(c => Kind(s, c)));

            // With monsters barred, the tamed boss is hidden, because the boss check precedes the
            // tamed one.
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.Full, 200f, false);
            s.Frames(1);
            Assert.Equal(Blips.Hidden, Kind(s, tamedBoss));
        }

        [Fact]
        public void Range_LowerOfSettingAndServerHorizontalOnly()
        {
            using Scene s = new Scene();
            Character high = s.Spawn<Character>("High", 100f, 229f, Character.Faction.ForestMonsters);
            // High is 29 m north but 500 m up; only horizontal distance counts, so it stays inside
            // 30 m.
            high.transform.position = new Vector3(100f, 500f, 229f);
            // Beyond is 31 m away, just past the limit.
            Character beyond = s.Spawn<Character>("Beyond", 100f, 231f, Character.Faction.ForestMonsters);
            RadarPlugin.Range.Value = 50f;
            // The server's 30 m undercuts the local 50 m, so Range is the lower value.
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.Full, 30f);
            Assert.Equal(30f, Blips.Range);
            s.Frames(1);
            Assert.NotEqual(-1, Slot(s, high));
            Assert.Equal(-1, Slot(s, beyond));
            // Dropping the local setting below the server value makes the local setting the limit.
            RadarPlugin.Range.Value = 20f;
            Assert.Equal(20f, Blips.Range);
        }

        [Fact]
        public void Place_ClipsCornerMapToCircleAndLargeMapToBounds()
        {
            using Scene s = new Scene();
            // Range is raised so distance filtering keeps every creature here; LargeWindow sets
            // the large map's scale.
            RadarPlugin.Range.Value = 200f;
            s.LargeWindow = 0.005f;
            // 1.2288 m a pixel on the corner map, whose circle keeps 95 pixels for an animal.
            Character inside = s.Spawn<Character>("Inside", 100f + 116f, 200f, Character.Faction.AnimalsVeg);
            // 116 m is about 94.4 pixels, inside the circle; 120 m is about 97.7, so it is
            // clipped.
            Character outside = s.Spawn<Character>("Outside", 100f + 120f, 200f, Character.Faction.AnimalsVeg);
            Character corner = s.Spawn<Character>("Corner", 190f, 290f, Character.Faction.AnimalsVeg);
            // 0.064 m a pixel on the large map: 61 m to its right edge, 34 m to its top.
            Character east = s.Spawn<Character>("East", 160f, 200f, Character.Faction.AnimalsVeg);
            // East at 60 m is within the 61 m to the edge; North at 40 m exceeds the 34 m to the
            // top.
            Character north = s.Spawn<Character>("North", 100f, 240f, Character.Faction.AnimalsVeg);
            s.Frames(1);
            Assert.NotNull(Dot(s.Blips.Small, s, inside));
            Assert.Null(Dot(s.Blips.Small, s, outside));
            Assert.Null(Dot(s.Blips.Small, s, corner));
            Assert.NotNull(Dot(s.Blips.Large, s, east));
            Assert.Null(Dot(s.Blips.Large, s, north));
        }

        [Fact]
        public void Scan_CapsAt160CharactersFirst()
        {
            using Scene s = new Scene();
            // Places 170 monsters in a 10 by 17 grid within a few metres of the player.
            for (int i = 0; i < 170; i++) s.Spawn<Character>("Greyling" + i, 100f + i % 10, 200f + i / 10, Character.Faction.ForestMonsters);
            s.Frames(1);
            // The scan stops at 160 with characters taken first, so the trader misses out and
            // exactly 160 corner markers exist.
            Assert.Equal(160, s.Blips.Count);
            Assert.Equal(-1, Slot(s, s.Trader));
            Assert.Equal(160, s.Blips.Small.Made);
        }

        [Fact]
        public void LargeMap_OnlyInFullModeWithSettingAndMapOpen()
        {
            using Scene s = new Scene();
            s.Frames(1);
            Assert.NotNull(Dot(s.Blips.Large, s, s.Animal));
            // Each pair removes one condition; the large dot must vanish while the corner dot
            // stays.
            Action<Action, Action> hidden = (off, on) =>
            {
                off();
                s.Frames(1);
                Assert.Null(Dot(s.Blips.Large, s, s.Animal));
                Assert.NotNull(Dot(s.Blips.Small, s, s.Animal));
                on();
            };
            hidden(() => Policy.Apply(Policy.Mode.Server, Policy.RadarMode.MinimapOnly), () => Policy.Apply());
            hidden(() => RadarPlugin.LargeMap.Value = false, () => RadarPlugin.LargeMap.Value = true);
            // Closing the large map needs no undo, being the last case.
            hidden(() => s.Map.m_largeRoot.SetActive(false), () => { });
        }

        [Fact]
        public void Hover_TellsCreatureTraderAndFish()
        {
            using Scene s = new Scene();
            RadarPlugin.Fish.Value = true;
            // Level 2 shows one star; 41.2 health displays as 42, rounded up.
            s.Hostile.m_level = 2;
            s.Hostile.m_health = 41.2f;
            s.Frames(1);
            Tip t = Hover(s, s.Hostile);
            Assert.Equal("Greydwarf", t.Title);
            Assert.Equal("TrophyGreydwarf", t.Icon.name);
            // Kind, stars and distance are joined with middle dots; the trader below has no star
            // part.
            Assert.Equal("Monster · ★ · 50 m", t.Sub);
            Assert.Equal(new[] { "Health: 42 / 100", "State: Calm" }, t.Rows.Select(r => r.Label + ": " + r.Value));
            // A hunting creature colours its state row with the Hunting kind's colour.
            Assert.Equal(Blips.Colors[Blips.Hunting], Hover(s, s.Hunter).Rows[1].ValueColor);
            t = Hover(s, s.Trader);
            Assert.Equal(new[] { "Haldor", "Trader · 30 m" }, new[] { t.Title, t.Sub });
            t = Hover(s, s.Fish);
            Assert.Equal(new[] { "Perch", "Fish · ★ · 18 m" }, new[] { t.Title, t.Sub });
            // A point with no marker under it yields no tip.
            Assert.Null(Addons.Hover(new Vector2(5f, 5f), out t));
        }

        [Fact]
        public void Hover_RebuildsTipOnlyWhenWhatItShowsChanges()
        {
            using Scene s = new Scene();
            s.Frames(1);
            Tip t = Hover(s, s.Animal);
            // Writing "stale" into the tip shows whether the next hover rebuilt it.
            t.Title = "stale";
            // 99.5 still displays as 100, and a half-metre move keeps the same tip.
            s.Animal.m_health = 99.5f;
            s.Animal.transform.position = new Vector3(120.5f, 0f, 210f);
            Assert.Equal("stale", Hover(s, s.Animal).Title);
            // 98 changes the health text, so the tip is rebuilt.
            s.Animal.m_health = 98f;
            Assert.Equal("98 / 100", Hover(s, s.Animal).Rows[0].Value);
            t.Title = "stale";
            // Extending the texts alone also forces a rebuild, with the creature unchanged.
            Loc.Extend("en", "Radar.Health = Health");
            Assert.Equal("Deer", Hover(s, s.Animal).Title);
            t.Title = "stale";
            // A 3 m move changes the distance shown, so it rebuilds again.
            s.Animal.transform.position = new Vector3(123f, 0f, 210f);
            Assert.Equal("Deer", Hover(s, s.Animal).Title);
        }

        [Fact]
        public void Traders_TrackedOnceWithBadgeAndDroppedWhenDestroyed()
        {
            using Scene s = new Scene();
            // A second Start must not add the trader twice.
            s.Trader.SendMessage("Start");
            Assert.Single(Blips.Traders, s.Trader);
            s.Frames(1);
            // Child 2 of the corner marker is the badge image.
            Image badge = s.Blips.Small.Anchor(Slot(s, s.Trader)).GetChild(2).GetComponent<Image>();
            Assert.True(badge.gameObject.activeSelf);
            Assert.Same(Icons.Get("coins"), badge.sprite);
            // Traders count as neutral, so the Neutral filter hides them.
            RadarPlugin.Neutral.Value = false;
            s.Frames(1);
            Assert.Equal(-1, Slot(s, s.Trader));
            // The destroyed trader leaves the static list after the next frame.
            UnityEngine.Object.Destroy(s.Trader.gameObject);
            s.Frames(1);
            Assert.Empty(Blips.Traders);
        }

        [Fact]
        public void Fish_ShownWithSettingTurnedTheWayTheySwim()
        {
            using Scene s = new Scene();
            s.Frames(1);
            Assert.Equal(-1, Slot(s, s.Fish));
            RadarPlugin.Fish.Value = true;
            s.Frames(1);
            // Large.Dot gives the marker's position, kind and RectTransform; child 1 holds the
            // shape image.
            Assert.True(s.Blips.Large.Dot(Slot(s, s.Fish), out Vector2 at, out byte kind, out RectTransform rt));
            Assert.Equal(Blips.Swimmer, kind);
            Assert.Same(Sprites.FishShape, rt.GetChild(1).GetComponent<Image>().sprite);
            // The angle matches atan2 of forward z over x in degrees: facing +z gives 90, and
            // facing (-1, 0, -1) gives -135.
            Assert.Equal(90f, rt.localEulerAngles.z, 3);
            s.Fish.transform.forward = new Vector3(-1f, 0f, -1f);
            s.Frames(1);
            Assert.Equal(-135f, rt.localEulerAngles.z, 3);
            // The fish's slot is hidden, then taken by the trader: its marker stands upright.
            int slot = Slot(s, s.Fish);
            RadarPlugin.Fish.Value = false;
            s.Frames(1);
            // The extra boar shifts slots so the trader lands on the fish's old slot. The same
            // RectTransform must then be turned back to 0.
            s.Spawn<Character>("Boar", 110f, 210f, Character.Faction.AnimalsVeg);
            s.Frames(1);
            Assert.Equal(slot, Slot(s, s.Trader));
            Assert.Equal(0f, rt.localEulerAngles.z, 3);
        }

        [Fact]
        public void Settings_EnabledByLocalSwitchAndServerAndHeldToServerRange()
        {
            using Scene s = new Scene();
            Assert.Equal(7, Addon.Controls.Count);
            // The controls used here, by index: enabled, range, large map, fish.
            Addons.Control enabled = Addon.Controls[0], range = Addon.Controls[1], large = Addon.Controls[2], fish = Addon.Controls[6];
            // A value of 1 turns a toggle on; true means the change was taken.
            Assert.True(fish.Set(1f));
            Assert.True(RadarPlugin.Fish.Value);

            // The server allows only the minimap, caps range at 100 m, allows monsters and gives a
            // reason.
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.MinimapOnly, 100f, true, "No maps in arenas.");
            // Asking for 150 is taken but stored as the server's 100.
            Assert.True(range.Set(150f));
            Assert.Equal(100f, RadarPlugin.Range.Value);
            Assert.Equal("100 m", range.Shown);
            Assert.Equal("No maps in arenas.", large.Why);
            Assert.True(fish.Enabled);

            // Turning the radar off disables every other control; Set on a disabled control
            // returns false and leaves its value alone.
            Assert.True(enabled.Set(0f));
            Assert.All(Addon.Controls.Skip(1), c => Assert.False(c.Enabled));
            Assert.False(fish.Set(0f));
            Assert.True(RadarPlugin.Fish.Value);

            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.Off);
            // When the server turns the radar off without a reason, the switch shows a generic
            // line.
            Assert.Equal("The server has set this.", enabled.Why);
        }

        [Fact]
        public void Note_SaysNothingOffOrTheLimits()
        {
            using Scene s = new Scene();
            Assert.Null(Addon.Note);
            Policy.Apply(Policy.Mode.Minimal, Policy.RadarMode.Off);
            Assert.Equal("The radar is off on this server.", Addon.Note);
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.Off, 200f, true, "Closed.");
            Assert.Equal("Closed.", Addon.Note);
            Policy.Apply(Policy.Mode.Server);
            Assert.Null(Addon.Note);
            // 120.4 shows as 120, and each limit in force is listed.
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.MinimapOnly, 120.4f, false);
            Assert.Equal("The server limits the radar: minimap only, at most 120 m, no monsters.", Addon.Note);
            // Full mode at 200 m leaves only the monster ban to mention.
            Policy.Apply(Policy.Mode.Server, Policy.RadarMode.Full, 200f, false);
            Assert.Equal("The server limits the radar: no monsters.", Addon.Note);
        }

        [Fact]
        public void Legend_NineKindsInOrder()
        {
            using Scene s = new Scene();
            Assert.Equal(new[] { "Monster", "Hunting", "Elite", "Boss", "Trader", "Neutral", "Tamed", "Animal", "Fish" }, Addon.Legend.Select(e => e.Name));
            Addons.LegendEntry boss = Addon.Legend[3], trader = Addon.Legend[4], fish = Addon.Legend[8];
            // The boss uses the Badge shape in gold at 1.25 times the base 24 × Pad size, with a
            // gold star badge.
            Assert.Equal(new object[] { Sprites.Badge, Palette.Gold, 24f * Sprites.Pad * 1.25f, Icons.Get("star"), Palette.Gold },
                new object[] { boss.Shape, boss.Colour, boss.Size, boss.Badge, boss.BadgeColour });
            Assert.Equal(new object[] { Icons.Get("coins"), Palette.Parchment }, new object[] { trader.Badge, trader.BadgeColour });
            // The fish entry has no badge.
            Assert.Equal(new object[] { Sprites.FishShape, Blips.Colors[Blips.Swimmer], null }, new object[] { fish.Shape, fish.Colour, fish.Badge });
            Assert.Same(Sprites.Diamond, Addon.Legend[2].Shape);
        }

        [Fact]
        public void Sprites_ShapesDrawnOnceOnFirstUse()
        {
            // No Scene is needed: the sprites are static and built on first read, and reading Disc
            // again returns the same instance.
            Sprite[] shapes = { Sprites.Disc, Sprites.Diamond, Sprites.Badge, Sprites.Ring, Sprites.FishShape };
            Assert.Same(shapes[0], Sprites.Disc);
            // Pixels are read row by row, so the index is y × Tex + x; (0, 0) is a corner and (32,
            // 32) the centre.
            Func<Sprite, int, int, byte> alpha = (sprite, x, y) => sprite.texture.GetPixels32()[y * Sprites.Tex + x].a;
            Assert.All(shapes, sp => Assert.Equal(0, alpha(sp, 0, 0)));
            // Each shape is clear at the corner and, except the ring, nearly opaque at the centre.
            Assert.All(shapes.Where(sp => sp != Sprites.Ring), sp => Assert.True(alpha(sp, 32, 32) > 200));
            // The ring is only a band from 18 to 22 pixels.
            Assert.Equal(new byte[] { 0, 255 }, new[] { alpha(Sprites.Ring, 32, 32), alpha(Sprites.Ring, 52, 32) });
            // All five shapes differ in their alpha pattern.
            Assert.Equal(5, shapes.Select(sp => string.Join(",", sp.texture.GetPixels32().Select(c => c.a))).Distinct().Count());
        }

        [Fact]
        public void Timing_EachFrameReportedIntoPerfSlot()
        {
            using Scene s = new Scene();
            // The count is compared with its earlier value, since the counter is shared.
            int before = Perf.Count(RadarPlugin.PerfSlot);
            s.Frames(3);
            // Three frames add exactly three timings.
            Assert.Equal(before + 3, Perf.Count(RadarPlugin.PerfSlot));
        }

        [Fact]
        public void Queries_TellWhatIsTrackedAndWhereItIsDrawn()
        {
            using Scene s = new Scene();
            Assert.Same(Blips.Current, s.Blips);
            s.Frames(1);
            // The default scene tracks eight; slot 8 is past the end and gives null and Hidden
            // rather than throwing.
            Assert.Equal(8, s.Blips.Count);
            Assert.Null(s.Blips.Who(8));
            Assert.Equal(Blips.Hidden, s.Blips.KindOf(8));
            // The large overlay hangs under the large map image, and corner anchors under the
            // corner root; Anchor at Made is past the last marker, so it is null.
            Assert.Same(s.Map.m_mapImageLarge.transform, s.Blips.Large.Root.parent);
            Assert.Same(s.Blips.Small.Root, s.Blips.Small.Anchor(0).parent);
            Assert.Null(s.Blips.Small.Anchor(s.Blips.Small.Made));

            // A creature spawned after the last scan is missed by a plain update.
            Character late = s.Spawn<Character>("Late", 101f, 201f, Character.Faction.ForestMonsters);
            Time.time += 0.1f;
            s.Plugin.SendMessage("LateUpdate");
            Assert.Equal(-1, Slot(s, late));
            // Rescan makes the next update scan again and find it.
            s.Blips.Rescan();
            s.Plugin.SendMessage("LateUpdate");
            Assert.NotEqual(-1, Slot(s, late));
        }

        [Fact]
        public void Unload_RemovesBothOverlays()
        {
            using Scene s = new Scene();
            s.Frames(1);
            // After a frame the corner map image holds one child, the overlay.
            Assert.Equal(1, s.Map.m_mapImageSmall.transform.childCount);
            // Destroying the plugin's object removes both overlays and clears the corner root.
            UnityEngine.Object.Destroy(s.Plugin.gameObject);
            Assert.Equal(0, s.Map.m_mapImageSmall.transform.childCount);
            Assert.Equal(0, s.Map.m_mapImageLarge.transform.childCount);
            Assert.Null(s.Blips.Small.Root);
        }
    }
}
