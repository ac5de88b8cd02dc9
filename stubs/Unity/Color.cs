// Stand-in for Unity's UnityEngine.Color, for running Rain Cycler without the game.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r) ToHsv(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
            else if (rgbColor.g > rgbColor.r) ToHsv(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            else ToHsv(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
        }

        private static void ToHsv(float offset, float dominant, float c1, float c2, out float H, out float S, out float V)
        {
            V = dominant;
            if (V == 0f)
            {
                S = 0f;
                H = 0f;
                return;
            }
            float diff = V - Math.Min(c1, c2);
            S = diff / V;
            H = diff != 0f ? offset + (c1 - c2) / diff : offset + (c1 - c2);
            H /= 6f;
            if (H < 0f) H += 1f;
        }

        public static Color HSVToRGB(float H, float S, float V)
        {
            if (S == 0f) return new Color(V, V, V, 1f);
            if (V == 0f) return new Color(0f, 0f, 0f, 1f);
            float t = H * 6f;
            int i = (int)Math.Floor(t);
            float f = t - i;
            float p = V * (1f - S);
            float q = V * (1f - S * f);
            float u = V * (1f - S * (1f - f));
            switch (i)
            {
                case 0:
                case 6: return new Color(V, u, p, 1f);
                case 1: return new Color(q, V, p, 1f);
                case 2: return new Color(p, V, u, 1f);
                case 3: return new Color(p, q, V, 1f);
                case 4: return new Color(u, p, V, 1f);
                default: return new Color(V, p, q, 1f);
            }
        }
    }
}
