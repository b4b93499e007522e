namespace TcIntegrationServiceUserPortManager
{
    using System;
    using System.Diagnostics;
    using System.Security.Principal;

    /// <summary>
    /// Checks of user names and ports against the machine, and removal of the users' http.sys URL
    /// reservations, through netsh as on Windows (http://+:port/ for HTTP, https://+:port/ for HTTPS).
    /// </summary>
    internal static class PortValidation
    {
        private const string NETSH = "netsh";
        private const string NETSH_SHOW_URLACL = "http show urlacl";
        private const string NETSH_DELETE_URLACL = "http delete urlacl url={0}";
        private const string URL_FORMAT = "{0}://+:{1}/";
        private const string RESERVED_URL = "Reserved URL";
        private const string RESERVED_USER = "User:";

        /// <summary>
        /// True when the name is an account of this machine or its domain ("DOMAIN\user").
        /// </summary>
        public static bool ValidateUser(string userName)
        {
            try
            {
                new NTAccount(userName).Translate(typeof(SecurityIdentifier));
                return true;
            }
            catch (IdentityNotMappedException)
            {
                // Mono maps no account name to a SID. There WindowsIdentity looks the name up among
                // the system's users and leaves Name empty for an unknown one.
                return Type.GetType("Mono.Runtime") != null && new WindowsIdentity(userName).Name == userName;
            }
            catch (ArgumentException)
            {
                // An empty name.
                return false;
            }
        }

        /// <summary>
        /// False when a URL reservation on the port (HTTP or HTTPS) belongs to another user or
        /// account; true when the port is free or reserved for this user.
        /// </summary>
        public static bool ValidatePort(string userName, string port)
        {
            int exitCode;
            var output = RunNetsh(NETSH_SHOW_URLACL, out exitCode);
            if (exitCode != 0)
            {
                throw new InvalidOperationException(output);
            }

            // Each reservation is a "Reserved URL : <url>" line followed by a "User: <account>" line.
            var onPort = false;
            foreach (var line in output.Split('\n'))
            {
                var text = line.Trim();
                if (text.StartsWith(RESERVED_URL))
                {
                    onPort = text.Substring(text.IndexOf(':') + 1).Contains(":" + port + "/");
                }
                else if (onPort && text.StartsWith(RESERVED_USER))
                {
                    if (!text.Substring(RESERVED_USER.Length).Trim().Equals(userName, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    onPort = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the URL reservation http(s)://+:port/; throws when netsh fails (for instance when
        /// there is no such reservation or the program is not run as administrator).
        /// </summary>
        public static void RemovePortReservation(string userName, string port, bool https)
        {
            var url = string.Format(URL_FORMAT, https ? "https" : "http", port);
            int exitCode;
            var output = RunNetsh(string.Format(NETSH_DELETE_URLACL, url), out exitCode);
            if (exitCode != 0)
            {
                throw new InvalidOperationException(string.Format("Removing the reservation {0} of {1} failed: {2}", url, userName, output.Trim()));
            }
        }

        private static string RunNetsh(string arguments, out int exitCode)
        {
            var startInfo = new ProcessStartInfo(NETSH, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }
    }
}
