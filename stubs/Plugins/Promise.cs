// Stand-in for the RSG promises library (namespace RSG): promises that settle once, run their
// handlers at once when settled, pass a rejection down to the next Catch, and continue resolved
// after a Catch has handled it. Written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public class PromiseStateException : Exception
    {
        public PromiseStateException(string message, Exception inner = null) : base(message, inner) { }
    }

    public interface IRejectable { void Reject(Exception ex); }
    public interface IPendingPromise : IRejectable { void Resolve(); }
    public interface IPendingPromise<T> : IRejectable { void Resolve(T value); }

    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Then(Action onResolved, Action<Exception> onRejected);
        IPromise Then(Func<IPromise> onResolved);
        IPromise<TC> Then<TC>(Func<IPromise<TC>> onResolved);
        IPromise<TC> Then<TC>(Func<IPromise<TC>> onResolved, Func<Exception, IPromise<TC>> onRejected);
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise Then(Action<T> onResolved, Action<Exception> onRejected);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise<TC> Then<TC>(Func<T, IPromise<TC>> onResolved);
        IPromise<TC> Then<TC>(Func<T, TC> transform);
        IPromise<T> Catch(Action<Exception> onRejected);
        IPromise<T> Catch(Func<Exception, T> onRejected);
    }

    internal enum PromiseState { Pending, Resolved, Rejected }

    /// <summary>The settle-once core both promise kinds share.</summary>
    public abstract class PromiseBase<T>
    {
        private PromiseState state;
        private T value;
        private Exception error;
        private readonly List<Action<T>> resolveHandlers = new List<Action<T>>();
        private readonly List<Action<Exception>> rejectHandlers = new List<Action<Exception>>();

        protected void Settle(T result)
        {
            if (state != PromiseState.Pending) throw new PromiseStateException("Attempt to resolve a promise that is already in state: " + state);
            state = PromiseState.Resolved;
            value = result;
            foreach (var h in resolveHandlers) h(result);
            Clear();
        }

        public void Reject(Exception ex)
        {
            if (state != PromiseState.Pending) throw new PromiseStateException("Attempt to reject a promise that is already in state: " + state, ex);
            state = PromiseState.Rejected;
            error = ex;
            // A rejection that nothing has subscribed to just ends here, so an unhandled failure
            // passes silently in this stub. RSG instead reports such a rejection through its
            // static Promise.UnhandledException event.
            foreach (var h in rejectHandlers) h(ex);
            Clear();
        }

        private void Clear() { resolveHandlers.Clear(); rejectHandlers.Clear(); }

        /// <summary>Calls one of the two when settled: at once if it already is.</summary>
        protected void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            if (state == PromiseState.Resolved) onResolved(value);
            else if (state == PromiseState.Rejected) onRejected(error);
            else
            {
                resolveHandlers.Add(onResolved);
                rejectHandlers.Add(onRejected);
            }
        }

        /// <summary>Runs a handler; an exception it throws rejects the result promise.</summary>
        protected static void Guard(IRejectable result, Action action)
        {
            try { action(); }
            catch (Exception ex) { result.Reject(ex); }
        }
    }

    public class Promise : PromiseBase<object>, IPromise, IPendingPromise
    {
        public Promise() { }

        public Promise(Action<Action, Action<Exception>> resolver)
        {
            try { resolver(Resolve, Reject); }
            catch (Exception ex) { Reject(ex); }
        }

        public void Resolve() => Settle(null);

        public IPromise Then(Action onResolved) => Then(onResolved, null);

        public IPromise Then(Action onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            Subscribe(_ => Guard(result, () => { onResolved?.Invoke(); result.Resolve(); }),
                ex =>
                {
                    if (onRejected == null) result.Reject(ex);
                    else Guard(result, () => { onRejected(ex); result.Resolve(); });
                });
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(_ => Guard(result, () => onResolved().Then(result.Resolve).Catch(result.Reject)), result.Reject);
            return result;
        }

        public IPromise<TC> Then<TC>(Func<IPromise<TC>> onResolved) => Then(onResolved, null);

        public IPromise<TC> Then<TC>(Func<IPromise<TC>> onResolved, Func<Exception, IPromise<TC>> onRejected)
        {
            var result = new Promise<TC>();
            Subscribe(_ => Guard(result, () => Forward(onResolved(), result)),
                ex =>
                {
                    if (onRejected == null) result.Reject(ex);
                    else Guard(result, () => Forward(onRejected(ex), result));
                });
            return result;
        }

        /// <summary>
        /// Forwarding works only when the inner promise is this stub's Promise&lt;TC&gt;, because
        /// the cast throws InvalidCastException for any other IPromise&lt;TC&gt;. RSG accepts any
        /// implementation of the interface. Promise&lt;T&gt;.All casts its inputs the same way.
        /// </summary>
        internal static void Forward<TC>(IPromise<TC> source, Promise<TC> target) =>
            ((Promise<TC>)source).Watch(target.Resolve, target.Reject);

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            Subscribe(_ => result.Resolve(), ex => Guard(result, () => { onRejected(ex); result.Resolve(); }));
            return result;
        }

        public static IPromise All(params IPromise[] promises)
        {
            var result = new Promise();
            var remaining = promises.Length;
            if (remaining == 0) result.Resolve();
            foreach (var p in promises)
                p.Then(() => { if (--remaining == 0) result.Resolve(); }).Catch(ex => { if (remaining > 0) { remaining = -1; result.Reject(ex); } });
            return result;
        }
    }

    public class Promise<T> : PromiseBase<T>, IPromise<T>, IPendingPromise<T>
    {
        public Promise() { }

        public Promise(Action<Action<T>, Action<Exception>> resolver)
        {
            try { resolver(Resolve, Reject); }
            catch (Exception ex) { Reject(ex); }
        }

        public void Resolve(T value) => Settle(value);

        internal void Watch(Action<T> onResolved, Action<Exception> onRejected) => Subscribe(onResolved, onRejected);

        public IPromise Then(Action<T> onResolved) => Then(onResolved, null);

        public IPromise Then(Action<T> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            Subscribe(v => Guard(result, () => { onResolved(v); result.Resolve(); }),
                ex =>
                {
                    if (onRejected == null) result.Reject(ex);
                    else Guard(result, () => { onRejected(ex); result.Resolve(); });
                });
            return result;
        }

        public IPromise Then(Func<T, IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(v => Guard(result, () => onResolved(v).Then(result.Resolve).Catch(result.Reject)), result.Reject);
            return result;
        }

        public IPromise<TC> Then<TC>(Func<T, IPromise<TC>> onResolved)
        {
            var result = new Promise<TC>();
            Subscribe(v => Guard(result, () => Promise.Forward(onResolved(v), result)), result.Reject);
            return result;
        }

        public IPromise<TC> Then<TC>(Func<T, TC> transform)
        {
            var result = new Promise<TC>();
            Subscribe(v => Guard(result, () => result.Resolve(transform(v))), result.Reject);
            return result;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var result = new Promise<T>();
            Subscribe(result.Resolve, ex => Guard(result, () => { onRejected(ex); result.Resolve(default(T)); }));
            return result;
        }

        public IPromise<T> Catch(Func<Exception, T> onRejected)
        {
            var result = new Promise<T>();
            Subscribe(result.Resolve, ex => Guard(result, () => result.Resolve(onRejected(ex))));
            return result;
        }

        public static IPromise<IEnumerable<T>> All(params IPromise<T>[] promises)
        {
            var result = new Promise<IEnumerable<T>>();
            var values = new T[promises.Length];
            var remaining = promises.Length;
            if (remaining == 0) result.Resolve(values);
            for (var i = 0; i < promises.Length; i++)
            {
                var index = i;
                ((Promise<T>)promises[i]).Watch(v =>
                {
                    values[index] = v;
                    if (--remaining == 0) result.Resolve(values);
                }, ex =>
                {
                    if (remaining <= 0) return;
                    remaining = -1;
                    result.Reject(ex);
                });
            }
            return result;
        }
    }
}
