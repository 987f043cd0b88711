/*
 * Holds one reported message as plain public fields: its UTC time, category, text and source
 * location, plus the exception, stack text and thread it came from.
 */
using System;
using System.Threading;

namespace Velletra.Base.ProcessSys
{
    public class MessageReport
    {
        public DateTime timeUtc;
        public string category;
        public string message;
        public string sourceLocation;

        public Exception originatingException;
        public string originatingStack;
        public Thread threadSource;
    }
}
