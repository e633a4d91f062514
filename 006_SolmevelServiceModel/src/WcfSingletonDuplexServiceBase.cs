using System;
using System.ServiceModel;
using System.Runtime;
using System.Runtime.Remoting;
using System.ServiceModel.Channels;

namespace Solmevel.ServiceModel
{
    /// <summary>Provides a duplex singleton WCF service that can consume another WCF services.
    /// To consume another services, you must create an instance of <see cref="WcfSingletonClientBase{Is, T}"/></summary>
    /// <typeparam name="Is">The service contract.</typeparam>
    /// <typeparam name="Icb">The callback contract.</typeparam>
    /// <typeparam name="B">The binding type.</typeparam>
    /// <remarks>See also <see cref="WcfSingletonServiceBase{Is, B}"/> and <see cref="WcfSingletonClientBase{Is, T}"/>.</remarks>
    /// <example>The following example indicates how to use this class to create a duplex wcf host.
    /// 
    /// Create a duplex service interface:
    /// <code>
    /// 
    /// [System.ServiceModel.ServiceContract(CallbackContract = typeof(IDuplexCallBackService))]
    /// public interface IDuplexService
    /// {
    ///     void SimulateCallBack();
    /// }
    /// 
    /// public interface IDuplexCallBackService
    /// {
    ///     void Notify(int val);
    /// }
    /// 
    /// </code>
    /// 
    /// 
    /// 
    /// Create wcf singleton duplex host service:
    /// <code>
    /// 
    /// [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = true)]
    /// public class DuplexServiceHost : Solmevel.ServiceModel.WcfSingletonDuplexServiceBase<IDuplexService, IDuplexCallBackService, WSDualHttpBinding>, IDuplexService
    /// {
    /// 
    ///     public DuplexServiceHost(string address) : base(true, address) { }
    /// 
    /// 
    ///     void IDuplexService.SimulateCallBack()
    ///     {
    /// 
    ///         CreateCallBackChannel();
    /// 
    ///         for (int i = 0; i <= 10; i++)
    ///         {
    ///             CallBackChannel.Notify(i);
    ///             System.Threading.Thread.Sleep(10);
    ///         }
    /// 
    ///     }
    /// 
    /// 
    /// }
    /// 
    /// </code>
    /// 
    /// </example>
    public abstract class WcfSingletonDuplexServiceBase<Is, Icb, B> : WcfSingletonServiceBase<Is, B>
        where Is : class
        where Icb : class
        where B : Binding
    {


        /// <summary>
        /// Holds one shared callback channel for all callers, because the service runs as a single
        /// instance. Stays null until CreateCallBackChannel runs.
        /// </summary>
        private Icb prvCallBackChannel;
        /// <summary>Creates a new instance under defined address.</summary>
        /// <param name="isHost">If true, it's passed to ServiceHostBase. Otherwise, the class should be initialized with ServiceModelClient</param>
        /// <param name="address">The service address.</param>
        public WcfSingletonDuplexServiceBase(bool isHost, string address)
            : base(isHost, address)
        { }

        /// <summary>Never call this method directrly.</summary>
        /// <param name="endpointAddress">The endpoint address.</param>
        /// <param name="binding">The binding.</param>
        /// <returns>A duplex channel factory bound to this instance.</returns>
        protected override ChannelFactory<Is> GetChannelFactory(EndpointAddress endpointAddress, B binding)
        {
            // A duplex factory needs a callback object to receive the service's calls, and this
            // instance is passed as that object, so it must implement the callback contract.
            if (this is Icb)
            {
                // Binds the callback instance for the life of the factory; the binding must
                // support duplex, or the channel fails when opened.
                return new DuplexChannelFactory<Is>(this, binding, endpointAddress);
            }
            else
            {
                // Fails as soon as the factory is built rather than later, when the first callback
                // arrives and nothing can handle it.
                throw new System.InvalidOperationException("The type '" + this.GetType().ToString() + "' must implement interface '" + typeof(Icb).ToString() + "'");
            }
        }

        // Icb refers to the interface client implementation of Duplex contracts.
        /// <summary>Gets the call back channel to client.</summary>
        /// <remarks>The channel is set by <see cref="CreateCallBackChannel"/>.</remarks>
        public Icb CallBackChannel
        {
            // Inside an operation this is the channel of the caller served now; elsewhere it is the
            // one CreateCallBackChannel stored last, or null until it has been called.
            get
            { return OperationContext.Current != null ? OperationContext.Current.GetCallbackChannel<Icb>() : prvCallBackChannel; }
        }


        /// <summary>Creates a Callback channel to call client at anytime. It only works under duplex communication.</summary>
        /// <remarks>Don't make the Service reference for this interface in the Client.</remarks>
        protected virtual void CreateCallBackChannel()
        {
            // Reads the channel of the caller whose operation is running now, so this must be
            // called inside a service operation; outside one, OperationContext.Current is null.
            // Each call replaces the stored channel, so in a singleton the last caller wins for
            // every later use of CallBackChannel outside an operation.
            prvCallBackChannel = OperationContext.Current.GetCallbackChannel<Icb>();
        }
    }
}
