using System;
using System.IO;

namespace Logger
{
    /// <summary>
    /// Writes timestamped information and error lines to a log file named after the logger.
    /// </summary>
    public class ExceptionLogger
    {
        private static readonly object m_objLock = new object();
        private readonly string m_strLogFilePath;

        /// <summary>
        /// Creates a logger that appends to the file "name.log" beside the program.
        /// </summary>
        /// <param name="p_strName">Name of the log file, without extension.</param>
        public ExceptionLogger(string p_strName)
        {
            m_strLogFilePath = Path.Combine(AppContext.BaseDirectory, p_strName + ".log");
        }

        /// <summary>
        /// Log an information line.
        /// </summary>
        public void LogInformation(string p_strMessage)
        {
            WriteLine("INFO", p_strMessage);
        }

        /// <summary>
        /// Log an exception raised in the given class and function.
        /// </summary>
        public void LogError(string p_strClassName, string p_strFunction, Exception p_objException)
        {
            WriteLine("ERROR", p_strClassName + " " + p_strFunction + " " + p_objException);
        }

        /// <summary>
        /// Log an error message of the given class and function.
        /// </summary>
        public void LogError(string p_strClassName, string p_strFunction, string p_strMessage)
        {
            WriteLine("ERROR", p_strClassName + " " + p_strFunction + " " + p_strMessage);
        }

        /// <summary>
        /// Log an error message and its exception.
        /// </summary>
        public void LogError(string p_strClassName, string p_strFunction, string p_strMessage, Exception p_objException)
        {
            WriteLine("ERROR", p_strClassName + " " + p_strFunction + " " + p_strMessage + " " + p_objException);
        }

        private void WriteLine(string p_strLevel, string p_strMessage)
        {
            try
            {
                lock (m_objLock)
                {
                    File.AppendAllText(m_strLogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + p_strLevel + "] " + p_strMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // a log that can't be written must not stop the reader
            }
        }
    }
}
