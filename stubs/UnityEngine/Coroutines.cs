// Stand-in for Unity's coroutine machinery: Coroutine, YieldInstruction, WaitForSecondsRealtime,
// and the scheduler EngineLoop advances once a frame (after Update).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Waits the given seconds of unscaled time (the instance may be yielded again and again).</summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        /// <summary>
        /// Unity's version derives from CustomYieldInstruction, with keepWaiting and Reset; this
        /// one only holds the time that Advance adds to the unscaled clock.
        /// </summary>
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int readyFrame;                 // a yield always waits for a later frame
        internal float realtimeUntil = float.NegativeInfinity;
        internal AsyncOperation waitOp;
        internal Coroutine waitRoutine;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            running.Remove(c);
        }

        internal static void StopAll(Component owner)
        {
            for (int i = running.Count - 1; i >= 0; i--)
                if (running[i].owner == (object)owner) { running[i].done = true; running.RemoveAt(i); }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in running) c.done = true;
            running.Clear();
        }

        /// <summary>Resumes every coroutine whose wait is over (those started during this pass wait a frame).</summary>
        internal static void Tick()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                // Only a destroyed owner ends its coroutines in this stub; Unity also stops them
                // when the owner's game object is deactivated.
                if (c.owner.destroyed) { Stop(c); continue; }
                if (Time.frameCount < c.readyFrame) continue;
                if (Time.unscaledTime < c.realtimeUntil) continue;
                if (c.waitOp != null && !c.waitOp.isDone) continue;
                if (c.waitRoutine != null && !c.waitRoutine.done) continue;
                Advance(c);
            }
        }

        static void Advance(Coroutine c)
        {
            c.realtimeUntil = float.NegativeInfinity;
            c.waitOp = null;
            c.waitRoutine = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(c); return; }
                if (c.done) return;                      // stopped from inside
                c.readyFrame = Time.frameCount + 1;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Stop(c); return; }
                    continue;                            // resume the caller of a nested routine
                }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSecondsRealtime w: c.realtimeUntil = Time.unscaledTime + w.waitTime; return;
                    case AsyncOperation op: c.waitOp = op; return;
                    case Coroutine other: c.waitRoutine = other; return;
                    default: return;                     // null or anything else: next frame
                }
            }
        }
    }
}
