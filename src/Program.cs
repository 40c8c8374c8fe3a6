/*
 * Entry point that parses the link, locates the viewer (which may show dialogs while doing so) and
 * starts it with the rebuilt switches. It launches only when the parameters are valid and the
 * executable exists; otherwise it exits without launching.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace WelneTor
{
    public class Program
    {
        public const string ProgramName = "ZENTANOR InteleViewer Launcher";

        public static void Main(string [] args)
        {
            var parameters = new InteleViewerSessionParameters(args);
            var viewer = new InteleViewer(parameters);

            if (parameters.IsValid && viewer.IsInstalled)
            {
                StartProcess(viewer.InstallPath, parameters.GetArguments());
            }
        }

        public static void StartProcess(string fileName, string arguments)
        {
            Process process = new Process();

            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            // The launched process is not waited on, so the launcher exits right after starting
            // it.
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = fileName;

            process.StartInfo = startInfo;
            process.Start();
        }
    }
}
