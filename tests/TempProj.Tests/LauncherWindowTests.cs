using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TeldaNex;
using Xunit;

namespace TempProj.Tests
{
    [Collection("launcher")]
    public class LauncherWindowTests
    {
        [Theory]
        [InlineData(null, "Server Standby")]
        [InlineData("http://127.0.0.1:8000", "SOLBENIA Server Connected")]
        public void WindowShowsSettingsAndServerStatus(string serverUrl, string status)
        {
            serverUrl = serverUrl ?? StandIns.DeadUrl();
            StandIns.Configure(serverUrl, "127.0.0.2");
            string[] shown = null;

            bool closedByTest = OpenWindow(form =>
            {
                // Returning false keeps the window open and retries on the next tick, since the
                // status label may change only after the server check.
                if (!Field<Label>(form, "lblStatus").Text.Contains(status)) return false;
                shown = new[] { Field<TextBox>(form, "txtServerUrl").Text, Field<TextBox>(form, "txtRdpHost").Text };
                return true;
            });

            Assert.True(closedByTest);
            // A deadline close also sets closedByTest, so this check is what fails when the status
            // never appeared: shown stays null.
            Assert.Equal(new[] { serverUrl, "127.0.0.2" }, shown);
        }

        [Fact]
        public void ConnectRdpSavesTypedSettingsAndStartsRdp()
        {
            StandIns.Configure(StandIns.DeadUrl(), "127.0.0.2");

            // The step returns true right after the click, so the window is closed by the test on
            // the first tick.
            OpenWindow(form =>
            {
                Field<TextBox>(form, "txtServerUrl").Text = "http://localhost:8000";
                Field<TextBox>(form, "txtRdpHost").Text = "127.0.0.3";
                Field<Button>(form, "btnLaunchRdp").PerformClick();
                return true;
            });

            Assert.EndsWith("full address:s:127.0.0.3", StandIns.Record("mstsc "));
            string[] saved = File.ReadAllLines(StandIns.ConfigPath);
            Assert.Contains("SERVER_URL=http://localhost:8000", saved);
            Assert.Contains("RDP_HOST=127.0.0.3", saved);
        }

        [Fact]
        public void LaunchAppWithAutoRdpOpensTypedServerStartsRdpAndCloses()
        {
            StandIns.Configure(StandIns.DeadUrl(), "127.0.0.2");
            bool clicked = false;

            // The first tick types the settings and clicks; any later tick returns true, so the
            // test closes the window only if it stayed open.
            bool closedByTest = OpenWindow(form =>
            {
                if (clicked) return true;
                Field<TextBox>(form, "txtServerUrl").Text = "http://localhost:8000";
                Field<TextBox>(form, "txtRdpHost").Text = "127.0.0.4";
                Field<CheckBox>(form, "chkAutoRdp").Checked = true;
                clicked = true;
                Field<Button>(form, "btnLaunchApp").PerformClick();
                return false;
            });

            // False means the window closed itself after Launch App, before the next 200 ms tick.
            Assert.False(closedByTest);
            Assert.StartsWith("msedge --app=http://localhost:8000/login ", StandIns.Record("msedge "));
            Assert.EndsWith("full address:s:127.0.0.4", StandIns.Record("mstsc "));
        }

        [Fact]
        public void FirstStartCreatesConfigWithBuiltInSettings()
        {
            File.Delete(StandIns.ConfigPath);
            // Statics are per AppDomain, so LoadConfiguration runs here with none of the form's
            // static state from earlier tests.
            AppDomain firstStart = AppDomain.CreateDomain("first start", null, AppDomain.CurrentDomain.SetupInformation);
            firstStart.DoCallBack(LoadConfiguration);
            AppDomain.Unload(firstStart);

            // The built-in defaults written on first start, with CRLF line ends and a header
            // comment line.
            Assert.Equal("# SOLBENIA IT Software Solutions - Desktop Client Configuration\r\nSERVER_URL=http://192.168.31.105:8000\r\n" +
                "RDP_HOST=192.168.31.105\r\nDIRECT_LAUNCH=0\r\nAUTO_RDP=0\r\n", File.ReadAllText(StandIns.ConfigPath));
        }

        private static void LoadConfiguration()
        {
            typeof(SOLBENIALauncherForm).GetMethod("LoadConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        private static T Field<T>(Form form, string name)
        {
            // Reads a private instance field; a misspelled name makes GetField return null and the
            // call throw.
            return (T)typeof(SOLBENIALauncherForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Opens the window through Main, as the program does, and calls step on it until step says it
        // is done (then the test closes it) or 20 s pass; false when the window closed by itself first.
        private static bool OpenWindow(Func<Form, bool> step)
        {
            bool closedByTest = false;
            DateTime deadline = DateTime.Now.AddSeconds(20);
            // A Windows Forms timer ticks on the thread running the message loop, so step runs on
            // the UI thread once Main starts it.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (form == null) return;
                if (step(form) || DateTime.Now > deadline)
                {
                    closedByTest = true;
                    form.Close();
                }
            };
            timer.Start();
            // Main blocks until the window closes, whether closed by the timer or by the form
            // itself.
            SOLBENIALauncherForm.Main(new string[0]);
            timer.Dispose();
            return closedByTest;
        }
    }
}
