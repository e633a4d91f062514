/*
 * Declares a WCF contract operation that receives HTTP OPTIONS requests sent to the service.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Solmevel.ServiceModel {
    [ServiceContract(Namespace = "http://www.vendor.example/webapi/crossdomain")]
    public interface IRestfulBase {
        /// <summary>
        /// The "*" template matches any path, so this one operation takes every OPTIONS request.
        /// </summary>
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        void GetWebOptions();
    }
}
