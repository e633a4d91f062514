/*
 * Adapts the client base to duplex contracts. The channel factory it creates passes this object as
 * the callback target, so a concrete subclass must implement the callback interface Icb or
 * construction fails. A static helper retries construction on other port numbers while the chosen
 * one is already in use.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Solmevel.ServiceModel
{
    public abstract class WcfDuplexClientBase<Ic, Icb, B> : WcfClientBase<Ic, B>
        where Ic : class
        where Icb : class
        where B : Binding
    {
        /// <summary>
        /// Attempt to create Listenr.
        /// returns a correctly created listener or null if failed to create 
        /// after exhausting available ports.
        /// </summary>
        /// <param name="instanceCreator">user defined instance creator</param>
        /// <param name="firstPortNumber">Initial port number</param>
        /// <param name="onFaild">On fault user defined port exhaust method</param>
        public static T SafeCreateInstance<T>(
            Func<System.UInt16?, T> instanceCreator,
            System.UInt16? firstPortNumber,
            Func<System.UInt16? , System.UInt16?> onFaild = null)
            where T : WcfDuplexClientBase<Ic, Icb, B> 
        {
            // Example: starting at 8000 with onFaild returning p + 1, an
            // AddressAlreadyInUseException on 8000 leads to a try on 8001, and so on. Without
            // onFaild, or once it returns null, the loop ends and null is returned; other
            // exceptions propagate.
            T connection = null;
            do
            {
                try
                {
                    connection = instanceCreator(firstPortNumber);
                }
                catch (AddressAlreadyInUseException)
                {
                    
                    firstPortNumber = onFaild != null ? onFaild(firstPortNumber) : null;
                }
            } while (connection == null && firstPortNumber.HasValue);
            return connection;

        }
        /// <summary>
        /// The base constructor calls Initialize, which calls the GetChannelFactory override below
        /// while this object is still being constructed.
        /// </summary>
        public WcfDuplexClientBase(string address) : base(address)
        {
        }
        public WcfDuplexClientBase(string address, bool useBufferedCall, BindingOptionsClass bindingOptions)
            : base(address, useBufferedCall, bindingOptions)
        {
        }

        protected override ChannelFactory<Ic> GetChannelFactory(EndpointAddress endpointAddress,B binding)
        {
            // Checks the runtime type, so it is the concrete subclass that must implement Icb.
            if (this is Icb)
            {
                // This instance receives every callback the service sends over channels from this
                // factory.
                return new DuplexChannelFactory<Ic>(this, binding, endpointAddress);
            }
            else
            {
                throw new InvalidOperationException(
                    "The type '" + this.GetType().ToString()
                    + "' must implement interface '" + typeof(Icb).ToString() + "'");
            }
        }

    }
}
