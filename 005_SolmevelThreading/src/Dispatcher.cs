using System;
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
        /// dispatcher thread itself it runs at once. Returns 0 when the action ran, uint.MaxValue
        /// when the dispatcher is stopping, and the exception's HRESULT when the action threw.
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
            uint result = 0;
            Action<object> lpAction = n =>
            {
                try
                {
                    action(n);
                }
                catch (Exception ex)
                {
                    result = unchecked((uint)ex.HResult);
                }
            };
            if (prvTaskDispatcher.InvokeRequired)
            {
                prvTaskDispatcher.InvokeAsync(lpAction, state).Wait();
            }
            else
            {
                lpAction(state);
            }
            return result;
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
