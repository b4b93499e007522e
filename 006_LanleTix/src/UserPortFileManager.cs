/*
 * Keeps per-user port assignments in an XML file under the hosted client data path and sets up
 * each user's HTTP and HTTPS endpoints. Each user owns two consecutive ports: N for HTTP and N+1
 * for HTTPS, where the server certificate is bound. GetPortForCurrentUser is the main path. Under
 * _ioLockObject it resolves the session's user and reads their entry. When StartOnLogin is set, it
 * either allocates and records a new port pair or re-reserves the stored one, then writes the port
 * into the user's configuration files. The other lookups reload the file on every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml;
using System.Xml.XPath;
using BrateVex.Pub.Utils;

namespace LanleTix
{
    public class UserPortFileManager
    {
        /// <summary>
        /// Shared event log used by every method here for progress and error entries.
        /// </summary>
        public static DranonoIntegrationServiceEventLog _serviceLog = new DranonoIntegrationServiceEventLog(false);
        #region Private Members
        /// <summary>
        /// Serializes reading and rewriting of the user port file. C# locks are re-entrant, so
        /// GetUserInfo can lock again inside GetPortForCurrentUser without deadlocking.
        /// </summary>
        private static readonly object _ioLockObject = new object();
        private static readonly string _userPortXmlPath = Utils.GetHostedClientDataPath() + @"DranonoIntegrationServiceUserPorts.xml";
        private static readonly string _sysInfoXmlPath = Utils.GetHostedClientDataPath() + @"LanleTixystemInfo.xml";

        private static string _sSilverlightAppDataPath;

        #region XML Node Attributes
        /// <summary>
        /// File layout: a UserInformation root holding User elements with UserName, Port,
        /// IsSchedulerUser and StartOnLogin attributes.
        /// </summary>
        private const string XML_NODE_USERINFORMATION_PARENT = "UserInformation";    // parent node

        /// <summary>
        /// System file layout: a SystemInformation root holding one System element with a
        /// TerminalServer attribute.
        /// </summary>
        private const string XML_NODE_SYSINFORMATION_PARENT = "SystemInformation";    // parent node
        private const string XML_NODE_SYSTEM_CHILD = "System";
        private const string XML_ATTRIBUTE_TERMINAL_SERVER = "TerminalServer";

        private const string XML_NODE_USER_CHILD = "User";   // child of User Information
        private const string XML_ATTRIBUTE_USER = "UserName";
        private const string XML_ATTRIBUTE_PORT = "Port";
        private const string XML_ATTRIBUTE_SCHEDULER = "IsSchedulerUser";
        private const string XML_ATTRIBUTE_START_ON_LOGIN = "StartOnLogin";
        #endregion

        /// <summary>
        /// {0} is the port. The + wildcard reserves the URL for every host name on that port.
        /// </summary>
        private const string HTTP_URLACL = "http://+:{0}/";
        private const string HTTPS_URLACL = "https://+:{0}/";
        #endregion

        #region Utilities
        /// <summary>
        /// Returns a read-only snapshot of the file. If the file is missing, it makes sure the data
        /// directory exists and returns an empty UserInformation root without saving it.
        /// </summary>
        private static XPathDocument GetUserPortXPathDocument()
        {
            XmlDocument _xmlDoc = new XmlDocument();
            if (File.Exists(_userPortXmlPath))
                _xmlDoc.Load(_userPortXmlPath);
            else
            {
                VerifyClientHostedDataPath();
                XmlNode root = _xmlDoc.CreateNode(XmlNodeType.Element, XML_NODE_USERINFORMATION_PARENT, String.Empty);
                _xmlDoc.AppendChild(root);
            }
            return new XPathDocument(new XmlNodeReader(_xmlDoc));
        }

        /// <summary>
        /// Steps the candidate by 2 until the pair (candidate, candidate+1) overlaps no stored pair
        /// (Port, Port+1). For example, starting at 1024 gives candidate 1026. A stored port of
        /// 1025, 1026 or 1027 rejects it, and 1028 is tried next.
        /// </summary>
        private static int IncrementPortToTryNew(int iPort)
        {
            int iReturn = iPort;

            XPathNodeIterator NodeIter = GetUserPortXPathDocument().CreateNavigator().Select("UserInformation/User");
            bool bSuccess = false;
            while (bSuccess == false)
            {
                iReturn += 2;
                int iIncPort = iReturn + 1;
                // Throws once candidate+1 would exceed 65535.
                if (iIncPort > UInt16.MaxValue)
                    throw new Exception("No available ports could be found between the range of 49152 to 65535.");
                bSuccess = true;
                foreach (XPathNavigator user in NodeIter)
                {
                    int iValue = Convert.ToInt32(user.GetAttribute("Port", String.Empty));
                    int iValueIncr = iValue + 1;

                    // did not find one that won't work
                    if (iValueIncr > UInt16.MaxValue)
                        throw new Exception("No available ports could be found between the range of 49152 to 65535.");
                    // Rejects the candidate when a stored pair shares either port with it.
                    if (iValue == iReturn || iValue == iIncPort || iValueIncr == iReturn)
                    {
                        bSuccess = false;
                        break;
                    }
                    else if (iValueIncr == iIncPort)
                    {
                        bSuccess = false;
                        break;
                    }
                }
            }
            return iReturn;
        }

        /// <summary>
        /// Binds an IPv4 socket on all addresses. Port 0 lets the OS choose a free port, which is
        /// reported back. A nonzero port tests whether that port can be bound. Any exception gives
        /// false with iPort 0.
        /// </summary>
        private static bool GetPortFromOperatingSystem(out int iPort, int iTestPort = 0)
        {
            bool bSuccess = true;
            iPort = 0;
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(new IPEndPoint(IPAddress.Parse(IPAddress.Any.ToString()), iTestPort));
                iPort = ((IPEndPoint)(socket.LocalEndPoint)).Port;
                socket.Dispose();
            }
            catch // error occurred probably because port in use
            { bSuccess = false; }

            return bSuccess;
        }

        /// <summary>
        /// Picks the HTTP port N for a user, then reserves it and binds the certificate.
        /// </summary>
        private static int GetNextAvailablePort(string sCurrentUser)
        {
            int iPort;

            string sXpath = string.Format("{0}/{1}", XML_NODE_USERINFORMATION_PARENT, XML_NODE_USER_CHILD);
            XPathNodeIterator nodeIter = GetUserPortXPathDocument().CreateNavigator().Select(sXpath);

            // The first user in the file always gets 29292, without any availability test.
            if (nodeIter.Count == 0)
                iPort = 29292;
            else
            {
                // Later users start from a port the OS reports as free.
                GetPortFromOperatingSystem(out iPort, 0);
                bool bSuccess = false;
                bool bFirstInNamespace = true;
                int iPort2;
                // A candidate passes when the HTTP URL on N and the HTTPS URL on N+1 are both free
                // for this user and N+1 can be bound. N itself is only bind-tested for the
                // OS-chosen first attempt.
                while (bSuccess == false)
                {
                    // check for https port in use and the next port in use
                    if (ReserveHttpNamespace.TestPortRegistration(String.Format(HTTP_URLACL, iPort), sCurrentUser) &&
                        ReserveHttpNamespace.TestPortRegistration(String.Format(HTTPS_URLACL, (iPort + 1)), sCurrentUser) &&
                        GetPortFromOperatingSystem(out iPort2, iPort + 1))
                    {
                        _serviceLog.WriteEntry(string.Format("Port {0} success.", iPort), EventLogEntryType.SuccessAudit);
                        bSuccess = true;
                        // bSuccess is now true, so continue ends the loop.
                        continue;

                    }
                    else
                    { 
                        _serviceLog.WriteEntry(string.Format("Port {0} failure.", iPort), EventLogEntryType.Error);
                        // The first failure drops to 1024, so the search climbs 1026, 1028, and so
                        // on, skipping pairs already in the file.
                        if (bFirstInNamespace)
                            iPort = 1024;
                        iPort = IncrementPortToTryNew(iPort);
                        bFirstInNamespace = false;
                    }
                }
            }

            // Reservation and binding run for every allocated port, including 29292.
            ReservePortsAndBindSslCert(iPort, sCurrentUser);
            return iPort;
        }

        /// <summary>
        /// The steps run in this order: free N+1 from any general HTTP reservation, reserve both
        /// URLs for the user, replace the certificates, then bind the new certificate to N+1.
        /// </summary>
        private static void ReservePortsAndBindSslCert(int iPort, string sCurrentUser)
        {
            // remove HTTP port reservation for everyone on the SSL port
            try
            {
                // Failure is ignored, for example when no such reservation exists.
                ReserveHttpNamespace.ModifyReservation(String.Format(HTTP_URLACL, iPort + 1), "Everyone", true);
            }
            catch { }

            // reserve port for current user
            ReserveHttpNamespace.ModifyReservation(String.Format(HTTP_URLACL, iPort), sCurrentUser, false);
            ReserveHttpNamespace.ModifyReservation(String.Format(HTTPS_URLACL, (iPort + 1)), sCurrentUser, false);

            // remove SSL certificates if previously bound
            CertUtils.RemoveCertificate(CertUtils.CERT_DRANONO_INT_SVCS, CertUtils.CA_ALLADEX, StoreLocation.LocalMachine);
            // With the call above, this removes both the old server certificate and the
            // self-issued CA certificate from LocalMachine "My" before the PFX is installed again.
            CertUtils.RemoveCertificate(CertUtils.CA_ALLADEX, CertUtils.CA_ALLADEX, StoreLocation.LocalMachine);

            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = CertUtils.InstallDranonoIntSvcsCertificates(StoreName.My);

            // Binds the certificate by hash to all IPv4 addresses on the HTTPS port N+1.
            SetSSLCert.BindCertificate("0.0.0.0", iPort + 1, certificate.GetCertHash(), StoreName.My);
        }

        /// <summary>
        /// Copies the snapshot into an editable document, appends the new User and saves over the
        /// file. The snapshot must come from inside the same lock, or entries written in between
        /// would be lost. New users get IsSchedulerUser "False" and StartOnLogin "True", which
        /// Convert.ToBoolean reads back.
        /// </summary>
        private static void WriteNewUserToUserPortFile(string sCurrentUser, int iPort, XPathDocument userPortXPathDocument)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(userPortXPathDocument.CreateNavigator().ReadSubtree());
            XmlNode root = doc.SelectSingleNode("/UserInformation");
            XmlNode child = doc.CreateNode(XmlNodeType.Element, XML_NODE_USER_CHILD, String.Empty);
            XmlAttribute userAttr = doc.CreateAttribute(XML_ATTRIBUTE_USER);
            XmlAttribute portAttr = doc.CreateAttribute(XML_ATTRIBUTE_PORT);
            XmlAttribute schedulerAttr = doc.CreateAttribute(XML_ATTRIBUTE_SCHEDULER);
            XmlAttribute startOnLogin = doc.CreateAttribute(XML_ATTRIBUTE_START_ON_LOGIN);
            userAttr.InnerText = sCurrentUser;
            portAttr.InnerText = iPort.ToString();
            schedulerAttr.InnerText = false.ToString();
            startOnLogin.InnerText = true.ToString();
            child.Attributes.Append(userAttr);
            child.Attributes.Append(portAttr);
            child.Attributes.Append(schedulerAttr);
            child.Attributes.Append(startOnLogin);
            root.AppendChild(child);
            doc.AppendChild(root);
            doc.Save(_userPortXmlPath);
        }

        /// <summary>
        /// Returns the first case-insensitive match's port with bNewUser false. With no match it
        /// returns 0 and bNewUser true.
        /// </summary>
        private static int GetUserPort(string sCurrentUser, XPathDocument userPortXPathDocument, out bool bNewUser)
        {
            int iPort = 0;
            XPathNodeIterator nodeIter = userPortXPathDocument.CreateNavigator().Select("UserInformation/User");
            bNewUser = true;
            foreach (XPathNavigator user in nodeIter)
            {
                if (user.GetAttribute(XML_ATTRIBUTE_USER, string.Empty).Equals(sCurrentUser, StringComparison.CurrentCultureIgnoreCase))
                {
                    bNewUser = false;
                    iPort = Convert.ToInt32(user.GetAttribute(XML_ATTRIBUTE_PORT, string.Empty));
                    break;
                }
            }
            return iPort;
        }

        /// <summary>
        /// A new user gets a fresh port written to the file. A known user keeps the stored port but
        /// has the reservations and certificate binding redone.
        /// </summary>
        private static int AddUserPortAndSsl(XPathDocument userPortXPathDocument, string sCurrentUser, int iPort, bool bNewUser)
        {
            if (bNewUser)
            {
                iPort = GetNextAvailablePort(sCurrentUser);
                WriteNewUserToUserPortFile(sCurrentUser, iPort, userPortXPathDocument);
            }
            else
                ReservePortsAndBindSslCert(iPort, sCurrentUser);

            return iPort;
        }

        /// <summary>
        /// Impersonates the session user so the known-folder lookup resolves inside that user's
        /// profile. It then sets the Port element of every matching configuration file to iPort.
        /// </summary>
        private static void UpdateDranonoConfigurationFile(IntPtr wUser, int iPort)
        {
            using (WindowsImpersonationContext userContext = WindowsIdentity.Impersonate(wUser))
            {
                try
                {
                    _sSilverlightAppDataPath = ProcessAsUser.GetFolderPath(new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16"))
                        + @"\Microsoft\Silverlight";

                    // The search covers all subfolders. A missing folder raises
                    // DirectoryNotFoundException, which ends the method quietly. Other errors
                    // reach GetPortForCurrentUser's catch and are logged.
                    string[] sConfigFiles = Directory.GetFiles(_sSilverlightAppDataPath, "*dranono_configuration.xml",
                        System.IO.SearchOption.AllDirectories);

                    foreach (string sFile in sConfigFiles)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(sFile);
                        // Files without /Configuration/Port are left unchanged.
                        if (doc.SelectSingleNode("/Configuration/Port") != null)
                        {
                            doc.SelectSingleNode("/Configuration/Port").InnerText = iPort.ToString();
                            doc.Save(sFile);
                        }
                    }
                }
                catch (DirectoryNotFoundException)
                { return; }
                finally
                {
                    userContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates the data directory with an explicit ACL, and only when it doesn't exist. An
        /// existing directory's permissions are left untouched.
        /// </summary>
        private static void VerifyClientHostedDataPath()
        {
            string sDataPath = Utils.GetHostedClientDataPath();

            if (!Directory.Exists(sDataPath))
            {
                DirectorySecurity security = new DirectorySecurity();
                SecurityIdentifier wouldSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                SecurityIdentifier systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                SecurityIdentifier adminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                SecurityIdentifier creatorOwnerSid = new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null);
                // Everyone may read and execute. NoPropagateInherit limits this to the directory's
                // direct children.
                FileSystemAccessRule accessRule = new FileSystemAccessRule(wouldSID,
                    FileSystemRights.ReadAndExecute, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                // Everyone may create files and subfolders, granted on folders only.
                FileSystemAccessRule createAccessRule = new FileSystemAccessRule(wouldSID,
                    FileSystemRights.CreateFiles | FileSystemRights.CreateDirectories | FileSystemRights.WriteAttributes | FileSystemRights.WriteExtendedAttributes,
                    InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
                // The creator of an item gets full control of it through an inherit-only entry, so
                // each file belongs fully to whoever made it.
                FileSystemAccessRule ownerAccessRule = new FileSystemAccessRule(creatorOwnerSid,
                    FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                FileSystemAccessRule adminAccessRule = new FileSystemAccessRule(adminSid,
                    FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                FileSystemAccessRule sysAccessRule = new FileSystemAccessRule(systemSid,
                    FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                security.AddAccessRule(accessRule);
                security.AddAccessRule(createAccessRule);
                security.AddAccessRule(ownerAccessRule);
                security.AddAccessRule(adminAccessRule);
                security.AddAccessRule(sysAccessRule);
                Directory.CreateDirectory(sDataPath, security);
            }
        }

        /// <summary>
        /// Returns true when StartOnLogin was set and setup was attempted. sCurrentUser and iPort
        /// carry the resolved user and port.
        /// </summary>
        public static bool GetPortForCurrentUser(uint iSessionId, out string sCurrentUser, out int iPort)
        {
            try
            {
                if (DranonoIntegrationService.DebugLogging)
                    _serviceLog.WriteEntry("Begin GetPortForCurrentUser", EventLogEntryType.Information, 2600);
                iPort = -1;
                sCurrentUser = String.Empty;
                bool bReboot = false;
                lock (_ioLockObject)
                {
                    try
                    {
                        XPathDocument userPortXPathDocument = GetUserPortXPathDocument(); 
                        IntPtr wUser = ProcessAsUser.GetUserOfSession(iSessionId);
                        // A session with no user token falls back to the account this code runs
                        // under.
                        sCurrentUser = wUser != IntPtr.Zero ? new WindowsIdentity(wUser).Name : WindowsIdentity.GetCurrent().Name;
                        
                        IntServiceUser user = GetUserInfo(sCurrentUser);
                        // For users not in the file, StartOnLogin keeps whatever value
                        // IntServiceUser starts with.
                        bReboot = user.StartOnLogin;
                        iPort = user.Port;
                        if (DranonoIntegrationService.DebugLogging)
                            _serviceLog.WriteEntry(String.Format("CurrentUser - UserName: {0}, StartOnLogin: {1}, Port: {2}", sCurrentUser,
                                bReboot, iPort), EventLogEntryType.Information, 2600);
                            
                        if (bReboot == true)
                        {
                            // Passes the snapshot loaded above, inside this lock, so a new entry
                            // is appended to current data.
                            iPort = AddUserPortAndSsl(userPortXPathDocument, sCurrentUser, iPort, 
                                user.NewUser);
                            UpdateDranonoConfigurationFile(wUser, iPort);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Errors are logged, not thrown. iPort keeps its last value, either -1 or
                        // the stored port.
                        _serviceLog.WriteEntry(exc.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                return bReboot;
            }
            finally
            {
                if (DranonoIntegrationService.DebugLogging)
                    _serviceLog.WriteEntry("End GetPortForCurrentUser", EventLogEntryType.Information, 2600);
            }
        }

        /// <summary>
        /// Returns -1 if reading the file fails.
        /// </summary>
        public static int GetPortOfUser(string sUserName)
        {
            int iPort = -1;

            lock (_ioLockObject)
            {
                try
                {
                    XPathDocument userPortXPathDocument = GetUserPortXPathDocument();

                    iPort = GetUserInfo(sUserName).Port;
                }
                catch (Exception exc)
                {
                    _serviceLog.WriteEntry(exc.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }

            return iPort;
        }

        /// <summary>
        /// Uses the first User whose name matches regardless of case. With no match the result
        /// keeps IntServiceUser's initial values.
        /// </summary>
        public static IntServiceUser GetUserInfo(string sUserName)
        {           
            IntServiceUser user = new IntServiceUser();

            lock (_ioLockObject)
            {
                try
                {
                    XPathNavigator node = GetUserPortXPathDocument().CreateNavigator().Select("UserInformation/User").Cast<XPathNavigator>().
                        Where(usr => usr.GetAttribute(XML_ATTRIBUTE_USER, string.Empty).Equals(sUserName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (node != null)
                    {
                        user.NewUser = false;
                        user.Port = Convert.ToInt32(node.GetAttribute(XML_ATTRIBUTE_PORT, string.Empty));
                        user.StartOnLogin = Convert.ToBoolean(node.GetAttribute(XML_ATTRIBUTE_START_ON_LOGIN, string.Empty));
                    }
                }
                catch (Exception exc)
                {
                    // On any error, such as a Port attribute "abc" causing a FormatException,
                    // StartOnLogin is forced false so GetPortForCurrentUser skips setup.
                    user.StartOnLogin = false;
                    _serviceLog.WriteEntry(exc.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }

            return user;
        }

        /// <summary>
        /// Returns false when no user matches or the file can't be read.
        /// </summary>
        public static bool IsSchedulerUser(string sUserName)
        {
            bool bIsScheduler = false;

            lock (_ioLockObject)
            {
                try
                {
                    bIsScheduler = GetUserPortXPathDocument().CreateNavigator().Select("UserInformation/User").Cast<XPathNavigator>().
                        Where(user => user.GetAttribute(XML_ATTRIBUTE_USER, string.Empty).Equals(sUserName, StringComparison.CurrentCultureIgnoreCase)).
                        Select(user => Convert.ToBoolean(user.GetAttribute(XML_ATTRIBUTE_SCHEDULER, string.Empty))).FirstOrDefault();
                }
                catch (Exception exc)
                {
                    _serviceLog.WriteEntry(exc.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }

            return bIsScheduler;
        }

        /// <summary>
        /// Writes the system settings file only when it is missing, with TerminalServer "False".
        /// </summary>
        public static void CreateSystemSettingsXmlDoc()
        {
            if (!File.Exists(_sysInfoXmlPath))
            {
                VerifyClientHostedDataPath();
                XmlDocument doc = new XmlDocument();
                XmlNode root = doc.CreateNode(XmlNodeType.Element, XML_NODE_SYSINFORMATION_PARENT, String.Empty);
                XmlNode systemChild = doc.CreateNode(XmlNodeType.Element, XML_NODE_SYSTEM_CHILD, String.Empty);
                XmlAttribute terminalServer = doc.CreateAttribute(XML_ATTRIBUTE_TERMINAL_SERVER, string.Empty);
                terminalServer.InnerText = false.ToString();
                systemChild.Attributes.Append(terminalServer);
                root.AppendChild(systemChild);
                doc.AppendChild(root);
                doc.Save(_sysInfoXmlPath);
            }
        }

        /// <summary>
        /// Lists scheduler users with no active session. Sessions without a token count as "NT
        /// AUTHORITY_SYSTEM". Names are compared exactly, including case. Nothing is caught here,
        /// so errors reach the caller.
        /// </summary>
        public static List<string> GetSchedulerUsersWithNoSession(List<UserSessionObject> activeSessions)
        {
            XPathNavigator node = GetUserPortXPathDocument().CreateNavigator();
            List<string> activeUsers = activeSessions.Select(u => u.User == IntPtr.Zero ? "NT AUTHORITY_SYSTEM" : new WindowsIdentity(u.User).Name).ToList();
            return node.Select("UserInformation/User").Cast<XPathNavigator>().
                Where(user => Convert.ToBoolean(user.GetAttribute(XML_ATTRIBUTE_SCHEDULER, string.Empty)) && !activeUsers.Contains(user.GetAttribute(XML_ATTRIBUTE_USER, string.Empty))).
                Select(user => user.GetAttribute(XML_ATTRIBUTE_USER, string.Empty)).ToList();
        }
        #endregion
    }
}
