using System;

namespace Tornetec.SetupGen.Logging
{
    /// <summary>
    /// The targets a logger writes to; modes can be combined.
    /// </summary>
    [Flags]
    public enum Modes
    {
        /// <summary>
        /// Log to the console
        /// </summary>
        Console = 1,

        /// <summary>
        /// Log to a text file
        /// </summary>
        File = 2,

        /// <summary>
        /// Log to a log4j XML file
        /// </summary>
        XmlFile = 4,

        /// <summary>
        /// Log to console, text file and XML file
        /// </summary>
        All = Console | File | XmlFile
    }
}
