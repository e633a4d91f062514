/*
 * Carries one line of log text, fixed at construction, for the LogAvailable event.
 */
using System;

namespace Solmevel.Presentation.Controls
{
    public class LogAvailableEventArgs : EventArgs
    {
        public LogAvailableEventArgs(string message)
        {
            this.LogMessage = message;
        }

        public string LogMessage { get; private set; }
    }
}
