using System;
using UnityEngine;

namespace RainCycler
{
    // The mod ships no art: each shape is drawn once, on first use, into a white texture whose alpha makes it
    internal static class RoundSprites
    {
        private const int Size = 64;

        private static Sprite disc;
        private static Sprite ring;
        private static Sprite outline;
        private static Sprite glow;
        private static Sprite skinSpiral;

        // a filled circle: round icon backs, their masks, key label backs, burst particles
        public static Sprite Disc { get { return disc ? disc : disc = Draw("RainCyclerDisc", (r, angle) => Edge(1f - r)); } }

        // a band along the edge: the ready ring around round icons
        public static Sprite Ring { get { return ring ? ring : ring = Draw("RainCyclerRing", (r, angle) => Edge(1f - r) * Edge(r - 0.84f)); } }

        // a thin circle: the cursor over the hovered candidate
        public static Sprite Outline { get { return outline ? outline : outline = Draw("RainCyclerOutline", (r, angle) => Edge(0.05f - Mathf.Abs(r - 0.92f))); } }

        // a soft ring with a few arms, so that its turning shows
        public static Sprite Glow
        {
            get
            {
                return glow ? glow : glow = Draw("RainCyclerGlow", (r, angle) =>
                    Mathf.Clamp01(1f - Mathf.Abs(r - 0.78f) / 0.22f) * (0.55f + 0.45f * Mathf.Cos(angle * 4f)));
            }
        }

        // spiral arms turning out from the centre
        public static Sprite SkinSpiral
        {
            get
            {
                return skinSpiral ? skinSpiral : skinSpiral = Draw("RainCyclerSkinSpiral", (r, angle) =>
                    r > 1f ? 0f : Mathf.Clamp01(Mathf.Cos(angle * 3f - r * 9f) * 2f - 0.6f) * Mathf.Clamp01((1f - r) * 4f));
            }
        }

        // one pixel's soft edge
        private static float Edge(float inside)
        {
            return Mathf.Clamp01(inside * Size * 0.5f + 0.5f);
        }

        private static Sprite Draw(string name, Func<float, float, float> alpha)
        {
            Texture2D texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { name = name };
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float dx = (x + 0.5f) / Size * 2f - 1f;
                    float dy = (y + 0.5f) / Size * 2f - 1f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(alpha(r, (float)Math.Atan2(dy, dx)))));
                }
            }
            texture.Apply();
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
