// Stand-in for the Unity engine (not Unity): the vector, rotation, colour and gradient maths that
// the scripts compute with.
using System;

namespace UnityEngine
{
    static class Format
    {
        public static readonly System.Globalization.CultureInfo Invariant = System.Globalization.CultureInfo.InvariantCulture;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float X, float Y) { x = X; y = Y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 one { get { return new Vector2(1, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public static Vector2 operator +(Vector2 A, Vector2 B) { return new Vector2(A.x + B.x, A.y + B.y); }
        public static Vector2 operator -(Vector2 A, Vector2 B) { return new Vector2(A.x - B.x, A.y - B.y); }
        public static Vector2 operator *(Vector2 A, float D) { return new Vector2(A.x * D, A.y * D); }
        public static Vector2 Scale(Vector2 A, Vector2 B) { return new Vector2(A.x * B.x, A.y * B.y); }
        public static Vector2 Lerp(Vector2 A, Vector2 B, float T) { return A + (B - A) * Mathf.Clamp01(T); }
        public static float Distance(Vector2 A, Vector2 B) { return (A - B).magnitude; }
        public override string ToString() { return "(" + x.ToString("0.00", Format.Invariant) + ", " + y.ToString("0.00", Format.Invariant) + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float X, float Y, float Z) { x = X; y = Y; z = Z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public static Vector3 operator +(Vector3 A, Vector3 B) { return new Vector3(A.x + B.x, A.y + B.y, A.z + B.z); }
        public static Vector3 operator -(Vector3 A, Vector3 B) { return new Vector3(A.x - B.x, A.y - B.y, A.z - B.z); }
        public static Vector3 operator -(Vector3 A) { return new Vector3(-A.x, -A.y, -A.z); }
        public static Vector3 operator *(Vector3 A, float D) { return new Vector3(A.x * D, A.y * D, A.z * D); }
        public static Vector3 Scale(Vector3 A, Vector3 B) { return new Vector3(A.x * B.x, A.y * B.y, A.z * B.z); }
        public static Vector3 Lerp(Vector3 A, Vector3 B, float T) { return A + (B - A) * Mathf.Clamp01(T); }
        public static float Distance(Vector3 A, Vector3 B) { return (A - B).magnitude; }
        public override string ToString() { return "(" + x.ToString("0.00", Format.Invariant) + ", " + y.ToString("0.00", Format.Invariant) + ", " + z.ToString("0.00", Format.Invariant) + ")"; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float X, float Y, float Z, float W) { x = X; y = Y; z = Z; w = W; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        static Quaternion Axis(float Degrees, float X, float Y, float Z)
        {
            var Half = Degrees * Mathf.Deg2Rad / 2;
            var Sin = (float)Math.Sin(Half);
            return new Quaternion(X * Sin, Y * Sin, Z * Sin, (float)Math.Cos(Half));
        }

        /// <summary>Rotates about Z, then X, then Y, as the engine does.</summary>
        public static Quaternion Euler(float X, float Y, float Z) { return Axis(Y, 0, 1, 0) * Axis(X, 1, 0, 0) * Axis(Z, 0, 0, 1); }
        public static Quaternion Euler(Vector3 Angles) { return Euler(Angles.x, Angles.y, Angles.z); }

        public Vector3 eulerAngles
        {
            get
            {
                var SinX = Mathf.Clamp(2 * (w * x - y * z), -1, 1);
                var X = (float)Math.Asin(SinX);
                var Y = (float)Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y));
                var Z = (float)Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z));
                return new Vector3(Repeat(X * Mathf.Rad2Deg), Repeat(Y * Mathf.Rad2Deg), Repeat(Z * Mathf.Rad2Deg));
            }
        }

        static float Repeat(float Degrees) { return (Degrees % 360 + 360) % 360; }

        public static Quaternion Inverse(Quaternion Q) { return new Quaternion(-Q.x, -Q.y, -Q.z, Q.w); }

        public static Quaternion operator *(Quaternion A, Quaternion B)
        {
            return new Quaternion(A.w * B.x + A.x * B.w + A.y * B.z - A.z * B.y,
                                  A.w * B.y + A.y * B.w + A.z * B.x - A.x * B.z,
                                  A.w * B.z + A.z * B.w + A.x * B.y - A.y * B.x,
                                  A.w * B.w - A.x * B.x - A.y * B.y - A.z * B.z);
        }

        public static Vector3 operator *(Quaternion Q, Vector3 V)
        {
            var P = Q * new Quaternion(V.x, V.y, V.z, 0) * Inverse(Q);
            return new Vector3(P.x, P.y, P.z);
        }

        /// <summary>Interpolates along the shorter way and normalizes.</summary>
        public static Quaternion Lerp(Quaternion A, Quaternion B, float T)
        {
            T = Mathf.Clamp01(T);
            var Sign = A.x * B.x + A.y * B.y + A.z * B.z + A.w * B.w < 0 ? -1 : 1;
            var R = new Quaternion(A.x + (Sign * B.x - A.x) * T, A.y + (Sign * B.y - A.y) * T, A.z + (Sign * B.z - A.z) * T, A.w + (Sign * B.w - A.w) * T);
            var Length = (float)Math.Sqrt(R.x * R.x + R.y * R.y + R.z * R.z + R.w * R.w);
            return new Quaternion(R.x / Length, R.y / Length, R.z / Length, R.w / Length);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float X, float Y, float Width, float Height) { x = X; y = Y; width = Width; height = Height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float R, float G, float B, float A = 1) { r = R; g = G; b = B; a = A; }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color cyan { get { return new Color(0, 1, 1); } }
        public static Color yellow { get { return new Color(1, 0.92156863f, 0.015686275f); } }
        /// <summary>
        /// Exact comparison here, unlike Unity, whose Color equality counts colours within a very
        /// small distance of each other as equal.
        /// </summary>
        public static bool operator ==(Color A, Color B) { return A.r == B.r && A.g == B.g && A.b == B.b && A.a == B.a; }
        public static bool operator !=(Color A, Color B) { return !(A == B); }
        public override bool Equals(object Other) { return Other is Color C && this == C; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode(); }
        public static Color Lerp(Color A, Color B, float T)
        {
            T = Mathf.Clamp01(T);
            return new Color(A.r + (B.r - A.r) * T, A.g + (B.g - A.g) * T, A.b + (B.b - A.b) * T, A.a + (B.a - A.a) * T);
        }
        public override string ToString() { return "RGBA(" + r.ToString("0.000", Format.Invariant) + ", " + g.ToString("0.000", Format.Invariant) + ", " + b.ToString("0.000", Format.Invariant) + ", " + a.ToString("0.000", Format.Invariant) + ")"; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color Col, float Time) { color = Col; time = Time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float Alpha, float Time) { alpha = Alpha; time = Time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] ColorKeys, GradientAlphaKey[] AlphaKeys)
        {
            colorKeys = ColorKeys;
            alphaKeys = AlphaKeys;
        }

        /// <summary>Interpolates the colour keys and the alpha keys at Time (0..1).</summary>
        public Color Evaluate(float Time)
        {
            var Col = Blend(colorKeys.Length, I => colorKeys[I].time, I => colorKeys[I].color, Time);
            var Alpha = Blend(alphaKeys.Length, I => alphaKeys[I].time, I => new Color(0, 0, 0, alphaKeys[I].alpha), Time);
            return new Color(Col.r, Col.g, Col.b, Alpha.a);
        }

        static Color Blend(int Count, Func<int, float> KeyTime, Func<int, Color> KeyColor, float Time)
        {
            if (Time <= KeyTime(0)) return KeyColor(0);
            for (var I = 1; I < Count; I++)
                if (Time <= KeyTime(I))
                    return Color.Lerp(KeyColor(I - 1), KeyColor(I), (Time - KeyTime(I - 1)) / Math.Max(KeyTime(I) - KeyTime(I - 1), 1e-6f));
            return KeyColor(Count - 1);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public const float Rad2Deg = (float)(180 / Math.PI);
        public static float Floor(float F) { return (float)Math.Floor(F); }
        public static float Min(float A, float B) { return Math.Min(A, B); }
        public static float Clamp(float V, float Lo, float Hi) { return Math.Max(Lo, Math.Min(Hi, V)); }
        public static float Clamp01(float V) { return Clamp(V, 0, 1); }
    }
}
