/*
 * Appends UTF-8 text lines to elronex.log, resolved against the working directory, only when
 * LogToFile is true; the file is opened and closed again on each call.
 */
using System;
using System.IO;
using System.Text;
namespace ElroNex
{
    public class Log
    {
        private string filename = "elronex.log";
        public Log()
        {
        }

        public bool LogToFile = false;
        public static readonly Log Instance = new Log();

        public void WriteLine(String message)
        {
            if (LogToFile)
            {
                message += "\n";
                using (FileStream fs = new FileStream(filename, FileMode.Append))
                {
                    byte[] msg = Encoding.UTF8.GetBytes(message);
                    fs.Write(msg, 0, msg.Length);
                }
            }
        }
    }
}
