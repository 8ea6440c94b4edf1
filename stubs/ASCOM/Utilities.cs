// Stands in for the ASCOM Platform: the Profile store, the trace logger and Util, keeping their
// files under the local application data folder (on Linux $XDG_DATA_HOME or ~/.local/share).
using System;
using System.IO;
using System.Linq;

namespace ASCOM.Utilities
{
    static class Folder
    {
        internal static string Of(params string[] parts) =>
            Path.Combine(new[] { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ASCOM" }.Concat(parts).ToArray());
    }

    /// <summary>
    /// Each driver's values live in one plain file, a line "subKey TAB name TAB value" each.
    /// </summary>
    public class Profile : IDisposable
    {
        public string DeviceType { get; set; }

        string FileOf(string driverId) => Folder.Of("Profile", DeviceType, driverId + ".txt");

        string[][] Read(string driverId) =>
            File.Exists(FileOf(driverId)) ? File.ReadAllLines(FileOf(driverId)).Select(l => l.Split(new[] { '\t' }, 3)).ToArray() : new string[0][];

        public string GetValue(string driverId, string name, string subKey, string defaultValue) =>
            Read(driverId).FirstOrDefault(l => l[0] == subKey && l[1] == name)?[2] ?? defaultValue;

        public void WriteValue(string driverId, string name, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(driverId)));
            File.WriteAllLines(FileOf(driverId), Read(driverId).Where(l => l[0] != "" || l[1] != name)
                .Select(l => string.Join("\t", l)).Concat(new[] { "\t" + name + "\t" + value }));
        }

        public void Register(string driverId, string description) => WriteValue(driverId, "", description);

        public void Unregister(string driverId) => File.Delete(FileOf(driverId));

        public void Dispose() { }
    }

    public class TraceLogger : IDisposable
    {
        readonly string file;

        /// <summary>An empty logFileName logs to Logs/(logFileType)(date).txt.</summary>
        public TraceLogger(string logFileName, string logFileType)
        {
            file = logFileName != "" ? logFileName : Folder.Of("Logs", logFileType + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        }

        public bool Enabled { get; set; }

        public void LogMessage(string identifier, string message) => LogMessage(identifier, message, false);

        /// <summary>hexDump adds the character codes of the message.</summary>
        public void LogMessage(string identifier, string message, bool hexDump)
        {
            if (!Enabled)
                return;
            if (hexDump)
                message += " (HEX " + string.Join(" ", message.Select(c => ((int)c).ToString("X2"))) + ")";
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss.fff ") + identifier.PadRight(22) + message + Environment.NewLine);
            }
        }

        public void Dispose() { }
    }

    public class Util : IDisposable
    {
        public void Dispose() { }
    }
}
