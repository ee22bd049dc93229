// Stand-in for Xamarin.Forms (the package is not served here): the main thread the platform runs, Device, DependencyService and MessagingCenter.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public static class MainThread
    {
        internal static readonly object Gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly Context context = new Context();
        static Thread thread;
        static bool running;
        static int operations; // async void methods started on the main thread and not yet ended

        public static event Action<Exception> UnhandledException;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Start()
        {
            lock (Gate)
            {
                if (thread != null) return;
                thread = new Thread(Loop) { IsBackground = true, Name = "Xamarin.Forms main thread" };
                thread.Start();
            }
        }

        public static void Post(Action action)
        {
            Start();
            lock (Gate) { queue.Enqueue(action); Monitor.PulseAll(Gate); }
        }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { result = func(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } });
            done.Wait();
            error?.Throw();
            return result;
        }

        public static bool WaitIdle(TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            lock (Gate)
                while (!(queue.Count == 0 && !running && operations == 0) && Alert.Pending == null)
                {
                    var left = timeout - clock.Elapsed;
                    if (timeout == Timeout.InfiniteTimeSpan) Monitor.Wait(Gate);
                    else if (left <= TimeSpan.Zero) return false;
                    else Monitor.Wait(Gate, left);
                }
            return true;
        }

        static void Loop()
        {
            while (true)
            {
                Action action;
                lock (Gate)
                {
                    while (queue.Count == 0) Monitor.Wait(Gate);
                    action = queue.Dequeue();
                    running = true;
                }
                SynchronizationContext.SetSynchronizationContext(context);
                try { action(); }
                catch (Exception e)
                {
                    try { if (UnhandledException is { } handler) handler(e); else Console.Error.WriteLine(e); }
                    catch (Exception inner) { Console.Error.WriteLine(inner); }
                }
                lock (Gate) { running = false; Monitor.PulseAll(Gate); }
            }
        }

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override void OperationStarted() { lock (Gate) operations++; }
            public override void OperationCompleted() { lock (Gate) { operations--; Monitor.PulseAll(Gate); } }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        /// <summary>
        /// In this stub the platform can be set and stays null until something sets it, so OS gives
        /// Other. In Xamarin.Forms it is read-only and reported by the platform.
        /// </summary>
        public static string RuntimePlatform { get; set; }
        public static TargetPlatform OS => RuntimePlatform == iOS ? TargetPlatform.iOS : RuntimePlatform == Android ? TargetPlatform.Android : TargetPlatform.Other;

        public static void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else { lock (timers) timers.Remove(timer); timer.Dispose(); }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<TInterface, TImpl>() where TInterface : class where TImpl : class, TInterface, new()
        {
            lock (factories) { factories[typeof(TInterface)] = () => new TImpl(); instances.Remove(typeof(TInterface)); }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (factories) instances[typeof(T)] = instance;
        }

        /// <summary>
        /// Only types given to Register or RegisterSingleton are found here; any other type gives
        /// null. Xamarin.Forms also finds implementations marked with the Dependency assembly
        /// attribute.
        /// </summary>
        public static T Get<T>() where T : class
        {
            lock (factories)
            {
                if (instances.TryGetValue(typeof(T), out var instance)) return (T)instance;
                return factories.TryGetValue(typeof(T), out var create) ? (T)(instances[typeof(T)] = create()) : null;
            }
        }
    }

    public static class MessagingCenter
    {
        // As in XF, the subscriber is held weakly, and so is the callback when it is the subscriber's own method.
        sealed class Subscription
        {
            public WeakReference Subscriber, WeakTarget;
            public object Target, Source;
            public MethodInfo Method;
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver((message, typeof(TSender), null), sender, sender);
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver((message, typeof(TSender), typeof(TArgs)), sender, sender, args);

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
            Add((message, typeof(TSender), null), subscriber, callback, source);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add((message, typeof(TSender), typeof(TArgs)), subscriber, callback, source);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove((message, typeof(TSender), null), subscriber);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove((message, typeof(TSender), typeof(TArgs)), subscriber);

        public static void ClearSubscribers() { lock (subscriptions) subscriptions.Clear(); }

        static void Add((string, Type, Type) key, object subscriber, Delegate callback, object source)
        {
            // A null subscriber is stored without any check. Xamarin.Forms' Subscribe throws
            // ArgumentNullException for a null subscriber or callback.
            var own = callback.Target == subscriber;
            var s = new Subscription { Subscriber = new WeakReference(subscriber), WeakTarget = own ? new WeakReference(subscriber) : null, Target = own ? null : callback.Target, Method = callback.Method, Source = source };
            lock (subscriptions) { if (!subscriptions.TryGetValue(key, out var list)) subscriptions[key] = list = new List<Subscription>(); list.Add(s); }
        }

        static void Remove((string, Type, Type) key, object subscriber)
        {
            lock (subscriptions) if (subscriptions.TryGetValue(key, out var list)) list.RemoveAll(s => s.Subscriber.Target == subscriber || s.Subscriber.Target == null);
        }

        static void Deliver((string, Type, Type) key, object sender, params object[] args)
        {
            List<Subscription> list;
            lock (subscriptions) list = subscriptions.TryGetValue(key, out var l) ? l.ToList() : new List<Subscription>();
            foreach (var s in list)
            {
                var target = s.WeakTarget != null ? s.WeakTarget.Target : s.Target;
                if (s.Subscriber.Target == null || s.WeakTarget != null && target == null || s.Source != null && s.Source != sender) continue;
                s.Method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }
}
