/*
 * Carries one formatted log line, already timestamped and prefixed, and its level to LogAvailable
 * handlers.
 */
using System;

namespace Solmevel
{
    public class OnLogAvailableEventArgs:EventArgs
    {
        public OnLogAvailableEventArgs(string log, LoggingLevel loglevel)
        {
            Log=log;
            Loglevel = loglevel;
        }
        public string Log { get; private set; }
        public LoggingLevel Loglevel { get; set; }
    }
}
