using System.IO;
using System.Xml.Linq;
using BrateVex.Pub.Utils;

namespace LanleTix.Util
{
    /// <summary>
    /// Reads the machine settings the integration Windows service writes
    /// (&lt;HostedClientDataPath&gt;LanleTixystemInfo.xml: &lt;SystemInformation&gt;&lt;System TerminalServer="False"/&gt;).
    /// </summary>
    public static class SystemInformationFile
    {
        public static string FilePath
        {
            get { return Utils.GetHostedClientDataPath() + "LanleTixystemInfo.xml"; }
        }

        /// <summary>True when the file marks this machine as a terminal server; false when it is missing.</summary>
        public static bool TerminalServer
        {
            get
            {
                if (!File.Exists(FilePath))
                    return false;
                XElement system = XDocument.Load(FilePath).Root.Element("System");
                bool value;
                return system != null && bool.TryParse((string)system.Attribute("TerminalServer"), out value) && value;
            }
        }
    }
}
