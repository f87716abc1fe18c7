/*
 * Collects the messages of MSBuild error events into a list that callers read through Errors after
 * a build. The stored verbosity and parameters do not affect what is collected.
 */
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace CreamXStudio
{
    class ErrorLogger : ILogger
    {
        public List<string> Errors { get { return errors; } }
        List<string> errors = new List<string>();
        private LoggerVerbosity verbosity = LoggerVerbosity.Normal;
        private string parameters;
        string ILogger.Parameters { get { return parameters; } set { parameters = value; } }
        LoggerVerbosity ILogger.Verbosity { get { return verbosity; } set { verbosity = value; } }

        public void Initialize(IEventSource eventSource)
        {
            if (eventSource != null)
            {
                // Only errors are collected, because warnings and other events are not subscribed.
                eventSource.ErrorRaised += new BuildErrorEventHandler(ErrorRaised);
            }
        }

        public void Shutdown()
        {
        }

        void ErrorRaised(object sender, BuildErrorEventArgs e)
        {
            errors.Add(e.Message);
        }
    }
}
