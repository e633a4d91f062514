/*
 * Operation selector for web HTTP dispatch whose two overrides pass straight to
 * WebHttpDispatchOperationSelector, so URI template lookup and operation matching behave exactly
 * as in the base class.
 */
using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;


namespace Solmevel.ServiceProcess
{
    public class HtmlHostedOperationSelector : WebHttpDispatchOperationSelector
    {
        public override UriTemplate GetUriTemplate(string operationName)
        {
            return base.GetUriTemplate(operationName);
        }

        protected override string SelectOperation(ref System.ServiceModel.Channels.Message message, out bool uriMatched)
        {
            return base.SelectOperation(ref message, out uriMatched);
        }

    }
}
