/*
 * Writes log lines to the console and, when the configuration enables it, appends the same text to
 * a log file. Errors go to standard error with an "[Error] name: description" prefix. The file
 * switch and path are read once, at construction.
 */
using System;
using System.IO;
using DearFTP.Configurations;

namespace DearFTP
{
    class Logger
    {
        public bool WriteToFile { get; private set; }
        public string FilePath { get; private set; }

        private readonly object _fileLock = new object();

        public Logger(Configuration configuration)
        {
            WriteToFile = configuration.Server.LogFileEnabled;
            FilePath = configuration.Server.LogFilePath;
        }

        public void Log(string message)
        {
            if (WriteToFile)
            {
                LogToFile(message);
            }

            Console.WriteLine(message);
        }

        /// <summary>
        /// Writes a blank line to both outputs, used as a visual separator.
        /// </summary>
        public void Log()
        {
            if (WriteToFile)
            {
                LogToFile("");
            }

            Console.WriteLine();
        }

        public void LogError(string error, string description)
        {
            if (WriteToFile)
            {
                LogToFile("[Error] " + error + ": " + description);
            }

            Console.Error.WriteLine("[Error] " + error + ": " + description);
        }

        /// <summary>
        /// Each call opens, appends to and closes the file, so the text is on disk when the call
        /// returns.
        /// </summary>
        private void LogToFile(string content)
        {
            // Sessions log on several threads, and the file takes one writer at a time.
            lock (_fileLock)
                File.AppendAllText(FilePath, content + "\n");
        }
    }
}
