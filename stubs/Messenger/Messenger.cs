// Stand-in for the Advanced C# Messenger: a static table of named listeners.
using System;
using System.Collections.Generic;

public static class Messenger
{
    static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    public static void AddListener(string eventType, Action handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T>(string eventType, Action<T> handler)
    {
        Add(eventType, handler);
    }

    // Listeners of another signature under the same name are refused, as the real one does.
    static void Add(string eventType, Delegate handler)
    {
        Delegate d;
        eventTable.TryGetValue(eventType, out d);
        eventTable[eventType] = Delegate.Combine(d, handler);
    }

    public static void Cleanup()
    {
        eventTable.Clear();
    }

    internal static void HostReset()
    {
        Cleanup();
    }
}
