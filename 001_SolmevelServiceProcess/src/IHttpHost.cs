/*
 * Declares a WCF web contract with one GET operation that answers any request path with a raw
 * stream.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceModel.Configuration;

namespace Solmevel.ServiceProcess
{
    [ServiceContract(Namespace = "http://www.vendor.example/httpwcfhostedservice")]
    public interface IHttpHost
    {
        /// <summary>
        /// The wildcard template routes every path to this operation, and Bare returns the stream
        /// unwrapped.
        /// </summary>
        [WebGet(UriTemplate = "*", BodyStyle = WebMessageBodyStyle.Bare)]
        Stream Default();
    }
}
