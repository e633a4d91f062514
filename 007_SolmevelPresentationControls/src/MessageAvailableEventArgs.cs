/*
 * Carries a status message and a flag marking it as an error, both fixed at construction, for the
 * MessageAvailable event.
 */
using System;

namespace Solmevel.Presentation.Controls
{
    public class MessageAvailableEventArgs : EventArgs
    {
        public MessageAvailableEventArgs(string message, bool isError)
        {
            this.Message = message;
            this.IsError = isError;
        }

        public string Message { get; private set; }

        public bool IsError { get; private set; }
    }
}
