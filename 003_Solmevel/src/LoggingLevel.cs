namespace Solmevel
{
    using System;

    /// <summary>
    /// Serializable so the level can travel with serialized settings.
    /// </summary>
    [Serializable]
    public enum LoggingLevel
    {
        /// <summary>
        /// No logging; if exceptions were raised, send to developer(s).
        /// If exceptions are to be sent by the timestamp, then this is the level.
        /// </summary>
        Level1 = 0,

        /// <summary>
        /// Names of the programs for the Level1 messages.
        /// </summary>
        Low = Level1,
        Critical = Level1,
        Error = Level1,
        
        /// <summary>
        /// This supports a list of messages but also exceptions.
        /// </summary>
        Level2 = 1,

        /// <summary>
        /// Names of the programs for the Level2 messages.
        /// </summary>
        Warning = Level2,
        Normal = Level2,

        /// <summary>
        /// this supports everything for debugging purposes.
        /// </summary>
        Level3 = 2,

        /// <summary>
        /// Names of the programs for the Level3 messages.
        /// </summary>
        Detailed = Level3,
        Verbose = Level3,
        Debug = Level3,
        Trace = Level3,
        AllData = Level3
    }
}
