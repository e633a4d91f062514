/*
 * Builds a WCF client for contract Ic over binding type B from a short or full address and
 * optional size and timeout limits. The constructor calls Initialize. Initialize turns the address
 * into a full one, builds the binding in ValidateAddressAndCreateBinding, creates the channel
 * factory, applies any object-graph limit to the contract's operations, and then creates the
 * channel that subclasses reach through Channel. When that channel faults it is aborted and
 * replaced, so subclasses keep calling through the same property. Close and Dispose release the
 * factory and channel.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Solmevel.ServiceModel
{
    #region abstract implementation
    /// <summary>
    /// The base ValidateAddressAndCreateBinding only builds a binding when B is
    /// NetNamedPipeBinding, BasicHttpBinding, WebHttpBinding or WSDualHttpBinding.
    /// </summary>
    public abstract class WcfTaskClientBase<Ic, B> : IDisposable
        where Ic : class
        where B : Binding
    {
        /// <summary>
        /// Assigned once in Initialize and used by GetChannel, Close and Dispose, so GetChannel
        /// must not run before Initialize has set it.
        /// </summary>
        volatile ChannelFactory<Ic> prvFactory;

        #region ctors
        /// <summary>
        /// With null bindingOptions no size, quota or timeout is changed, so the binding keeps its
        /// defaults.
        /// </summary>
        public WcfTaskClientBase(string address, BindingOptionsClass bindingOptions)
        {
            // Initialize is virtual and runs before any derived constructor body, so overrides of
            // it or of the hooks it calls see derived fields still unset.
            Initialize(address, bindingOptions);
        }

        public WcfTaskClientBase(string address)
            : this(address, null)
        {
        }
        #endregion

        #region internal
        protected virtual void Initialize(string address, BindingOptionsClass bindingOptions)
        {
            var binding = ValidateAddressAndCreateBinding(ref address, typeof(B), bindingOptions);
            var ea = new EndpointAddress(address);

            // The cast matches because the binding was created from typeof(B).
            prvFactory = GetChannelFactory(ea, (B)binding);
            // max items in graph
            if(bindingOptions!=null && bindingOptions.MaxItemsInObjectGraph.HasValue)
            {
                // Sets the limit on each operation that has a data contract serializer behavior,
                // before the first channel is created, so the limit is in place for channels made
                // from this factory.
                foreach(var op in prvFactory.Endpoint.Contract.Operations)
                {
                    var sops = op.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                    if(sops!=null)
                    {
                        sops.MaxItemsInObjectGraph = bindingOptions.MaxItemsInObjectGraph.Value;
                    }
                }
            }
            // Channel is set only here and in the Faulted handler, each time paired with a Faulted
            // subscription.
            Channel = GetChannel();

            ((IClientChannel)Channel).Faulted += new EventHandler(WcfClientBase_Faulted);
        }

        /// <summary>
        /// Swaps in a fresh channel so callers going through Channel keep working after a fault.
        /// </summary>
        private void WcfClientBase_Faulted(object sender, EventArgs e)
        {
            // need to change the channel
            ((IClientChannel)Channel).Faulted -= new EventHandler(WcfClientBase_Faulted);
            ((IClientChannel)Channel).Abort();
            Channel = GetChannel();
            ((IClientChannel)Channel).Faulted += new EventHandler(WcfClientBase_Faulted);
        }
        #endregion

        #region protected virtual base methods
        /// <summary>
        /// Override to customise factory creation; the binding passed in is the one built by
        /// ValidateAddressAndCreateBinding.
        /// </summary>
        protected virtual ChannelFactory<Ic> GetChannelFactory(EndpointAddress endpointAddress, B binding)
        {
            return new ChannelFactory<Ic>(binding, endpointAddress);
        }

        /// <summary>
        /// Called at start-up and after every fault, always from the factory set by Initialize.
        /// </summary>
        protected virtual Ic GetChannel()
        {
            return prvFactory.CreateChannel();
        }


        /// <summary>
        /// for documentation purposes only
        /// </summary>
        public string Address { get; private set; }
    
        /// <summary>
        /// checks and documents the "address" according to the specific binding 
        /// </summary>
        protected virtual Binding ValidateAddressAndCreateBinding(ref string address, Type bindingType, BindingOptionsClass bindingOptions)
        {
            // Stays null for any binding type other than the four handled below.
            Binding binding = null;
            if (bindingType == typeof(NetNamedPipeBinding))
            {
                if (!address.Contains("net.pipe://localhost")) address = "net.pipe://localhost/" + address;
                binding = new NetNamedPipeBinding();
                if(bindingOptions!=null) 
                {
                    if(bindingOptions.MaxBufferPoolSize.HasValue)
                        ((NetNamedPipeBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    if(bindingOptions.MaxBufferSize.HasValue)
                        ((NetNamedPipeBinding)binding).MaxBufferSize = bindingOptions.MaxBufferSize.Value;
                    // MaxConnections is applied only for named pipes; the other bindings ignore
                    // it.
                    if (bindingOptions.MaxConnections.HasValue)
                        ((NetNamedPipeBinding)binding).MaxConnections = bindingOptions.MaxConnections.Value;
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                        ((NetNamedPipeBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;

                    if(bindingOptions.ReaderQuotas!=null)
                        ((NetNamedPipeBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                }
            }
            else if (bindingType == typeof(BasicHttpBinding))
            {
                if (!address.Contains("http://") && !address.Contains("https://")) address = "http://localhost/" + address;
                binding = new BasicHttpBinding();
                if(bindingOptions!=null)
                {
                    if(bindingOptions.MaxBufferPoolSize.HasValue)
                        ((BasicHttpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    if(bindingOptions.MaxBufferSize.HasValue)
                        ((BasicHttpBinding)(binding)).MaxBufferSize = bindingOptions.MaxBufferSize.Value;
                    if(bindingOptions.MaxReceivedMessageSize.HasValue)
                        ((BasicHttpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    if(bindingOptions.ReaderQuotas!=null)
                        ((BasicHttpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                }

            }
            else if (bindingType == typeof(WebHttpBinding))
            {
                if (!address.Contains("http://") && !address.Contains("https://")) address = "http://localhost/" + address;
                binding = new WebHttpBinding();
                ((WebHttpBinding)binding).CrossDomainScriptAccessEnabled = true;
                if(bindingOptions!=null) 
                {
                    if(bindingOptions.MaxBufferPoolSize.HasValue)
                        ((WebHttpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    if(bindingOptions.MaxBufferSize.HasValue)
                        ((WebHttpBinding)binding).MaxBufferSize = bindingOptions.MaxBufferSize.Value;
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                        ((WebHttpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    if (bindingOptions.ReaderQuotas != null)
                        ((WebHttpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                
                }
            }
            else if (bindingType == typeof(WSDualHttpBinding))
            {
                if (!address.Contains("http://") && !address.Contains("https://")) address = "http://localhost/" + address;
                binding = new WSDualHttpBinding();
                // WSDualHttpBinding takes no MaxBufferSize here, so that option has no effect for
                // it.
                if (bindingOptions != null)
                {
                    if (bindingOptions.MaxBufferPoolSize.HasValue)
                        ((WSDualHttpBinding)binding).MaxBufferPoolSize = bindingOptions.MaxBufferPoolSize.Value;
                    if (bindingOptions.MaxReceivedMessageSize.HasValue)
                        ((WSDualHttpBinding)binding).MaxReceivedMessageSize = bindingOptions.MaxReceivedMessageSize.Value;
                    if (bindingOptions.ReaderQuotas != null)
                        ((WSDualHttpBinding)binding).ReaderQuotas = bindingOptions.ReaderQuotas;
                }
            }
            // Timeouts are applied to every binding type after the type-specific settings.
            if(bindingOptions!=null)
            {
                if (bindingOptions.OpenTimeout.HasValue)
                    binding.OpenTimeout = bindingOptions.OpenTimeout.Value;
                if (bindingOptions.CloseTimeout.HasValue)
                    binding.CloseTimeout = bindingOptions.CloseTimeout.Value;
                if (bindingOptions.SendTimeout.HasValue)
                    binding.SendTimeout = bindingOptions.SendTimeout.Value;
                if (bindingOptions.ReceiveTimeout.HasValue)
                    binding.ReceiveTimeout = bindingOptions.ReceiveTimeout.Value;
            }
            // Address is set only here, so an override that skips this base method leaves Address
            // null.
            Address = address;
            return binding;
        }

        /// <summary>
        /// proxy for ICommunicationObject.Close
        /// </summary>
        public virtual void Close()
        {
            // Only the factory is closed, and any exception, including one from a factory that was
            // never set, is swallowed so Close never throws.
            try
            {
                prvFactory.Close();
            }
            catch { }
        }
        /// <summary>
        /// proxy to the channel which acts as the client
        /// </summary>
        protected Ic Channel { get; private set; }
        #endregion

        /// <summary>
        /// Forwards to the protected virtual Dispose so subclasses can extend cleanup.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose();
        }
        /// <summary>
        /// Disposes the channel before its factory; the Faulted subscription is not removed.
        /// </summary>
        protected virtual void Dispose()
        {
            ((IClientChannel)Channel).Dispose();
            ((IDisposable)prvFactory).Dispose();
        }
    }
    #endregion


}
