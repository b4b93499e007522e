using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml.XPath;
using BrateVex.Pub.Utils;

namespace LanleTix
{
    public class ProcessCache
    {
        #region Private Members
        private bool _bLogging = false;
        private HashSet<string> _currentProcesses = new HashSet<string>();
        private object _oLock = new object();
        #endregion
        #region Constructors
        /// <summary>
        /// The first fill runs here without the lock, because no other thread can reach the object
        /// yet.
        /// </summary>
        public ProcessCache(bool bLogging)
        {
            this._bLogging = bLogging;
            PopulateCache();
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// Returns false if the key is already present. Add and Remove match case-sensitively,
        /// unlike ProcessExists.
        /// </summary>
        public bool Add(string sUserName)
        {
            lock(_oLock)
                return _currentProcesses.Add(sUserName);
        }

        public bool Remove(string sUserName)
        {
            lock(_oLock)
                return _currentProcesses.Remove(sUserName);
        }

        public void RefreshCache()
        {
            lock(_oLock)
            {
                DranonoIntegrationService.ServiceLog.WriteDebugEntry(string.Format("Clearing process cache prior to refresh."));
                // Clearing and refilling happen under one lock, so ProcessExists callers wait for
                // the complete new set instead of seeing it empty.
                _currentProcesses.Clear();
                PopulateCache();
            }
        }

        private void PopulateCache()
        {
            DranonoIntegrationService.ServiceLog.WriteDebugEntry(string.Format("Populating process cache."));
            // Pass 0 looks up the 32-bit process name and pass 1 the x64 name.
            for(int i = 0; i < 2; i++)
            {
                foreach(Process process in Process.GetProcessesByName(i == 0 ? "DranonoIntSvcs" : "DranonoIntSvcs-x64"))
                {
                    // The GUID fallback still records the process, but no user name will ever
                    // match it.
                    string sKey = Guid.NewGuid().ToString(); // generate unique identifier
                    string sQuery = string.Format("Select * From Win32_Process Where ProcessID = {0}", process.Id);
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery);
                    ManagementObjectCollection processList = searcher.Get();

                    foreach(ManagementObject managObj in processList)
                    {
                        string[] argList = new string[] { string.Empty, string.Empty };
                        // GetOwner returns 0 on success and fills argList[0] with the user and
                        // argList[1] with the domain. For example, "CORP" and "jdoe" produce
                        // "CORP\jdoe".
                        if(Convert.ToInt32(managObj.InvokeMethod("GetOwner", argList)) == 0)
                            sKey = string.Format("{0}\\{1}", argList[1], argList[0]); // update to username

                    }

                    // Several processes owned by the same user collapse into one entry.
                    _currentProcesses.Add(sKey);
                    DranonoIntegrationService.ServiceLog.WriteDebugEntry(string.Format("Added {0} to process cache.", sKey));
                }
            }
        }

        public bool ProcessExists(string sUserName)
        {
            bool bProcessExists;

            lock (_oLock)
                bProcessExists = _currentProcesses.Contains(sUserName, StringComparer.CurrentCultureIgnoreCase);

            DranonoIntegrationService.ServiceLog.WriteDebugEntry(string.Format("User {0} was in cache: {1}.", sUserName, bProcessExists));

            return bProcessExists;
        }
        #endregion
    }
}
