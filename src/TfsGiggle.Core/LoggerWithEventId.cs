/*
 * Adds methods to an NLog logger that log an exception at Error or Fatal level with an EventId
 * attached as the event property "EventId", for targets to read.
 */
using System;
using NLog;

namespace TfsGiggle.Core
{
    /// <summary>
    /// An NLog logger whose error and fatal events carry an EventId, as the property "EventId".
    /// </summary>
    public class LoggerWithEventId : Logger
    {
        public void ErrorExceptionWithEventId(EventId eventId, string message, Exception exception)
        {
            LogWithEventId(LogLevel.Error, eventId, message, exception);
        }

        public void FatalExceptionWithEventId(EventId eventId, string message, Exception exception)
        {
            LogWithEventId(LogLevel.Fatal, eventId, message, exception);
        }

        private void LogWithEventId(LogLevel level, EventId eventId, string message, Exception exception)
        {
            var logEvent = new LogEventInfo(level, Name, message) { Exception = exception };
            logEvent.Properties["EventId"] = eventId;
            // Passing this type as the wrapper type makes NLog report the caller's call site
            // rather than these methods.
            Log(typeof(LoggerWithEventId), logEvent);
        }
    }
}
