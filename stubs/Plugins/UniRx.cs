// Stand-in for UniRx (namespaces UniRx, UniRx.Triggers): the message broker, timers and main-thread
// observation on the engine stand-in's frame loop, and the UI observables the app calls. The Rx work is
// handed on to System.Reactive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using RxObservable = System.Reactive.Linq.Observable;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public interface IMessageBroker
    {
        void Publish<T>(T message);
        IObservable<T> Receive<T>();
    }

    public class MessageBroker : IMessageBroker
    {
        public static readonly IMessageBroker Default = new MessageBroker();
        /// <summary>
        /// The type map is read and written without a lock, whereas UniRx's broker locks it, so
        /// calls from several threads at once are not guarded here. EngineLoop.Reset also empties
        /// it.
        /// </summary>
        private readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        public MessageBroker() => EngineLoop.Resetting += subjects.Clear;

        public void Publish<T>(T message)
        {
            if (subjects.TryGetValue(typeof(T), out var subject)) ((ISubject<T>)subject).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            if (!subjects.TryGetValue(typeof(T), out var subject)) subjects[typeof(T)] = subject = new Subject<T>();
            return ((IObservable<T>)subject).AsObservable();
        }
    }

    /// <summary>Runs scheduled work on the engine stand-in's frame loop, with game time.</summary>
    public sealed class MainThreadScheduler : LocalScheduler
    {
        public static readonly MainThreadScheduler Instance = new MainThreadScheduler();

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var inner = new SingleAssignmentDisposable();
            var timer = EngineLoop.Schedule((float)Math.Max(0, dueTime.TotalSeconds), () =>
            {
                if (!inner.IsDisposed) inner.Disposable = action(this, state);
            });
            return new CompositeDisposable(timer, inner);
        }
    }

    public static class Observable
    {
        public static IObservable<long> Timer(TimeSpan dueTime) => RxObservable.Timer(dueTime, MainThreadScheduler.Instance);
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => RxObservable.Timer(dueTime, period, MainThreadScheduler.Instance);
        public static IObservable<Unit> Start(Action action) => RxObservable.Start(action, TaskPoolScheduler.Default).Select(_ => Unit.Default);
        public static IObservable<T> Start<T>(Func<T> function) => RxObservable.Start(function, TaskPoolScheduler.Default);
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source.ObserveOn(MainThreadScheduler.Instance);

        /// <summary>Emits the selected value once, then each time it changes, checked every frame.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class
        {
            return RxObservable.Create<TProperty>(observer =>
            {
                var first = true;
                var last = default(TProperty);
                return EngineLoop.EveryFrame(() =>
                {
                    // A destroyed Unity object only stops the values here. UniRx's version
                    // completes the sequence once the object is gone.
                    if (source is UnityEngine.Object o && o == null) return;
                    var current = propertySelector(source);
                    if (!first && EqualityComparer<TProperty>.Default.Equals(current, last)) return;
                    first = false;
                    last = current;
                    observer.OnNext(current);
                });
            });
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(_ => { });
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => System.ObservableExtensions.Subscribe(source, onNext, onError);
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) =>
            RxObservable.Create<Unit>(observer =>
            {
                UnityEngine.Events.UnityAction handler = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(handler);
                return Disposable.Create(() => button.onClick.RemoveListener(handler));
            });
    }

    public class WWWErrorException : Exception
    {
        public WWWErrorException(string message, long statusCode) : base(message) { StatusCode = statusCode; }
        public long StatusCode { get; }
    }

    public static class ObservableWWW
    {
        /// <summary>
        /// The progress argument is never reported to here, unlike UniRx, which passes download
        /// progress to it.
        /// </summary>
        public static IObservable<string> Get(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null) =>
            RxObservable.Create<string>(observer =>
            {
                var request = UnityWebRequest.Get(url);
                if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
                var operation = request.SendWebRequest();
                IDisposable poll = null;
                poll = EngineLoop.EveryFrame(() =>
                {
                    if (!operation.isDone) return;
                    poll.Dispose();
                    if (request.isNetworkError || request.isHttpError)
                        observer.OnError(new WWWErrorException(request.error + " " + request.downloadHandler.text, request.responseCode));
                    else
                    {
                        observer.OnNext(request.downloadHandler.text);
                        observer.OnCompleted();
                    }
                });
                return poll;
            });
    }
}

namespace UniRx.Triggers
{
    /// <summary>The app imports this namespace; the trigger it calls is reached from UniRx as well.</summary>
    public static class TriggerNamespace { }
}

namespace UniRx
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>Emits when the component's transform gains, loses or reorders children (checked every frame).</summary>
        public static IObservable<Unit> OnTransformChildrenChangedAsObservable(this Component component) =>
            RxObservable.Create<Unit>(observer =>
            {
                // The child list is compared once a frame instead of being triggered by Unity's
                // OnTransformChildrenChanged message, so a change undone within one frame goes
                // unseen. A destroyed component stops the values without the completion UniRx
                // sends on destroy.
                var last = component.transform.Cast<Transform>().ToArray();
                return EngineLoop.EveryFrame(() =>
                {
                    if (component == null) return;
                    var now = component.transform.Cast<Transform>().ToArray();
                    if (now.SequenceEqual(last)) return;
                    last = now;
                    observer.OnNext(Unit.Default);
                });
            });
    }
}

namespace UniRx
{
    public static class DisposableExtensions
    {
        /// <summary>Disposes the subscription when the component's game object is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            // An already destroyed game object is not checked for. UniRx disposes the subscription
            // at once in that case, while here a trigger on that object holds it.
            var holder = gameObjectComponent.gameObject;
            var trigger = holder.GetComponents<Triggers.ObservableDestroyTrigger>().FirstOrDefault() ?? holder.AddComponent<Triggers.ObservableDestroyTrigger>();
            trigger.Disposables.Add(disposable);
            return disposable;
        }
    }
}

namespace UniRx.Triggers
{
    /// <summary>Holds the subscriptions added to its game object and disposes them on its OnDestroy.</summary>
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        internal readonly CompositeDisposable Disposables = new CompositeDisposable();

        private void OnDestroy() => Disposables.Dispose();
    }
}
