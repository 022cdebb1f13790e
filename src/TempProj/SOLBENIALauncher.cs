/*
 * Starts a Windows launcher that opens the attendance web app in a browser app window, opens a
 * Remote Desktop session, or shows a settings form. Main loads settings from an ini file beside
 * the executable into static fields. Command-line flags, the direct-launch setting or the form
 * then choose the path. Form buttons copy edits back into those statics and rewrite the file
 * before launching. Server reachability is probed with HEAD requests to the login page, with a
 * loopback address as fallback. An RDP launch writes a .rdp file, starts mstsc and reports the
 * connection to the server on a separate thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace TeldaNex
{
    /// <summary>
    /// The static settings below serve both the headless launch paths in Main and this form, so the
    /// form shows whatever LoadConfiguration read.
    /// </summary>
    public class SOLBENIALauncherForm : Form
    {
        private TextBox txtServerUrl;
        private TextBox txtRdpHost;
        private CheckBox chkDirectLaunch;
        private CheckBox chkAutoRdp;
        private Label lblStatus;
        private Button btnLaunchApp;
        private Button btnLaunchRdp;

        private static string AppTitle = "SOLBENIA IT Software Solutions - Attendance & HRMS Client";
        /// <summary>
        /// Primary server address; the config file and the form can replace it, and
        /// ResolveActiveServerUrl returns FallbackUrl only when this one fails to answer.
        /// </summary>
        private static string ServerUrl = "http://192.168.31.105:8000";
        /// <summary>
        /// Neither the config file nor the form writes this value.
        /// </summary>
        private static string FallbackUrl = "http://127.0.0.1:8000";
        private static string RdpHost = "192.168.31.105";
        /// <summary>
        /// These flags stay false unless the config file holds exactly "1" for them.
        /// </summary>
        private static bool DirectLaunch = false;
        private static bool AutoRdp = false;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for its message loop and clipboard.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Both calls must run before any form is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Load config
            LoadConfiguration();

            // Check CLI arguments overrides
            foreach (string arg in args)
            {
                // Matching is case-insensitive through ToLower, so "--RDP" also works. The first
                // recognised flag wins and unknown arguments are ignored. "--rdp" opens only the
                // RDP session, whatever AutoRdp says.
                if (arg.ToLower() == "--rdp" || arg.ToLower() == "-rdp")
                {
                    LaunchRdpSession(RdpHost);
                    return;
                }
                if (arg.ToLower() == "--app" || arg.ToLower() == "-app")
                {
                    // The server is probed first, so the window may open on the fallback address.
                    LaunchModernDesktopApp(ResolveActiveServerUrl());
                    return;
                }
            }

            // Check if DirectLaunch is enabled (and Shift is NOT pressed to bypass)
            if (DirectLaunch && (Control.ModifierKeys & Keys.Shift) != Keys.Shift)
            {
                // With AutoRdp set, the RDP session starts before the app window, and both open
                // without showing the form.
                if (AutoRdp)
                {
                    LaunchRdpSession(RdpHost);
                }
                LaunchModernDesktopApp(ResolveActiveServerUrl());
                return;
            }

            // Run interactive Professional Launcher UI
            Application.Run(new SOLBENIALauncherForm());
        }

        /// <summary>
        /// The health check is started without awaiting it. It must follow InitForm because it
        /// reads txtServerUrl and writes lblStatus.
        /// </summary>
        public SOLBENIALauncherForm()
        {
            InitForm();
            CheckServerHealthAsync();
        }

        private static void LoadConfiguration()
        {
            // Any read error is swallowed, leaving the defaults or any values already applied.
            // Each line is trimmed and matched by case-sensitive prefix. A later duplicate key
            // overrides an earlier one, and "#" lines and unknown keys are skipped. For example,
            // "DIRECT_LAUNCH= 1" becomes " 1", then "1" after trimming, so it is true, while
            // "DIRECT_LAUNCH=true" yields false.
            try
            {
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SOLBENIA_Config.ini");
                if (File.Exists(configPath))
                {
                    string[] lines = File.ReadAllLines(configPath);
                    foreach (string line in lines)
                    {
                        string trimmed = line.Trim();
                        if (trimmed.StartsWith("SERVER_URL="))
                            ServerUrl = trimmed.Substring("SERVER_URL=".Length).Trim();
                        else if (trimmed.StartsWith("RDP_HOST="))
                            RdpHost = trimmed.Substring("RDP_HOST=".Length).Trim();
                        else if (trimmed.StartsWith("DIRECT_LAUNCH="))
                            DirectLaunch = trimmed.Substring("DIRECT_LAUNCH=".Length).Trim() == "1";
                        else if (trimmed.StartsWith("AUTO_RDP="))
                            AutoRdp = trimmed.Substring("AUTO_RDP=".Length).Trim() == "1";
                    }
                }
                else
                {
                    // With no file present, the current defaults are written out so the file
                    // exists on the next run.
                    SaveConfiguration();
                }
            }
            catch { }
        }

        private static void SaveConfiguration()
        {
            // The whole file is rewritten with only the four keys and CRLF line ends, so any other
            // lines a user added are lost.
            try
            {
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SOLBENIA_Config.ini");
                string content = "# SOLBENIA IT Software Solutions - Desktop Client Configuration\r\n" +
                                 "SERVER_URL=" + ServerUrl + "\r\n" +
                                 "RDP_HOST=" + RdpHost + "\r\n" +
                                 "DIRECT_LAUNCH=" + (DirectLaunch ? "1" : "0") + "\r\n" +
                                 "AUTO_RDP=" + (AutoRdp ? "1" : "0") + "\r\n";
                File.WriteAllText(configPath, content);
            }
            catch { }
        }

        /// <summary>
        /// Blocks the caller for up to about 1.5 s on the primary and 1 s on the fallback.
        /// GetResponse throws on connection errors, timeouts and error statuses, and only a throw
        /// leads to the fallback probe. If the primary answers without throwing but with a status
        /// other than 200 or 302, ServerUrl is returned without trying the fallback.
        /// </summary>
        private static string ResolveActiveServerUrl()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerUrl + "/login");
                request.Timeout = 1500;
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Found)
                    {
                        return ServerUrl;
                    }
                }
            }
            catch
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(FallbackUrl + "/login");
                    request.Timeout = 1000;
                    request.Method = "HEAD";
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Found)
                        {
                            return FallbackUrl;
                        }
                    }
                }
                catch { }
            }
            // Reached when neither probe succeeds, so callers always get a URL: the primary one.
            return ServerUrl;
        }

        public static void LaunchModernDesktopApp(string targetUrl)
        {
            string loginUrl = targetUrl.TrimEnd('/') + "/login";
            string edgePath = @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe";
            // Edge is looked for in the x86 folder first, then Program Files. Chrome is looked for
            // the other way round, and Edge wins when both exist.
            if (!File.Exists(edgePath))
            {
                edgePath = @"C:\Program Files\Microsoft\Edge\Application\msedge.exe";
            }

            string chromePath = @"C:\Program Files\Google\Chrome\Application\chrome.exe";
            if (!File.Exists(chromePath))
            {
                chromePath = @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe";
            }

            ProcessStartInfo psi = new ProcessStartInfo();
            // Double quotes are percent-encoded so the URL cannot close the quoted --app value
            // early. The --app form opens the page in a window without browser tabs or an address
            // bar.
            psi.Arguments = "--app=\"" + loginUrl.Replace("\"", "%22") + "\" --window-size=1366,860 --disable-features=Translate --disable-sync";

            if (File.Exists(edgePath))
            {
                psi.FileName = edgePath;
            }
            else if (File.Exists(chromePath))
            {
                psi.FileName = chromePath;
            }
            else
            {
                // With no browser found, the URL itself becomes the file to start, and the
                // app-window arguments are cleared.
                psi.FileName = loginUrl;
                psi.Arguments = "";
            }

            try
            {
                // A failure is shown in a message box and not rethrown, so Main and the button
                // handler carry on.
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to launch SOLBENIA Desktop App: " + ex.Message, "SOLBENIA Desktop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static void LaunchRdpSession(string host)
        {
            try
            {
                // The file name is fixed, so each launch overwrites the previous temp file.
                string rdpFilePath = Path.Combine(Path.GetTempPath(), "SOLBENIA_Attendance_Session.rdp");
                // The host goes verbatim into "full address". The rest asks for full screen
                // (screen mode id 2) at 1920x1080, 32-bit colour and a credentials prompt.
                string fileContent = "full address:s:" + host + "\r\n" +
                                     "screen mode id:i:2\r\n" +
                                     "desktopwidth:i:1920\r\n" +
                                     "desktopheight:i:1080\r\n" +
                                     "session bpp:i:32\r\n" +
                                     "compression:i:1\r\n" +
                                     "keyboardhook:i:2\r\n" +
                                     "audiomode:i:0\r\n" +
                                     "redirectprinters:i:1\r\n" +
                                     "redirectclipboard:i:1\r\n" +
                                     "authentication level:i:2\r\n" +
                                     "prompt for credentials:i:1\r\n";
                File.WriteAllText(rdpFilePath, fileContent);
                // The path is quoted because the temp folder can contain spaces.
                Process.Start("mstsc.exe", "\"" + rdpFilePath + "\"");

                // Log RDP connection alert to server in background
                new Thread(() =>
                {
                    // A new Thread is a foreground thread by default, so in the direct-launch
                    // paths the process stays alive until this request ends. It re-probes the
                    // server, which can take about 2.5 s, then posts with a 3 s timeout. Every
                    // failure here is silently dropped.
                    try
                    {
                        string activeUrl = ResolveActiveServerUrl();
                        HttpWebRequest logReq = (HttpWebRequest)WebRequest.Create(activeUrl + "/wfh/monitoring/rdp-connect");
                        logReq.Method = "POST";
                        logReq.Timeout = 3000;
                        logReq.ContentType = "application/x-www-form-urlencoded";
                        
                        // Both values are URL-escaped for the form encoding. device_name carries
                        // the OS version string, not a device name.
                        byte[] payload = System.Text.Encoding.UTF8.GetBytes(
                            "hostname=" + Uri.EscapeDataString(Environment.MachineName) + 
                            "&device_name=" + Uri.EscapeDataString(Environment.OSVersion.ToString())
                        );
                        // ContentLength must be set before GetRequestStream opens the body.
                        logReq.ContentLength = payload.Length;
                        using (Stream stream = logReq.GetRequestStream())
                        {
                            stream.Write(payload, 0, payload.Length);
                        }
                        // The response is only fetched so the request completes, and its body is
                        // ignored.
                        using (WebResponse res = logReq.GetResponse()) { }
                    }
                    catch { }
                }).Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error opening RDP connection: " + ex.Message, "RDP Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The header is docked to the top at 90 px. Everything else sits at absolute positions
        /// inside configPanel, which starts just below it at y=105.
        /// </summary>
        private void InitForm()
        {
            this.Text = AppTitle;
            this.Size = new Size(620, 520);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.BackColor = Color.FromArgb(248, 250, 252);
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            // Header panel
            Panel headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Height = 90;
            headerPanel.BackColor = Color.FromArgb(15, 23, 42); // Obsidian charcoal

            Label titleLabel = new Label();
            titleLabel.Text = "⚡ SOLBENIA IT SOFTWARE SOLUTIONS";
            titleLabel.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(59, 130, 246);
            titleLabel.Location = new Point(24, 18);
            titleLabel.AutoSize = true;
            headerPanel.Controls.Add(titleLabel);

            Label subtitleLabel = new Label();
            subtitleLabel.Text = "Attendance & HRMS Native Desktop Client & RDP Terminal Connector";
            subtitleLabel.Font = new Font("Segoe UI", 8.5f, FontStyle.Regular);
            subtitleLabel.ForeColor = Color.FromArgb(148, 163, 184);
            subtitleLabel.Location = new Point(25, 48);
            subtitleLabel.AutoSize = true;
            headerPanel.Controls.Add(subtitleLabel);

            this.Controls.Add(headerPanel);

            // Configurations panel
            Panel configPanel = new Panel();
            configPanel.Location = new Point(24, 105);
            configPanel.Size = new Size(556, 350);

            Label lblServer = new Label() { Text = "SOLBENIA Attendance Server Web Address:", Location = new Point(0, 5), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
            // The text boxes and check boxes start from the static settings, so they show the
            // loaded config.
            txtServerUrl = new TextBox() { Text = ServerUrl, Location = new Point(0, 28), Width = 556, Font = new Font("Consolas", 10f) };

            Label lblRdp = new Label() { Text = "Remote Desktop (RDP) Terminal IP / Host:", Location = new Point(0, 68), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
            txtRdpHost = new TextBox() { Text = RdpHost, Location = new Point(0, 91), Width = 556, Font = new Font("Consolas", 10f) };

            lblStatus = new Label() { Text = "Checking server connection...", Location = new Point(0, 130), AutoSize = true, ForeColor = Color.FromArgb(71, 85, 105), Font = new Font("Segoe UI", 8.5f, FontStyle.Italic) };

            // These check boxes only change the next start-up behaviour, once SaveFormValues
            // stores them.
            chkDirectLaunch = new CheckBox() { Text = "Remember and launch SOLBENIA Desktop App directly on click", Checked = DirectLaunch, Location = new Point(0, 160), Width = 550, AutoSize = true };
            chkAutoRdp = new CheckBox() { Text = "Automatically launch RDP connection together with Web App", Checked = AutoRdp, Location = new Point(0, 190), Width = 550, AutoSize = true };

            // Action Buttons
            btnLaunchApp = new Button();
            btnLaunchApp.Text = "🚀 Launch SOLBENIA Desktop App (Pure App Mode)";
            btnLaunchApp.Font = new Font("Segoe UI", 10.5f, FontStyle.Bold);
            btnLaunchApp.BackColor = Color.FromArgb(37, 99, 235);
            btnLaunchApp.ForeColor = Color.White;
            btnLaunchApp.FlatStyle = FlatStyle.Flat;
            btnLaunchApp.FlatAppearance.BorderSize = 0;
            btnLaunchApp.Size = new Size(330, 48);
            btnLaunchApp.Location = new Point(0, 230);
            btnLaunchApp.Cursor = Cursors.Hand;
            // Settings are saved before launching. The app opens on the typed URL with no
            // reachability probe or fallback, and RDP follows only when that box is ticked.
            // Closing the form ends Application.Run, so Main returns.
            btnLaunchApp.Click += (s, e) =>
            {
                SaveFormValues();
                LaunchModernDesktopApp(txtServerUrl.Text.Trim());
                if (chkAutoRdp.Checked)
                {
                    LaunchRdpSession(txtRdpHost.Text.Trim());
                }
                this.Close();
            };

            btnLaunchRdp = new Button();
            btnLaunchRdp.Text = "🖥\uFE0F Connect RDP";
            btnLaunchRdp.Font = new Font("Segoe UI", 10f, FontStyle.Bold);
            btnLaunchRdp.BackColor = Color.FromArgb(245, 158, 11);
            btnLaunchRdp.ForeColor = Color.Black;
            btnLaunchRdp.FlatStyle = FlatStyle.Flat;
            btnLaunchRdp.FlatAppearance.BorderSize = 0;
            btnLaunchRdp.Size = new Size(210, 48);
            btnLaunchRdp.Location = new Point(346, 230);
            btnLaunchRdp.Cursor = Cursors.Hand;
            // Unlike the app button, this button leaves the form open.
            btnLaunchRdp.Click += (s, e) =>
            {
                SaveFormValues();
                LaunchRdpSession(txtRdpHost.Text.Trim());
            };

            Label helpLabel = new Label();
            helpLabel.Text = "💡 Tip: Hold Shift while launching to open this configuration dialog anytime.";
            helpLabel.ForeColor = Color.FromArgb(148, 163, 184);
            helpLabel.Font = new Font("Segoe UI", 8f);
            helpLabel.Location = new Point(0, 290);
            helpLabel.AutoSize = true;

            configPanel.Controls.AddRange(new Control[] {
                lblServer, txtServerUrl, lblRdp, txtRdpHost, lblStatus,
                chkDirectLaunch, chkAutoRdp, btnLaunchApp, btnLaunchRdp, helpLabel
            });

            this.Controls.Add(configPanel);
        }

        /// <summary>
        /// Copies the trimmed UI values into the statics, then writes the file. Empty text boxes
        /// are stored as empty values.
        /// </summary>
        private void SaveFormValues()
        {
            ServerUrl = txtServerUrl.Text.Trim();
            RdpHost = txtRdpHost.Text.Trim();
            DirectLaunch = chkDirectLaunch.Checked;
            AutoRdp = chkAutoRdp.Checked;
            SaveConfiguration();
        }

        /// <summary>
        /// Declared async void so the constructor can start it. All exceptions are caught inside,
        /// because one escaping here would go unobserved by any caller. The await resumes on the UI
        /// thread, which lets the label be updated directly. Only the URL present when the form
        /// opened is checked.
        /// </summary>
        private async void CheckServerHealthAsync()
        {
            try
            {
                string url = txtServerUrl.Text.Trim();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "/login");
                request.Timeout = 2500;
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    // A non-throwing answer other than 200 or 302 leaves the "Checking server
                    // connection..." text unchanged.
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Found)
                    {
                        lblStatus.Text = "🟢 SOLBENIA Server Connected: " + url + " (HTTP 200 OK)";
                        lblStatus.ForeColor = Color.FromArgb(22, 101, 52); // Green
                    }
                }
            }
            catch (Exception ex)
            {
                // Error statuses also land here, since GetResponseAsync throws for them, and the
                // exception message is shown as is.
                lblStatus.Text = "🟡 Server Standby / Local Network: " + ex.Message;
                lblStatus.ForeColor = Color.FromArgb(180, 83, 9); // Amber
            }
        }
    }
}
