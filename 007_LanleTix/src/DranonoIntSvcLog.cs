/*
 * Collects diagnostic text about the running process and machine, and writes service log output.
 * Messages and exceptions go to the service's event log, and messages are gated by debug
 * configuration. Request and response objects are serialized to XML files under the hosted client
 * data path when their own debug flags are on. ProcessInformation and EnvironmentInformation build
 * fresh text blocks on each read, and the environment block queries WMI and every network
 * interface. The only state held is a cached process ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Utils;

namespace LanleTix
{
    public static class DranonoIntSvcLog
    {
        /// <summary>
        /// Filled on the first read of ProcessInformation, so the current process is looked up only
        /// once; the user name is still read on every call.
        /// </summary>
        static int? _processId;
        public static string ProcessInformation
        {
            get
            {
                if (_processId == null)
                {
                    using (Process proc = Process.GetCurrentProcess())
                    {
                        _processId = proc.Id;
                    }
                }

                // Each value starts with a CRLF and a four-space indent, so the result begins with
                // a line break and reads as an indented block when appended after other text.
                string theStr = string.Format("\r\n    Process ID={0}", _processId) +
                        "\r\n    Process User Name=" + WindowsIdentity.GetCurrent().Name;
                return theStr;
            }
        }

        public static string EnvironmentInformation
        {
            get
            {
                // A list of pairs keeps insertion order and allows the same key more than once,
                // which the address entries below rely on.
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

                int i = 0;
                int pid;
                // Unlike ProcessInformation, this reads the process ID afresh on every call and
                // does not use the cached field.
                using (Process proc = Process.GetCurrentProcess())
                {
                    pid = proc.Id;
                }
                list.Add(new KeyValuePair<string, string>("PID", pid.ToString()));
                list.Add(new KeyValuePair<string, string>("PUserName", WindowsIdentity.GetCurrent().Name));
                list.Add(new KeyValuePair<string, string>("MachineName", Environment.MachineName));
                list.Add(new KeyValuePair<string, string>("HostName", Dns.GetHostName()));
                list.Add(new KeyValuePair<string, string>("CommonApplicationDataFolder", string.Format(@"{0}\TrueCommerce\", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))));
                list.Add(new KeyValuePair<string, string>("ApplicationDataFolder", string.Format(@"{0}\TrueCommerce\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))));

                List<string> uuids = new List<string>();
                string cRemoteComputerName = "localhost";
                // Connects to the local root\CIMV2 namespace; if Connect throws, the whole
                // property fails rather than returning partial text.
                ManagementScope msWmiScope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", cRemoteComputerName), null);
                msWmiScope.Connect();

                ObjectQuery oqWmiQuery = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
                ManagementObjectSearcher moWmiSearcher = new ManagementObjectSearcher(msWmiScope, oqWmiQuery);
                foreach (ManagementObject manObj in moWmiSearcher.Get())
                {
                    uuids.Add(manObj["UUID"].ToString());
                }
                // A single result is keyed plain "UUID"; otherwise results are numbered from 1, so
                // two results give UUID(1) and UUID(2), and no results add no entry.
                if (uuids.Count == 1)
                {
                    list.Add(new KeyValuePair<string, string>("UUID", uuids[0]));
                }
                else
                {
                    for (i = 0; i < uuids.Count; i++)
                    {
                        list.Add(new KeyValuePair<string, string>(string.Format("UUID({0})", i + 1), uuids[i]));
                    }
                }

                // i is reset to count interfaces from zero; keys print i + 1, so the first
                // interface's name, MAC and addresses all carry the suffix (1).
                i = 0;
                foreach (NetworkInterface nicDetails in NetworkInterface.GetAllNetworkInterfaces())
                {
                    list.Add(new KeyValuePair<string, string>(string.Format("NIC({0})", i + 1), nicDetails.Name));
                    list.Add(new KeyValuePair<string, string>(string.Format("MAC({0})", i + 1), FormatMacAddress(nicDetails.GetPhysicalAddress().ToString())));

                    // Only IPv4 and IPv6 unicast addresses are listed; an interface with two IPv4
                    // addresses adds two entries both keyed IPv4(1).
                    foreach (UnicastIPAddressInformation ip in nicDetails.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(new KeyValuePair<string, string>(string.Format("IPv4({0})", i + 1), ip.Address.ToString()));
                        }
                        else if (ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            list.Add(new KeyValuePair<string, string>(string.Format("IPv6({0})", i + 1), ip.Address.ToString()));
                        }
                    }
                    i++;
                }

                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in list)
                {
                    // Each entry becomes one line of the form Key="Value", in the order the
                    // entries were added.
                    sb.AppendLine(pair.Key + "=\"" + pair.Value + "\"");
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Inserts a dash before every character at an even index after the first, so
        /// "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E". Null or empty input returns an empty string.
        /// </summary>
        private static string FormatMacAddress(string MacAddress)
        {
            StringBuilder j = new StringBuilder();
            if (!string.IsNullOrEmpty(MacAddress))
            {
                for (int i = 0; i < MacAddress.Length; i++)
                {
                    if (i > 0 && (i % 2) == 0)
                    {
                        j.Append('-');
                    }

                    j.Append(MacAddress[i]);
                }
            }
            return j.ToString();
        }

        public static void LogMessage(string message, EventLogEntryType logType = EventLogEntryType.Information, int iEventID = 0, bool bForceLogging = false)
        {
            // Written only in debug mode unless bForceLogging is set; the entry type and event ID
            // pass straight to the event log.
            if (TcIntegrationConfiguration.Debug || bForceLogging)
            {
                DranonoIntegrationService.ServiceLog.WriteEntry(message, logType, iEventID);
            }
        }

        public static void LogException(Exception exception, int iEventID = 0)
        {
            // Written regardless of debug settings, as an Error entry whose text is
            // exception.ToString(), including the stack trace and inner exceptions.
            DranonoIntegrationService.ServiceLog.WriteEntry(exception.ToString(), EventLogEntryType.Error, iEventID);
        }

        public static void LogRequest(Request request)
        {
            if (TcIntegrationConfiguration.DebugLogRequest)
            {
                // A new GUID plus the UTC time to the second names the file, so two requests
                // logged in the same second still get distinct files.
                string reqID = Guid.NewGuid().ToString();
                MemoryStream theResult = new MemoryStream();
                DataContractSerializer requestSerializer = new DataContractSerializer(typeof(Request));
                requestSerializer.WriteObject(theResult, request);
                // The serializer writes UTF-8 to the stream, so the bytes are decoded as UTF-8 to
                // get the XML text.
                string strReqXML = System.Text.Encoding.UTF8.GetString(theResult.ToArray());

                // The Requests folder is created on first use, before the file is written into it.
                if (!Directory.Exists(string.Format(@"{0}\Requests", Utils.GetHostedClientDataPath())))
                {
                    Directory.CreateDirectory(string.Format(@"{0}\Requests", Utils.GetHostedClientDataPath()));
                }

                // WriteAllText creates the file, or overwrites one of the same name.
                System.IO.File.WriteAllText(string.Format(@"{0}\Requests\request_{1}_{2}.xml", Utils.GetHostedClientDataPath(), reqID, DateTime.UtcNow.ToString("yyyyMMddHHmmss")), strReqXML);
            }
        }

        public static void LogResponse(Response response)
        {
            // Works like LogRequest for responses, gated by its own flag and written to a
            // Responses folder with a response_ file prefix.
            if (TcIntegrationConfiguration.DebugLogResponse)
            {
                string reqID = Guid.NewGuid().ToString();
                MemoryStream theResult = new MemoryStream();
                DataContractSerializer responseSerializer = new DataContractSerializer(typeof(Response));
                responseSerializer.WriteObject(theResult, response);
                string strReqXML = System.Text.Encoding.UTF8.GetString(theResult.ToArray());

                if (!Directory.Exists(string.Format(@"{0}\Responses", Utils.GetHostedClientDataPath())))
                {
                    Directory.CreateDirectory(string.Format(@"{0}\Responses", Utils.GetHostedClientDataPath()));
                }

                System.IO.File.WriteAllText(string.Format(@"{0}\Responses\response_{1}_{2}.xml", Utils.GetHostedClientDataPath(), reqID, DateTime.UtcNow.ToString("yyyyMMddHHmmss")), strReqXML);
            }
        }


    }
}
