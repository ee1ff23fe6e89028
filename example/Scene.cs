using System;
using System.Collections.Generic;
using LanlaNia.Components;
using LanlaNia.Net;
using UnityEngine;
using UnityEngine.UI;

namespace LanlaNia.Radar.Example
{
    // The host's part: the game's screen with its corner map and large map, the local player and the
    // creatures around it, and the plugin added the way the mod loader adds it.
    public sealed class Scene : IDisposable
    {
        public const float ScreenWidth = 1920f, ScreenHeight = 1080f;
        // The world is 12 * 2048 = 24576 metres across; the corner map shows 0.01 of it, the large map 0.05.
        const float PixelSize = 12f, SmallWindow = 0.01f;
        const int TextureSize = 2048;
        public float LargeWindow = 0.05f;

        readonly List<GameObject> _made = new List<GameObject>();

        public Minimap Map { get; private set; }
        public Player Player { get; private set; }
        public Character Animal, Tamed, Dverger, Hostile, Hunter, Elite, Boss, Dummy, Dead, Far;
        public Trader Trader { get; private set; }
        public Fish Fish { get; private set; }
        public RadarPlugin Plugin { get; private set; }

        public Scene()
        {
            GameObject canvas = Make("Canvas", true);
            RectTransform screen = (RectTransform)canvas.transform;
            screen.sizeDelta = new Vector2(ScreenWidth, ScreenHeight);
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

            Map = Make("_GameMain", false).AddComponent<Minimap>();
            Map.m_pixelSize = PixelSize;
            Map.m_textureSize = TextureSize;
            // The corner map sits in the upper right corner; the large map covers the screen.
            Map.m_smallRoot = Ui.Center(screen, "small", ScreenWidth / 2 - 130f, ScreenHeight / 2 - 130f, 200f, 200f).gameObject;
            Map.m_mapImageSmall = Ui.Stretch((RectTransform)Map.m_smallRoot.transform, "map", 0f).gameObject.AddComponent<RawImage>();
            Map.m_largeRoot = Ui.Stretch(screen, "large", 0f).gameObject;
            Map.m_mapImageLarge = Ui.Stretch((RectTransform)Map.m_largeRoot.transform, "map", 0f).gameObject.AddComponent<RawImage>();

            Player = Spawn<Player>("Player", 100f, 200f, Character.Faction.Players);
            Player.m_localPlayer = Player;
            CenterMaps();

            Animal = Spawn<Character>("Deer", 120f, 210f, Character.Faction.AnimalsVeg);
            Animal.gameObject.AddComponent<AnimalAI>();
            Tamed = Spawn<Character>("Wolf", 90f, 185f, Character.Faction.ForestMonsters);
            Tamed.m_tamed = true;
            Dverger = Spawn<Humanoid>("Dverger", 60f, 230f, Character.Faction.Dverger);
            Hostile = Spawn<Humanoid>("Greydwarf", 130f, 160f, Character.Faction.ForestMonsters);
            Hunter = Spawn<Humanoid>("Skeleton", 75f, 170f, Character.Faction.ForestMonsters);
            Hunter.GetComponent<MonsterAI>().m_targetCreature = Player;
            Elite = Spawn<Humanoid>("Troll", 150f, 240f, Character.Faction.ForestMonsters);
            Elite.m_health = Elite.m_maxHealth = 500f;
            Elite.m_level = 3;
            Boss = Spawn<Character>("Eikthyr", 40f, 180f, Character.Faction.ForestMonsters);
            Boss.m_boss = true;
            Boss.m_health = Boss.m_maxHealth = 3000f;
            Dummy = Spawn<Character>("TrainingDummy", 105f, 205f, Character.Faction.TrainingDummy);
            Dead = Spawn<Character>("Neck", 110f, 195f, Character.Faction.ForestMonsters);
            Dead.m_dead = true;
            Far = Spawn<Character>("Serpent", 400f, 200f, Character.Faction.ForestMonsters);

            // The game's prefabs are clones; Greydwarf's trophy is in the item database.
            Hostile.gameObject.name = "Greydwarf(Clone)";
            ObjectDB db = Make("ObjectDB", false).AddComponent<ObjectDB>();
            ItemDrop trophy = Make("TrophyGreydwarf", false).AddComponent<ItemDrop>();
            trophy.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Trophy;
            trophy.m_itemData.m_shared.m_icon = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "TrophyGreydwarf" },
                new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
            db.m_items.Add(trophy.gameObject);

            // The mod loader adds the plugin before the world starts.
            Plugin = Make("BepInEx_Manager", false).AddComponent<RadarPlugin>();

            Trader = Add<Trader>("Haldor", 95f, 230f);
            Trader.m_name = "Haldor";
            Trader.SendMessage("Start");

            Fish = Add<Fish>("Fish1", 115f, 190f);
            Fish.m_name = "Perch";
            Fish.transform.forward = new Vector3(0f, 0f, 1f);
            ItemDrop catchable = Fish.gameObject.AddComponent<ItemDrop>();
            catchable.m_itemData.m_quality = 2;
            catchable.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Fish;
        }

        public Blips Blips { get { return Blips.Current; } }

        /// <summary>Centres both maps' windows on the local player, as the game does every frame.</summary>
        public void CenterMaps()
        {
            float u = Player.transform.position.x / (PixelSize * TextureSize) + 0.5f, v = Player.transform.position.z / (PixelSize * TextureSize) + 0.5f;
            Map.m_mapImageSmall.uvRect = new Rect(u - SmallWindow / 2, v - SmallWindow / 2, SmallWindow, SmallWindow);
            float h = LargeWindow * ScreenHeight / ScreenWidth;
            Map.m_mapImageLarge.uvRect = new Rect(u - LargeWindow / 2, v - h / 2, LargeWindow, h);
        }

        /// <summary>Runs frames a third of a second apart, each delivering the engine's LateUpdate.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Time.time += 0.3f;
                CenterMaps();
                Plugin.SendMessage("LateUpdate");
            }
        }

        /// <summary>Where a slot's marker stands on a map, or null while it is hidden there. The large map
        /// covers the screen, so there this is also the marker's screen point.</summary>
        public Vector2? Dot(Blips.Layer layer, int slot)
        {
            return layer.Root != null && layer.Root.gameObject.activeSelf && layer.Dot(slot, out Vector2 at, out byte kind, out RectTransform rt) ? at : (Vector2?)null;
        }

        public T Add<T>(string name, float x, float z) where T : Component, new()
        {
            GameObject go = Make(name, false);
            go.transform.position = new Vector3(x, 0f, z);
            return go.AddComponent<T>();
        }

        public T Spawn<T>(string name, float x, float z, Character.Faction faction) where T : Character, new()
        {
            T c = Add<T>(name, x, z);
            c.m_name = name;
            c.m_faction = faction;
            if (!(c is Player) && faction != Character.Faction.AnimalsVeg) c.gameObject.AddComponent<MonsterAI>();
            return c;
        }

        GameObject Make(string name, bool ui)
        {
            GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            _made.Add(go);
            return go;
        }

        /// <summary>Leaves the world: everything the scene made is destroyed, the plugin too.</summary>
        public void Dispose()
        {
            foreach (GameObject go in _made) UnityEngine.Object.Destroy(go);
            Policy.Apply();
        }
    }
}
