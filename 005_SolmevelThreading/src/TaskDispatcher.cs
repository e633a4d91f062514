/*
 * Runs a dedicated background thread that pumps that thread's Win32 message queue and runs
 * delegates queued from anywhere, so callers can move work onto one fixed thread. InvokeAsync
 * wraps a delegate in an action object, enqueues it, and returns a task that the dispatcher thread
 * completes after running it. The thread installs a SynchronizationContext that feeds Post and
 * Send back into InvokeAsync, so continuations captured there resume on it. Windowless timer
 * messages are routed by ID to registered TaskDispatcherTimer objects. Stop posts the quit message
 * from another thread, and the loop then completes the stop task and returns.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Solmevel.Threading
{
    public class TaskDispatcher
    {
        /// <summary>
        /// This is the Win32 quit message: the main loop ends on it, and DoEvents leaves it in the
        /// queue for that loop.
        /// </summary>
        private const UInt32 WmQuit = 0x0012;
        /// <summary>
        /// This is the Win32 timer message; when its window handle is zero, WParam holds the timer
        /// ID.
        /// </summary>
        private const uint WmTimer = 0x0113;
        private const uint WmUser = 0x0400;

        private const uint WmInvoke = WmUser + 1;

        /// <summary>
        /// Set by the dispatcher thread once it starts; until then it is zero and Stop keeps
        /// retrying its post.
        /// </summary>
        private uint prvSystemThreadID;

        /// <summary>
        /// Its managed ID decides whether a caller is on the dispatcher thread, which in turn
        /// decides whether a queued action gets a task.
        /// </summary>
        private readonly Thread prvThread;

        /// <summary>
        /// Pending delegates in FIFO order; any thread enqueues, but only the dispatcher thread, in
        /// the loop or in DoEvents, dequeues and runs them.
        /// </summary>
        private readonly ConcurrentQueue<AsyncActionBase> prvInvokeActions;

        /// <summary>
        /// Null until the first Stop call from another thread; after that it is the one source
        /// shared by all Stop callers, completed when the quit message is handled.
        /// </summary>
        private TaskCompletionSource<bool> prvStopTaskCompletionSource;

        /// <summary>
        /// Registered timers, keyed by the ID that arrives in a windowless timer message's WParam.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskDispatcherTimer> prvTimers;

        [DllImport("User32.dll")]
        private static extern bool PostThreadMessage(UInt32 idThread, UInt32 message, UIntPtr wParam, UIntPtr lParam);

        [DllImport("Kernel32.dll")]
        private static extern UInt32 GetCurrentThreadId();

        [DllImport("User32.dll")]
        private static extern bool TranslateMessage(ref Msg lpMsg);

        [DllImport("User32.dll")]
        private static extern int DispatchMessage(ref Msg lpmsg);

        [DllImport("User32.dll")]
        private static extern bool PeekMessage(ref Msg lpMsg, IntPtr hWnd, UInt32 wMsgFilterMin, UInt32 wMsgFilterMax, RemoveEnum wRemoveMsg);

        [DllImport("Kernel32.dll")]
        private static extern UInt32 GetLastError();

        [DllImport("User32.dll")]
        private static extern void PostQuitMessage(int nExitCode);

        /// <summary>
        /// Defaults to a single-threaded apartment at normal priority; the thread is started before
        /// this returns, but its system thread ID may still be zero.
        /// </summary>
        public static TaskDispatcher Create(ApartmentState apartmentState = ApartmentState.STA, ThreadPriority priority = ThreadPriority.Normal)
        {
            return new TaskDispatcher(apartmentState, priority);
        }

        private TaskDispatcher(ApartmentState apartmentState, ThreadPriority priority)
        {
            prvTimers = new ConcurrentDictionary<int, TaskDispatcherTimer>();
            prvInvokeActions = new ConcurrentQueue<AsyncActionBase>();
            prvThread = new Thread(new ParameterizedThreadStart(Dispatching));
            prvThread.Priority = priority;
            // A background thread does not keep the process alive once the foreground threads have
            // ended.
            prvThread.IsBackground = true;
            // The apartment state is set before Start, because it cannot be changed once the
            // thread runs.
            prvThread.SetApartmentState(apartmentState);
            prvThread.Start();
        }

        private void Dispatching(object state)
        {
            // Recorded first so that Stop can post here; the next call fixes which
            // SynchronizationContext the awaits on this thread capture.
            prvSystemThreadID = GetCurrentThreadId();

            SynchronizationContext.SetSynchronizationContext(new TaskDispatcherContext(this));

            Msg lmMsg = new Msg();
            while (true)
            {
                // A fresh SpinWait each outer pass restarts the back-off after work was found; the
                // inner loop polls both sources until one has something, spinning and then
                // yielding as SpinOnce escalates.
                SpinWait spin = new SpinWait();
                bool lvInvokeActions = false;
                bool hasMessage = false;
                while (!hasMessage && !lvInvokeActions)
                {
                    lvInvokeActions = !prvInvokeActions.IsEmpty;
                    // This call removes the message it returns; the action queue is checked first,
                    // so one pass may find both an action and a message.
                    hasMessage = PeekMessage(ref lmMsg, IntPtr.Zero, 0, 0, RemoveEnum.Remove |
                        RemoveEnum.Key |
                        RemoveEnum.MouseMove |
                        RemoveEnum.MouseButton |
                        RemoveEnum.PostMessage |
                        RemoveEnum.Timer |
                        RemoveEnum.Paint |
                        RemoveEnum.HotKey |
                        RemoveEnum.RawInput);
                    spin.SpinOnce();
                }
                // Each pass handles at most one message and one action, so a steady stream of one
                // kind still lets the other through.
                if (hasMessage)
                {
                    if (lmMsg.Message == WmQuit)
                    {
                        // Stop stores the completion source before it posts, so the source exists
                        // when the quit from Stop arrives; returning here ends the dispatcher
                        // thread.
                        prvStopTaskCompletionSource.SetResult(true);
                        return;
                    }
                    // A windowless timer carries its ID in WParam: ID 7 arrives as WParam 7 and
                    // selects prvTimers[7]. An ID that is no longer registered is ignored, and the
                    // message is not dispatched.
                    if (lmMsg.Message == WmTimer && lmMsg.HWND == IntPtr.Zero)
                    {
                        TaskDispatcherTimer lpTimer = null;
                        if (prvTimers.TryGetValue((int)(uint)lmMsg.WParam, out lpTimer))
                        {
                            lpTimer.Run();
                        }
                    }
                    // Only messages addressed to a window are translated and dispatched; other
                    // windowless messages are dropped after removal.
                    if (lmMsg.HWND != IntPtr.Zero)
                    {
                        TranslateMessage(ref lmMsg);
                        DispatchMessage(ref lmMsg);
                    }
                }
                if (lvInvokeActions)
                {
                    AsyncActionBase lpParams = null;
                    if (prvInvokeActions.TryDequeue(out lpParams))
                    {
                        // An exception thrown by an action queued from the dispatcher thread
                        // itself escapes the loop and ends the dispatcher thread.
                        lpParams.Run();
                    }
                }
            }
        }

        /// <summary>
        /// Becomes true at the first Stop call from another thread and stays true, even after the
        /// thread has ended.
        /// </summary>
        public bool IsStopPending
        {
            get
            {
                return prvStopTaskCompletionSource != null;
            }
        }

        /// <summary>
        /// Lets code running on the dispatcher thread, such as a long action, handle pending window
        /// messages and queued actions before it returns.
        /// </summary>
        public void DoEvents()
        {
            if (Thread.CurrentThread.ManagedThreadId != prvThread.ManagedThreadId)
            {
                throw new InvalidOperationException("DoEvents must be called on the dispatcher thread.");
            }
            Msg lmMsg = new Msg();
            // The first PeekMessage has no Remove bit, so it only looks; the loop stops at an
            // empty queue or at the quit message, which it leaves for the main loop.
            while (PeekMessage(ref lmMsg, IntPtr.Zero, 0, 0, RemoveEnum.AllEvents) && lmMsg.Message != WmQuit)
            {
                // This call removes the message and dispatches it; unlike in the main loop,
                // windowless timer messages also go to DispatchMessage here rather than to
                // prvTimers.
                PeekMessage(ref lmMsg, IntPtr.Zero, 0, 0,
                    RemoveEnum.Remove |
                    RemoveEnum.Key |
                    RemoveEnum.MouseMove |
                    RemoveEnum.MouseButton |
                    RemoveEnum.PostMessage |
                    RemoveEnum.Timer |
                    RemoveEnum.Paint |
                    RemoveEnum.HotKey |
                    RemoveEnum.RawInput);
                TranslateMessage(ref lmMsg);
                DispatchMessage(ref lmMsg);
            }
            // Drains until empty, including actions enqueued meanwhile by other threads or by the
            // actions themselves, so a steady producer keeps this loop running.
            while (!prvInvokeActions.IsEmpty)
            {
                AsyncActionBase lpParams = null;
                if (prvInvokeActions.TryDequeue(out lpParams))
                {
                    lpParams.Run();
                }
            }
        }

        /// <summary>
        /// Must be called from another thread; the returned task completes once the loop reads the
        /// quit message. Only the first caller posts it, and later callers get the same task.
        /// </summary>
        public Task Stop()
        {
            if (Thread.CurrentThread.ManagedThreadId != prvThread.ManagedThreadId)
            {
                // The CAS guards the post; the source it stores is the one every caller gets.
                if (Interlocked.CompareExchange(ref prvStopTaskCompletionSource, new TaskCompletionSource<bool>(), null) == null)
                {
                    SpinWait spin = new SpinWait();
                    // The thread id and its message queue exist only once the dispatcher thread has run.
                    while (!PostThreadMessage(Volatile.Read(ref prvSystemThreadID), WmQuit, UIntPtr.Zero, UIntPtr.Zero) && prvThread.IsAlive)
                    {
                        spin.SpinOnce();
                    }
                }
            }
            else
            {
                throw new System.InvalidOperationException("Stop must be called from another thread");
            }
            // Read after the CAS, so a caller that lost the exchange returns the winner's task.
            return prvStopTaskCompletionSource.Task;
        }

        /// <summary>
        /// The common base lets plain and value-returning actions share one queue; Run executes the
        /// delegate and completes any task.
        /// </summary>
        private abstract class AsyncActionBase
        {
            public abstract void Run();
        }

        /// <summary>
        /// Holds a parameterless delegate and a completion source, which exists only when the
        /// action was created off the dispatcher thread.
        /// </summary>
        private class AsyncAction : AsyncActionBase
        {
            private readonly Action prvAction;

            private readonly TaskCompletionSource<object> prvTaskCompletionSource;

            /// <summary>
            /// threadID is the dispatcher's managed thread ID, so queuing from the dispatcher
            /// thread yields no source and Task returns null. Generic subclasses use this
            /// constructor and override RunAction, which leaves prvAction null for them.
            /// </summary>
            protected AsyncAction(int threadID)
            {
                if (Thread.CurrentThread.ManagedThreadId != threadID)
                {
                    prvTaskCompletionSource = new TaskCompletionSource<object>();
                }
            }

            public AsyncAction(Action action, int threadID)
                : this(threadID)
            {
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected virtual void RunAction()
            {
                prvAction();
            }

            /// <summary>
            /// If the action throws, the task is faulted with the exception.
            /// </summary>
            public sealed override void Run()
            {
                // With no completion source the filter fails, so the exception propagates to the
                // loop; otherwise a normal return sets a null result.
                try
                {
                    RunAction();
                }
                catch (Exception ex) when (prvTaskCompletionSource != null)
                {
                    prvTaskCompletionSource.SetException(ex);
                    return;
                }
                if (prvTaskCompletionSource != null)
                {
                    prvTaskCompletionSource.SetResult(null);
                }
            }

            public Task Task
            {
                get
                {
                    return prvTaskCompletionSource?.Task;
                }
            }
        }

        /// <summary>
        /// Captures the argument when the action is queued and passes it when the action runs.
        /// </summary>
        private class AsyncAction<T> : AsyncAction
        {
            private readonly T prvParam;

            private readonly Action<T> prvAction;

            public AsyncAction(Action<T> action, T param, int threadID)
                : base(threadID)
            {
                prvParam = param;
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected override void RunAction()
            {
                prvAction(prvParam);
            }
        }

        /// <summary>
        /// Captures two arguments when queued and passes them when run.
        /// </summary>
        private class AsyncAction<T1, T2> : AsyncAction
        {
            private readonly T1 prvParam1;

            private readonly T2 prvParam2;

            private readonly Action<T1, T2> prvAction;

            public AsyncAction(Action<T1, T2> action, T1 param1, T2 param2, int threadID)
                : base(threadID)
            {
                prvParam1 = param1;
                prvParam2 = param2;
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected override void RunAction()
            {
                prvAction(prvParam1, prvParam2);
            }
        }

        /// <summary>
        /// Captures three arguments when queued and passes them when run.
        /// </summary>
        private class AsyncAction<T1, T2, T3> : AsyncAction
        {
            private readonly T1 prvParam1;

            private readonly T2 prvParam2;

            private readonly T3 prvParam3;

            private readonly Action<T1, T2, T3> prvAction;

            public AsyncAction(Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3, int threadID)
                : base(threadID)
            {
                prvParam1 = param1;
                prvParam2 = param2;
                prvParam3 = param3;
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected override void RunAction()
            {
                prvAction(prvParam1, prvParam2, prvParam3);
            }
        }

        /// <summary>
        /// Queues the action and returns at once: from another thread the task completes after the
        /// action runs on the dispatcher, but on the dispatcher thread the result is null.
        /// </summary>
        public Task InvokeAsync(Action action)
        {
            AsyncAction asyncAction = new AsyncAction(action, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        /// <summary>
        /// Same as the parameterless overload; the argument is captured now and used when the
        /// action runs.
        /// </summary>
        public Task InvokeAsync<T>(Action<T> action, T arg)
        {
            AsyncAction<T> asyncAction = new AsyncAction<T>(action, arg, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        public Task InvokeAsync<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            AsyncAction<T1, T2> asyncAction = new AsyncAction<T1, T2>(action, arg1, arg2, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        public Task InvokeAsync<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            AsyncAction<T1, T2, T3> asyncAction = new AsyncAction<T1, T2, T3>(action, arg1, arg2, arg3, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        /// <summary>
        /// The value-returning counterpart of AsyncAction: the delegate's result becomes the task's
        /// result.
        /// </summary>
        private class AsyncReturnAction<R> : AsyncActionBase
        {
            private readonly Func<R> prvAction;

            private readonly TaskCompletionSource<R> prvTaskCompletionSource;

            protected AsyncReturnAction(int threadID)
            {
                if (Thread.CurrentThread.ManagedThreadId != threadID)
                {
                    prvTaskCompletionSource = new TaskCompletionSource<R>();
                }
            }

            public AsyncReturnAction(Func<R> action, int threadID)
                : this(threadID)
            {
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected virtual R RunAction()
            {
                return prvAction();
            }

            public sealed override void Run()
            {
                // Without a source, the result is discarded and any exception propagates to the
                // dispatcher loop.
                if (prvTaskCompletionSource == null)
                {
                    RunAction();
                }
                else
                {
                    try
                    {
                        // SetResult runs only after RunAction returns, so an exception from the
                        // delegate faults the task instead.
                        prvTaskCompletionSource.SetResult(RunAction());
                    }
                    catch (Exception ex)
                    {
                        prvTaskCompletionSource.SetException(ex);
                    }
                }
            }

            public Task<R> Task
            {
                get
                {
                    return prvTaskCompletionSource?.Task;
                }
            }
        }

        private class AsyncReturnAction<R, T> : AsyncReturnAction<R>
        {
            private readonly T prvParam;

            private readonly Func<T, R> prvAction;

            public AsyncReturnAction(Func<T, R> action, T param, int threadID)
                : base(threadID)
            {
                prvParam = param;
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected override R RunAction()
            {
                return prvAction(prvParam);
            }
        }

        private class AsyncReturnAction<R, T1, T2> : AsyncReturnAction<R>
        {
            private readonly T1 prvParam1;

            private readonly T2 prvParam2;

            private readonly Func<T1, T2, R> prvAction;

            public AsyncReturnAction(Func<T1, T2, R> action, T1 param1, T2 param2, int threadID)
                : base(threadID)
            {
                prvParam1 = param1;
                prvParam2 = param2;
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected override R RunAction()
            {
                return prvAction(prvParam1, prvParam2);
            }
        }

        private class AsyncReturnAction<R, T1, T2, T3> : AsyncReturnAction<R>
        {
            private readonly T1 prvParam1;

            private readonly T2 prvParam2;

            private readonly T3 prvParam3;

            private readonly Func<T1, T2, T3, R> prvAction;

            public AsyncReturnAction(Func<T1, T2, T3, R> action, T1 param1, T2 param2, T3 param3, int threadID)
                : base(threadID)
            {
                prvParam1 = param1;
                prvParam2 = param2;
                prvParam3 = param3;
                prvAction = action ?? throw new ArgumentNullException("action");
            }

            protected override R RunAction()
            {
                return prvAction(prvParam1, prvParam2, prvParam3);
            }
        }

        /// <summary>
        /// Returns a task carrying the delegate's result, or null when called on the dispatcher
        /// thread.
        /// </summary>
        public Task<R> InvokeAsync<R>(Func<R> action)
        {
            AsyncReturnAction<R> asyncAction = new AsyncReturnAction<R>(action, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        public Task<R> InvokeAsync<R, T>(Func<T, R> action, T arg)
        {
            AsyncReturnAction<R, T> asyncAction = new AsyncReturnAction<R, T>(action, arg, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        public Task<R> InvokeAsync<R, T1, T2>(Func<T1, T2, R> action, T1 arg1, T2 arg2)
        {
            AsyncReturnAction<R, T1, T2> asyncAction = new AsyncReturnAction<R, T1, T2>(action, arg1, arg2, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        public Task<R> InvokeAsync<R, T1, T2, T3>(Func<T1, T2, T3, R> action, T1 arg1, T2 arg2, T3 arg3)
        {
            AsyncReturnAction<R, T1, T2, T3> asyncAction = new AsyncReturnAction<R, T1, T2, T3>(action, arg1, arg2, arg3, prvThread.ManagedThreadId);
            prvInvokeActions.Enqueue(asyncAction);
            return asyncAction.Task;
        }

        /// <summary>
        /// The count is only a snapshot and can change as soon as it is read.
        /// </summary>
        public int QueueCount => prvInvokeActions.Count;

        /// <summary>
        /// The timer is bound to this dispatcher, and once registered through AddTimer its Run is
        /// called by the loop when a windowless timer message carries its ID.
        /// </summary>
        public TaskDispatcherTimer CreateTimer(Action timerCallback)
        {
            return new TaskDispatcherTimer(this, timerCallback);
        }

        /// <summary>
        /// TryAdd keeps the first timer registered for an ID; adding another timer with the same ID
        /// has no effect.
        /// </summary>
        internal void AddTimer(TaskDispatcherTimer timer)
        {
            prvTimers.TryAdd(timer.ID, timer);
        }

        /// <summary>
        /// Removing an ID that is absent does nothing; afterwards, timer messages with that ID are
        /// ignored.
        /// </summary>
        internal void RemoveTimer(TaskDispatcherTimer timer)
        {
            TaskDispatcherTimer lpTimer;
            prvTimers.TryRemove(timer.ID, out lpTimer);
        }

        /// <summary>
        /// True on every thread but the dispatcher thread; Send uses it to run callbacks inline.
        /// </summary>
        public bool InvokeRequired
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId != prvThread.ManagedThreadId;
            }
        }

        public int ManagedThreadID
        {
            get
            {
                return prvThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Zero until the dispatcher thread has started running.
        /// </summary>
        public uint SystemThreadID
        {
            get
            {
                return prvSystemThreadID;
            }
        }

        /// <summary>
        /// The setter changes the priority of the running dispatcher thread.
        /// </summary>
        public ThreadPriority Priority
        {
            get
            {
                return prvThread.Priority;
            }
            set
            {
                prvThread.Priority = value;
            }
        }

        /// <summary>
        /// Installed on the dispatcher thread, so continuations captured there are queued back to
        /// it.
        /// </summary>
        private class TaskDispatcherContext : SynchronizationContext
        {
            private TaskDispatcher prvDispatcher;
            public TaskDispatcherContext(TaskDispatcher dispatcher)
            {
                prvDispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
            }

            public override SynchronizationContext CreateCopy()
            {
                return new TaskDispatcherContext(prvDispatcher);
            }

            /// <summary>
            /// The returned task is dropped. From another thread, an exception in d faults a task
            /// that nobody observes; when posted on the dispatcher thread, the exception escapes
            /// the loop.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                prvDispatcher.InvokeAsync<object>(n => d(n), state);
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                // On the dispatcher thread the callback runs inline.
                if (!prvDispatcher.InvokeRequired)
                {
                    d(state);
                    return;
                }
                // Blocks until the callback has run; an exception from d comes back out of Wait
                // wrapped in an AggregateException.
                prvDispatcher.InvokeAsync<object>(n => d(n), state).Wait();
            }
        }

        /// <summary>
        /// These are PeekMessage remove and queue-status flags. Composite values are unions of
        /// single bits: Mouse 0x00060000 is MouseMove 0x00020000 plus MouseButton 0x00040000.
        /// </summary>
        [Flags]
        private enum RemoveEnum : uint
        {
            NoRemove = 0x0000,
            Remove = 0x0001,
            NoYield = 0x0002,
            Key = 0x00010000,
            MouseMove = 0x00020000,
            MouseButton = 0x00040000,
            PostMessage = 0x00080000,
            Timer = 0x00100000,
            Paint = 0x00200000,
            SendMessage = 0x00400000,
            HotKey = 0x00800000,
            AllPostmessage = 0x01000000,
            RawInput = 0x04000000,
            Mouse = 0x00060000,
            Input = 0x04070000,
            AllEvents = 0x04BF0000,
            AllInput = 0x04FF0000
        }

        private delegate void TimerProc(IntPtr hwnd, UInt32 uMsg, UInt32 idEvent, UInt32 dwTime);

        /// <summary>
        /// Laid out field for field like the Win32 MSG structure, so PeekMessage can fill it by
        /// reference.
        /// </summary>
        private struct Msg
        {
            public IntPtr HWND;
            public UInt32 Message;
            public UIntPtr WParam;
            public UIntPtr LParam;
            public UInt32 Time;
            public Point Point;
        }

        private struct Point
        {
            private Int32 X;
            private Int32 Y;
        }
    }
}
