using System;

namespace Solmevel.ServiceModel
{
    /// <summary>
    /// Completion arguments of an asynchronous operation. Derived classes read their out values in
    /// SetValues, which is called only when the operation returned results.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        public Exception Error { get; private set; }

        public object UserState { get; private set; }

        public void Initialize(Exception error, object userState, object[] results)
        {
            Error = error;
            UserState = userState;
            if (results != null)
            {
                SetValues(results);
            }
        }

        protected virtual void SetValues(object[] results)
        {
        }
    }
}
