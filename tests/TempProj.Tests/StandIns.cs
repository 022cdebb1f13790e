using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TempProj.Tests
{
    /// <summary>
    /// One StandIns is created before the first launcher test and disposed after the last.
    /// </summary>
    [CollectionDefinition("launcher")]
    public class LauncherCollection : ICollectionFixture<StandIns>
    {
    }

    // Starts the stand-ins in stubs/ for the tests: the attendance server on 127.0.0.1:8000, Edge where
    // Mono looks for it, and stubs/ as the current folder, where mstsc.exe is found. Each stand-in
    // appends its records to the file named by SOLBENIA_STUB_LOG.
    public class StandIns : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Five levels up from the build output, so this depends on how deep that folder is.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(Bin, "../../../../../stubs"));
        public static readonly string RecordFile = Path.Combine(Path.GetTempPath(), "solbenia-stub-records.log");
        private readonly Process server;

        public StandIns()
        {
            Environment.SetEnvironmentVariable("SOLBENIA_STUB_LOG", RecordFile);
            // The second path is not rooted under Unix, so it becomes a name inside Folder.
            foreach (string edge in new[] { "/Program Files (x86)/Microsoft/Edge/Application/msedge.exe",
                Path.Combine(Folder, @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(edge));
                // File.Copy without overwrite throws when the target exists.
                File.Delete(edge);
                File.Copy(Path.Combine(Folder, "msedge.exe"), edge);
            }
            Environment.CurrentDirectory = Folder;
            // With UseShellExecute false the server inherits SOLBENIA_STUB_LOG, and its script is
            // found in the current folder set above.
            server = Process.Start(new ProcessStartInfo("python3", "attendance_server.py") { UseShellExecute = false });
            // Waits up to 100 × 100 ms; setup carries on even if the server never answers.
            for (int i = 0; i < 100 && !Answers(8000); i++) Thread.Sleep(100);
        }

        public void Dispose()
        {
            server.Kill();
        }

        private static bool Answers(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static string DeadUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a free port, and after Stop nothing listens there.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        public static string ConfigPath => Path.Combine(Bin, "SOLBENIA_Config.ini");

        // Writes SOLBENIA_Config.ini beside the launcher and clears the stand-ins' records.
        public static void Configure(string serverUrl, string rdpHost, bool directLaunch = false, bool autoRdp = false)
        {
            File.WriteAllText(ConfigPath, "SERVER_URL=" + serverUrl + "\r\nRDP_HOST=" + rdpHost +
                "\r\nDIRECT_LAUNCH=" + (directLaunch ? 1 : 0) + "\r\nAUTO_RDP=" + (autoRdp ? 1 : 0) + "\r\n");
            // Emptied so that Record only finds lines from the current test.
            File.WriteAllText(RecordFile, "");
        }

        // Waits a while for a record line that starts with the prefix; null when none comes.
        public static string Record(string prefix)
        {
            for (int i = 0; i < 100; i++)
            {
                string line = File.ReadAllLines(RecordFile).FirstOrDefault(l => l.StartsWith(prefix));
                if (line != null) return line;
                Thread.Sleep(100);
            }
            return null;
        }

        // Runs the launcher as a user does, in its own process; true when it ended by itself.
        public static bool RunLauncher(string args)
        {
            using (Process launcher = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "SOLBENIALauncher.exe") + "\" " + args) { UseShellExecute = false }))
            {
                if (launcher.WaitForExit(30000)) return true;
                launcher.Kill();
                return false;
            }
        }
    }
}
