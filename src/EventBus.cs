using System;
using System.Collections.Generic;

/// <summary>
/// Static publish/subscribe for the gameplay event structs in GameplayEvents.cs. Handlers are
/// called in subscription order; a handler may unsubscribe (itself or another) during a publish.
/// </summary>
public static class EventBus
{
    private static class Handlers<T>
    {
        public static readonly List<Action<T>> List = new List<Action<T>>();
    }

    public static void Subscribe<T>(Action<T> handler)
    {
        if (handler != null) Handlers<T>.List.Add(handler);
    }

    public static void Unsubscribe<T>(Action<T> handler)
    {
        Handlers<T>.List.Remove(handler);
    }

    public static void Publish<T>(T evt)
    {
        // A copy is walked, so handlers added or removed during this publish take effect on the
        // next one.
        var snapshot = Handlers<T>.List.ToArray();
        for (int i = 0; i < snapshot.Length; i++)
        {
            if (Handlers<T>.List.Contains(snapshot[i]))
                snapshot[i](evt);
        }
    }
}
