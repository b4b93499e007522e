using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrateVex.Pub.Utils;

namespace LanleTix.Util
{
    /// <summary>
    /// Reads the per-user port file the integration Windows service writes
    /// (&lt;HostedClientDataPath&gt;DranonoIntegrationServiceUserPorts.xml:
    /// &lt;UserInformation&gt;&lt;User UserName="DOMAIN\user" Port="29292" IsSchedulerUser="True" StartOnLogin="True"/&gt;...).
    /// User names are compared without case.
    /// </summary>
    public static class UserPortFile
    {
        public const string FILE_NAME = "DranonoIntegrationServiceUserPorts.xml";

        public static string FilePath
        {
            get { return Utils.GetHostedClientDataPath() + FILE_NAME; }
        }

        /// <summary>The user's HTTP port, or 0 when the file or the user's entry is missing.</summary>
        public static int GetPort(string userName)
        {
            XElement user = FindUser(userName);
            int port;
            return user != null && int.TryParse((string)user.Attribute("Port"), out port) ? port : 0;
        }

        public static bool IsSchedulerUser(string userName)
        {
            XElement user = FindUser(userName);
            bool scheduler;
            return user != null && bool.TryParse((string)user.Attribute("IsSchedulerUser"), out scheduler) && scheduler;
        }

        private static XElement FindUser(string userName)
        {
            if (!File.Exists(FilePath))
                return null;
            return XDocument.Load(FilePath).Root.Elements("User")
                .FirstOrDefault(u => string.Equals((string)u.Attribute("UserName"), userName, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
