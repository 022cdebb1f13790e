using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using TeldaNex;
using Xunit;

namespace TempProj.Tests
{
    public class LauncherWindowTests
    {
        [Fact]
        public void WindowShowsSettingsAndStandbyWhenServerIsDown()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string serverUrl = "http://127.0.0.1:" + port;
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SOLBENIA_Config.ini"),
                "SERVER_URL=" + serverUrl + "\r\nRDP_HOST=127.0.0.2\r\nDIRECT_LAUNCH=0\r\nAUTO_RDP=0\r\n");

            string[] texts = null;
            string status = null;
            DateTime deadline = DateTime.Now.AddSeconds(20);
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (form == null) return;
                var all = Descendants(form).ToList();
                status = all.OfType<Label>().Select(l => l.Text).FirstOrDefault(t => t.Contains("Server") && !t.Contains("Address"));
                if ((status != null && status.Contains("Server Standby")) || DateTime.Now > deadline)
                {
                    texts = all.OfType<TextBox>().Select(t => t.Text).ToArray();
                    timer.Stop();
                    form.Close();
                }
            };
            timer.Start();
            SOLBENIALauncherForm.Main(new string[0]);

            Assert.Equal(new[] { serverUrl, "127.0.0.2" }, texts);
            Assert.Contains("Server Standby", status);
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child)) yield return grandChild;
            }
        }
    }
}
