/*
 * Writes log text to a file opened in one of three modes: appended to the named file, written to a
 * new time-stamped file beside it, or written to the named file recreated from empty. The
 * constructor opens the stream, wraps it in a StreamWriter and writes a dated header. Each Write
 * then flushes both writer and stream, so text reaches the file at once. Dispose closes the writer
 * and, with it, the file.
 */
using System;
using System.IO;

namespace Eltalor
{
    /// <summary>
    /// This implementation is not good design. But acceptable as a simple logger.
    /// </summary>
    public class FileLogger : ILogger
    {
        private FileStream logfile;
        private StreamWriter writer;

        public FileLogger(string filename, FileLoggerMode mode)
        {
            switch (mode)
            {
                case FileLoggerMode.Append:
                    // FileMode.Append creates the file when it does not exist yet.
                    this.logfile = new FileStream(filename, FileMode.Append);
                    break;
                case FileLoggerMode.Cyclic:
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                    var extension = Path.GetExtension(filename);
                    // Cyclic mode writes into the given file's folder with a time stamp in the
                    // name; "log.txt" becomes "log_20240101T120000.txt" style names.
                    this.logfile = new FileStream(Path.Combine(Path.GetDirectoryName(filename), fileNameWithoutExtension + "_" + DateTime.Now.ToString("s").Replace(":", "").Replace("-", "") + extension), FileMode.Create);
                    break;
                case FileLoggerMode.New:
                    this.logfile = new FileStream(filename, FileMode.Create);
                    break;
            }
            this.writer = new StreamWriter(this.logfile);

            // A blank line separates this session's header from text left by earlier sessions in
            // the appended file.
            if (mode == FileLoggerMode.Append)
                this.Write("\r\n");
            this.Write("--- " + DateTime.Now.ToString() + " ---\r\n");
            // FileStream.Name is the full path actually opened, so in Cyclic mode Name holds the
            // time-stamped file name.
            this.Name = logfile.Name;
        }

        #region ILogger メンバ

        public string Name { get; private set; }

        void ILogger.SetLoggerName(string name)
        {
            // The name comes from the file, so renaming through the interface throws.
            throw new NotSupportedException();
        }

        public void Write(string info)
        {
            this.writer.Write(info);
            this.writer.Flush();
            this.logfile.Flush();
        }

        public void Write(Notice item, string format, LoggerOptions options)
        {
            string buf = item.ToString(format);
            if (options.Contains(LoggerOptions.RemoveCRLF))
            {
                // Every CR and every LF becomes one '-', so "a\r\nb" is written as "a--b".
                buf = buf.Replace('\r','-').Replace('\n','-');
            }
            this.writer.Write(buf);
            this.writer.Flush();
            this.logfile.Flush();
        }

        /// <summary>
        /// Closes the writer and with it the file.
        /// </summary>
        public void Dispose()
        {
            this.writer.Close();
        }
        #endregion

        #region utility methods
        public void WriteLine(string msg)
        {
            this.Write(msg + "\r\n");
        }
        public void WriteLine()
        {
            this.Write("\r\n");
        }
        #endregion
    }
}
