// Stand-in for the game's classes that the plugin reads: plain objects whose values are fields that the
// host sets, as the game's prefabs would. Only the members that the plugin and the example call.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Dverger, TrainingDummy }

    static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss, m_tamed, m_dead;
    public float m_health = 100f, m_maxHealth = 100f;
    public int m_level = 1;

    void Awake() { s_characters.Add(this); }
    void OnDestroy() { s_characters.Remove(this); }

    public static List<Character> GetAllCharacters() { return s_characters; }
    public bool IsPlayer() { return this is Player; }
    public bool IsDead() { return m_dead; }
    public Faction GetFaction() { return m_faction; }
    public bool IsBoss() { return m_boss; }
    public bool IsTamed() { return m_tamed; }
    public BaseAI GetBaseAI() { return GetComponent<BaseAI>(); }
    public float GetHealth() { return m_health; }
    public float GetMaxHealth() { return m_maxHealth; }
    public int GetLevel() { return m_level; }
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class BaseAI : MonoBehaviour
{
    public Character m_targetCreature;

    public bool HaveTarget() { return m_targetCreature != null; }

    public static bool IsEnemy(Character a, Character b)
    {
        Character.Faction fa = a.GetFaction(), fb = b.GetFaction();
        if (fa == fb) return false;
        if (a.IsTamed() && b.IsPlayer() || b.IsTamed() && a.IsPlayer()) return false;
        bool players = fa == Character.Faction.Players || fb == Character.Faction.Players;
        bool dverger = fa == Character.Faction.Dverger || fb == Character.Faction.Dverger;
        return !(players && dverger);
    }
}

public class MonsterAI : BaseAI { }
public class AnimalAI : BaseAI { }

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public GameObject m_smallRoot, m_largeRoot;
    public RawImage m_mapImageSmall, m_mapImageLarge;
    public float m_pixelSize = 64f;
    public int m_textureSize = 256;

    void Awake() { instance = this; }
}

public class Trader : MonoBehaviour
{
    public string m_name = "";

    void Start() { }
}

public interface IMonoUpdater { }

public class Fish : MonoBehaviour, IMonoUpdater
{
    public static List<IMonoUpdater> Instances { get; } = new List<IMonoUpdater>();
    public string m_name = "";

    void Awake() { Instances.Add(this); }
    void OnDestroy() { Instances.Remove(this); }
}

public static class Utils
{
    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        Vector3 d = a - b;
        return Mathf.Sqrt(d.x * d.x + d.z * d.z);
    }

    public static string GetPrefabName(GameObject go)
    {
        string n = go.name;
        return n.EndsWith("(Clone)") ? n.Substring(0, n.Length - 7) : n;
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    /// <summary>
    /// Returns the text unchanged in this stub, whereas the game's Localize replaces each
    /// $-prefixed token with its translated text.
    /// </summary>
    public string Localize(string text) { return text; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType { None, Material, Trophy, Fish }

        public class SharedData
        {
            public ItemType m_itemType;
            public Sprite m_icon;
        }

        public int m_quality = 1;
        public SharedData m_shared = new SharedData();

        public Sprite GetIcon() { return m_shared.m_icon; }
    }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name) { return m_items.Find(i => i.name == name); }
}
