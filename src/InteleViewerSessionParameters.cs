using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WelneTor
{
    public class InteleViewerSessionParameters
    {
        private const string URIScheme = "pacs://";
        private const string UserTag = "user";
        private const string SIDTag = "sid";
        private const string SessionIdTag = "sessionId";
        /// <summary>
        /// Name and value must match the whole piece; a value with characters outside the set is
        /// dropped without notice.
        /// </summary>
        private const string ArgumentPattern = @"^(\w*)=([\w-.:/]*)$";

        private Dictionary<string, string> arguments;

        public InteleViewerSessionParameters(string[] args)
        {
            ParseArguments(args);
        }

        public string Server { get; private set; }

        /// <summary>
        /// Keys are unique, so SingleOrDefault never meets duplicates; an absent key yields the
        /// default pair, whose Value is null.
        /// </summary>
        public string User
        {
            get { return arguments.SingleOrDefault(a => a.Key.Equals(UserTag)).Value; }
        }

        public string SID
        {
            get { return arguments.SingleOrDefault(a => a.Key.Equals(SIDTag)).Value; }
        }

        public string SessionId
        {
            get { return arguments.SingleOrDefault(a => a.Key.Equals(SessionIdTag)).Value; }
        }

        public bool IsValid
        {
            get
            {
                return !String.IsNullOrEmpty(Server) && !String.IsNullOrEmpty(User) && !String.IsNullOrEmpty(SID);
            }
        }

        /// <summary>
        /// Produces one "-name:value " switch per entry, trailing space included, skipping
        /// sessionId; e.g. user=u1 and sid=s1 give "-user:u1 -sid:s1 " alongside a -baseURL switch.
        /// </summary>
        public string GetArguments()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var argument in arguments)
            {
                if (argument.Key != SessionIdTag)
                {
                    sb.Append(String.Format("-{0}:{1} ", argument.Key, argument.Value));
                }
            }

            return sb.ToString();
        }

        private void ParseArguments(string[] args)
        {
            arguments = new Dictionary<string, string>(StringComparer.Ordinal);

            if (args != null && args.Length > 0)
            {
                string[] commandLines = args[0].Split(new char[] { '?' });

                foreach (var commandLine in commandLines)
                {
                    if (commandLine.StartsWith(URIScheme))
                    {
                        ParseServer(commandLine);
                    }
                    else
                    {
                        ParseVariables(commandLine);
                    }
                }
            }
        }

        private void ParseServer(string serverLine)
        {
            string server = serverLine.Replace(URIScheme, String.Empty);

            if (server.Length > 0)
            {
                var serverIndex = server.LastIndexOf('/');
                if (serverIndex > 0)
                {
                    Server = server.Substring(0, serverIndex);
                    // The derived baseURL entry always uses https and passes through ParseLine
                    // like any other pair.
                    ParseLine(String.Format("baseURL=https://{0}", Server));
                }
            }
        }

        private void ParseVariables(string variableLine)
        {
            string[] commandLines = variableLine.Split(new char[] { '&' });

            foreach (var commandLine in commandLines)
            {
                // Pieces without '=' are ignored; pieces with it must still match ArgumentPattern.
                if (commandLine.Contains("="))
                {
                    ParseLine(commandLine);
                }
            }
        }

        private void ParseLine(string line)
        {
            Match match = Regex.Match(line, ArgumentPattern);

            if (match.Success)
            {
                var parameter = match.Groups[1].ToString();
                var argument = match.Groups[2].ToString();

                // Add throws ArgumentException on a repeated name, such as a second user= pair or
                // a supplied baseURL alongside the derived one.
                arguments.Add(parameter, argument);
            }
        }
    }
}
