/*
 * Wraps a WCF channel factory and one channel for contract Ic over binding type B. Construction
 * normalizes the address, builds the binding from optional settings, creates the factory and the
 * channel, and swaps in a fresh channel whenever the current one faults. InvokeAsync packages
 * begin/end delegate pairs into call items. In buffered mode the call items share one queue and
 * one running counter, which cap parallel calls at MaxConcurrentCall; each completion hands its
 * slot to the next queued call. Completion events are raised on the SynchronizationContext
 * captured when the call was made, if there was one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using System.Threading;

namespace Solmevel.ServiceModel
{
    public abstract class WcfClientBase<Ic, B> : IDisposable
        where Ic : class
        where B : Binding
    {
        //Constructor.
        #region

        protected WcfClientBase(BindingOptionsClass bindingOptions, bool useBufferedCall)
        {
            // The queue is also the lock object for the running counter, so it must exist before
            // any call item runs.
            prvFunctionQueue = new Queue<CallItemBase>();
            // Assigned through the property so the 5 to 1000 range check applies; 20 passes it.
            MaxConcurrentCall = 20;
            UseBufferedCall = useBufferedCall;
        }
        public WcfClientBase(string address, bool useBufferedCall, BindingOptionsClass bindingOptions)
            : this(bindingOptions, useBufferedCall)
        {
            // Initialize is virtual and runs here, before any derived constructor body, so an
            // override cannot rely on fields a derived constructor sets. Derived classes needing
            // that use the protected constructor and call Initialize themselves.
            Initialize(address, bindingOptions);
        }
        /// <summary>
        /// Defaults to unbuffered calls and no binding options, so the binding keeps its own
        /// defaults apart from the address prefix and type-specific settings.
        /// </summary>
        public WcfClientBase(string address)
            : this(address, false, null)
        {
        }

        #endregion
        //Method and Property
        #region
        protected virtual void Initialize(string address, BindingOptionsClass bindingOptions)
        {
            var b = ValidateAddressAndCreateBinding(ref address, typeof(B), bindingOptions);
            var endpoint = new EndpointAddress(address);
            this.prvFactory = GetChannelFactory(endpoint, (B)b);
            // Graph size limits are set on each operation's
            // DataContractSerializerOperationBehavior before the first channel is created, since
            // creating a channel opens the factory and freezes its description; operations without
            // that behavior are left unchanged.
            if (bindingOptions != null
                 && bindingOptions.MaxItemsInObjectGraph.HasValue)
            {
                foreach (var o in prvFactory.Endpoint.Contract.Operations)
                {
                    var behavior = o.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if (behavior != null)
                    {
                        behavior.MaxItemsInObjectGraph = bindingOptions.MaxItemsInObjectGraph.Value;
                    }
                }
            }
            // Channels from a ChannelFactory implement IClientChannel, which is what makes this
            // cast and the Faulted subscription possible.
            this.Channel = GetChannel();
            ((IClientChannel)this.Channel).Faulted += WcfClientBase_Faulted;
        }
        /// <summary>
        /// A faulted channel cannot be reused. The handler detaches itself and aborts the faulted
        /// channel, since Close on a faulted channel throws. It then creates a replacement from the
        /// same factory and subscribes again so later faults are handled the same way.
        /// </summary>
        private void WcfClientBase_Faulted(object sender, EventArgs e)
        {
            ((IClientChannel)this.Channel).Faulted -= WcfClientBase_Faulted;
            ((IClientChannel)this.Channel).Abort();
            this.Channel = GetChannel();
            ((IClientChannel)this.Channel).Faulted += WcfClientBase_Faulted;
        }
        /// <summary>
        /// Overridable so a subclass can supply a different factory, e.g. a duplex factory bound to
        /// a callback object.
        /// </summary>
        protected virtual ChannelFactory<Ic> GetChannelFactory(EndpointAddress endpointAddress,B binding)
        {
            return new ChannelFactory<Ic>(binding, endpointAddress);
        }
        protected virtual Ic GetChannel()
        {
            return prvFactory.CreateChannel();
        }
        /// <summary>
        /// Replaced only in Initialize; read by GetChannel, Close and Dispose.
        /// </summary>
        private volatile ChannelFactory<Ic> prvFactory;

      
        /// <summary>
        /// if <value>true</value> An Internal Queue is used for calling service functions.
        /// If <value>False</value>, each function call invokes an super thread to calle the service.
        /// This will cause an excpetion if called concurrently if the service is not configured
        /// for supporting multithread.
        /// </summary>
        public bool UseBufferedCall { get; private set; }
        /// <summary>
        /// Holds call items waiting for a free slot in buffered mode; every access happens under
        /// Monitor on this same object.
        /// </summary>
        private readonly Queue<CallItemBase> prvFunctionQueue;
        /// <summary>
        /// Read directly by CallItemBase.Run, bypassing the property; the setter keeps it within 5
        /// to 1000.
        /// </summary>
        private volatile int prvMaxConcurrentCall;

        /// <summary>
        /// Specifies the maximum number of threads that could be used for calling function in parallel at a given time.
        /// This value is used when UseBufferedCall is set
        /// Default is 20, the minimum is 5 and the maximum is 1000.
        /// </summary>
        public int MaxConcurrentCall
        {
            get { return prvMaxConcurrentCall; }
            set
            {
                // Example: 4 or 1001 throw, 5 and 1000 are accepted.
                if (value < 5 || value > 1000)
                {
                    throw new ArgumentOutOfRangeException("value", "Must be between 5 and 1000");
                }
                prvMaxConcurrentCall = value;
            }
        }

        /// <summary>
        /// Holds the address after normalization, e.g. with the scheme and localhost prefix added,
        /// not the string originally passed.
        /// </summary>
        public string Address { get; private set; }
        /// <summary>
        /// Number of call items currently holding a slot in buffered mode; it goes up in Run and
        /// down in FetchNextItem, both under the queue lock.
        /// </summary>
        private volatile int prvConcurrentCalls;

      
        /// <summary>
        /// The binding type is matched exactly, so a subclass of one of these bindings matches no
        /// branch. Scheme checks use Contains, so a matching scheme anywhere in the string counts
        /// as present. Only options with a value are copied, leaving the binding's defaults in
        /// place for the rest.
        /// </summary>
        protected virtual Binding ValidateAddressAndCreateBinding(ref string address,Type bindingType,BindingOptionsClass bindingOptions)
        {
            Binding binding = null;
            if (bindingType == typeof(NetNamedPipeBinding))
            {
                if (!address.Contains("net.pipe://localhost"))
                {
                    address = "net.pipe://localhost/" + address;
                }
                binding = new NetNamedPipeBinding();
                if (bindingOptions != null)
                {
                    if (bindingOptions.MaxBufferPoolSize.HasValue)
                    {
                        ((NetNamedPipeBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    }
                    if (bindingOptions.MaxBufferSize.HasValue)
                    {
                        ((NetNamedPipeBinding)binding).MaxBufferSize = bindingOptions.MaxBufferSize.Value;
                    }
                    if (bindingOptions.MaxConnections.HasValue)
                    {
                        ((NetNamedPipeBinding)binding).MaxConnections = bindingOptions.MaxConnections.Value;
                    }
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                    {
                        ((NetNamedPipeBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    }
                    if (bindingOptions.ReaderQuotas != null)
                    {
                        ((NetNamedPipeBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                    }
                }

            }
            else if (bindingType == typeof(BasicHttpBinding))
            {
                if( !address.Contains("http://")
                    && !address.Contains("https://")
                    )
                {
                    address = "http://localhost/" + address;
                }
                binding = new BasicHttpBinding();
                if (bindingOptions != null)
                {
                    if (bindingOptions.MaxBufferPoolSize.HasValue)
                    {
                        ((BasicHttpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    }
                    if (bindingOptions.MaxBufferSize.HasValue)
                    {
                        ((BasicHttpBinding)binding).MaxBufferSize = bindingOptions.MaxBufferSize.Value;
                    }
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                    {
                        ((BasicHttpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    }
                    if (bindingOptions.ReaderQuotas != null)
                    {
                        ((BasicHttpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                    }
                }

            }
            else if (bindingType == typeof(WebHttpBinding))
            {
                if (!address.Contains("http://") 
                    && !address.Contains("https://")  )
                {
                    address = "http://localhost/" + address;
                }
                binding = new WebHttpBinding();
                ((WebHttpBinding)binding).CrossDomainScriptAccessEnabled = true;
                if (bindingOptions != null)
                {
                    if (bindingOptions.MaxBufferPoolSize.HasValue)
                    {
                        ((WebHttpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    }
                    if (bindingOptions.MaxBufferSize.HasValue)
                    {
                        ((WebHttpBinding)binding).MaxBufferSize = bindingOptions.MaxBufferSize.Value;
                    }
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                    {
                        ((WebHttpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    }
                    if (bindingOptions.ReaderQuotas != null)
                    {
                        ((WebHttpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                    }
                 }
            }
            else if (bindingType == typeof(WSDualHttpBinding))
            {
                if (!address.Contains("http://") 
                    && !address.Contains("https://")  )
                {
                    address = "http://localhost/" + address;
                }
                // This binding takes no MaxBufferSize or MaxConnections, so those options are
                // ignored here; the same holds for NetHttpBinding and NetTcpBinding below, and
                // MaxConnections is used only by the named pipe branch.
                binding = new WSDualHttpBinding();
                if (bindingOptions != null)
                {
                    if (bindingOptions.MaxBufferPoolSize.HasValue)
                    {
                        ((WSDualHttpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    }
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                    {
                        ((WSDualHttpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    }
                    if (bindingOptions.ReaderQuotas != null)
                    {
                        ((WSDualHttpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                    }
                }
            }
            else if( bindingType == typeof(NetHttpBinding))
            {
                if (!address.Contains("http://") 
                    && !address.Contains("https://")  )
                {
                    address = "http://localhost/" + address;
                }
                binding = new NetHttpBinding();
                (binding as NetHttpBinding).WebSocketSettings.TransportUsage = System.ServiceModel.Channels.WebSocketTransportUsage.WhenDuplex;
                if (bindingOptions != null)
                {
                    if (bindingOptions.MaxBufferPoolSize.HasValue)
                    {
                        ((NetHttpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    }
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                    {
                        ((NetHttpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    }
                    if (bindingOptions.ReaderQuotas != null)
                    {
                        ((NetHttpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                    }
                }
            }
            else if( bindingType == typeof(NetTcpBinding))
            {
                if (!address.Contains("net.tcp://") 
                    && !address.Contains("net.tcp://")  )
                {
                    address = "net.tcp://localhost/" + address;
                }
                binding = new NetTcpBinding();
                if (bindingOptions != null)
                {
                    if (bindingOptions.MaxBufferPoolSize.HasValue)
                    {
                        ((NetTcpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    }
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                    {
                        ((NetTcpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    }
                    if (bindingOptions.ReaderQuotas != null)
                    {
                        ((NetTcpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                    }
                }

            }
            // Timeouts are applied through the base Binding type after the type-specific settings,
            // so they work the same for every branch.
            if(bindingOptions != null)
            {
                if (bindingOptions.OpenTimeout.HasValue) { binding.OpenTimeout = bindingOptions.OpenTimeout.Value; }
                if (bindingOptions.CloseTimeout.HasValue) { binding.CloseTimeout = bindingOptions.CloseTimeout.Value; }
                if (bindingOptions.SendTimeout.HasValue) { binding.SendTimeout = bindingOptions.SendTimeout.Value; }
                if (bindingOptions.ReceiveTimeout.HasValue) { binding.ReceiveTimeout = bindingOptions.ReceiveTimeout.Value; }
            }
            // Address is recorded in both client and host use, since WcfSingletonServiceBase also
            // calls this method.
            this.Address = address;
            return binding;
        }

        /// <summary>
        /// For operations without results: wraps the delegates in a CallItem and runs or queues it.
        /// The outcome, including any exception from begin or end, reaches the caller only through
        /// completedEvent together with userState.
        /// </summary>
        protected virtual void InvokeAsync(
            BeginNoParamsOperationDelegate beginOperationDelegate,
            AsyncCallback endOperationDelegate,
            EventHandler<OperationCompletedEventArgs> completedEvent,
            object userState)
        {
            var call = new CallItem(
                beginOperationDelegate,
                endOperationDelegate,
                completedEvent,
                userState
                , this);
            call.Run();
        }
        /// <summary>
        /// For operations with results: inValues are passed to the begin delegate, and the end
        /// delegate's out values reach the caller through an Arg created with its parameterless
        /// constructor.
        /// </summary>
        protected virtual void InvokeAsync<Arg>(
            BeginOperationDelegate beginOperationDelegate,
            EndOperationDelegate endOperationDelegate,
            EventHandler<Arg> completedEvent,
            object userState,
            params object[] inValues) where Arg : OperationCompletedEventArgs , new ()
        {

            var call = new CallItem<Arg>(
                beginOperationDelegate,
                endOperationDelegate,
                completedEvent, 
                userState,
                inValues,
                this);
            call.Run();
        }
        /// <summary>
        /// Closes the underlying ChannelFactory object without Throwing exception if any
        /// </summary>
        public virtual void Close()
        {
            // Closing a faulted factory throws; any such exception is discarded so callers can
            // always invoke Close.
            try
            {
                this.prvFactory.Close();
            }
            catch
            { }
        }

        /// <summary>
        /// The fault handler replaces this channel, so code should read it on each use rather than
        /// keep a reference.
        /// </summary>
        protected Ic Channel { get; private set; }

        #endregion

        /// <summary>
        /// Forwards to the protected virtual Dispose so subclasses can change cleanup through an
        /// override.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposes the current channel first, then the factory that created it.
        /// </summary>
        protected virtual void Dispose()
        {
            ((IClientChannel)this.Channel).Dispose();
            ((IDisposable)this.prvFactory).Dispose();
        }

        //Internal class and items
        #region

        private abstract class CallItemBase
        {
            /// <summary>
            /// Captures the context of the thread that calls InvokeAsync, e.g. a UI thread, so
            /// completion events can be marshalled back to it later.
            /// </summary>
            public CallItemBase(WcfClientBase<Ic, B> clientProxy)
            {
                SynchronizationContext = SynchronizationContext.Current;
                this.prvClientProxy = clientProxy;
            }
            protected readonly SynchronizationContext SynchronizationContext;
            private readonly WcfClientBase<Ic, B> prvClientProxy;
            protected abstract void RunPrivate();
            /// <summary>
            /// In buffered mode a free slot is claimed under the lock and the call starts on the
            /// calling thread. Without a free slot the item is queued and started later by
            /// FetchNextItem. The lock is released before RunPrivate so the begin delegate never
            /// runs while holding it. The returned task is always null.
            /// </summary>
            public virtual Task<object[]> Run()
            {
                if (prvClientProxy.UseBufferedCall)
                {
                    Monitor.Enter(prvClientProxy.prvFunctionQueue);
                    // Example: with MaxConcurrentCall 20 and 20 calls running, the 21st is queued
                    // until one of them completes.
                    if (prvClientProxy.prvConcurrentCalls < prvClientProxy.prvMaxConcurrentCall)
                    {
                        prvClientProxy.prvConcurrentCalls++;
                        Monitor.Exit(prvClientProxy.prvFunctionQueue);
                        RunPrivate();
                    }
                    else
                    {
                        prvClientProxy.prvFunctionQueue.Enqueue(this);
                        Monitor.Exit(prvClientProxy.prvFunctionQueue);
                    }
                }
                else
                {
                    RunPrivate();
                }
                return null;
            }
            /// <summary>
            /// Called once per finished call. If work is waiting, the finishing call's slot passes
            /// to the next item and the counter stays the same; only when the queue is empty does
            /// the counter drop.
            /// </summary>
            protected void FetchNextItem()
            {
                Monitor.Enter(prvClientProxy.prvFunctionQueue);
                if (prvClientProxy.prvFunctionQueue.Count > 0)
                {
                    var v = prvClientProxy.prvFunctionQueue.Dequeue();
                    Monitor.Exit(prvClientProxy.prvFunctionQueue);
                    // The queued item starts on the completion thread, outside the lock, before
                    // the finishing call has ended or raised its event.
                    v.RunPrivate();
                }
                else
                {
                    prvClientProxy.prvConcurrentCalls--;
                    Monitor.Exit(prvClientProxy.prvFunctionQueue);
                }

            }
        }
        private class CallItem : CallItemBase
        {
            readonly BeginNoParamsOperationDelegate prvBeginOperationDelegate;
            readonly AsyncCallback prvEndOperationDelegate;
            readonly EventHandler<OperationCompletedEventArgs> prvCompletedEvent;
            readonly object prvUserState;

            public CallItem(BeginNoParamsOperationDelegate beginOperationDelegate,
            AsyncCallback endOperationDelegate,
            EventHandler<OperationCompletedEventArgs> completedEvent,
            object userState, WcfClientBase<Ic, B> clientProxy
           )
                : base(clientProxy)
            {

                this.prvBeginOperationDelegate = beginOperationDelegate;
                this.prvEndOperationDelegate = endOperationDelegate;
                this.prvCompletedEvent = completedEvent;
                this.prvUserState = userState;
            }
            /// <summary>
            /// Starts the operation with a callback that releases the slot, completes the call and
            /// raises completedEvent. The catch covers a begin delegate that throws synchronously,
            /// in which case the callback never runs.
            /// </summary>
            protected override void RunPrivate()
            {
                try
                {
                    this.prvBeginOperationDelegate(
                        (n) =>
                        {
                            // The slot is freed before the end delegate runs, so the next queued
                            // call can start while this result is still being processed.
                            base.FetchNextItem();
                            Exception exception = null;

                            // Exceptions from the end delegate, such as a service fault, are
                            // captured and delivered through the event args instead of being
                            // thrown on the callback thread.
                            try
                            {
                                this.prvEndOperationDelegate(n);
                            }
                            catch (Exception x)
                            {
                                exception = x;
                            }

                            var args = new OperationCompletedEventArgs();
                            // A no-result operation has no out values, so null is passed for them.
                            args.Initialize(exception, this.prvUserState, null);
                            if (prvCompletedEvent != null)
                            {
                                if (base.SynchronizationContext == null)
                                {
                                    prvCompletedEvent(this, args);
                                }
                                else
                                {
                                    // Send is synchronous: the callback thread waits until the
                                    // handler has finished on the captured context.
                                    base.SynchronizationContext.Send(
                                        m =>
                                        {
                                            this.prvCompletedEvent(this, (OperationCompletedEventArgs)m);
                                        }, args);
                                }
                            }
                        },
                        null);
                }
                catch (Exception x)
                {
                    // Without this release a failed begin would keep its slot counted, and in
                    // buffered mode later calls could end up queued with nothing left to start
                    // them.
                    base.FetchNextItem();
                    var args = new OperationCompletedEventArgs();
                    args.Initialize(x, this.prvUserState, null);
                    if (this.prvCompletedEvent != null)
                    {
                        if (base.SynchronizationContext == null)
                        {
                            this.prvCompletedEvent(this, args);
                        }
                        else
                        {
                            base.SynchronizationContext.Send(
                                m =>
                                {
                                    this.prvCompletedEvent(this, (OperationCompletedEventArgs)m);
                                }, args);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Same flow as CallItem, but for operations with input and output values and event args of
        /// type A.
        /// </summary>
        private class CallItem<A> : CallItemBase
            where A : OperationCompletedEventArgs , new()
        {
            readonly BeginOperationDelegate prvBeginOperationDelegate;
            readonly EndOperationDelegate prvEndOperationDelegate;
            readonly EventHandler<A> prvCompletedEvent;
            readonly object prvUserState;
            readonly object[] prvInValues;

            public CallItem(BeginOperationDelegate beginOperationDelegate,
            EndOperationDelegate endOperationDelegate,
            EventHandler<A> completedEvent,
            object userState,
            object[] inValues, WcfClientBase<Ic, B> clientProxy)
                : base(clientProxy)
            {

           
                this.prvBeginOperationDelegate = beginOperationDelegate;
                this.prvEndOperationDelegate = endOperationDelegate;
                this.prvCompletedEvent = completedEvent;
                this.prvUserState = userState;
                this.prvInValues = inValues;
            }

            protected override void RunPrivate()
            {
                try
                {
                    // The inValues array from InvokeAsync is handed over unchanged.
                    this.prvBeginOperationDelegate(this.prvInValues,
                        (n) =>
                        {
                            base.FetchNextItem();
                            Exception exception = null;
                            // Stays null when the end delegate throws, so handlers see null
                            // results together with the exception.
                            object[] outValues = null;

                            try
                            {
                                outValues = this.prvEndOperationDelegate(n);
                            }
                            catch (Exception x)
                            {
                                exception = x;
                            }

                            // A is created through its new() constraint, so any args type used
                            // here needs a public parameterless constructor.
                            var args = new A();
                            args.Initialize(exception, this.prvUserState, outValues);
                            if (this.prvCompletedEvent != null)
                            {
                                if (base.SynchronizationContext == null)
                                {
                                    this.prvCompletedEvent(this, args);
                                }
                                else
                                {
                                    base.SynchronizationContext.Send(
                                        m =>
                                        {
                                            this.prvCompletedEvent(this, (A)m);
                                        }, args);
                                }
                            }
                        },
                        null);
                }
                catch (Exception x)
                {
                    // The slot is released before the event is raised, matching the asynchronous
                    // path.
                    base.FetchNextItem();
                    var args = new A();
                    args.Initialize(x, this.prvUserState , null);
                    if (this.prvCompletedEvent != null)
                    {
                        if (base.SynchronizationContext == null)
                        {
                            this.prvCompletedEvent(this, args);
                        }
                        else
                        {
                            base.SynchronizationContext.Send(
                                m =>
                                {
                                    this.prvCompletedEvent(this, (A)m);
                                }, args);
                        }
                    }
                }
            }
        }
        #endregion

       
    }
}
