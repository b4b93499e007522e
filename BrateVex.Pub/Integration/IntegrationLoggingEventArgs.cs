using System;

namespace BrateVex.Pub.Integration
{
    /// <summary>
    /// Raised by the framework so that plug-in messages reach the platform log. The arguments are
    /// the plug-in's own: an Exception first, or the parts of a message.
    /// </summary>
    public class IntegrationLoggingEventArgs : EventArgs
    {
        public delegate void IntegrationLoggingEvtHandler(object sender, IntegrationLoggingEventArgs e);

        public object[] args;

        public IntegrationLoggingEventArgs(params object[] args)
        {
            this.args = args ?? new object[0];
        }
    }
}
