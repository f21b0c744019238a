// Replacement for Xamarin.Forms (not served here): Device (one UI thread that runs main-thread calls and timers),
// MessagingCenter, DependencyService and the registration attributes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Lazy<Thread> uiThread = new Lazy<Thread>(StartUiThread);
        static readonly ConcurrentDictionary<Timer, bool> timers = new ConcurrentDictionary<Timer, bool>();

        /// <summary>
        /// Stays null until code in this assembly sets it, whereas Xamarin.Forms fills it from the
        /// running platform.
        /// </summary>
        public static string RuntimePlatform { get; internal set; }

        public static bool IsInvokeRequired => Thread.CurrentThread != uiThread.Value;

        static Thread StartUiThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // An exception thrown by a queued action is only written to standard
                        // error, and the loop goes on to the next action; in Xamarin.Forms an
                        // unhandled exception on the main thread is not swallowed this way.
                        Console.Error.WriteLine("[ui] unhandled: " + e);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "UI";
            thread.Start();
            return thread;
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            _ = uiThread.Value;
            queue.Add(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() =>
        {
            action();
            return true;
        });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else if (timers.TryRemove(timer, out bool _))
                    timer.Dispose();
            }), null, Timeout.Infinite, Timeout.Infinite);
            timers[timer] = true;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsInvokeRequired)
                    InvokeOnMainThreadAsync(() => d(state)).Wait();
                else
                    d(state);
            }
        }
    }

    public static class MessagingCenter
    {
        static readonly List<(object subscriber, string message, Type sender, Action<object> callback)> subscriptions = new List<(object, string, Type, Action<object>)>();

        /// <summary>
        /// The source argument is ignored in this stub, so a subscriber gets the message from every
        /// sender of a matching type. In Xamarin.Forms, passing a source limits delivery to that
        /// one sender.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            lock (subscriptions)
                subscriptions.Add((subscriber, message, typeof(TSender), s => callback((TSender)s)));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            (object, string, Type, Action<object> callback)[] targets;
            lock (subscriptions)
                targets = subscriptions.Where(s => s.message == message && s.sender.IsAssignableFrom(typeof(TSender))).ToArray();
            foreach (var target in targets)
                target.callback(sender);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        /// <summary>
        /// This stub scans every loaded assembly's Dependency attributes on each call and has no
        /// Register method. It returns null when no implementor fits T.
        /// </summary>
        public static T Get<T>() where T : class
        {
            var implementor = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                .Select(d => d.Implementor)
                .FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (implementor == null)
                return null;
            lock (instances)
            {
                if (!instances.TryGetValue(implementor, out var instance))
                    instances[implementor] = instance = Activator.CreateInstance(implementor);
                return (T)instance;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            HandlerType = handler;
            TargetType = target;
        }

        public Type HandlerType { get; }
        public Type TargetType { get; }
    }
}
