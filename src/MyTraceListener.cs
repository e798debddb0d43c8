/*
 * Writes delimited trace output to a file and, once it grows past 1024 KiB, closes the listener
 * and truncates the file before writing the next message; the lock keeps the size check,
 * truncation and write together.
 */
namespace VelbeVio
{
    using System.Diagnostics;
    using System.IO;

    public class MyTraceListener : DelimitedListTraceListener
    {

        private string sLogFile;
        private object LogLock = new object();

        public MyTraceListener(string sFile) : base(sFile)
        {
            this.sLogFile = sFile;
        }

        public override void WriteLine(string message)
        {
            lock (this.LogLock)
            {
                FileInfo fileInfo = new FileInfo(this.sLogFile);
                // Integer division decides the limit: 1,049,599 bytes gives 1024 and is kept,
                // 1,049,600 gives 1025 and triggers truncation.
                if (fileInfo.Exists && (fileInfo.Length / 1024) > 1024)
                {
                    this.Close();
                    // FileMode.Create empties the existing file, and the stream is closed at once.
                    FileStream stream = fileInfo.Open(FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    stream.Close();
                }
                base.WriteLine(message);
            }
        }
    }
}
