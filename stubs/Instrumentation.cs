// Stand-in for the telemetry library (BingApps.Instrumentation). Nothing is sent: each event is
// appended as one line, its name and then its key=value pairs separated by tabs, to
// Instrumentation.log beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BingApps.Instrumentation
{
    public enum SendingType
    {
        NowAndWhenNetworkIsAvailable
    }

    public static class Common
    {
        // UTC, in the universal sortable form: 2026-12-14 06:19:28Z.
        public static string GetCurrentTimeStamp()
        {
            return DateTime.UtcNow.ToString("u");
        }
    }

    public class InstrumentationLogger
    {
        private static readonly InstrumentationLogger _instance = new InstrumentationLogger();
        private readonly string _logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instrumentation.log");

        public static InstrumentationLogger GetInstance()
        {
            return _instance;
        }

        public void Log(SendingType sendingType, Dictionary<string, string> values, string eventName)
        {
            StringBuilder line = new StringBuilder(eventName);
            foreach (var v in values)
            {
                line.Append('\t').Append(v.Key).Append('=').Append(v.Value);
            }
            lock (this)
            {
                File.AppendAllText(_logPath, line.ToString() + Environment.NewLine);
            }
        }
    }
}
