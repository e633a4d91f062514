/*
 * Endpoint behavior derived from MinolinWebHttpBehavior that overrides creation of the operation
 * selector but returns whatever selector the base behavior builds for the endpoint, so request
 * routing is unchanged from the base.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using Solmevel.ServiceModel;
using IEndpointBehavior = System.ServiceModel.Description.IEndpointBehavior;
using WebHttpBehavior = System.ServiceModel.Description.WebHttpBehavior;
using WebMessageBodyStyle = System.ServiceModel.Web.WebMessageBodyStyle;
using WebMessageFormat = System.ServiceModel.Web.WebMessageFormat;

namespace Solmevel.ServiceProcess
{
    public class HtmlPageHostedWebHttpBehavior : MinolinWebHttpBehavior
    {
        /// <summary>
        /// Called with the endpoint being configured; the selector it returns decides which
        /// operation each incoming HTTP request is dispatched to.
        /// </summary>
        protected override System.ServiceModel.Dispatcher.WebHttpDispatchOperationSelector GetOperationSelector(
            System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
            return base.GetOperationSelector(endpoint);
        }


    }
}
