/*
 * Keeps a cross-process set of active request keys with UTC timestamps so that a repeated key is
 * reported with false. Add works inside a global MutexLocker scope: it reloads the set through
 * ReadActiveRequests, drops expired and excess entries, inserts the key if it is new and saves the
 * set through WriteActiveRequests. Storage follows
 * TcIntegrationConfiguration.ActiveRequestCacheMode. It is JSON in a named shared memory map
 * opened lazily by Open, or JSON in a file under the hosted client data path. For None, only the
 * in-process dictionary is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using BrateVex.Pub.Utils;
using Newtonsoft.Json;

namespace LanleTix
{
    public static class WeldaTorRequests
    {
        #region variables
        private const string FILE_NAME = "LanleTix_Active_Requests";
        /// <summary>
        /// Maps each key to the UTC time it was added. In the shared modes the dictionary is
        /// replaced on every read, while in None mode it is the only copy and lasts for the
        /// process.
        /// </summary>
        private static Dictionary<string, DateTime> _activeRequests = new Dictionary<string, DateTime>();
        /// <summary>
        /// Created on first use by Open and kept for the rest of the process, so this process holds
        /// the named map open until it exits.
        /// </summary>
        private static MemoryMappedFile _mmf = null;
        #endregion variables

        #region methods

        /// <summary>
        /// Adds a key to the active request cache to prevent clients from submitting multiple instances of a request
        /// through the Integration Service.  Adding a duplicate key will return false.
        /// </summary>
        public static bool Add(string ActiveRequest)
        {
            bool bResult = false;

            DranonoIntSvcLog.LogMessage(
                String.Format("WeldaTorRequests.Add(\"{0}\")",ActiveRequest) + DranonoIntSvcLog.ProcessInformation,
                System.Diagnostics.EventLogEntryType.Information,
                40001, false);

            try
            {
                // Read, prune, insert and write all happen inside this one MutexLocker scope. The
                // set is reloaded here rather than taken from memory, because other processes
                // share the same storage.
                using (MutexLocker locker = new MutexLocker(@"Global\LanleTix_Active_Requests_Mutex"))
                {
                    ReadActiveRequests();
                    if (_activeRequests == null)
                    {
                        _activeRequests = new Dictionary<string, DateTime>();
                    }
                    // The cutoff is now minus the timeout in minutes. With the default of 60, a
                    // key stamped 60 or more minutes ago is removed, since the comparison is <=.
                    DateTime expirationTime = DateTime.UtcNow.AddMinutes(-TcIntegrationConfiguration.ActiveRequestCacheTimeout);

                    // ToList takes a snapshot first, because removing from a Dictionary while
                    // enumerating it throws.
                    foreach (KeyValuePair<string, DateTime> kvp in _activeRequests.Where(kvp => kvp.Value <= expirationTime).ToList())
                    {
                        DranonoIntSvcLog.LogMessage(
                            String.Format("WeldaTorRequests, removing expired request\r\n    key={0}",
                                kvp.Key
                            ) + DranonoIntSvcLog.ProcessInformation,
                            System.Diagnostics.EventLogEntryType.Information,
                            40003, false);

                        _activeRequests.Remove(kvp.Key);
                    }

                    // When the cache is full, the oldest entries are removed first until the count
                    // falls below the limit, which leaves room for one key. Example: a limit of 3
                    // with 3 entries removes the single oldest, leaving 2. This runs even when the
                    // key turns out to be a duplicate.
                    if (_activeRequests.Count() >= TcIntegrationConfiguration.MaxCachedRequests)
                    {
                        foreach (KeyValuePair<string, DateTime> kvp in _activeRequests.OrderBy(kvp => kvp.Value).ToList())
                        {
                            if (_activeRequests.Count() < TcIntegrationConfiguration.MaxCachedRequests)
                            {
                                break;
                            }

                            DranonoIntSvcLog.LogMessage(
                                String.Format("WeldaTorRequests, removing expired request\r\n    key={0}",
                                    kvp.Key
                                ) + DranonoIntSvcLog.ProcessInformation,
                                System.Diagnostics.EventLogEntryType.Information,
                                40003, false);

                            _activeRequests.Remove(kvp.Key);
                        }
                    }

                    // A duplicate keeps its original timestamp, so repeated attempts do not extend
                    // its lifetime.
                    if (!_activeRequests.ContainsKey(ActiveRequest))
                    {
                        DateTime timestamp = DateTime.UtcNow;

                        DranonoIntSvcLog.LogMessage(
                            String.Format("WeldaTorRequests, adding key\r\n    key={0}\r\n    timestamp={1}",
                                ActiveRequest,
                                timestamp
                            ) + DranonoIntSvcLog.ProcessInformation,
                            System.Diagnostics.EventLogEntryType.Information,
                            40004, false);

                        _activeRequests.Add(ActiveRequest, timestamp);
                        bResult = true;
                    }
                    else
                    {
                        DranonoIntSvcLog.LogMessage(
                            "WeldaTorRequests, unable to add key\r\n    key=" + ActiveRequest + DranonoIntSvcLog.ProcessInformation,
                            System.Diagnostics.EventLogEntryType.Warning,
                            40005, false);
                    }

                    // The set is written whether or not the key was added, so the pruning above is
                    // saved as well.
                    WriteActiveRequests();
                    DranonoIntSvcLog.LogMessage(
                        "WeldaTorRequests, updated LanleTix_Active_Requests" + DranonoIntSvcLog.ProcessInformation,
                        System.Diagnostics.EventLogEntryType.Information,
                        40006, false);
                }
            }
            catch (Exception exc)
            {
                DranonoIntSvcLog.LogMessage(
                    String.Format("WeldaTorRequests, unhandled exception\r\n    key={0}{1}\r\nError:\r\n{2}",
                        ActiveRequest,
                        DranonoIntSvcLog.ProcessInformation,
                        exc
                    ),
                    System.Diagnostics.EventLogEntryType.Error, 40007, true);
                // A cache that fails can't tell a duplicate: only a key found in it reports one.
                bResult = true;
            }

            // true when the key was new or when anything above threw; false only for a key already
            // present.
            return bResult;
        }

        /// <summary>
        /// In None mode nothing is loaded and _activeRequests is left as it is; the serialization
        /// there only fills the log entry when Debug is on.
        /// </summary>
        public static void ReadActiveRequests()
        {
            string sRequests = null;

            if (TcIntegrationConfiguration.ActiveRequestCacheMode == ActiveRequestCacheMode.None)
            {
                if (TcIntegrationConfiguration.Debug)
                {
                    sRequests = JsonConvert.SerializeObject(_activeRequests, Newtonsoft.Json.Formatting.None);
                }
            }
            else
            {
                if (TcIntegrationConfiguration.ActiveRequestCacheMode == ActiveRequestCacheMode.SharedMemory)
                {
                    if (_mmf == null)
                    {
                        _mmf = Open();
                    }

                    // ReadString reads a length-prefixed string from the start of the view. This
                    // matches the BinaryWriter.Write in WriteActiveRequests, so both sides must
                    // keep that format.
                    using (MemoryMappedViewStream viewStream = _mmf.CreateViewStream())
                    {
                        using (BinaryReader reader = new BinaryReader(viewStream))
                        {
                            sRequests = reader.ReadString();
                        }
                    }
                }
                else
                {
                    // A missing file leaves sRequests null, which becomes an empty cache below.
                    string sFileName = Path.Combine(BrateVex.Pub.Utils.Utils.GetHostedClientDataPath(), FILE_NAME + ".json");
                    if (File.Exists(sFileName))
                    {
                        sRequests = File.ReadAllText(sFileName);
                    }
                }
            }

            DranonoIntSvcLog.LogMessage(
                "WeldaTorRequests.ReadActiveRequests\r\n" +
                    String.Format("ActiveRequestCacheMode:{0}\r\n",
                        TcIntegrationConfiguration.ActiveRequestCacheMode
                    ) + DranonoIntSvcLog.ProcessInformation
                    + "\r\nContents:\r\n" + sRequests,
                    System.Diagnostics.EventLogEntryType.Information,
                    40201, false);

            if (TcIntegrationConfiguration.ActiveRequestCacheMode != ActiveRequestCacheMode.None)
            {
                // Null or empty text from either store starts a new empty dictionary. If the JSON
                // text "null" deserializes to null, Add replaces it with a new dictionary.
                if (string.IsNullOrEmpty(sRequests))
                {
                    _activeRequests = new Dictionary<string, DateTime>();
                }
                else
                {
                    _activeRequests = JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(sRequests);
                }
            }
        }

        /// <summary>
        /// Serializes in every mode for the log entry but stores only in the shared modes,
        /// overwriting whatever was there. Add calls this while still inside its MutexLocker scope.
        /// </summary>
        public static void WriteActiveRequests()
        {
            string sRequests = JsonConvert.SerializeObject(_activeRequests, Newtonsoft.Json.Formatting.None);

            DranonoIntSvcLog.LogMessage(
                "WeldaTorRequests.WriteActiveRequests" + DranonoIntSvcLog.ProcessInformation +
                    "\r\nContents:\r\n" + sRequests,
                    System.Diagnostics.EventLogEntryType.Information,
                    40301, false);

            if (TcIntegrationConfiguration.ActiveRequestCacheMode != ActiveRequestCacheMode.None)
            {
                if (TcIntegrationConfiguration.ActiveRequestCacheMode == ActiveRequestCacheMode.SharedMemory)
                {
                    if (_mmf == null)
                    {
                        _mmf = Open();
                    }

                    using (MemoryMappedViewStream viewStream = _mmf.CreateViewStream())
                    {
                        // The string is written with a length prefix at offset 0 of the view, and
                        // a payload larger than the map's capacity makes the write throw. The
                        // early return still disposes the writer and the view stream.
                        using (BinaryWriter writer = new BinaryWriter(viewStream))
                        {
                            writer.Write(sRequests);
                            writer.Flush();
                            return;
                        }
                    }
                }
                else
                {
                    // The whole file is replaced, at the same path that ReadActiveRequests builds.
                    string sFileName = Path.Combine(BrateVex.Pub.Utils.Utils.GetHostedClientDataPath(), FILE_NAME + ".json");
                    File.WriteAllText(sFileName, sRequests);
                }
            }
        }

        /// <summary>
        /// Creates the named map, or opens the one another process already created, so every
        /// process using this name shares one cache. The Global\ prefix places the name in the
        /// machine-wide namespace across sessions.
        /// </summary>
        private static MemoryMappedFile Open()
        {
            MemoryMappedFile mmf = null;

            string name = @"Global\LanleTix_Active_Requests";
            try
            {
                DranonoIntSvcLog.LogMessage(
                "WeldaTorRequests.Open, CreateOrOpenExisting(" + name + ")" + DranonoIntSvcLog.ProcessInformation,
                    System.Diagnostics.EventLogEntryType.Information,
                    40101, false);

                // The rule grants the Everyone well-known SID full control, so processes running
                // under other accounts can open the map as well.
                AccessRule<MemoryMappedFileRights> systemRule = new AccessRule<MemoryMappedFileRights>(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MemoryMappedFileRights.FullControl, AccessControlType.Allow);
                MemoryMappedFileSecurity security = new MemoryMappedFileSecurity();
                security.AddAccessRule(systemRule);

                // Capacity is MaxCachedRequests * 58 + 128 bytes; with the default of 10000 that
                // is 580,128 bytes.
                mmf =
                    MemoryMappedFile.CreateOrOpen(
                        name,
                        TcIntegrationConfiguration.MaxCachedRequests * 58 + 128,
                        MemoryMappedFileAccess.ReadWrite,
                        MemoryMappedFileOptions.None,
                        security,
                        HandleInheritability.Inheritable);

                DranonoIntSvcLog.LogMessage(
                    "WeldaTorRequests.Open, CreateOrOpen succeeded." + DranonoIntSvcLog.ProcessInformation,
                    System.Diagnostics.EventLogEntryType.Information,
                    40105, false);
            }
            catch(Exception exc)
            {
                DranonoIntSvcLog.LogMessage(
                    String.Format("WeldaTorRequests.Open, CreateOrOpen failed.{0}\r\nError:\r\n{1}", DranonoIntSvcLog.ProcessInformation, exc),
                    System.Diagnostics.EventLogEntryType.Error,
                    40106, true);
                // Rethrows after logging, so the caller's read or write fails; within Add, its
                // catch then returns true.
                throw;
            }

            return mmf;
        }

        #endregion methods
    }
}
