using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace LanleTix
{
    /// <summary>
    /// The users' sessions and tokens, and starting a program as a user, for a service running as
    /// LocalSystem. On Windows through the WTS and advapi32 functions; under Mono on Unix a token is
    /// the user's uid (as Mono's WindowsIdentity takes it), the sessions are the logins in utmp (or,
    /// with none, the user the service runs as) and a program is started as the user by setpriv.
    /// </summary>
    public static class ProcessAsUser
    {
        #region Native
        private const int WTS_ACTIVE = 0;
        private const uint TOKEN_ALL_ACCESS = 0xF01FF;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x400;
        private const uint CREATE_NO_WINDOW = 0x08000000;

        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public uint SessionID;
            public IntPtr pWinStationName;
            public int State;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateSessions(IntPtr hServer, int reserved, int version, out IntPtr ppSessionInfo, out int pCount);
        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr pv);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr hToken, uint access, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr phNewToken);
        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);
        [DllImport("userenv.dll")]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, StringBuilder lpCommandLine, IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);
        #endregion

        private static bool IsUnix
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
        }

        /// <summary>
        /// The token of the session's user, IntPtr.Zero if the session has no user.
        /// </summary>
        public static IntPtr GetUserOfSession(uint iSessionId)
        {
            IntPtr token;
            if (IsUnix)
                return GetActiveSessions().Where(s => s.SessionId == iSessionId).Select(s => s.User).FirstOrDefault();
            return WTSQueryUserToken(iSessionId, out token) ? token : IntPtr.Zero;
        }

        /// <summary>
        /// The sessions with a logged-on user.
        /// </summary>
        public static List<UserSessionObject> GetActiveSessions()
        {
            List<UserSessionObject> sessions = new List<UserSessionObject>();
            if (IsUnix)
            {
                // utmp records (glibc, 384 bytes): ut_type at 0, ut_pid at 4, ut_user[32] at 44,
                // ut_session at 336. USER_PROCESS (7) is a login; one session per user.
                byte[] utmp = File.Exists("/var/run/utmp") ? File.ReadAllBytes("/var/run/utmp") : new byte[0];
                for (int i = 0; i + 384 <= utmp.Length; i += 384)
                {
                    if (BitConverter.ToInt16(utmp, i) != 7)
                        continue;
                    string sName = Encoding.ASCII.GetString(utmp, i + 44, 32).TrimEnd('\0');
                    IntPtr token = GetUserToken(sName);
                    int iSession = BitConverter.ToInt32(utmp, i + 336);
                    if ((long)token >= 0 && !sessions.Any(s => s.User == token))
                        sessions.Add(new UserSessionObject() { SessionId = (uint)(iSession != 0 ? iSession : BitConverter.ToInt32(utmp, i + 4)), User = token });
                }
                if (sessions.Count == 0)
                    sessions.Add(new UserSessionObject() { SessionId = 1, User = WindowsIdentity.GetCurrent().Token });
                return sessions;
            }

            IntPtr pInfo;
            int iCount;
            if (WTSEnumerateSessions(IntPtr.Zero, 0, 1, out pInfo, out iCount))
            {
                int iSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                for (int i = 0; i < iCount; i++)
                {
                    WTS_SESSION_INFO info = (WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(pInfo.ToInt64() + i * iSize), typeof(WTS_SESSION_INFO));
                    IntPtr token;
                    if (info.State == WTS_ACTIVE && WTSQueryUserToken(info.SessionID, out token))
                        sessions.Add(new UserSessionObject() { SessionId = info.SessionID, User = token });
                }
                WTSFreeMemory(pInfo);
            }
            return sessions;
        }

        /// <summary>
        /// A token for a user by name, for a user with no session (Mono: the uid, negative if there
        /// is no such user).
        /// </summary>
        public static IntPtr GetUserToken(string sUserName)
        {
            using (WindowsIdentity identity = new WindowsIdentity(sUserName))
            {
                IntPtr token;
                if (IsUnix)
                    return identity.Token;
                return DuplicateTokenEx(identity.Token, TOKEN_ALL_ACCESS, IntPtr.Zero, 2, 1, out token) ? token : IntPtr.Zero;
            }
        }

        /// <summary>
        /// The known folder of the current (impersonated) user, without a trailing separator.
        /// Unix has no known folders: the user's local application data folder stands for them.
        /// </summary>
        public static string GetFolderPath(Guid knownFolderId)
        {
            if (IsUnix)
            {
                string[] passwd = GetPasswdEntry(WindowsIdentity.GetCurrent().Token);
                return Path.Combine(passwd != null ? passwd[5] : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }

            IntPtr pPath;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                Marshal.ThrowExceptionForHR(SHGetKnownFolderPath(knownFolderId, 0, identity.Token, out pPath));
            try { return Marshal.PtrToStringUni(pPath); }
            finally { CoTaskMemFree(pPath); }
        }

        /// <summary>
        /// Starts the program as the user of the token, in its own folder. A .NET program is run by
        /// mono under Mono.
        /// </summary>
        public static Process StartProcess(IntPtr userToken, string sExePath)
        {
            string sDir = Path.GetDirectoryName(sExePath);
            if (IsUnix)
            {
                ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + sExePath + "\"") { UseShellExecute = false, WorkingDirectory = sDir };
                if (userToken != WindowsIdentity.GetCurrent().Token)
                {
                    string[] passwd = GetPasswdEntry(userToken);
                    if (passwd == null)
                        throw new ArgumentException("No user with uid " + userToken);
                    psi.FileName = "setpriv";
                    psi.Arguments = string.Format("--reuid={0} --regid={1} --init-groups mono \"{2}\"", passwd[2], passwd[3], sExePath);
                    psi.EnvironmentVariables["HOME"] = passwd[5];
                    psi.EnvironmentVariables["USER"] = psi.EnvironmentVariables["LOGNAME"] = passwd[0];
                }
                return Process.Start(psi);
            }

            IntPtr primary, env;
            if (!DuplicateTokenEx(userToken, TOKEN_ALL_ACCESS, IntPtr.Zero, 2, 1, out primary))
                throw new System.ComponentModel.Win32Exception();
            try
            {
                CreateEnvironmentBlock(out env, primary, false);
                STARTUPINFO si = new STARTUPINFO() { lpDesktop = @"winsta0\default" };
                si.cb = Marshal.SizeOf(si);
                PROCESS_INFORMATION pi;
                bool bStarted = CreateProcessAsUser(primary, sExePath, new StringBuilder("\"" + sExePath + "\""), IntPtr.Zero, IntPtr.Zero, false,
                    CREATE_UNICODE_ENVIRONMENT | CREATE_NO_WINDOW, env, sDir, ref si, out pi);
                int iError = Marshal.GetLastWin32Error();
                if (env != IntPtr.Zero)
                    DestroyEnvironmentBlock(env);
                if (!bStarted)
                    throw new System.ComponentModel.Win32Exception(iError);
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
                return Process.GetProcessById(pi.dwProcessId);
            }
            finally
            {
                CloseHandle(primary);
            }
        }

        /// <summary>
        /// The /etc/passwd fields (name, x, uid, gid, gecos, home, shell) of a uid, or null.
        /// </summary>
        private static string[] GetPasswdEntry(IntPtr uid)
        {
            return File.ReadAllLines("/etc/passwd").Select(l => l.Split(':'))
                .FirstOrDefault(f => f.Length >= 7 && f[2] == ((long)uid).ToString());
        }
    }
}
