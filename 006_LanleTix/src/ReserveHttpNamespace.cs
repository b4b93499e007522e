using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LanleTix
{
    /// <summary>
    /// http.sys URL reservations (URL ACLs), made through "netsh http ... urlacl". Under Mono the
    /// netsh stand-in in stubs/netsh keeps them.
    /// </summary>
    public static class ReserveHttpNamespace
    {
        private const string OUTPUT_USER = "User:";

        /// <summary>
        /// True when the URL is not reserved, or is reserved for sUser.
        /// </summary>
        public static bool TestPortRegistration(string sUrl, string sUser)
        {
            List<string> users = GetReservedUsers(sUrl);
            return users.Count == 0 || users.Contains(sUser, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Adds (or with bRemove deletes) the reservation of sUrl for sUser. Adding a reservation
        /// that sUser already holds is not an error: users are reserved again at every logon.
        /// </summary>
        public static void ModifyReservation(string sUrl, string sUser, bool bRemove)
        {
            string sOutput;
            int iExitCode = bRemove ? RunNetsh(string.Format("http delete urlacl url={0}", sUrl), out sOutput)
                                    : RunNetsh(string.Format("http add urlacl url={0} user=\"{1}\"", sUrl, sUser), out sOutput);
            if (iExitCode != 0 && (bRemove || !GetReservedUsers(sUrl).Contains(sUser, StringComparer.CurrentCultureIgnoreCase)))
                throw new Exception(string.Format("netsh could not {0} the reservation of {1} for {2}: {3}",
                    bRemove ? "delete" : "add", sUrl, sUser, sOutput.Trim()));
        }

        private static List<string> GetReservedUsers(string sUrl)
        {
            string sOutput;
            RunNetsh(string.Format("http show urlacl url={0}", sUrl), out sOutput);
            return sOutput.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.Trim().StartsWith(OUTPUT_USER))
                .Select(l => l.Trim().Substring(OUTPUT_USER.Length).Trim()).ToList();
        }

        internal static int RunNetsh(string sArguments, out string sOutput)
        {
            using (Process p = new Process()
            {
                StartInfo = new ProcessStartInfo("netsh", sArguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            })
            {
                p.Start();
                sOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
