using UnityEngine;

namespace LanlaNia.Radar
{
    // The shapes used for the dots on the minimap and the legend: a round dot, a diamond, a
    // dark badge with a light rim, a ring and a fish.
    //
    // They are small textures made once, on first use.
    public static class Sprites
    {
        public const int Tex = 64;              // texture size in pixels
        public const float Body = 22f;          // body radius in pixels
        /// <summary>
        /// 64 / 2 / 22 ≈ 1.45, the room left around the body for the rim and the shadow.
        /// </summary>
        public const float Pad = Tex / 2f / Body; // how much bigger the whole texture is than the body
        static Sprite _disc, _diamond, _badge, _ring, _fish;

        /// <summary>
        /// Each shape is made on first use and kept. Its number selects the branch in Make.
        /// </summary>
        public static Sprite Disc { get { return _disc ?? (_disc = Make(0)); } }
        public static Sprite Diamond { get { return _diamond ?? (_diamond = Make(1)); } }
        public static Sprite Badge { get { return _badge ?? (_badge = Make(2)); } }
        public static Sprite Ring { get { return _ring ?? (_ring = Make(3)); } }
        public static Sprite FishShape { get { return _fish ?? (_fish = Make(4)); } }

        // A fish, swimming towards +x - an oval body and a pointed tail. It is a signed
        // distance function (negative inside), sampled like the other shapes.
        static float FishSdf(float x, float y)
        {
            // An ellipse centred at x = 5 with half-axes 17 and 11. Scaling by 11 makes its value
            // roughly a distance in pixels.
            float body = (Mathf.Sqrt((x - 5f) * (x - 5f) / 289f + y * y / 121f) - 1f) * 11f;
            float h = -13f - x;
            // The tail lies between x = -23 and x = -13. It widens away from the body: its
            // half-height is 1 at x = -13 and 14 at x = -23.
            float tail = Mathf.Max(Mathf.Abs(y) - h * 1.3f - 1f, Mathf.Max(-h, h - 10f));
            // The minimum joins the body and the tail into one outline.
            return Mathf.Min(body, tail * 0.8f);
        }

        // The body, a rim around it and a faint shadow outside that fades out on a curve.
        // The rgb is averaged over the covered samples only, so the edges keep the body's colour.
        static Sprite Make(int shape)
        {
            Color32[] px = new Color32[Tex * Tex];
            // The inner edge of the rim: 18.4 pixels, or 18.8 for the badge, whose rim is thinner.
            float cx = Tex / 2f, edge = Body - (shape == 2 ? 3.2f : 3.6f);

            // Coverage comes from supersampling, n by n samples per pixel.
            const int n = 4;
            for (int iy = 0; iy < Tex; iy++)
                for (int x = 0; x < Tex; x++)
                {
                    float r = 0, g = 0, b = 0, a = 0;
                    for (int sy = 0; sy < n; sy++)
                        for (int sx = 0; sx < n; sx++)
                        {
                            float dx = x + (sx + 0.5f) / n - cx, dy = iy + (sy + 0.5f) / n - cx;
                            // Distance from the centre: the fish's outline, a diamond, or a
                            // circle for the other shapes.
                            float d = shape == 4 ? Body + FishSdf(dx, dy) :
                                shape == 1 ? (Mathf.Abs(dx) + Mathf.Abs(dy)) * 0.78f :
                                Mathf.Sqrt(dx * dx + dy * dy);
                            if (shape == 3)
                            {
                                // The ring is only a solid band between 18 and 22 pixels, with no
                                // shadow.
                                if (d <= Body && d >= 18f) { r++; g++; b++; a++; }
                            }
                            else if (d <= edge)
                            {
                                if (shape == 2) { r += 0.09f; g += 0.07f; b += 0.055f; a += 0.94f; }
                                else
                                {
                                    // Shaded, lightest a little off the centre.
                                    float glow = Mathf.Clamp01(1f - (dy + 9.9f) * (dy + 9.9f) / 242f - dx * dx / 484f);
                                    float shade = 0.82f + 0.18f * glow;
                                    r += shade; g += shade; b += shade; a++;
                                }
                            }
                            else if (d <= Body)
                            {
                                // The rim.
                                if (shape == 2) { r++; g++; b++; }
                                else { r += 0.06f; g += 0.045f; b += 0.035f; }
                                a += 0.95f;
                            }
                            else if (d <= Body + 7f)
                            {
                                // The shadow outside the rim.
                                float t = 1f - (d - Body) / 7f;
                                a += 0.42f * t * t;
                            }
                        }
                    // Alpha is the mean coverage of the 16 samples.
                    a /= n * n;
                    // Dividing by the summed weights keeps edge pixels at the full colour of what
                    // they cover. For example, half rim samples give r = 0.48 / 7.6 ≈ 0.063, the
                    // rim's own colour. Uncovered pixels get w = 0, not a division by zero.
                    float w = a > 0 ? 1f / (a * n * n) : 0;
                    px[iy * Tex + x] = new Color32(
                        (byte)(Mathf.Clamp01(r * w) * 255f),
                        (byte)(Mathf.Clamp01(g * w) * 255f),
                        (byte)(Mathf.Clamp01(b * w) * 255f),
                        (byte)(Mathf.Clamp01(a) * 255f));
                }

            Texture2D tex = new Texture2D(Tex, Tex, TextureFormat.RGBA32, true) { name = "TalmeVik.Radar." + shape, filterMode = FilterMode.Trilinear, wrapMode = TextureWrapMode.Clamp, anisoLevel = 1 };
            tex.SetPixels32(px);
            // Builds the mipmaps for trilinear filtering, then frees the CPU copy, so the pixels
            // cannot be read or changed afterwards.
            tex.Apply(true, true);
            return Sprite.Create(tex, new Rect(0, 0, Tex, Tex), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
        }
    }
}
