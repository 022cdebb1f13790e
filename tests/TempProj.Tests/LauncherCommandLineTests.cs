using System;
using Xunit;

namespace TempProj.Tests
{
    [Collection("launcher")]
    public class LauncherCommandLineTests
    {
        [Theory]
        [InlineData("http://localhost:8000", "http://localhost:8000/login")]
        [InlineData(null, "http://127.0.0.1:8000/login")]
        public void AppOpensFirstAnsweringServerInEdge(string serverUrl, string opened)
        {
            StandIns.Configure(serverUrl ?? StandIns.DeadUrl(), "127.0.0.2");

            // True only when the launcher process exits by itself within 30 s.
            Assert.True(StandIns.RunLauncher("--app"));
            Assert.Equal("msedge --app=" + opened + " --window-size=1366,860 --disable-features=Translate --disable-sync", StandIns.Record("msedge "));
        }

        [Fact]
        public void DirectLaunchWithAutoRdpStartsEdgeAndRdpWithoutWindow()
        {
            // With DIRECT_LAUNCH and AUTO_RDP set, an empty argument list is expected to start
            // both Edge and RDP and still exit without a window.
            StandIns.Configure("http://localhost:8000", "127.0.0.5", directLaunch: true, autoRdp: true);

            Assert.True(StandIns.RunLauncher(""));
            Assert.StartsWith("msedge --app=http://localhost:8000/login ", StandIns.Record("msedge "));
            Assert.EndsWith("full address:s:127.0.0.5", StandIns.Record("mstsc "));
        }

        [Fact]
        public void RdpStartsRdpAndReportsItBeforeExit()
        {
            StandIns.Configure("http://localhost:8000", "127.0.0.6");

            Assert.True(StandIns.RunLauncher("--rdp"));
            Assert.EndsWith("full address:s:127.0.0.6", StandIns.Record("mstsc "));
            // This record must appear before the process ends, as RunLauncher already returned
            // true above.
            Assert.StartsWith("rdp-connect hostname=" + Environment.MachineName + " device_name=", StandIns.Record("rdp-connect "));
        }
    }
}
