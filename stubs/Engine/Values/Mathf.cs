// Stand-in for UnityEngine.Mathf: the float math helpers the game's scripts call, with Unity's semantics
// (clamped Lerp, banker's rounding in Round/RoundToInt, relative-tolerance Approximately).
using SM = System.Math;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = 3.14159274f;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 57.29578f;
        public const float Infinity = float.PositiveInfinity;
        /// <summary>
        /// Always float.Epsilon in this stub. Unity uses this value only where denormal floats are
        /// kept, and uses the smallest normal float where they flush to zero. That choice also
        /// changes the lower bound in Approximately and the zero test in Quaternion.normalized.
        /// </summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)SM.Sin(f);
        public static float Cos(float f) => (float)SM.Cos(f);
        public static float Atan(float f) => (float)SM.Atan(f);
        public static float Atan2(float y, float x) => (float)SM.Atan2(y, x);
        public static float Acos(float f) => (float)SM.Acos(f);
        public static float Asin(float f) => (float)SM.Asin(f);
        public static float Sqrt(float f) => (float)SM.Sqrt(f);
        public static float Pow(float f, float p) => (float)SM.Pow(f, p);
        public static float Exp(float power) => (float)SM.Exp(power);
        public static float Abs(float f) => SM.Abs(f);
        public static int Abs(int value) => SM.Abs(value);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Floor(float f) => (float)SM.Floor(f);
        public static float Ceil(float f) => (float)SM.Ceiling(f);
        public static float Round(float f) => (float)SM.Round(f);
        public static int FloorToInt(float f) => (int)SM.Floor(f);
        public static int CeilToInt(float f) => (int)SM.Ceiling(f);
        public static int RoundToInt(float f) => (int)SM.Round(f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);

        public static bool Approximately(float a, float b) =>
            Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8f);
    }
}
