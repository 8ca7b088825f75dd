// Stand-in for the Unity engine: the player loop. The host program calls Step once a frame; it calls
// Start, Update and LateUpdate, runs coroutines, Invoke/InvokeRepeating and destroys, and advances Time.
// An exception in a callback is logged and the loop goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due;
            public float Repeat;
        }

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        /// <summary>True once Application.Quit was called; the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        private static readonly List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();
        private static readonly List<Action> frameCallbacks = new List<Action>();

        /// <summary>Queues an action to run on the loop's thread at the start of the next frame.</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        /// <summary>Runs an action on the loop once the given game time has passed (for plugin stand-ins).</summary>
        public static IDisposable Schedule(float delaySeconds, Action action)
        {
            var entry = new KeyValuePair<float, Action>(Time.time + delaySeconds, action);
            Post(() => timers.Add(entry));
            return new Disposer(() => Post(() => timers.Remove(entry)));
        }

        /// <summary>Calls an action once every frame, after Update, until disposed (for plugin stand-ins).</summary>
        public static IDisposable EveryFrame(Action action)
        {
            frameCallbacks.Add(action);
            return new Disposer(() => frameCallbacks.Remove(action));
        }

        private sealed class Disposer : IDisposable
        {
            private Action dispose;
            public Disposer(Action dispose) { this.dispose = dispose; }
            public void Dispose() { dispose?.Invoke(); dispose = null; }
        }

        /// <summary>Runs one frame, advancing the clock by deltaTime seconds.</summary>
        public static void Step(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            while (posted.TryDequeue(out var action)) Safely(action);

            // The app gains focus once, on the first frame, before the first Start.
            if (Time.frameCount == 0)
                foreach (var b in Scene.Behaviours()) Scene.Call(b, "OnApplicationFocus", true);
            foreach (var b in Scene.Behaviours())
                if (b.enabled && b.awoken && !b.started && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    Scene.Call(b, "Start");
                }

            foreach (var b in Scene.Behaviours())
                if (b.enabled && b.started && !b.destroyed && b.gameObject.activeInHierarchy) Scene.Call(b, "Update");

            RunInvokes();
            foreach (var timer in timers.Where(t => t.Key <= Time.time).ToArray())
            {
                timers.Remove(timer);
                Safely(timer.Value);
            }
            foreach (var callback in frameCallbacks.ToArray()) Safely(callback);
            RunCoroutines(false);
            foreach (var b in Scene.Behaviours())
                if (b.enabled && b.started && !b.destroyed && b.gameObject.activeInHierarchy) Scene.Call(b, "LateUpdate");
            RunCoroutines(true);
            RunDestroys();
            Time.frameCount++;
        }

        /// <summary>Steps frames until the condition holds or the frame budget is used up.</summary>
        public static bool RunUntil(Func<bool> condition, float deltaTime, int maxFrames, int sleepMs = 0)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step(deltaTime);
                if (sleepMs > 0) System.Threading.Thread.Sleep(sleepMs);
            }
            return condition();
        }

        /// <summary>Raised by Reset, so that stand-ins with state of their own start afresh too.</summary>
        public static event Action Resetting;

        /// <summary>Drops the whole scene and every pending callback, for a fresh start in the same process.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (var go in Scene.All()) if (go.transform.parent == null) Scene.DestroyNow(go);
            Scene.Clear();
            coroutines.Clear();
            invocations.Clear();
            destroys.Clear();
            timers.Clear();
            frameCallbacks.Clear();
            while (posted.TryDequeue(out _)) { }
            QuitRequested = false;
            Time.time = Time.realtimeSinceStartup = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
        }

        /// <summary>Sends a lifecycle message (e.g. OnApplicationFocus) to every active behaviour.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Scene.Behaviours()) Scene.Call(b, message, args);
        }

        internal static void Safely(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ScheduleDestroy(Object obj, float delay) =>
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        private static void RunDestroys()
        {
            var due = destroys.Where(d => d.Value <= Time.time).ToArray();
            destroys.RemoveAll(d => d.Value <= Time.time);
            foreach (var d in due) Safely(() => Scene.DestroyNow(d.Key));
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat) =>
            invocations.Add(new Invocation { Target = target, Method = method, Due = Time.time + delay, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invocations.RemoveAll(i => i.Target == target && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            invocations.Any(i => i.Target == target && i.Method == method);

        private static void RunInvokes()
        {
            foreach (var call in invocations.Where(i => i.Due <= Time.time).ToArray())
            {
                if (!invocations.Contains(call)) continue;
                if (call.Repeat > 0) call.Due += call.Repeat; else invocations.Remove(call);
                if (call.Target.destroyed) { invocations.Remove(call); continue; }
                var method = Scene.FindMethod(call.Target.GetType(), call.Method, 0);
                if (method == null) Debug.LogError("Trying to Invoke method: " + call.Target.GetType().Name + "." + call.Method + " couldn't be called.");
                else Safely(() => method.Invoke(call.Target, null));
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.Finished = true;
            coroutines.Remove(coroutine);
        }

        internal static void StopCoroutines(Behaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.Owner == owner).ToArray()) StopCoroutine(c);
        }

        internal static void Forget(Component component)
        {
            if (component is Behaviour b) StopCoroutines(b);
            invocations.RemoveAll(i => i.Target == component);
            destroys.RemoveAll(d => d.Key == component);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.Finished && c.Ready(endOfFrame)) Advance(c);
        }

        private static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.Stack.Count == 0) { StopCoroutine(c); return; }
                bool moved;
                try { moved = c.Stack.Peek().MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(c);
                    return;
                }
                if (c.Finished) return;
                if (!moved) { c.Stack.Pop(); c.Wait = null; continue; }
                var current = c.Stack.Peek().Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { c.Stack.Push(nested); continue; }
                c.Wait = current;
                c.WaitStart = Time.time;
                c.WaitFrame = Time.frameCount;
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal readonly Behaviour Owner;
        internal object Wait;
        internal float WaitStart;
        internal int WaitFrame;
        internal bool Finished;

        internal Coroutine(Behaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }

        internal bool Ready(bool endOfFrame)
        {
            switch (Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds w: return !endOfFrame && Time.time - WaitStart >= w.Seconds;
                case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                case Coroutine other: return !endOfFrame && other.Finished;
                // Any other yielded value, including null or a number, resumes on the next frame
                // after Update, as Unity does for null.
                default: return !endOfFrame && Time.frameCount > WaitFrame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// A plain AsyncOperation counts as finished from the start in this stub, whereas in Unity
        /// the engine sets isDone when the work ends.
        /// </summary>
        public virtual bool isDone { get; internal set; } = true;
    }
}
