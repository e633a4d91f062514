/*
 * Pass-through subclass of WebHttpDispatchOperationSelector: template lookup by operation name and
 * per-message operation selection both return the base class result unchanged.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Web;

namespace Solmevel.ServiceProcess
{
    public class MinolinWebHttpDispatchOperationSelector : WebHttpDispatchOperationSelector
    {
        public override UriTemplate GetUriTemplate(string operationName)
        {
            return base.GetUriTemplate(operationName);
        }

        /// <summary>
        /// The base call sets uriMatched and may replace message through the ref parameter.
        /// </summary>
        protected override string SelectOperation(ref System.ServiceModel.Channels.Message message, out bool uriMatched)
        {
            return base.SelectOperation(ref message, out uriMatched);
        }

    }


}
