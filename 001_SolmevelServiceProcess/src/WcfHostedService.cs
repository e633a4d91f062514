/*
 * Turns a Windows service into the host of a WCF service that the derived class itself implements.
 * On start, it asks the subclass for a base address and options, builds a binding of type B, wraps
 * this instance in a ServiceHost and exposes contract Is on one endpoint before opening the host.
 * Each option left null keeps the WCF default. Virtual steps let subclasses change the binding,
 * the host, the endpoint address or the REST behavior, and protected properties expose the current
 * call's context to operation code.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceProcess;

namespace Solmevel.ServiceProcess
{
    public abstract class WcfHostedService<Is, B> : ServiceBase
    where Is : class
    where B : Binding
    {
        ServiceHost prvHost;
        /// <summary>
        /// Called once per start; the subclass supplies the address and may return null options.
        /// </summary>
        protected abstract void GetWcfSettings(out string baseAddress, out ServiceOptions serviceOptions);

        protected override void OnStart(string[] args)
        {
            // Order matters: Initialize must set prvHost before Open is called on it.
            GetWcfSettings(out string baseAddress, out ServiceOptions serviceOptions);
            Initialize(baseAddress, serviceOptions);
            prvHost.Open();
        }
        protected override void OnStop()
        {
            if (prvHost.State == CommunicationState.Opened)
                prvHost.Close();
        }
        /// <summary>
        /// Completes a bare address with the scheme the binding needs and copies each set option
        /// onto it. The checks use Contains, so any address already holding the scheme anywhere is
        /// kept as it is.
        /// </summary>
        protected virtual B ValidateAddressAndCreateBinding(ref string baseAddress, Type bindingType, ServiceOptions serviceOptions)
        {
            Binding bind = null;
            if (bindingType == typeof(NetNamedPipeBinding))
            {
                if (!baseAddress.Contains("net.pipe://localhost"))
                    baseAddress = "net.pipe://localhost/" + baseAddress;
                bind = new NetNamedPipeBinding();
                if (serviceOptions != null)
                {
                    if (serviceOptions.MaxBufferPoolSize.HasValue) ((NetNamedPipeBinding)bind).MaxBufferPoolSize = serviceOptions.MaxBufferPoolSize.Value;
                    if (serviceOptions.MaxBufferSize.HasValue) ((NetNamedPipeBinding)bind).MaxBufferSize = serviceOptions.MaxBufferSize.Value;
                    // MaxConnections is applied only for the named-pipe binding.
                    if (serviceOptions.MaxConnections.HasValue) ((NetNamedPipeBinding)bind).MaxConnections = serviceOptions.MaxConnections.Value;
                    if (serviceOptions.MaxReceivedMessageSize.HasValue) ((NetNamedPipeBinding)bind).MaxReceivedMessageSize = serviceOptions.MaxReceivedMessageSize.Value;
                    if (serviceOptions.ReaderQuotas != null) ((NetNamedPipeBinding)bind).ReaderQuotas = serviceOptions.ReaderQuotas;
                }
            }
            else if (bindingType == typeof(BasicHttpBinding))
            {
                if (!baseAddress.Contains("http://") && !baseAddress.Contains("https://"))
                    baseAddress = "http://localhost/" + baseAddress;
                bind = new BasicHttpBinding();
                if (serviceOptions != null)
                {
                    if (serviceOptions.MaxBufferPoolSize.HasValue) ((BasicHttpBinding)bind).MaxBufferPoolSize = serviceOptions.MaxBufferPoolSize.Value;
                    if (serviceOptions.MaxBufferSize.HasValue) ((BasicHttpBinding)bind).MaxBufferSize = serviceOptions.MaxBufferSize.Value;
                    if (serviceOptions.MaxReceivedMessageSize.HasValue) ((BasicHttpBinding)bind).MaxReceivedMessageSize = serviceOptions.MaxReceivedMessageSize.Value;
                    if (serviceOptions.ReaderQuotas != null) ((BasicHttpBinding)bind).ReaderQuotas = serviceOptions.ReaderQuotas;
                }
            }
            else if (bindingType == typeof(WebHttpBinding))
            {
                if (!baseAddress.Contains("http://") && !baseAddress.Contains("https://"))
                    baseAddress = "http://localhost/" + baseAddress;
                bind = new WebHttpBinding();
                if (serviceOptions != null)
                {
                    if (serviceOptions.MaxBufferPoolSize.HasValue) ((WebHttpBinding)bind).MaxBufferPoolSize = serviceOptions.MaxBufferPoolSize.Value;
                    if (serviceOptions.MaxBufferSize.HasValue) ((WebHttpBinding)bind).MaxBufferSize = serviceOptions.MaxBufferSize.Value;
                    if (serviceOptions.MaxReceivedMessageSize.HasValue) ((WebHttpBinding)bind).MaxReceivedMessageSize = serviceOptions.MaxReceivedMessageSize.Value;
                    if (serviceOptions.ReaderQuotas != null) ((WebHttpBinding)bind).ReaderQuotas = serviceOptions.ReaderQuotas;
                }
            }

            else if (bindingType == typeof(WSDualHttpBinding))
            {
                if (!baseAddress.Contains("http://") && !baseAddress.Contains("https://"))
                    baseAddress = "http://localhost/" + baseAddress;
                bind = new WSDualHttpBinding();
                if (serviceOptions != null)
                {
                    // WSDualHttpBinding has no MaxBufferSize, so that option is ignored here.
                    if (serviceOptions.MaxBufferPoolSize.HasValue) ((WSDualHttpBinding)bind).MaxBufferPoolSize = serviceOptions.MaxBufferPoolSize.Value;
                    if (serviceOptions.MaxReceivedMessageSize.HasValue) ((WSDualHttpBinding)bind).MaxReceivedMessageSize = serviceOptions.MaxReceivedMessageSize.Value;
                    if (serviceOptions.ReaderQuotas != null) ((WSDualHttpBinding)bind).ReaderQuotas = serviceOptions.ReaderQuotas;
                }
            }
            if (serviceOptions != null)
            {
                // Timeouts live on the Binding base class, so they apply whatever the concrete
                // type.
                if (serviceOptions.OpenTimeout.HasValue) bind.OpenTimeout = serviceOptions.OpenTimeout.Value;
                if (serviceOptions.CloseTimeout.HasValue) bind.CloseTimeout = serviceOptions.CloseTimeout.Value;
                if (serviceOptions.SendTimeout.HasValue) bind.SendTimeout = serviceOptions.SendTimeout.Value;
                if (serviceOptions.ReceiveTimeout.HasValue) bind.ReceiveTimeout = serviceOptions.ReceiveTimeout.Value;
            }

            // The cast holds because Initialize passes typeof(B) as bindingType.
            return (B)bind;
        }
        protected virtual WebHttpBehavior GetWebHttpBehavior()
        {
            return new Solmevel.ServiceModel.MinolinWebHttpBehavior();
        }
        protected virtual ServiceHost CreateServiceHost(string baseAddress, ServiceOptions serviceOptions)
        {
            // The host serves this very object for every call, which WCF accepts only with
            // InstanceContextMode.Single, set below before the host is opened.
            ServiceHost host = new ServiceHost(this, new Uri(baseAddress));
            ServiceBehaviorAttribute wsb = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            // Multiple lets calls run on this single instance at the same time, so operation code
            // must guard any shared state itself.
            wsb.ConcurrencyMode = ConcurrencyMode.Multiple;
            wsb.InstanceContextMode = InstanceContextMode.Single;
            if (serviceOptions != null)
            {

                if (serviceOptions.IncludeExceptionDetail.HasValue)
                {
                    ServiceDebugBehavior smb = host.Description.Behaviors.Find<ServiceDebugBehavior>();
                    if (smb == null)
                        host.Description.Behaviors.Add(new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = serviceOptions.IncludeExceptionDetail.Value });
                    else smb.IncludeExceptionDetailInFaults = serviceOptions.IncludeExceptionDetail.Value;
                }
                if (serviceOptions.EnableMetaData.HasValue)
                {
                    ServiceMetadataBehavior smb = host.Description.Behaviors.Find<ServiceMetadataBehavior>();
                    if (smb == null)
                    {
                        smb = new ServiceMetadataBehavior();
                        host.Description.Behaviors.Add(smb);
                    }
                    if (baseAddress.Contains("http://"))
                        smb.HttpGetEnabled = serviceOptions.EnableMetaData.Value;
                    else if (baseAddress.Contains("https://"))
                        smb.HttpsGetEnabled = serviceOptions.EnableMetaData.Value;
                }

            }
            return host;
        }

        /// <summary>
        /// Builds the binding, then the host, then the endpoint, so the host is created from the
        /// address the binding step completed.
        /// </summary>
        protected virtual void Initialize(string baseAddress, ServiceOptions serviceOptions)
        {
            B bind = ValidateAddressAndCreateBinding(ref baseAddress, typeof(B), serviceOptions);
            prvHost = CreateServiceHost(baseAddress, serviceOptions);
            // The default relative address "" places the endpoint at the base address itself.
            var ep = prvHost.AddServiceEndpoint(typeof(Is), bind, GetEnpointAddress(typeof(B)));
            // Exact type match, so a class derived from WebHttpBinding does not get the web
            // behavior.
            if (typeof(B) == typeof(WebHttpBinding))
            {
                WebHttpBehavior webHttpBahaiveor = GetWebHttpBehavior();
                if (serviceOptions != null && serviceOptions.RestHelpPageEnabled.HasValue)
                    webHttpBahaiveor.HelpEnabled = serviceOptions.RestHelpPageEnabled.Value;
                // IncludeExceptionDetail drives both the service debug behavior and the web
                // behavior's fault output.
                if (serviceOptions != null && serviceOptions.IncludeExceptionDetail.HasValue)
                    webHttpBahaiveor.FaultExceptionEnabled = serviceOptions.IncludeExceptionDetail.Value;
                ep.Behaviors.Add(webHttpBahaiveor);
            }
            // Applied per operation; operations whose serializer behavior is not
            // DataContractSerializerOperationBehavior are skipped.
            if (serviceOptions != null && serviceOptions.MaxItemsInObjectGraph.HasValue)
                foreach (OperationDescription op in ep.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior =
                                    op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                    if (dataContractBehavior != null)
                    {
                        dataContractBehavior.MaxItemsInObjectGraph = serviceOptions.MaxItemsInObjectGraph.Value;
                    }
                }
        }
        protected virtual string GetEnpointAddress(Type bindingType)
        {
            return "";
        }
        /// <summary>
        /// Returns the host's existing behavior of type Tsb or adds a new one. It needs prvHost, so
        /// it works only after Initialize; a Tsb without a public parameterless constructor throws
        /// here.
        /// </summary>
        protected Tsb CheckServiceBehavior<Tsb>() where Tsb : IServiceBehavior
        {
            Tsb wsb;
            if (prvHost.Description.Behaviors.Contains(typeof(Tsb)))
                wsb = (Tsb)prvHost.Description.Behaviors[typeof(Tsb)];
            else
            {
                wsb = Activator.CreateInstance<Tsb>();
                prvHost.Description.Behaviors.Add(wsb);
            }
            return wsb;
        }
        protected ServiceHost Host { get { return prvHost; } }
        protected ServiceSecurityContext SecurityContext { get { return ServiceSecurityContext.Current; } }
        protected OperationContext OperationContext { get { return OperationContext.Current; } }
        /// <summary>
        /// The web HTTP dispatcher stores the matched template under this key, so the value is null
        /// outside WebHttpBinding requests.
        /// </summary>
        protected UriTemplateMatch UriTemplateMatch { get { return OperationContext.IncomingMessageProperties["UriTemplateMatchResults"] as UriTemplateMatch; } }
        /// <summary>
        /// Like the properties below, this reads OperationContext.Current and so gives results only
        /// on a thread serving a WCF call.
        /// </summary>
        protected RemoteEndpointMessageProperty RemoteEndPoint { get { return OperationContext.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty; } }
        protected HttpRequestMessageProperty IncomingRequest { get { return OperationContext.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty; } }
        protected HttpResponseMessageProperty IncomingResponse { get { return OperationContext.IncomingMessageProperties[HttpResponseMessageProperty.Name] as HttpResponseMessageProperty; } }
        protected HttpRequestMessageProperty OutgoingRequest { get { return OperationContext.OutgoingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty; } }
        protected HttpResponseMessageProperty OutgoingResponse { get { return OperationContext.OutgoingMessageProperties[HttpResponseMessageProperty.Name] as HttpResponseMessageProperty; } }
    }
}
