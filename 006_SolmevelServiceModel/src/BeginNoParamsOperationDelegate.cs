/*
 * Signature for starting an asynchronous operation that takes no arguments.
 */
using System;
using System.ServiceModel;

namespace Solmevel.ServiceModel
{
    public delegate IAsyncResult BeginNoParamsOperationDelegate(AsyncCallback asyncCallback, object state);
}
