/*
 * Keeps named stopwatches in a static dictionary keyed by id, each storing the start reading of a
 * UTC clock.
 */
using System;
using System.Collections.Generic;

public static class GameTimer
{
    private static readonly Dictionary<string, long> timers;

    static GameTimer()
    {
        timers = new Dictionary<string, long>();
    }

    public static void StartTimer(string id)
    {
        if (!timers.ContainsKey(id))
        {
            timers.Add(id, GetCurrentTime());
        }
        else
        {
            // Starting an existing id restarts it.
            timers[id] = GetCurrentTime();
        }
    }

    public static long GetTime(string id)
    {
        // Unknown ids read as 0; a timer started at 100 and read at 130 gives 30.
        return timers.ContainsKey(id) ? GetCurrentTime() - timers[id] : 0;
    }

    public static void ClearTimer(string id)
    {
        if (timers.ContainsKey(id))
        {
            timers.Remove(id);
        }
    }

    public static bool HasTimerStarted(string id)
    {
        return timers.ContainsKey(id);
    }

    private static long GetCurrentTime()
    {
		return Facebook.Unity.Utilities.TotalSeconds(DateTime.UtcNow);
    }
}
