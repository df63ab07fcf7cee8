// Stand-in for the Unity engine's player loop: one call of Frame is one frame. It sends the scripts'
// messages by name, steps coroutines, runs Invoke calls when due and runs the continuations of the
// scripts' async methods on the loop's thread, as the engine does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs the scene's scripts a frame at a time.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(float time, MonoBehaviour target, string method)> invokes = new List<(float, MonoBehaviour, string)>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly LoopContext context = new LoopContext();

        /// <summary>
        /// Seconds since the program started.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;

        /// <summary>
        /// One frame: the input first (a user's action, as the event system takes it), then Awake
        /// for every new script on an active object, Start for each that has not started, Update,
        /// coroutines, due Invoke calls and posted continuations.
        /// </summary>
        public static void Frame(Action input = null)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                if (input != null)
                    Run(input);
                List<MonoBehaviour> behaviours = ActiveBehaviours();
                foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.awoken))
                {
                    behaviour.awoken = true;
                    SendMessage(behaviour, "Awake");
                }
                foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
                {
                    behaviour.started = true;
                    SendMessage(behaviour, "Start");
                }
                foreach (MonoBehaviour behaviour in behaviours)
                    SendMessage(behaviour, "Update");

                foreach (Coroutine coroutine in coroutines.ToList())
                    coroutine.Step();
                coroutines.RemoveAll(c => c.done);

                var due = invokes.Where(i => i.time <= time).ToList();
                invokes.RemoveAll(due.Contains);
                foreach (var call in due)
                    SendMessage(call.target, call.method);

                context.RunPosted();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// The engine quitting: OnApplicationQuit on every script that has woken.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => b.awoken))
                SendMessage(behaviour, "OnApplicationQuit");
        }

        /// <summary>
        /// Drops the scene's objects, coroutines and pending calls, before another scene is built.
        /// </summary>
        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
        }

        /// <summary>
        /// The first component of type T on an active object of the scene.
        /// </summary>
        public static T Find<T>() where T : Component
        {
            return ActiveObjects().Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// The scene's active objects, in the order they were made.
        /// </summary>
        public static IEnumerable<GameObject> ActiveObjects()
        {
            return objects.Where(o => o.activeInHierarchy).ToList();
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            return ActiveObjects().SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
        }

        private static void SendMessage(MonoBehaviour target, string method)
        {
            MethodInfo message = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (message != null)
                Run(() => message.Invoke(target, null));
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Keeps what async methods post until the loop runs it on its own thread.
        /// </summary>
        private class LoopContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue((d, state));
            }

            internal void RunPosted()
            {
                for (int count = posted.Count; count > 0 && posted.TryDequeue(out var item); count--)
                    Run(() => item.callback(item.state));
            }
        }
    }

    /// <summary>
    /// A running coroutine: a stack of iterators, the top one waiting on what it last yielded.
    /// </summary>
    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
        }

        internal void Step()
        {
            if (done || Waiting())
                return;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    waitingFor = top.Current;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            done = true;
        }

        private bool Waiting()
        {
            switch (waitingFor)
            {
                case CustomYieldInstruction instruction:
                    return instruction.keepWaiting;
                case AsyncOperation operation:
                    return !operation.isDone;
                default:
                    return false;
            }
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>
    /// Holds a coroutine while the predicate is true.
    /// </summary>
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation
    {
        public virtual bool isDone => true;
    }
}
