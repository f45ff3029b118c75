// Stand-in for Flurry analytics (absent): events are recorded, nothing is sent.
using System.Collections.Generic;

public static class Flurry
{
    public enum EventKind
    {
        Logged,
        TimedBegun,
        TimedEnded
    }

    public sealed class Event
    {
        public EventKind kind;
        public string name;
        public Dictionary<string, string> parameters;
    }

    /// <summary>Every event the game has logged, in order.</summary>
    public static readonly List<Event> Events = new List<Event>();

    /// <summary>Parameters are given as key, value, key, value...</summary>
    public static void LogEvent(string eventName, params string[] parameters)
    {
        Record(EventKind.Logged, eventName, parameters);
    }

    public static void BeginTimedEvent(string eventName, params string[] parameters)
    {
        Record(EventKind.TimedBegun, eventName, parameters);
    }

    public static void EndTimedEvent(string eventName, params string[] parameters)
    {
        Record(EventKind.TimedEnded, eventName, parameters);
    }

    static void Record(EventKind kind, string eventName, string[] parameters)
    {
        var pairs = new Dictionary<string, string>();
        for (int i = 0; i + 1 < parameters.Length; i += 2)
            pairs[parameters[i]] = parameters[i + 1];
        Events.Add(new Event { kind = kind, name = eventName, parameters = pairs });
    }
}
