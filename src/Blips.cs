using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using LanlaNia.Components;
using LanlaNia.Core;
using LanlaNia.Net;
using LanlaNia.Theme;
using UnityEngine;
using UnityEngine.UI;

namespace LanlaNia.Radar
{
	/// <summary>
	/// Presence overlay on the vanilla map. Every `Character` that is not the player and is not
	/// dead gets one node on each map - small corner, large map when it is open - as long as it
	/// is within range and its kind is enabled. Registered traders and fish are added on top.
	/// </summary>
	public sealed class Blips
	{
		public const string SmallName = "TalmeVik.Radar";
		public const string LargeName = "TalmeVik.Radar.Large";

		/// Indices: 0 Animal, 1 Pet, 2 Neutral, 3 Merchant, 4 Hostile, 5 Hunting, 6 Elite,
		/// 7 EliteHunting, 8 Boss, 9 Swimmer, 255 Hidden.
		public const byte Animal = 0;
		public const byte Pet = 1;
		public const byte Neutral = 2;
		public const byte Merchant = 3;
		public const byte Hostile = 4;
		public const byte Hunting = 5;
		public const byte Elite = 6;
		public const byte EliteHunting = 7;
		public const byte Boss = 8;
		public const byte Swimmer = 9;
		public const byte Hidden = 255;

		/// <summary>
		/// Colors and Sizes hold one entry for each kind from 0 to 9. Hidden never reaches them
		/// because Scan drops Hidden entries.
		/// </summary>
		public static readonly Color[] Colors =
		{
			Palette.Rgba(239, 230, 211, 0.78f),
			Palette.Hex(0x8FD06A, 1f), Palette.Hex(0x7FC8D8, 1f),
			Palette.Hex(0x7FC8D8, 1f), Palette.Hex(0xD9503F, 1f),
			Palette.Hex(0xFF5A3C, 1f), Palette.Hex(0xC8372A, 1f), Palette.Hex(0xFF4A2E, 1f),
			Palette.Gold, Palette.Hex(0x6FB9F2, 1f),
		};
		public static readonly float[] Sizes = { 6f, 8f, 8f, 20f, 8f, 9f, 13f, 14f, 24f, 14f };

		/// Known traders; destroyed entries are pruned during a scan.
		public static readonly List<Trader> Traders = new List<Trader>( 8 );

		private static readonly Color Ping = new Color( 1f, 0.36f, 0.24f, 1f );
		private static readonly Color Halo = Palette.Gold;

		public static float Range {
			// The configured range is capped by Policy.MaxRadarRange.
			get { return Mathf.Min( RadarPlugin.Range.Value, Policy.MaxRadarRange ); }
		}
		public static Blips Current { get; private set; }
		public int Count { get { return _count; } }
		public Layer Small { get { return _small; } }
		public Layer Large { get { return _large; } }

		private readonly Transform[] _tf = new Transform[MaxNodes];
		private readonly byte[] _kind = new byte[MaxNodes];
		private int _count;

		private readonly Layer _small = new Layer( true );
		private readonly Layer _large = new Layer( false );
		private Minimap _mm;
		private float _scanAt;

		// Reused across hovers; rebuilt only when its signature changes.
		private readonly Tip _tip = new Tip();
		private byte _hoverKind = Hidden;
		private Transform _hoverTf;
		private Character _hoverC;
		private Trader _hoverTr;
		private Fish _hoverF;
		private readonly Func<Tip> _tipFn;

		private const int MaxNodes = 160;
		private const float ScanEvery = 0.25f;

		/// Trophy icon per prefab name, misses included.
		private static readonly Dictionary<string, Sprite> Faces = new Dictionary<string, Sprite>( 64 );

		public Blips()
		{
			Current = this;
			// The delegate is cached once so each hover hands out the same instance.
			_tipFn = HoverTip;
		}

		/// Hides both overlays while the radar is off or no map is open; otherwise rescans every
		/// `ScanEvery` seconds and places the markers on each open map.
		public void Tick()
		{
			Minimap mm = Minimap.instance;
			Player p = Player.m_localPlayer;
			Policy.RadarMode mode = Policy.Radar;
			if( !RadarPlugin.On.Value || mode == Policy.RadarMode.Off || mm == null || p == null )
			{
				_small.Show( false ); _large.Show( false ); return;
			}
			bool small = mm.m_smallRoot.activeInHierarchy;
			// The large map overlay needs Full mode and the LargeMap setting, besides the map
			// being open.
			bool large = mode == Policy.RadarMode.Full && RadarPlugin.LargeMap.Value && mm.m_largeRoot.activeInHierarchy;
			if( !small && !large ) { _small.Show( false ); _large.Show( false ); return; }

			// Rebuild both overlays whenever a new `Minimap` shows up.
			if( mm != _mm ) { _mm = mm; _scanAt = 0f; _small.Build( mm, mm.m_mapImageSmall, SmallName ); _large.Build( mm, mm.m_mapImageLarge, LargeName ); }
			float now = Time.time;
			// Scans run four times a second, but placement reads live positions every tick, so
			// markers move between scans.
			if( now >= _scanAt ) { _scanAt = now + ScanEvery; Scan( p ); }
			if( small ) _small.Place( _tf, _kind, _count, now ); else _small.Show( false );
			if( large ) _large.Place( _tf, _kind, _count, now ); else _large.Show( false );
		}

		public void Rescan()
		{
			_scanAt = 0f;
		}

		public void Clear()
		{
			_small.Clear(); _large.Clear();
			_mm = null;
			_count = 0;
		}

		public Transform Who( int i )
		{
			return i < _count ? _tf[i] : null;
		}

		public byte KindOf( int i )
		{
			// Slots at or past _count report Hidden.
			return i < _count ? _kind[i] : Hidden;
		}

		/// One lap over all characters, then traders, then fish. Dead creatures are skipped so
		/// the map never shows stale icons.
		private void Scan( Player p )
		{
			List<Character> all = Character.GetAllCharacters();
			Vector3 at = p.transform.position;
			float range = Range;
			float r2 = range * range;
			bool animals = RadarPlugin.Animals.Value, tamed = RadarPlugin.Tamed.Value,
				neutral = RadarPlugin.Neutral.Value;
			bool monsters = Policy.RadarMonsters;
			// One lap, into `_tf`/`_kind` directly.
			int n = 0;
			// Characters fill the 160 slots first, so traders and fish are dropped before
			// creatures when the cap is hit.
			for( int i = 0; i < all.Count && n < MaxNodes; i++ )
			{
				Character c = all[i];
				if( c == null || c.IsPlayer() || c.IsDead() )
					continue;
				Transform tf = c.transform;
				Vector3 d = tf.position - at;
				// Only horizontal distance counts, compared squared. A range of 100 gives r2 =
				// 10000.
				if( d.x * d.x + d.z * d.z > r2 )
					continue;
				byte kind = Classify( p, c, animals, tamed, neutral, monsters );
				if( kind == Hidden )
					continue;
				_tf[n] = tf;
				_kind[n] = kind;
				n++;
			}
			// Walking backwards lets RemoveAt run without skipping entries. Destroyed traders
			// compare equal to null under Unity, and they are pruned even when neutrals are off or
			// the slots are full.
			for( int i = Traders.Count - 1; i >= 0; i-- )
			{
				Trader t = Traders[i];
				if( t == null ) { Traders.RemoveAt( i ); continue; }
				if( !neutral || n >= MaxNodes ) continue;
				Transform tf = t.transform;
				Vector3 d = tf.position - at;
				if( d.x * d.x + d.z * d.z > r2 ) continue;
				_tf[n] = tf; _kind[n] = Merchant; n++;
			}
			if( RadarPlugin.Fish.Value )
			{
				List<IMonoUpdater> fish = Fish.Instances;
				for( int i = 0; i < fish.Count && n < MaxNodes; i++ )
				{
					Fish f = fish[i] as Fish;
					if( f == null ) continue;
					Transform tf = f.transform;
					Vector3 d = tf.position - at;
					if( d.x * d.x + d.z * d.z > r2 ) continue;
					_tf[n] = tf; _kind[n] = Swimmer; n++;
				}
			}
			// This clears transforms from a longer earlier scan so the array holds no references
			// beyond _count.
			for( int i = n; i < _count; i++ )
				_tf[i] = null;
			_count = n;
		}

		private static byte Classify( Player p, Character c, bool animals, bool tamed, bool neutral, bool monsters )
		{
			Character.Faction f = c.GetFaction();
			if( f == Character.Faction.TrainingDummy )
				return Hidden;
			// Bosses first, then tamed creatures, then anything that is not an enemy.
			if( c.IsBoss() )
				return monsters ? Boss : Hidden;
			if( c.IsTamed() ) return tamed ? Pet : Hidden;
			if( !BaseAI.IsEnemy( p, c ) ) return neutral ? Neutral : Hidden;
			// Animals: an `AnimalAI`, or the animal faction while not hunting.
			BaseAI ai = c.GetBaseAI();
			// Only a Humanoid whose MonsterAI has a target counts as hunting.
			bool hunting = c is Humanoid && ai is MonsterAI && ai.HaveTarget();
			// An AnimalAI is always an animal. An animal-faction creature with another AI falls
			// through to the monster kinds while it hunts.
			if( ai is AnimalAI || ( f == Character.Faction.AnimalsVeg && !hunting ) )
				return animals ? Animal : Hidden;
			if( !monsters ) return Hidden;
			// For example, a max health of exactly 500 already makes a creature an Elite.
			if( c.GetMaxHealth() >= EliteHealth )
				return hunting ? EliteHunting : Elite;
			return hunting ? Hunting : Hostile;
		}

		public const float EliteHealth = 500f;

		/// One hover check on the large map. The components of the hovered transform are looked
		/// up only when the cursor moves onto a different one.
		public RectTransform MapHover( Vector2 screen, out Func<Tip> tip )
		{
			tip = null;
			int i = _large.Hover( screen );
			// Slots on the large layer can outlive the current scan, so the index is checked
			// against _count and the transform against null.
			if( i < 0 || i >= _count || _tf[i] == null )
				return null;
			Transform tf = _tf[i];
			if( tf != _hoverTf )
			{
				_hoverTf = tf;
				_hoverC = tf.GetComponent<Character>();
				// At most one of the three components is kept: Character first, then Trader, then
				// Fish.
				_hoverTr = _hoverC == null ? tf.GetComponent<Trader>() : null;
				_hoverF = _hoverC == null && _hoverTr == null ? tf.GetComponent<Fish>() : null;
				// Force one rebuild when the cursor crosses onto a different creature.
				_tip.Version = Int32.MinValue;
			}
			_hoverKind = _kind[i];
			tip = _tipFn;
			return _large.Anchor( i );
		}

		private Tip HoverTip()
		{
			Transform tf = _hoverTf;
			if( tf == null ) return null;
			Player p = Player.m_localPlayer;
			// Distance reads 0 when there is no local player.
			float m = p != null ? Utils.DistanceXZ( p.transform.position, tf.position ) : 0f;
			byte kind = _hoverKind;
			if( _hoverC != null )
			{
				Character c = _hoverC;
				int hp = Mathf.CeilToInt( c.GetHealth() );
				int maxhp = Mathf.CeilToInt( c.GetMaxHealth() );
				int lv = c.GetLevel();
				// Rebuild only when something the player can SEE could have changed: health steps
				// in whole points, distance in 2m steps, plus the localisation stamp.
				int sig = ( ( kind * 31 + hp ) * 31 + maxhp ) * 31 + ( lv * 7 ) + (int) ( m / 2f ) * 131 + Loc.Stamp.GetHashCode();
				if( _tip.Version == sig ) return _tip;
				Tip t = _tip.Reset( Localization.instance.Localize( c.m_name ), sig );
				t.TitleColor = kind == Animal ? Palette.Parchment : Colors[kind];
				t.Icon = Face( c.gameObject );
				// Level 1 adds no stars; level 3 adds two.
				t.Sub = KindName( kind ) + ( lv > 1 ? " · " + new String( '★', lv - 1 ) : "" ) + " · " + Loc.Dist( m );
				t.AddRow( Loc.T( "Radar.Health" ), hp + " / " + maxhp, null );
				// Only a hunting creature gets a coloured state value.
				t.AddRow( Loc.T( "Radar.State" ), State( kind ), null, null, kind == Hunting || kind == EliteHunting ? (Color?) Colors[Hunting] : null );
				return t;
			}
			if( _hoverTr != null )
			{
				// The constants 17 and 29 keep trader and fish signatures apart from each other.
				int sig = 17 + (int) ( m / 2f ) * 131 + Loc.Stamp.GetHashCode();
				if( _tip.Version == sig ) return _tip;
				Tip t = _tip.Reset( Localization.instance.Localize( _hoverTr.m_name ), sig );
				t.TitleColor = Colors[Merchant];
				t.Icon = Icons.Get( "coins" );
				t.Sub = KindName( Merchant ) + " · " + Loc.Dist( m );
				return t;
			}
			if( _hoverF != null )
			{
				ItemDrop drop = _hoverF.GetComponent<ItemDrop>();
				// Quality is taken as 1 when there is no ItemDrop.
				int q = drop != null ? drop.m_itemData.m_quality : 1;
				int sig = 29 + q * 7 + (int) ( m / 2f ) * 131 + Loc.Stamp.GetHashCode();
				if( _tip.Version == sig ) return _tip;
				Tip t = _tip.Reset( Localization.instance.Localize( _hoverF.m_name ), sig );
				t.TitleColor = Colors[Swimmer];
				t.Icon = drop != null ? drop.m_itemData.GetIcon() : null;
				t.Sub = KindName( Swimmer ) + ( q > 1 ? " · " + new String( '★', q - 1 ) : "" ) + " · " + Loc.Dist( m );
				return t;
			}
			return null;
		}

		private static string State( byte kind )
		{
			switch( kind )
			{
				case Hunting:
				case EliteHunting:
					return Loc.T( "Radar.StateHunting" );
				case Pet:
					return Loc.T( "Radar.StateTamed" );
				case Neutral:
				case Merchant:
					return Loc.T( "Radar.StatePeaceful" );
				case Animal:
					return Loc.T( "Radar.StateWild" );
				default:
					return Loc.T( "Radar.StateCalm" );
			}
		}

		public static string KindName( byte kind )
		{
			switch( kind )
			{
				case Animal: return Loc.T( "Radar.KindAnimal" );
				case Pet: return Loc.T( "Radar.KindTamed" );
				case Neutral: return Loc.T( "Radar.KindNeutral" );
				case Merchant: return Loc.T( "Radar.KindTrader" );
				case Hunting: return Loc.T( "Radar.KindHunting" );
				case Elite: case EliteHunting: return Loc.T( "Radar.KindElite" );
				case Boss: return Loc.T( "Radar.KindBoss" );
				case Swimmer: return Loc.T( "Radar.KindFish" );
				default: return Loc.T( "Radar.KindMonster" );
			}
		}

		/// The marker sprite for a kind; tinted per kind when dressed.
		public static Sprite SpriteOf( byte kind )
		{
			switch( kind )
			{
				case Boss:
				case Merchant:
					return Sprites.Badge;
				case Elite:
				case EliteHunting:
					return Sprites.Diamond;
				case Swimmer:
					return Sprites.FishShape;
				default:
					return Sprites.Disc;
			}
		}

		/// A trophy the creature itself drops, else the `Trophy<prefab>` item, else nothing;
		/// memoised per prefab name, misses included.
		private static Sprite Face( GameObject go )
		{
			string prefab = Utils.GetPrefabName( go );
			Sprite s;
			// A cached null also returns here, so a prefab with no trophy is looked up only once.
			if( Faces.TryGetValue( prefab, out s ) )
				return s;
			s = null;
			CharacterDrop loot = go.GetComponent<CharacterDrop>();
			if( loot != null )
				for( int i = 0; i < loot.m_drops.Count && s == null; i++ )
				{
					GameObject p = loot.m_drops[i].m_prefab;
					ItemDrop it = p != null ? p.GetComponent<ItemDrop>() : null;
					if( it != null && it.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy )
						s = it.m_itemData.GetIcon();
				}
			if( s == null && ObjectDB.instance != null )
			{
				// For a prefab "X" this looks up the item "TrophyX".
				GameObject t = ObjectDB.instance.GetItemPrefab( "Trophy" + prefab );
				ItemDrop it = t != null ? t.GetComponent<ItemDrop>() : null;
				if( it != null ) s = it.m_itemData.GetIcon();
			}
			Faces[prefab] = s;
			return s;
		}

		/// <summary>
		/// One overlay, either the corner map (clipped to a circle) or the large map, laid over
		/// its `Minimap` image so a world point can be placed on it.
		/// </summary>
		public sealed class Layer
		{
			public Layer( bool circle ) { _circle = circle; }

			public RectTransform Root { get { return _root; } }
			public int Made { get { return _made; } }

			public void Build( Minimap mm, RawImage map, string name )
			{
				Clear();
				_mm = mm;
				_map = map;
				_root = Ui.Stretch( map.rectTransform, name, 0f );
				_canvas = map.canvas;
				_shown = true;
				// As the first sibling the overlay renders beneath the map image's other children.
				_root.SetAsFirstSibling();
			}

			public void Clear()
			{
				if( _root != null ) UnityEngine.Object.Destroy( _root.gameObject );
				_root = null;
				_made = 0;
				_used = 0;
			}

			/// Toggles the root only when the state changes.
			public void Show( bool on )
			{
				if( _shown == on || _root == null ) return;
				_shown = on;
				_root.gameObject.SetActive( on );
			}

			/// The node of slot `i`, or `null` if it was never made.
			public RectTransform Anchor( int i )
			{
				return i < _made ? _rt[i] : null;
			}

			/// The nearest shown node under the screen point, or -1.
			public int Hover( Vector2 screen )
			{
				if( _root == null || !_shown || !_root.gameObject.activeInHierarchy )
					return -1;
				// Unity expects a null camera for ScreenSpaceOverlay canvases.
				Camera cam = _canvas != null && _canvas.renderMode != RenderMode.ScreenSpaceOverlay
					? _canvas.worldCamera : null;
				Vector2 local;
				if( !RectTransformUtility.ScreenPointToLocalPointInRectangle( _root, screen, cam, out local ) )
					return -1;
				Vector2 mouse = local - _root.rect.min; // local space is centred; _at[] is min-based
				int best = -1;
				float bestD = Single.MaxValue;
				for( int i = 0; i < _used && i < _made; i++ )
				{
					byte k = _drawn[i];
					if( k == Hidden ) continue;
					// A 6 animal gets a radius of 9 (the floor), a 24 boss 17, so small markers
					// stay easy to hit.
					float r = Mathf.Max( 9f, Sizes[k] * 0.5f + 5f ); // square half + a finger of air
					Vector2 d = mouse - _at[i];
					float d2 = d.sqrMagnitude;
					// Ties keep the lower slot, since only a strictly closer node replaces the
					// best one.
					if( d2 > r * r || d2 >= bestD ) continue;
					bestD = d2; best = i;
				}
				return best;
			}

			/// Position, kind and node of slot `i` if it is shown.
			public bool Dot( int i, out Vector2 at, out byte kind, out RectTransform rt )
			{
				at = default(Vector2); kind = Hidden; rt = null;
				if( i >= _made || _drawn[i] == Hidden ) return false;
				at = _at[i]; kind = _drawn[i]; rt = _rt[i];
				return true;
			}

			/// Maps every tracked transform onto the map image, hiding those outside it (outside
			/// the circle on the corner map) and pooling nodes as needed.
			public void Place( Transform[] tf, byte[] kinds, int count, float now )
			{
				if( _root == null ) return;
				Show( true );
				// `uvRect` is the visible UV window; `_map.rectTransform.rect` is the map's laid
				// out local rect.
				Rect uv = _map.uvRect;
				Rect vr = _map.rectTransform.rect;
				float W = vr.width, H = vr.height;
				float inv = 1f / ( _mm.m_pixelSize * _mm.m_textureSize );
				float sx = W / uv.width, sy = H / uv.height;
				float cx = W * 0.5f, cy = H * 0.5f;
				float inset = Mathf.Min( cx, cy ) - 2f;
				for( int i = 0; i < count; i++ )
				{
					Transform t = tf[i];
					if( t == null ) { Hide( i ); continue; }
					Vector3 w = t.position;
					// World X maps to a UV fraction, then to pixels. Take inv = 1/24576, w.x = 0,
					// uv.xMin 0.45, uv.width 0.1 and W 200: sx is 2000, so x = (0.5 - 0.45) * 2000
					// = 100, the centre.
					float x = ( w.x * inv + 0.5f - uv.xMin ) * sx;
					float y = ( w.z * inv + 0.5f - uv.yMin ) * sy;
					byte k = kinds[i];
					float half = Sizes[k] * 0.5f;
					if( _circle )
					{
						// keep subtracts the marker's half size so the whole marker fits in the
						// circle. With W = H = 200, inset is 98 and an animal (half 3) must lie
						// within 95 of the centre.
						float ex = x - cx, ey = y - cy, keep = inset - half;
						if( ex * ex + ey * ey > keep * keep ) { Hide( i ); continue; }
					}
					else if( x < -half || y < -half || x > W + half || y > H + half ) { Hide( i ); continue; }
					while( i >= _made ) Make();
					// Hide marks a slot Hidden, so a marker that reappears is always re-dressed
					// and reactivated here.
					if( _drawn[i] != k ) Dress( i, k );
					if( k == Hunting || k == EliteHunting || k == Boss ) Animate( i, k, now );
					Vector2 to = new Vector2( x, y );
					// Written as !(<=) so that the NaN a new slot starts with always places it.
					if( !( ( to - _at[i] ).sqrMagnitude <= 0.0025f ) ) { _at[i] = to; _rt[i].anchoredPosition = to; }
					// Fish turn with their heading, updated past a 4° change.
					if( k == Swimmer )
					{
						Vector3 f = t.forward;
						// Headings that are nearly vertical (horizontal length under 0.1) keep
						// their last rotation.
						if( f.x * f.x + f.z * f.z > 1e-2f )
						{
							float ang = Mathf.Atan2( f.z, f.x ) * Mathf.Rad2Deg;
							if( Mathf.Abs( Mathf.DeltaAngle( _rt[i].localEulerAngles.z, ang ) ) > 4f )
								_rt[i].localRotation = Quaternion.Euler( 0f, 0f, ang );
						}
					}
				}
				// Slots used in the previous placement but beyond the new count are hidden.
				for( int i = count; i < _used; i++ ) Hide( i );
				_used = count;
			}

			private void Dress( int i, byte kind )
			{
				RectTransform rt = _rt[i];
				if( _drawn[i] == Hidden ) rt.gameObject.SetActive( true );
				// A fish's rotation is thrown away the instant the slot stops being one, also when
				// the slot was hidden in between.
				if( kind != Swimmer ) rt.localRotation = Quaternion.identity;
				_drawn[i] = kind;
				Color c = Colors[kind];
				// The node is 16/11 of the nominal size, so an 8 marker spans about 11.6.
				float s = Sizes[kind], ring = s * ( 16f / 11f );
				Image body = _img[i];
				body.sprite = Blips.SpriteOf( kind );
				body.color = c;
				rt.sizeDelta = new Vector2( ring, ring );
				Sprite emblem = kind == Boss ? Icons.Get( "star" ) : kind == Merchant ? Icons.Get( "coins" ) : null;
				Image icon = _icon[i];
				bool hasEmblem = emblem != null;
				if( icon.gameObject.activeSelf != hasEmblem ) icon.gameObject.SetActive( hasEmblem );
				if( hasEmblem )
				{
					float iconSize = Sizes[kind] * ( kind == Boss ? 0.56f : 0.6f );
					icon.sprite = emblem;
					icon.color = kind == Boss ? Palette.Gold : Palette.Parchment;
					icon.rectTransform.sizeDelta = new Vector2( iconSize, iconSize );
				}
				bool pulsing = kind == Hunting || kind == EliteHunting || kind == Boss;
				Image pulse = _ring[i];
				if( pulse.gameObject.activeSelf != pulsing ) pulse.gameObject.SetActive( pulsing );
				if( pulsing ) pulse.color = kind == Boss ? Halo : Ping;
				// Elites, bosses and traders draw above the rest.
				if( kind >= Elite && kind != Swimmer || kind == Merchant ) rt.SetAsLastSibling();
			}

			private void Animate( int i, byte kind, float now )
			{
				bool boss = kind == Boss;
				float period = boss ? 2.2f : 1.15f;
				// The 0.37 s offset per slot keeps markers from pulsing in step. After the floor,
				// t lies in [0, 1).
				float t = ( now + i * 0.37f ) / period;
				t -= Mathf.Floor( t );
				// The ring grows up to 2.6x size for hunters and 1.9x for bosses, and alpha falls
				// quadratically. At t = 0.5 a hunter ring is 1.8x with alpha 0.2125.
				float s = Sizes[kind] * ( 1f + t * ( boss ? 0.9f : 1.6f ) ) * ( 16f / 11f );
				Image pulse = _ring[i];
				Color c = pulse.color;
				c.a = ( 1f - t ) * ( 1f - t ) * ( boss ? 0.6f : 0.85f );
				pulse.color = c;
				pulse.rectTransform.sizeDelta = new Vector2( s, s );
			}
			#region Pool
			private void Make()
			{
				RectTransform node = Ui.Node( _root, "b" + _made );
				// Anchors at the bottom-left corner make anchoredPosition the same min-based x,y
				// that Place computes, which is why Hover subtracts rect.min.
				node.anchorMin = Vector2.zero;
				node.anchorMax = Vector2.zero;
				node.pivot = new Vector2( 0.5f, 0.5f );
				RectTransform ringRt = Ui.Center( node, "ring", 0f, 0f, 10f, 10f );
				Image pulse = Ui.Img( ringRt, Sprites.Ring, Color.white );
				Image body = Ui.Img( Ui.Stretch( node, "body", 0f ), Sprites.Disc, Color.white );
				RectTransform iconRt = Ui.Center( node, "icon", 0f, 0f, 10f, 10f );
				Image icon = Ui.Img( iconRt, null, Color.white );
				icon.preserveAspect = true;
				ringRt.gameObject.SetActive( false );
				iconRt.gameObject.SetActive( false );
				_rt[_made] = node; _img[_made] = body; _ring[_made] = pulse; _icon[_made] = icon;
				_drawn[_made] = Hidden;
				_at[_made] = new Vector2( Single.NaN, Single.NaN );
				_made++;
				// Nodes start inactive, and Dress activates them because _drawn starts as Hidden.
				node.gameObject.SetActive( false ); // revealed on first use
			}

			private void Hide( int i )
			{
				if( i >= _made || _drawn[i] == Hidden ) return;
				_drawn[i] = Hidden;
				_rt[i].gameObject.SetActive( false );
			}
#endregion
#region Fields
			private readonly RectTransform[] _rt = new RectTransform[MaxNodes];
			private readonly Image[] _img = new Image[MaxNodes];
			private readonly Image[] _ring = new Image[MaxNodes];
			private readonly Image[] _icon = new Image[MaxNodes];
			private readonly byte[] _drawn = new byte[MaxNodes];
			private readonly Vector2[] _at = new Vector2[MaxNodes];

			private readonly bool _circle;
			private int _made;
			private int _used;
			private bool _shown = true;
			private Minimap _mm;
			private RawImage _map;
			private RectTransform _root;
			private Canvas _canvas;
#endregion
		}
	}
}
