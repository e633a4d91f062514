using System;
using System.Xml;

namespace Solmevel.ServiceModel
{
    /// <summary>
    /// Binding options for the client and host bases. Only the options that are set (not null) are
    /// copied onto the binding; the others keep the binding's own defaults.
    /// </summary>
    public class BindingOptionsClass
    {
        public int? MaxItemsInObjectGraph { get; set; }
        public long? MaxBufferPoolSize { get; set; }
        public int? MaxBufferSize { get; set; }
        public int? MaxConnections { get; set; }
        public long? MaxReceivedMessageSize { get; set; }
        public XmlDictionaryReaderQuotas ReaderQuotas { get; set; }
        public TimeSpan? OpenTimeout { get; set; }
        public TimeSpan? CloseTimeout { get; set; }
        public TimeSpan? SendTimeout { get; set; }
        public TimeSpan? ReceiveTimeout { get; set; }
    }
}
