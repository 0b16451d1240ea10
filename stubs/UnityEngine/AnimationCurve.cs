// Stand-in for the Unity engine (UnityEngine): curves evaluated by straight lines between their keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        private List<float> times = new List<float>();
        private List<float> values = new List<float>();

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(timeStart, valueStart);
            curve.AddKey(timeEnd, valueEnd);
            return curve;
        }

        internal void AddKey(float time, float value)
        {
            int i = 0;
            while (i < times.Count && times[i] < time)
            {
                i++;
            }
            times.Insert(i, time);
            values.Insert(i, value);
        }

        // Before the first key and after the last the curve holds its end values; an empty curve is 0.
        public float Evaluate(float time)
        {
            int n = times.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (time <= times[0])
            {
                return values[0];
            }
            if (time >= times[n - 1])
            {
                return values[n - 1];
            }
            int i = 1;
            while (times[i] < time)
            {
                i++;
            }
            float span = times[i] - times[i - 1];
            float t = span > 0f ? (time - times[i - 1]) / span : 1f;
            return values[i - 1] + (values[i] - values[i - 1]) * t;
        }
    }
}
