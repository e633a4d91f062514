/*
 * Carries a queued item to handlers, who report whether it was consumed or when to retry.
 */
using System;

namespace Solmevel.Threading
{
    public class QueueItemAvailableEventArgs<T> : EventArgs
    {
        public QueueItemAvailableEventArgs()
        {
            Done = true;
            // This is the number of milliseconds TransparentLink sleeps before it offers again an
            // item whose Done is false.
            TimeOut = 500;
        }

        public T Item { get; set; }

        public bool Done { get; set; }

        public int TimeOut { get; set; }
    }
}
