/*
 * Provides an in-process publish/subscribe bus keyed by signal type. SignalBus maps each type to a
 * typed handler list that is created on first use, and routes every Fire, Subscribe and
 * Unsubscribe through one shared ExecutionQueue. That queue runs an action at once unless another
 * is running; in that case it defers the action until the outer one finishes. As a result, a
 * handler that fires or subscribes during dispatch does not run reentrantly and never alters the
 * list being iterated.
 */
using System;
using System.Collections.Generic;

namespace Services
{
    /// <summary>
    /// Non-generic base, so buses for different signal types can share one dictionary value type.
    /// </summary>
    internal class ActionSignalBus
    {
    }

    internal class ActionSignalBus<T> : ActionSignalBus
    {
        private readonly List<Action<T>> _actions = new List<Action<T>>();

        /// <summary>
        /// Handlers run in subscription order, and a handler that throws stops the rest. SignalBus
        /// keeps list changes out of this loop by queueing them.
        /// </summary>
        public void Fire(T signal)
        {
            foreach (var action in _actions)
            {
                action.Invoke(signal);
            }
        }


        public void Subscribe(Action<T> action)
        {
            // Duplicates are allowed: the same delegate added twice runs twice per Fire.
            _actions.Add(action);
        }

        public void Unsubscribe(Action<T> action)
        {
            // List.Remove drops only the first equal delegate, and removing an absent one does
            // nothing.
            _actions.Remove(action);
        }
    }

    /// <summary>
    /// Serializes nested calls. An action requested while another is running is queued and runs
    /// after it, in first-in first-out order, on the same call stack.
    /// </summary>
    public class ExecutionQueue
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private bool _executing = false;

        public void Execute(Action action)
        {
            // Reentrant call: the action is deferred, so the caller returns before its action has
            // run.
            if (_executing)
            {
                _queue.Enqueue(action);
                return;
            }

            _executing = true;
            try
            {
                action();

                // Drains actions queued by action() or by queued actions themselves until none
                // remain. For example, if handler A fires B, B is queued and runs after A returns.
                while (_queue.Count > 0)
                {
                    var actionInner = _queue.Dequeue();
                    actionInner();
                }
            }
            finally
            {
                // If an action throws, the flag still resets, but actions left in the queue stay
                // there and run after the action of the next top-level Execute.
                _executing = false;
            }
        }
    }

    public class SignalBus
    {
        /// <summary>
        /// One bus per SignalKey; the value is stored as the base type and cast back in GetBus.
        /// </summary>
        private readonly Dictionary<SignalKey, ActionSignalBus> _buses = new Dictionary<SignalKey, ActionSignalBus>();
        private readonly ExecutionQueue _executionQueue = new ExecutionQueue();

        private ActionSignalBus<TSignal> GetBus<TSignal>(SignalKey key)
        {
            if (!_buses.TryGetValue(key, out var bus))
            {

                // Created lazily, so a Fire or Unsubscribe for a type never subscribed also
                // creates an empty bus.
                _buses[key] = bus = new ActionSignalBus<TSignal>();
            }

            // The cast holds because every key reaching here comes from SignalKey<TSignal> for the
            // same TSignal.
            return (ActionSignalBus<TSignal>)bus;
        }

        private void Fire<TSignal>(SignalKey key, TSignal signal)
        {
            _executionQueue.Execute(() =>
           {
               // The lookup happens when the queued action actually runs, so a deferred fire uses
               // the handler list as it stands at that moment.
               GetBus<TSignal>(key).Fire(signal);
           });
        }

        private void Subscribe<TSignal>(SignalKey key, Action<TSignal> action)
        {
            _executionQueue.Execute(() =>
            {
                // During a dispatch, a new subscription takes effect after the current signal and
                // before any fire queued after it.
                GetBus<TSignal>(key).Subscribe(action);
            });
        }

        private void Unsubscribe<TSignal>(SignalKey key, Action<TSignal> action)
        {
            _executionQueue.Execute(() =>
            {
                GetBus<TSignal>(key).Unsubscribe(action);
            });
        }

        public void Fire<TSignal>(TSignal signal)
        {
            Fire(SignalKey<TSignal>.Instance, signal);
        }

        public void Fire<TSignal>() where TSignal: new()
        {
            // Passes one TSignal instance created once per type, so every parameterless fire of a
            // type delivers the same object.
            Fire(SignalKey<TSignal>.Instance, SingleInstance<TSignal>.Instance);
        }

        public void Subscribe<TSignal>(Action<TSignal> action)
        {
            Subscribe(SignalKey<TSignal>.Instance, action);
        }

        public void Unsubscribe<TSignal>(Action<TSignal> action)
        {
            Unsubscribe(SignalKey<TSignal>.Instance, action);
        }

        /// <summary>
        /// Tuple supplies value equality and hashing over its three items; only the type is ever
        /// set, and the other two are null.
        /// </summary>
        private sealed class SignalKey : Tuple<Type, object, string>
        {

            public SignalKey(Type type) : base(type, null, null)
            {
            }
        }


        private static class SignalKey<T>
        {

            /// <summary>
            /// Cached per T, so each signal type reuses one key instance.
            /// </summary>
            public static readonly SignalKey Instance = new SignalKey(typeof(T));
        }

        private static class SingleInstance<T> where T : new()
        {
            /// <summary>
            /// Initialized once per T by the static field initializer and never replaced.
            /// </summary>
            public static readonly T Instance = new T();
        }
    }
}
