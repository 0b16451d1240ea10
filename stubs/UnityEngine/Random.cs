// Stand-in for the Unity engine (UnityEngine): random numbers drawn from System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        // A number in [0, 1], both ends included, as in Unity.
        public static float value
        {
            get
            {
                lock (source)
                {
                    return (float)(source.Next() / (double)(int.MaxValue - 1));
                }
            }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // max is excluded; when max < min the range is (max, min], as in Unity.
        public static int Range(int min, int max)
        {
            lock (source)
            {
                if (min < max)
                {
                    return source.Next(min, max);
                }
                if (min > max)
                {
                    return max + 1 + source.Next(min - max);
                }
                return min;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                double angle = Range(0f, 1f) * 2.0 * Math.PI;
                float s = (float)Math.Sqrt(1f - z * z);
                return new Vector3(s * (float)Math.Cos(angle), s * (float)Math.Sin(angle), z);
            }
        }
    }
}
