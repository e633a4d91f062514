namespace Solmevel.ServiceModel
{
    /// <summary>
    /// Host options: the binding options plus the service behaviors that are set when not null.
    /// </summary>
    public class ServiceOptionsClass : BindingOptionsClass
    {
        /// <summary>
        /// Sets ServiceDebugBehavior.IncludeExceptionDetailInFaults.
        /// </summary>
        public bool? IncludeExceptionDetail { get; set; }
        /// <summary>
        /// Turns the metadata HTTP and HTTPS GET on or off.
        /// </summary>
        public bool? EnableMetaData { get; set; }
    }
}
