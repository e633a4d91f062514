using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Solmevel.Threading
{
    /// <summary>
    /// One thread of a chosen apartment whose window messages are pumped and on which the device
    /// SDK calls run one at a time. It wraps a TaskDispatcher.
    /// </summary>
    public class Dispatcher
    {
        private readonly TaskDispatcher prvTaskDispatcher;

        private readonly EventHandler prvOnStop;

        private Dispatcher(EventHandler onStart, EventHandler onStop, ApartmentState apartmentState, ThreadPriority priority)
        {
            prvOnStop = onStop;
            prvTaskDispatcher = TaskDispatcher.Create(apartmentState, priority);
            if (onStart != null)
            {
                BeginInvoke(n => onStart(this, EventArgs.Empty), null);
            }
        }

        public static Dispatcher Create(ApartmentState apartmentState, ThreadPriority priority)
        {
            return new Dispatcher(null, null, apartmentState, priority);
        }

        /// <summary>
        /// onStart runs first on the new thread; onStop runs on it when the dispatcher stops.
        /// </summary>
        public static Dispatcher Create(EventHandler onStart, EventHandler onStop, ApartmentState apartmentState, ThreadPriority priority)
        {
            return new Dispatcher(onStart, onStop, apartmentState, priority);
        }

        /// <summary>
        /// Runs the action on the dispatcher thread and returns when it has finished; on the
        /// dispatcher thread itself it runs at once. Returns 0 when the action ran and
        /// uint.MaxValue when the dispatcher is stopping. An exception of the action is thrown
        /// again to the caller.
        /// </summary>
        public uint Invoke(Action action)
        {
            return Invoke(n => action(), null);
        }

        public uint Invoke(Action<object> action, object state)
        {
            if (prvTaskDispatcher.IsStopPending)
            {
                return uint.MaxValue;
            }
            if (!prvTaskDispatcher.InvokeRequired)
            {
                action(state);
                return 0;
            }
            ExceptionDispatchInfo error = null;
            // The exception is caught on the dispatcher thread, since one that escapes an action
            // ends that thread.
            prvTaskDispatcher.InvokeAsync<object>(n =>
            {
                try
                {
                    action(n);
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
            }, state).Wait();
            error?.Throw();
            return 0;
        }

        /// <summary>
        /// Queues the action and returns at once. An exception of the action is dropped so that it
        /// does not end the dispatcher thread.
        /// </summary>
        public void BeginInvoke(Action<object> action, object state)
        {
            prvTaskDispatcher.InvokeAsync<object>(n =>
            {
                try
                {
                    action(n);
                }
                catch (Exception)
                {
                }
            }, state);
        }

        /// <summary>
        /// Lets queued work and window messages run; called inside an invoked action.
        /// </summary>
        public void DoEvents()
        {
            prvTaskDispatcher.DoEvents();
        }

        /// <summary>
        /// Ends the thread, running onStop on it first (waiting for it, since WM_QUIT could
        /// otherwise overtake it in the queue). With wait the call returns when the thread
        /// has ended.
        /// </summary>
        public void Stop(bool wait)
        {
            if (prvOnStop != null)
            {
                Invoke(() => prvOnStop(this, EventArgs.Empty));
            }
            var task = prvTaskDispatcher.Stop();
            if (wait)
            {
                task.Wait();
            }
        }
    }
}
