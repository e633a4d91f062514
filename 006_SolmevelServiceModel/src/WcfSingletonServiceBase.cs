/*
 * Lets one class act either as a singleton WCF service for contract Is or as a client of that
 * service, chosen by isHost. In host mode Initialize builds the binding and a ServiceHost around
 * this very object and adds one endpoint at the base address; Open and Close then drive the host.
 * In client mode everything goes through WcfClientBase, and the host-only members throw. Both
 * constructors set IsHost before calling Initialize themselves, which is why they use the
 * protected base constructor that skips it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace Solmevel.ServiceModel
{
    public abstract class WcfSingletonServiceBase<Is, B> : WcfClientBase<Is, B>
        where Is : class
        where B : Binding
    {

        /// <summary>
        /// Set only in host mode; it stays null for clients.
        /// </summary>
        private ServiceHost prvHost;
        private ServiceOptionsClass prvServiceOptions;
        /// <summary>
        /// Fixed at construction; it decides the path taken in Initialize, Close, Dispose and the
        /// host-only members.
        /// </summary>
        protected readonly bool IsHost;

        /// <summary>
        /// Service options are stored before Initialize because CreateServiceHost reads them.
        /// </summary>
        public WcfSingletonServiceBase(bool isHost,
            bool useBufferedCall,
            string address,
            BindingOptionsClass bindingOptions,
            ServiceOptionsClass serviceOptions) 
            : base(bindingOptions, useBufferedCall)
        {
            this.prvServiceOptions = serviceOptions;
            this.IsHost = isHost;
            this.Initialize(address, bindingOptions);
        }
        /// <summary>
        /// With no service options, no debug or metadata behavior is added or changed.
        /// </summary>
        public WcfSingletonServiceBase(bool isHost, string address) : base(null, false)
        {
            this.IsHost = isHost;
            this.Initialize(address, null);
        }

        protected virtual ServiceHost CreateServiceHost(string address)
        {
            if (this is Is)
            {
                // The host is built around this existing object rather than creating instances per
                // call or session.
                var result = new ServiceHost(this, new Uri(address));
                var sb =
                result
                .Description
                .Behaviors
                .Find<ServiceBehaviorAttribute>();
                // Multiple concurrency lets calls run in parallel on this single object, so its
                // operations must tolerate concurrent access; Single instance mode is what a host
                // built around an existing object requires when opened.
                sb.ConcurrencyMode = ConcurrencyMode.Multiple;
                sb.InstanceContextMode = InstanceContextMode.Single;

                if (prvServiceOptions != null)
                { 
                    // Exception detail is set on an existing ServiceDebugBehavior, or a new one is
                    // added with that setting.
                    if(prvServiceOptions.IncludeExceptionDetail.HasValue )
                    {
                        var db = result
                        .Description
                        .Behaviors
                        .Find<ServiceDebugBehavior>();
                        if (db == null)
                        {
                            result
                            .Description
                            .Behaviors
                            .Add(
                            new ServiceDebugBehavior() 
                            {
                                IncludeExceptionDetailInFaults = ServiceOptions.IncludeExceptionDetail.Value
                            });
                        }
                        else
                        {
                            db.IncludeExceptionDetailInFaults = ServiceOptions.IncludeExceptionDetail.Value;
                        }

                    }

                    if (prvServiceOptions.EnableMetaData.HasValue)
                    {
                        var metaax = result.Description.Behaviors.Find<ServiceMetadataBehavior>();
                        if (metaax == null)
                        {
                            metaax = new ServiceMetadataBehavior();
                            result.Description.Behaviors.Add(metaax);
                        }
                        if (address.Contains("http://"))
                        {
                            metaax.HttpGetEnabled = prvServiceOptions.EnableMetaData.Value;
                        }
                        else if (address.Contains("https://"))
                        {
                            metaax.HttpsGetEnabled = prvServiceOptions.EnableMetaData.Value;
                        }
                        else
                        {
                            // For other schemes, e.g. net.tcp, a false value removes the metadata
                            // behavior; a true value leaves it in place with neither HTTP nor
                            // HTTPS get turned on.
                            if(!prvServiceOptions.EnableMetaData.Value)
                                result.Description.Behaviors.Remove(metaax);
                        }
                    }
                } 
                return result;
            }
            else
            {
                throw new InvalidOperationException("Type '" + this.GetType().ToString() + "' must Implement '" + typeof(Is).ToString() + "' interface");
            }
        }

        /// <summary>
        /// Available only in host mode; OperationContext.Current is null outside a service
        /// operation.
        /// </summary>
        public OperationContext OperationContext
        {
            get
            {
                if (this.IsHost)
                {
                    return System.ServiceModel.OperationContext.Current;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
        /// <summary>
        /// In host mode the address is normalized and the endpoint is added with an empty relative
        /// address, so it listens at the base address itself. No channel factory or channel is
        /// created on this path.
        /// </summary>
        protected override void Initialize(string address, BindingOptionsClass bindingOptions)
        {
            if (this.IsHost)
            {
                var b = ValidateAddressAndCreateBinding(ref address, typeof(B), bindingOptions);
                this.prvHost = this.CreateServiceHost(address);
                this.prvHost.AddServiceEndpoint(typeof(Is),b,"");
            }
            else
            {
                base.Initialize(address, bindingOptions);
            }
        }

        /// <summary>
        /// Throws for clients, since only host mode creates a ServiceHost.
        /// </summary>
        protected ServiceHost Host
        {
            get
            {
                if (this.IsHost)
                {
                    return this.prvHost;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
        /// <summary>
        /// The host must be opened before it accepts calls; clients have nothing to open, as the
        /// base class creates their channel during construction.
        /// </summary>
        public virtual void Open()
        {
            if (this.IsHost)
            {
                this.prvHost.Open();
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// In host mode the host is closed and any exception from Close propagates, unlike the
        /// client path, which swallows them.
        /// </summary>
        public override void Close()
        {
            if (this.IsHost)
            {
                this.prvHost.Close();
            }
            else
            {
                base.Close();
            }
        }

        /// <summary>
        /// Host mode has no factory or channel to dispose, so disposal only closes the host.
        /// </summary>
        protected override void Dispose()
        {
            if (this.IsHost)
            {
                this.prvHost.Close();
            }
            else
            {
                base.Dispose();
            }
        }

        public ServiceOptionsClass ServiceOptions
        {
            get { return this.prvServiceOptions; }
        }


  

    }
}
