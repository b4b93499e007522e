using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using LanleTix;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// The service's jobs under Mono: its data folder and the netsh stand-in's reservation file are
    /// temp files (set before UserPortFileManager reads its paths), the stand-in is on PATH.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The trailing "/" is there because the paths below add file names straight onto it.
        /// </summary>
        private static readonly string Data = Path.Combine(Path.GetTempPath(), "svc-tests-" + Guid.NewGuid().ToString("N")) + "/";
        private static readonly string PortFile = Data + "DranonoIntegrationServiceUserPorts.xml";
        private static readonly string NetshFile = Data + "netsh-http.txt";
        /// <summary>
        /// The expected user name in port-file entries and urlacl lines.
        /// </summary>
        private static readonly string User = WindowsIdentity.GetCurrent().Name;

        static ServiceTests()
        {
            Environment.SetEnvironmentVariable("HostedClientDataPath", Data);
            // Passing null removes the variable from this process's environment.
            Environment.SetEnvironmentVariable("NETSH_STUB_FILE", null);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a stubs/netsh folder is found.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "netsh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "netsh") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            try { Directory.Delete(Data, true); }
            catch (IOException) { }
        }

        private static void Reset(string portFile)
        {
            Directory.CreateDirectory(Data);
            // File.Delete does not throw for a missing file, so the first Reset works on an empty
            // folder.
            File.Delete(NetshFile);
            File.Delete(PortFile);
            if (portFile != null)
                File.WriteAllText(PortFile, portFile);
        }

        private static string UserEntry(string user, int port, bool scheduler = false)
        {
            // A bool formats as "True" or "False" here.
            return string.Format("<User UserName=\"{0}\" Port=\"{1}\" IsSchedulerUser=\"{2}\" StartOnLogin=\"True\" />", user, port, scheduler);
        }

        /// <summary>
        /// The service uses a port for http and the next one for https, so both must be free.
        /// Binding to port 0 lets the OS choose one, then the next port is bound to check it. After
        /// 50 failed tries the filter turns false and the 51st SocketException propagates.
        /// </summary>
        private static int FreePair()
        {
            for (int i = 0; ; i++)
            {
                Socket a = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Socket b = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    a.Bind(new IPEndPoint(IPAddress.Any, 0));
                    int port = ((IPEndPoint)a.LocalEndPoint).Port;
                    b.Bind(new IPEndPoint(IPAddress.Any, port + 1));
                    return port;
                }
                catch (SocketException) when (i < 50) { }
                finally { a.Close(); b.Close(); }
            }
        }

        private static string[] Reservations()
        {
            return File.Exists(NetshFile) ? File.ReadAllLines(NetshFile) : new string[0];
        }

        private static uint Session()
        {
            IntPtr me = WindowsIdentity.GetCurrent().Token;
            // A session whose User equals this process's token sorts first. Otherwise the first
            // active session is used. First throws if there are no sessions.
            return ProcessAsUser.GetActiveSessions().OrderBy(s => s.User == me ? 0 : 1).First().SessionId;
        }

        [Fact]
        public void FirstUserIsReservedThePair29292And29293()
        {
            // With no port file, the first user is expected to get 29292 for http and 29293 for
            // https.
            Reset(null);
            string user;
            int port;
            Assert.True(UserPortFileManager.GetPortForCurrentUser(Session(), out user, out port));
            Assert.Equal(User, user);
            Assert.Contains("urlacl\thttp://+:29292/\t" + User, Reservations());
            Assert.Contains("urlacl\thttps://+:29293/\t" + User, Reservations());
        }

        [Fact]
        public void UserInThePortFileKeepsItsPort()
        {
            int free = FreePair();
            // "other" holds 29292. The current user keeps its free port, and the file must come
            // back unchanged byte for byte.
            string file = "<UserInformation>" + UserEntry("other", 29292) + UserEntry(User, free) + "</UserInformation>";
            Reset(file);
            string user;
            int port;
            Assert.True(UserPortFileManager.GetPortForCurrentUser(Session(), out user, out port));
            Assert.Equal(free, port);
            // An upper-cased user name still finds the entry.
            Assert.Equal(free, UserPortFileManager.GetPortOfUser(User.ToUpper()));
            Assert.Equal(file, File.ReadAllText(PortFile));
            Assert.Contains("urlacl\thttp://+:" + free + "/\t" + User, Reservations());
            Assert.Contains("urlacl\thttps://+:" + (free + 1) + "/\t" + User, Reservations());
        }

        [Fact]
        public void SteppedSearchSkipsPairsOverlappingTheFile()
        {
            // The entries occupy the pairs 1026/1027, 1029/1030 and 1040/1041. Searching from
            // 1024, the private method is expected to skip the overlapping pairs and return 1032.
            // It is reached through reflection.
            Reset("<UserInformation>" + UserEntry("a", 1026) + UserEntry("b", 1029) + UserEntry("c", 1040) + "</UserInformation>");
            MethodInfo next = typeof(UserPortFileManager).GetMethod("IncrementPortToTryNew", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(1032, next.Invoke(null, new object[] { 1024 }));
        }

        [Fact]
        public void SchedulerUserWithNoSessionIsListed()
        {
            Reset("<UserInformation>" + UserEntry("sched", 29294, true) + UserEntry("plain", 29296) + "</UserInformation>");
            // Only the scheduler entry is listed. "plain" is not a scheduler user.
            Assert.Equal(new[] { "sched" }, UserPortFileManager.GetSchedulerUsersWithNoSession(ProcessAsUser.GetActiveSessions()));
        }

        [Fact]
        public void ServiceStartsTheUsersProgramOnceAndStopEndsIt()
        {
            int free = FreePair();
            Reset("<UserInformation>" + UserEntry(User, free) + "</UserInformation>");
            DranonoIntegrationService service = new DranonoIntegrationService();
            // OnStart, OnSessionChange and OnStop are non-public, so Call invokes them through
            // reflection.
            Call(service, "OnStart", new object[] { new string[0] });
            try
            {
                Assert.True(File.Exists(Data + "LanleTixystemInfo.xml"));
                // Polls for up to ten seconds, 100 times 100 ms, for the per-user program to
                // appear.
                for (int i = 0; i < 100 && Running() == 0; i++)
                    Thread.Sleep(100);
                Assert.Equal(1, Running());
                // SessionChangeDescription has no public constructor, so the logon event is built
                // through its non-public one.
                object logon = Activator.CreateInstance(typeof(SessionChangeDescription), BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new object[] { SessionChangeReason.SessionLogon, (int)Session() }, null);
                Call(service, "OnSessionChange", new[] { logon });
                // After a logon for a user whose program is already running, the count must still
                // be 1.
                Thread.Sleep(1000);
                Assert.Equal(1, Running());
                Assert.Equal(free, UserPortFileManager.GetPortOfUser(User));
            }
            finally
            {
                // Runs in finally, so the started program is stopped even when an assertion fails.
                Call(service, "OnStop", null);
            }
            Assert.Equal(0, Running());
        }

        private static string Program => DranonoIntegrationService.DranonoIntSvcsPath;

        private static void Call(object target, string method, object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>The processes running the per-user program.</summary>
        private static int Running()
        {
            // Counts /proc entries whose cmdline contains the program path. Entries without a
            // cmdline file, processes that exit during the scan and unreadable entries count as no
            // match.
            return Directory.GetDirectories("/proc").Count(d =>
            {
                try { return File.ReadAllText(d + "/cmdline").Contains(Program); }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            });
        }
    }
}
