/*
 * Runs the built program under mono as a child process with one link argument and checks its
 * standard output to see which viewer folder it started from. The folder comes either from the
 * registry value written by Register or from an AlternateInteleViewerInstallPath app setting,
 * which must win over the registry. InstallerURL is checked directly from the link. The static
 * constructor points MONO_REGISTRY_PATH at a fresh folder, so launched processes inherit the same
 * registry.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WelneTor.Tests
{
    /// <summary>
    /// Each test registers the viewer folder it needs in a temporary Mono registry, which this
    /// process and the launchers it starts share; the tests of this class run one at a time.
    /// </summary>
    public class InteleViewerTests
    {
        private const string Link = "pacs://pacs.example.org/InteleBrowser?user=jdoe&sid=ABC123&sessionId=42";
        /// <summary>
        /// The sessionId value is absent because GetArguments leaves it out.
        /// </summary>
        private const string Started = "viewer started: -baseURL:https://pacs.example.org -user:jdoe -sid:ABC123";

        private static readonly string StandIn = FindStandIn();

        static InteleViewerTests()
        {
            // Setting this in the static constructor puts it in place before the first registry
            // access and before any child process copies the environment.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        [Fact]
        public void StartsTheViewerFoundThroughTheRegistry()
        {
            Register(StandIn);

            Assert.Contains(Started, Launch(typeof(Program).Assembly.Location));
        }

        [Fact]
        public void StartsTheViewerFoundThroughTheConfigSettingBeforeTheRegistry()
        {
            // The registry points at an empty folder, so Started can only appear if the config
            // setting is read first.
            Register(NewFolder());
            string folder = NewFolder();
            string exe = Path.Combine(folder, "WelneTor.exe");
            // The copy gets its own .config file, which leaves the built assembly's config
            // untouched.
            File.Copy(typeof(Program).Assembly.Location, exe);
            File.WriteAllText(exe + ".config", String.Format("<configuration><appSettings><add key=\"AlternateInteleViewerInstallPath\" value=\"{0}\" /></appSettings></configuration>", StandIn));

            Assert.Contains(Started, Launch(exe));
        }

        [Fact]
        public void InstallerURLHasTheQueryOnlyWithSessionIdAndIsEmptyWithoutServer()
        {
            Register(StandIn);

            // The query, with SID taken from sessionId and UserName from user, appears only when
            // sessionId is present; the scheme is http, not the https that GetArguments uses.
            Assert.Equal("http://pacs.example.org/InteleBrowser/ViewerInstallers?SID=42&UserName=jdoe", InstallerURL(Link));
            Assert.Equal("http://pacs.example.org/InteleBrowser/ViewerInstallers", InstallerURL("pacs://pacs.example.org/InteleBrowser?user=jdoe&sid=ABC123"));
            Assert.Equal(String.Empty, InstallerURL("InteleBrowser?user=jdoe&sid=ABC123&sessionId=42"));
        }

        private static string InstallerURL(string link)
        {
            return new InteleViewer(new InteleViewerSessionParameters(new[] { link })).InstallerURL;
        }

        private static void Register(string folder)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Intelerad Medical Systems\InteleViewer\"))
            {
                key.SetValue("CViewer Path", folder);
            }
        }

        private static string Launch(string exe)
        {
            // Both paths are quoted, so a path containing spaces stays a single argument.
            var startInfo = new ProcessStartInfo("mono", String.Format("\"{0}\" \"{1}\"", exe, Link));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;

            using (Process process = Process.Start(startInfo))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // redirected pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        private static string FindStandIn()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The walk goes up one parent at a time from the test output folder until it reaches a
            // folder that holds stubs/viewer.
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "viewer")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "stubs", "viewer");
        }
    }
}
