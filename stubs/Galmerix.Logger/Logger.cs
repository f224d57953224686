// Stand-in for the Galmerix.Logger library, which no package registry serves: only the members
// PelriVan calls. It appends one timestamped line a message to FileLocation/FileName.
using System;
using System.IO;

namespace Galmerix.Logger
{
    public static class Log
    {
        public enum MessageType
        {
            Information
        }
    }

    public class Logger
    {
        public enum LogTypes
        {
            File
        }

        public LogTypes LogType { get; set; }
        public string FileLocation { get; set; }
        public string FileName { get; set; }

        public void RecordMessage(string message, Log.MessageType messageType)
        {
            lock (this)
            {
                File.AppendAllText(Path.Combine(FileLocation, FileName),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, messageType, message, Environment.NewLine));
            }
        }
    }
}
