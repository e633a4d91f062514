/*
 * Signature for starting an asynchronous operation from an argument array.
 */
using System;
using System.ServiceModel;

namespace Solmevel.ServiceModel
{
    public delegate void BeginOperationDelegate(Object[] inValues, AsyncCallback asyncCallback, Object state);
}
