/*
 * Appends each message as one line to Log.txt in the application's base directory; File.AppendText
 * creates the file if it is absent.
 */
using System;
using JallaLor;
using System.IO;

namespace PowerRIP
{
    class JobLogger
    {
        public JobLogger()
        {
 
        }

        public static void Log(string message)
        {
            string logFilePath = AppDomain.CurrentDomain.BaseDirectory + "Log.txt";

            using (StreamWriter sw = File.AppendText(logFilePath))
            {
                sw.WriteLine(message); 
            }
        }
    }
}
