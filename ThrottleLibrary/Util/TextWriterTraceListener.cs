using System;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Writes each trace line to a file, flushed at once so the log survives a crash.
    /// </summary>
    public class TextWriterTraceListener : System.Diagnostics.TextWriterTraceListener
    {
        public TextWriterTraceListener(String path) : base(path)
        {
        }

        public override void WriteLine(string message)
        {
            base.WriteLine(message);
            Flush();
        }
    }
}
