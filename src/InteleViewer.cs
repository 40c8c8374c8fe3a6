/*
 * Locates the viewer executable and, when it cannot be found, tells the user and may open an
 * installer web page. The constructor does the lookup once. An AlternateInteleViewerInstallPath
 * app setting wins if the config file exists and the setting is non-empty; otherwise the path
 * comes from a value under a HKEY_LOCAL_MACHINE key. When lookup fails, InstallPath is null or
 * points at a missing file, so callers check IsInstalled before launching. The session parameters
 * supply the server, user and session values that build the installer link and decide whether it
 * is offered.
 */
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace WelneTor
{
    public class InteleViewer
    {
        private const string RegPath = @"SOFTWARE\Intelerad Medical Systems\InteleViewer\";
        private const string KeyName = "CViewer Path";
        private const string ExeName = @"Inteleviewer.exe";

        private readonly InteleViewerSessionParameters sessionParameters;

        public InteleViewer(InteleViewerSessionParameters sessionParameters)
        {
            // With null parameters no lookup runs and InstallPath stays null, so IsInstalled
            // reports false because File.Exists returns false for null.
            if (sessionParameters != null)
            {
                this.sessionParameters = sessionParameters;
                SetInstallPath();
            }
        }

        public InteleViewerSessionParameters SessionParameters
        {
            get { return sessionParameters; }
        }

        public string InstallPath { get; private set; }

        public string InstallerURL
        {
            get
            {
                var sb = new StringBuilder();

                if (!String.IsNullOrEmpty(sessionParameters.Server))
                {
                    sb.Append(String.Format("http://{0}/InteleBrowser/ViewerInstallers", sessionParameters.Server));

                    if (!String.IsNullOrEmpty(sessionParameters.SessionId) && !String.IsNullOrEmpty(sessionParameters.User))
                    {
                        sb.Append(String.Format(@"?SID={0}&UserName={1}", sessionParameters.SessionId, sessionParameters.User));
                    }
                }

                return sb.ToString();
            }
        }

        public bool IsInstalled
        {
            get { return File.Exists(InstallPath); }
        }

        private bool ConfigFileExists
        {
            get { return File.Exists(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile); }
        }

        private string AlternateInstallPath
        {
            get { return ConfigurationManager.AppSettings["AlternateInteleViewerInstallPath"]; }
        }

        private void SetInstallPath()
        {
            // The config route is taken only when both conditions hold; an empty or absent setting
            // falls back to the registry.
            if (ConfigFileExists && !String.IsNullOrEmpty(AlternateInstallPath))
            {
                SetInstallPathFromConfig();
            }
            else
            {
                SetInstallPathFromRegistry();
            }
        }

        private void SetInstallPathFromConfig()
        {
            string alternatePath = Path.Combine(AlternateInstallPath, ExeName);

            // Unlike the registry route, a missing file here only shows a message and offers no
            // installer link, and InstallPath stays unset.
            if (File.Exists(alternatePath))
            {
                InstallPath = alternatePath;
            }
            else
            {
                MessageBox.Show("The alternate file path found in the config file does not exist.\n\nPlease contact your systems administrator for further assistance.",
                                Program.ProgramName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
            }
        }

        private void SetInstallPathFromRegistry()
        {
            try
            {
                // This default message covers both a missing key and a missing value; it is
                // replaced only when the value exists but the file does not.
                string message = "A valid install of InteleViewer could not be located.";
                RegistryKey pathKey = Registry.LocalMachine.OpenSubKey(RegPath);

                if (pathKey != null)
                {
                    // Registry.GetValue needs the full key name including the root hive, which
                    // pathKey.Name supplies, and it opens the key itself, so pathKey is only
                    // needed for its name and is closed right after.
                    object keyValue = Registry.GetValue(pathKey.Name, KeyName, null);
                    pathKey.Close();

                    if (keyValue != null)
                    {
                        // InstallPath is assigned before the existence check, so when the file is
                        // missing it still holds the expected path and IsInstalled returns false.
                        InstallPath = Path.Combine(keyValue.ToString(), ExeName);
                        if (File.Exists(InstallPath))
                        {
                            return;
                        }
                        message = "InteleViewer installation was located but the executable appears to be missing.\nInteleViewer may need to be re-installed.";
                    }
                }

                PromptInstaller(message);
            }
            catch (ObjectDisposedException)
            {
                MessageBox.Show("RegistryKey is closed, please contact your systems administrator for further assistance.",
                                Program.ProgramName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
            }
            catch (System.Security.SecurityException)
            {
                MessageBox.Show("Registry access is not permitted on this account, please contact your systems administrator for further assistance.",
                                Program.ProgramName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
            }
        }

        private void PromptInstaller(string message)
        {
            // The link is offered only when Server, User and SID are all present; answering Yes
            // hands the URL to Process.Start, which opens it through the shell.
            if (sessionParameters.IsValid)
            {
                DialogResult result = MessageBox.Show(String.Format("{0}\n\nDo you want to be redirected to the installer web page?", message),
                                                        Program.ProgramName,
                                                        MessageBoxButtons.YesNo,
                                                        MessageBoxIcon.Hand);

                if (result.Equals(DialogResult.Yes))
                {
                    Process.Start(InstallerURL);
                }
            }
            else
            {
                MessageBox.Show(String.Format("{0}\n\nCannot redirect to the installer web page because the URL is invalid.\n\nPlease contact your systems administrator for further assistance.", message),
                                Program.ProgramName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
            }
        }
    }
}
