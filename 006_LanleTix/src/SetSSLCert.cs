/*
 * Builds one netsh add command and runs it through ReserveHttpNamespace.RunNetsh at most twice,
 * with a delete in between.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace LanleTix
{
    /// <summary>
    /// Binds a certificate to an ip:port in http.sys ("netsh http add sslcert"), replacing an
    /// earlier binding of that ip:port.
    /// </summary>
    public static class SetSSLCert
    {
        private const string APP_ID = "{6D4C2C5A-3B1E-4F7A-9E54-2A1D0C7B8E31}";

        public static void BindCertificate(string sIpAddress, int iPort, byte[] certHash, StoreName storeName)
        {
            string sIpPort = string.Format("{0}:{1}", sIpAddress, iPort);
            // BitConverter gives "1A-2B" for {0x1A,0x2B}, and Replace makes it "1A2B".
            // StoreName.My becomes "MY".
            string sAdd = string.Format("http add sslcert ipport={0} certhash={1} appid={2} certstorename={3}",
                sIpPort, BitConverter.ToString(certHash).Replace("-", string.Empty), APP_ID, storeName.ToString().ToUpper());
            string sOutput;

            if (ReserveHttpNamespace.RunNetsh(sAdd, out sOutput) != 0)
            {
                // The delete's exit code is ignored. Only the second add decides whether to throw.
                ReserveHttpNamespace.RunNetsh("http delete sslcert ipport=" + sIpPort, out sOutput);
                if (ReserveHttpNamespace.RunNetsh(sAdd, out sOutput) != 0)
                    throw new Exception(string.Format("netsh could not bind the certificate to {0}: {1}", sIpPort, sOutput.Trim()));
            }
        }
    }
}
