using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace LanleTix
{
    public class MutexLocker : IDisposable
    {
        private Mutex _mutex;
        private string _mutexName;
        /// <summary>
        /// This dictionary belongs to each instance and starts empty, so every new locker takes the
        /// create-or-open path.
        /// </summary>
        private ConcurrentDictionary<string, Mutex> _mutexList = new ConcurrentDictionary<string, Mutex>();

        public MutexLocker(string mutexName)
        {
            _mutex = null;
            _mutexName = mutexName;

            if (!_mutexList.TryGetValue(_mutexName, out _mutex))
            {
                // The mutex was not found.  Create it.
                try
                {
                    bool createdNew;

                    // Set up the permissions on the mutex to allow anyone to get access
                    MutexSecurity mSec = new MutexSecurity();
                    // Grants Everyone synchronize and modify rights so processes under other
                    // accounts can open, wait on and release the same system-wide mutex.
                    mSec.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow));

                    // Create the mutex
                    _mutex = new Mutex(false, _mutexName, out createdNew, mSec);

                    DranonoIntSvcLog.LogMessage($"Created mutex {_mutexName}\r\n" +
                        $"    {DateTime.UtcNow} (UTC) {DranonoIntSvcLog.ProcessInformation}",
                        EventLogEntryType.Information, 50001, false);
                }
                catch (UnauthorizedAccessException)
                {
                    // We don't have access to create the mutex, just open it
                    _mutex = Mutex.OpenExisting(_mutexName);
                    DranonoIntSvcLog.LogMessage($"Opened mutex {_mutexName}\r\n" +
                        $"    {DateTime.UtcNow} (UTC) {DranonoIntSvcLog.ProcessInformation}",
                        EventLogEntryType.Information, 50002, false);
                }

                // Fails only if the name is already present, which the shown constructor never
                // leaves possible.
                if (!_mutexList.TryAdd(_mutexName, _mutex))
                {
                    throw new Exception($"Unable to add mutex {_mutexName} to Mutex Dictionary");
                }
            }
            else
            {
                DranonoIntSvcLog.LogMessage($"Reusing mutex {_mutexName}\r\n" +
                    $"    {DateTime.UtcNow} (UTC)  {DranonoIntSvcLog.ProcessInformation}",
                    EventLogEntryType.Information, 50003, false);
            }

            // Wait for the mutex to become available
            DranonoIntSvcLog.LogMessage($"Waiting for {_mutexName}\r\n" +
                $"    {DateTime.UtcNow} (UTC) {DranonoIntSvcLog.ProcessInformation}",
                EventLogEntryType.Information, 50004, false);

            // Blocks with no timeout until the lock is acquired; if its previous owner exited
            // without releasing it, WaitOne throws AbandonedMutexException yet still grants ownership.
            try
            {
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // This thread now owns the mutex; continue so Dispose can release it.
            }

            DranonoIntSvcLog.LogMessage($"{_mutexName} is available\r\n" +
                $"    {DateTime.UtcNow} (UTC) {DranonoIntSvcLog.ProcessInformation}",
                EventLogEntryType.Information, 50005, false);
        }

        /// <summary>
        /// Must run on the thread that acquired the lock, since ReleaseMutex throws when called
        /// from a thread that does not own it.
        /// </summary>
        public void Dispose()
        {
            if (_mutex != null)
            {
                // Release the mutex
                DranonoIntSvcLog.LogMessage($"Releasing mutex {_mutexName}\r\n" +
                    $"    {DateTime.UtcNow} (UTC) {DranonoIntSvcLog.ProcessInformation}",
                    EventLogEntryType.Information, 50003, false);

                _mutex.ReleaseMutex();
            }
            // Clearing the field makes a second Dispose call a no-op instead of a second release.
            _mutex = null;
        }
    }
}
