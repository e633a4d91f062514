using System;
using System.Runtime.InteropServices;

namespace Solmevel.Threading
{
    /// <summary>
    /// A Win32 thread timer with no window, set on the dispatcher thread. WM_TIMER arrives on that
    /// thread with the timer id in wParam, and the dispatcher runs the callback there.
    /// </summary>
    public class TaskDispatcherTimer
    {
        private readonly TaskDispatcher prvDispatcher;

        private readonly Action prvCallback;

        [DllImport("User32.dll")]
        private static extern UIntPtr SetTimer(IntPtr hWnd, UIntPtr nIDEvent, uint uElapse, IntPtr lpTimerFunc);

        [DllImport("User32.dll")]
        private static extern bool KillTimer(IntPtr hWnd, UIntPtr uIDEvent);

        public TaskDispatcherTimer(TaskDispatcher dispatcher, Action callback)
        {
            prvDispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
            prvCallback = callback ?? throw new ArgumentNullException("callback");
        }

        /// <summary>
        /// Id of the thread timer; zero while the timer is stopped.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Sets the timer on the dispatcher thread, so its messages arrive in that thread's queue.
        /// </summary>
        public void Start(uint interval)
        {
            prvDispatcher.InvokeAsync(() =>
            {
                if (ID == 0)
                {
                    ID = (int)(uint)SetTimer(IntPtr.Zero, UIntPtr.Zero, interval, IntPtr.Zero);
                    prvDispatcher.AddTimer(this);
                }
            });
        }

        public void Stop()
        {
            prvDispatcher.InvokeAsync(() =>
            {
                if (ID != 0)
                {
                    prvDispatcher.RemoveTimer(this);
                    KillTimer(IntPtr.Zero, (UIntPtr)(uint)ID);
                    ID = 0;
                }
            });
        }

        internal void Run()
        {
            prvCallback();
        }
    }
}
