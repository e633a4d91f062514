namespace Solmevel.ServiceProcess
{
    /// <summary>
    /// Options of a self-hosted WCF service: the host and binding options, and for WebHttpBinding
    /// endpoints whether the REST help page is on.
    /// </summary>
    public class ServiceOptions : Solmevel.ServiceModel.ServiceOptionsClass
    {
        /// <summary>
        /// Sets WebHttpBehavior.HelpEnabled when not null.
        /// </summary>
        public bool? RestHelpPageEnabled { get; set; }
    }
}
