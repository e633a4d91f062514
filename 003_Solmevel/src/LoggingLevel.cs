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
        /// This supports a list of messages but also exceptions.
        /// </summary>
        Level2 = 1,

        /// <summary>
        /// this supports everything for debugging purposes.
        /// </summary>
        Level3 = 2
    }
}
