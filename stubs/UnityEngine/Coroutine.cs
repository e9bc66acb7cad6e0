// Stand-in for the engine's coroutines and yield instructions: WaitForSeconds on scaled time,
// WaitForSecondsRealtime, WaitUntil, WaitWhile, WaitForEndOfFrame, WaitForFixedUpdate and nested
// IEnumerators. EngineHost steps them in the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        // What the routine waits on: the phase that may resume it, from which frame on, and a test.
        Phase phase;
        int fromFrame;
        float untilTime = float.NegativeInfinity;
        Func<bool> waiting;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Holds(IEnumerator routine) => stack.Contains(routine);

        /// Runs the routine on until its next wait, when the phase and its wait allow.
        internal void Step(Phase now)
        {
            if (finished) return;
            if (now != phase || Time.frameCount < fromFrame || Time.time < untilTime) return;
            if (waiting != null && waiting()) return;
            waiting = null;
            untilTime = float.NegativeInfinity;
            Advance();
        }

        internal void Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    EngineHost.LogException(e);
                    finished = true;
                    return;
                }
                if (finished) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                phase = Phase.Update;
                fromFrame = Time.frameCount + 1;
                switch (y)
                {
                    case null: return;
                    case WaitForSeconds w: untilTime = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: phase = Phase.EndOfFrame; fromFrame = Time.frameCount; return;
                    case WaitForFixedUpdate _: phase = Phase.FixedUpdate; return;
                    // A caller waiting on another coroutine resumes only at the host's next
                    // Update-phase step after that one finishes, or at once if it had already
                    // finished; the engine resumes it as soon as the other ends.
                    case Coroutine c: waiting = () => !c.finished; fromFrame = Time.frameCount; if (c.finished) continue; return;
                    case AsyncOperation op: waiting = () => !op.isDone; return;
                    case CustomYieldInstruction cy: if (!cy.keepWaiting) return; waiting = () => cy.keepWaiting; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return;
                }
            }
            finished = true;
        }
    }
}
