/*
 * A worker thread hands queued items one at a time to QueueItemAvailable handlers. It removes each
 * item only when the handler leaves Done true; otherwise it sleeps TimeOut milliseconds and offers
 * the same head again. AddItem and Reset change the queue under its SyncRoot lock and keep two
 * events in step: has-item is signaled while the queue holds items, and empty is signaled while it
 * is empty. Start and Stop create and signal the worker under a separate lock, and the stopped
 * event lets Start and WaitToStop wait until the previous worker has left its loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Solmevel.Threading
{
    public delegate void QueueItemAvailableEventHandler<T>(object sender, QueueItemAvailableEventArgs<T> e);

    public class TransparentLink<T>
    {
        static readonly object QueueItemAvailableObject = new object();
        static readonly object LinkStateChangedObject = new object();

        public event QueueItemAvailableEventHandler<T> QueueItemAvailable;
        public event EventHandler LinkStateChanged;

        readonly object prvLockObject;
        Queue<T> prvQueue;
        Thread prvThread = null;
        ManualResetEvent prvStoppedEvent;
        ManualResetEvent prvQueueHasItemEvent;
        ManualResetEvent prvQueueEmptyEvent;
        ManualResetEvent prvExitEvent;
        WaitHandle[] prvWaitHandles;

        /// <summary>
        /// Volatile because State is read on any thread while the worker and Stop write it.
        /// </summary>
        volatile LinkState prvState;
        /// <summary>
        /// Incremented by every Reset, and read or written only under the queue lock.
        /// </summary>
        int prvResetCount;


        public TransparentLink(int capacity)
        {
            prvLockObject = new object();
            prvState = LinkState.Stopped;
            prvQueue = new Queue<T>(capacity);
            prvStoppedEvent = new ManualResetEvent(true);
            prvQueueHasItemEvent = new ManualResetEvent(false);
            prvQueueEmptyEvent = new ManualResetEvent(true);
            prvExitEvent = new ManualResetEvent(false);
            prvWaitHandles = new WaitHandle[] { prvExitEvent, prvQueueHasItemEvent };

        }


        protected virtual void OnQueueItemAvailable(QueueItemAvailableEventArgs<T> e)
        {
            var lpEvent = QueueItemAvailable;
            if (lpEvent != null)
            {
                lpEvent(this, e);
            }
        }

        protected virtual void SetState(LinkState state)
        {
            prvState = state;
            var lpEvent = LinkStateChanged;
            if (lpEvent != null)
            {
                lpEvent(this, EventArgs.Empty);
            }
        }

        private void Queueing()
        {
            SetState(LinkState.Started);
            bool lvExit = false;
            while (!lvExit)
            {
                // WaitAny reports the lowest signaled index, so exit (index 0) wins over pending
                // items, and items still queued stay for the next Start.
                var lpI = WaitHandle.WaitAny(prvWaitHandles);
                // thread should exit
                if (lpI == 0)
                {
                    lvExit = true;
                    prvStoppedEvent.Reset();
                }
                else
                {
                    int lvCount;
                    int lvResetCount;
                    QueueItemAvailableEventArgs<T> lpArgs = new QueueItemAvailableEventArgs<T>();
                    // The head is peeked under the lock, but the handler runs after the lock is
                    // released, so AddItem and Reset can run while the handler works.
                    lock (((System.Collections.ICollection)prvQueue).SyncRoot)
                    {
                        lvCount = prvQueue.Count;
                        lvResetCount = prvResetCount;
                        if (lvCount > 0)
                        {
                            lpArgs.Item = prvQueue.Peek();
                        }
                    }
                    if (lvCount > 0)
                    {
                        OnQueueItemAvailable(lpArgs);
                    }
                    // Done defaults to true, so with no handler subscribed each item is removed
                    // after a single pass.
                    if (lpArgs.Done)
                    {
                        lock (((System.Collections.ICollection)prvQueue).SyncRoot)
                        {

                            lvCount = prvQueue.Count;
                            // For example, the counter is 3 before the handler; Reset then raises
                            // it to 4 and AddItem queues a new item. Since 3 is not 4, the new
                            // head is kept for its own turn.
                            if (lvCount > 0 && lvResetCount == prvResetCount)
                            {
                                // Removes the head only if Reset did not clear the queue
                                // during the handler call.
                                prvQueue.Dequeue();
                            }
                            // queue empty?
                            if (prvQueue.Count == 0)
                            {
                                prvQueueHasItemEvent.Reset();
                                prvQueueEmptyEvent.Set();
                            }
                        }
                    }
                    else
                    {
                        // With Done false, the same head is offered again after TimeOut
                        // milliseconds; a TimeOut of zero or less retries at once.
                        if (lpArgs.TimeOut > 0)
                        {
                            Thread.Sleep(lpArgs.TimeOut);
                        }
                    }
                }
            }
            SetState(LinkState.Stopped);
            prvStoppedEvent.Set();
        }


        /// <summary>
        /// Returns false if a worker is already running. While holding prvLockObject, it blocks
        /// until any previous worker has finished, so a new worker starts only after the old one
        /// has finished.
        /// </summary>
        public virtual bool Start()
        {
            bool lpResult = false;
            lock (prvLockObject)
            {
                // are we active?
                if (prvThread == null)
                {
                    // start
                    prvThread = new Thread(Queueing);
                    // wait for a previous worker to leave its loop
                    prvStoppedEvent.WaitOne();
                    prvStoppedEvent.Reset();
                    prvExitEvent.Reset();
                    prvThread.Start();
                    lpResult = true;
                }
            }
            return lpResult;
        }

        /// <summary>
        /// Returns false when no worker is running, or when the queue did not empty within timeout
        /// milliseconds, in which case the queue is cleared. It signals the worker but does not
        /// wait for it to exit; WaitToStop does that. When it does not wait for the queue, queued
        /// items stay for the next Start.
        /// </summary>
        public virtual bool Stop(bool waitForQueueEmpty, int timeout)
        {
            bool lpResult = true;
            lock (prvLockObject)
            {
                // are we running
                if (prvThread != null)
                {
                    // This state change is raised on the caller's thread, while Started and
                    // Stopped are raised on the worker.
                    SetState(LinkState.Stopping);

                    if (waitForQueueEmpty)
                    {
                        // wanna stop gracefully?
                        if (!prvQueueEmptyEvent.WaitOne(timeout))
                        {
                            // timeout occure. queue not empty.
                            Reset();
                            lpResult = false;
                        }
                    }
                    // signal thread to exit
                    prvExitEvent.Set();
                    // Cleared at once; Start waits for the old worker to exit before launching
                    // a new one.
                    prvThread = null;
                }
                else
                {
                    lpResult = false;
                }
            }
            return lpResult;
        }

        /// <summary>
        /// Returns at once if no worker was ever started, because the stopped event begins
        /// signaled.
        /// </summary>
        public virtual void WaitToStop()
        {
            prvStoppedEvent.WaitOne();
        }

        /// <summary>
        /// Raising the counter lets a worker that is inside its handler see that the head it peeked
        /// is gone.
        /// </summary>
        public virtual void Reset()
        {
            lock (((System.Collections.ICollection)prvQueue).SyncRoot)
            {
                prvQueue.Clear();
                prvResetCount++;
                prvQueueHasItemEvent.Reset();
                prvQueueEmptyEvent.Set();
            }
        }

        /// <summary>
        /// Items can be added while the link is stopped; they wait for the next Start.
        /// </summary>
        public virtual void AddItem(T item)
        {
            lock (((System.Collections.ICollection)prvQueue).SyncRoot)
            {
                prvQueue.Enqueue(item);
                // not empty?
                if (prvQueue.Count == 1)
                {
                    prvQueueHasItemEvent.Set();
                    prvQueueEmptyEvent.Reset();
                }
            }

        }

        public LinkState State
        {
            get { return prvState; }
        }

        /// <summary>
        /// Read without the queue lock, so the value is only a hint.
        /// </summary>
        public int PendingCount
        {
            get { return prvQueue.Count; }
        }
    }
}
