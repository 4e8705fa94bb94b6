/*
 * An Exception subclass, marked serializable, whose two constructors pass a message and optional
 * inner exception straight to Exception.
 */
using System;

namespace Tornetec.SetupGen.Logging
{
    [System.Serializable]
    public class LoggingException : Exception
    {
        public LoggingException(string msg)
            : base(msg)
        {
        }

        public LoggingException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
