// Stand-in for Unity's engine (UnityEngine): coroutines and yield instructions, run by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal const int Frame = 0, Seconds = 1, Fixed = 2, EndOfFrame = 3, Async = 4, Wait = 5;
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Coroutine child;
        internal List<Coroutine> waiters;
        internal AsyncOperation op;
        internal bool done;
        internal int kind = Wait, frame;
        internal double until;

        Coroutine() { }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            Core.coroutines.Add(c);
            owner.running++;
            c.Advance();
            return c;
        }

        // Runs the routine to its next yield and records what it waits for.
        internal void Advance()
        {
            while (!done)
            {
                bool more = false;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    Finish();
                    return;
                }
                object y = routine.Current;
                frame = Time.frameCount;
                kind = Frame;
                switch (y)
                {
                    case WaitForSeconds w:
                        kind = Seconds;
                        until = Time.timeD + w.seconds;
                        return;
                    case WaitForFixedUpdate _:
                        kind = Fixed;
                        return;
                    case WaitForEndOfFrame _:
                        kind = EndOfFrame;
                        return;
                    case AsyncOperation a:
                        kind = Async;
                        op = a;
                        return;
                    case Coroutine other:
                        if (other.done)
                        {
                            continue;
                        }
                        WaitFor(other);
                        return;
                    case IEnumerator e:
                        child = Start(owner, e);
                        if (child.done)
                        {
                            child = null;
                            continue;
                        }
                        WaitFor(child);
                        return;
                    default:
                        return;
                }
            }
        }

        void WaitFor(Coroutine other)
        {
            kind = Wait;
            (other.waiters ?? (other.waiters = new List<Coroutine>())).Add(this);
        }

        void Remove()
        {
            done = true;
            if (Core.coroutines.Remove(this))
            {
                owner.running--;
            }
        }

        void Finish()
        {
            Remove();
            var w = waiters;
            waiters = null;
            if (w != null)
            {
                foreach (var c in w)
                {
                    if (!c.done)
                    {
                        c.child = null;
                        c.Advance();
                    }
                }
            }
        }

        internal void Stop()
        {
            if (!done)
            {
                Remove();
                child?.Stop();
            }
        }
    }
}
