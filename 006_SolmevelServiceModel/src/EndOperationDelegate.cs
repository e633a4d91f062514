/*
 * Signature for ending an asynchronous operation, returning its output values.
 */
using System;
using System.ServiceModel;

namespace Solmevel.ServiceModel
{
    public delegate Object[] EndOperationDelegate(IAsyncResult result);
}
