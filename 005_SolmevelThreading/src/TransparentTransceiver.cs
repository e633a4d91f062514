/*
 * Pairs two TransparentLink queues, one for outgoing and one for incoming items, each with its own
 * worker, and raises their item events again as SendPacketAvailable and ReceivedPacketAvailable
 * with this object as sender. Subclasses feed the queues through SendProtected and
 * ReceiveProtected and start the workers through the protected start methods, while stopping and
 * waiting are public. Handlers get the link's own args object, so setting Done or TimeOut decides
 * whether the link dequeues the item.
 */
namespace Solmevel.Threading
{
    public abstract class TransparentTransceiver<Tsend, Trecv>
    {
        public event QueueItemAvailableEventHandler<Trecv> ReceivedPacketAvailable;
        public event QueueItemAvailableEventHandler<Tsend> SendPacketAvailable;

        TransparentLink<Trecv> prvReceiveTransparent;
        TransparentLink<Tsend> prvSendTransparent;

        /// <summary>
        /// Both links start out stopped, so queued items are not delivered until a subclass calls
        /// the protected start methods.
        /// </summary>
        public TransparentTransceiver(int sendCapacity, int recieveCapacity)
        {
            prvSendTransparent = new TransparentLink<Tsend>(sendCapacity);
            prvSendTransparent.QueueItemAvailable += SendQueueItemAvailable;
            prvReceiveTransparent = new TransparentLink<Trecv>(recieveCapacity);
            prvReceiveTransparent.QueueItemAvailable += ReceivQueueItemAvailable;
        }


        /// <summary>
        /// Runs on the receive worker thread. With no subscriber, Done stays true and each item is
        /// discarded after one pass.
        /// </summary>
        protected virtual void ReceivQueueItemAvailable(object sender, QueueItemAvailableEventArgs<Trecv> e)
        {
            var lpEvent = ReceivedPacketAvailable;
            if (lpEvent != null)
            {
                lpEvent(this, e);
            }
        }

        /// <summary>
        /// Runs on the send worker thread, with the same Done rules as the receive path.
        /// </summary>
        protected virtual void SendQueueItemAvailable(object sender, QueueItemAvailableEventArgs<Tsend> e)
        {
            var lpEvent = SendPacketAvailable;
            if (lpEvent != null)
            {
                lpEvent(this, e);
            }
        }


        protected virtual bool StartReceivingProtected()
        {
            return prvReceiveTransparent.Start();
        }

        protected virtual bool StartSendingProtected()
        {
            return prvSendTransparent.Start();
        }



        /// <summary>
        /// Returns false if that link is not running, or if its buffer did not drain within timeout
        /// milliseconds, in which case it was cleared; it does not wait for the worker to end.
        /// </summary>
        public virtual bool StopReceiving(bool waitForBufferEmpty, int timeout)
        {
            return prvReceiveTransparent.Stop(waitForBufferEmpty, timeout);
        }

        public virtual bool StopSending(bool waitForBufferEmpty, int timeout)
        {
            return prvSendTransparent.Stop(waitForBufferEmpty, timeout);
        }

        /// <summary>
        /// Blocks until the receive worker has left its loop, and returns at once if it never
        /// started.
        /// </summary>
        public void WaitReceiveingToStop()
        {
            prvReceiveTransparent.WaitToStop();
        }

        public void WaitSendingToStop()
        {
            prvSendTransparent.WaitToStop();
        }




        public LinkState ReceiveState
        {
            get { return prvReceiveTransparent.State; }
        }

        public LinkState SendState
        {
            get { return prvSendTransparent.State; }
        }




        protected virtual void SendProtected(Tsend item)
        {
            prvSendTransparent.AddItem(item);
        }

        protected virtual void ReceiveProtected(Trecv item)
        {
            prvReceiveTransparent.AddItem(item);
        }

    }
}
