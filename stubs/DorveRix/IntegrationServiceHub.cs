// Stand-in for the remote DorveRix service: the hub IntegrationServiceHub. It signs integration
// services in against the accounts in its data folder (one active machine per customer profile),
// and pushes ProcessIntegrationRequest, PreProcessCommand and PostProcessCommand to them.
using System;
using System.Linq;
using System.Threading.Tasks;
using EldeNix.Utils;
using Newtonsoft.Json.Linq;

namespace DorveRixStandIn
{
    public class IntegrationServiceHub : IHub
    {
        public const string Name = "IntegrationServiceHub";
        private readonly SignalRServer _server;
        private readonly Store _store;

        public IntegrationServiceHub(SignalRServer server, Store store)
        {
            _server = server;
            _store = store;
        }

        public object Invoke(ClientConnection c, string method, JArray args)
        {
            if (!string.Equals(method, "RegisterServiceConnection", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Unknown hub method " + method);
            }

            if (args.Count == 1)
            {
                // A local endpoint (MACHINE~PORT~Wcf|Json) listening for its async commands.
                c.LocalServiceKey = (string)args[0];
                _store.Log("RegisterServiceConnection " + c.LocalServiceKey);
                return null;
            }

            // (ConnectionId, version, MachineName, CustProfileId, UserName, encrypted password, Debug[, environment])
            c.IntegrationServiceId = (string)args[0];
            c.MachineName = (string)args[2];
            string custProfileId = ((string)args[3] ?? "").Trim();
            string userName = (string)args[4];
            string password;
            try
            {
                password = EncryptDecrypt.Decrypt((string)args[5]);
            }
            catch (Exception)
            {
                password = null;
            }

            _store.Log(string.Format("RegisterServiceConnection {0} {1} {2} {3}", c.IntegrationServiceId, c.MachineName, custProfileId, userName));
            if (_store.FindAccount(custProfileId, userName, password) == null)
            {
                c.Authenticated = false;
                string profile = _store.ProfileOfService(c.IntegrationServiceId) ?? custProfileId;
                c.Push(Name, "AuthenticateConnection", c.MachineName, profile);
                return null;
            }

            var active = _server.Connections.FirstOrDefault(o => o != c && o.Authenticated && o.CustProfileId == custProfileId
                && !string.Equals(o.MachineName, c.MachineName, StringComparison.OrdinalIgnoreCase));
            c.CustProfileId = custProfileId;
            if (active != null)
            {
                c.Authenticated = false;
                c.Push(Name, "ConnectionRejected", c.MachineName, active.MachineName);
                return null;
            }

            c.Authenticated = true;
            c.Push(Name, "ConnectionAuthenticated", c.MachineName, custProfileId, _store.DefaultApplicationUrl);

            // Requests queued while nobody of the profile was signed in, once the service has taken in its sign-in.
            Task.Delay(1000).ContinueWith(_ =>
            {
                foreach (var p in _store.Pending().Where(p => p.Item1.ToString() == custProfileId))
                {
                    c.Push(Name, "ProcessIntegrationRequest", p.Item1, p.Item2);
                }
            });
            return null;
        }

        /// <summary>The cloud's administrator removes a machine's registration: its connections are signed out.</summary>
        public void RemoveMachine(string machineName)
        {
            foreach (var c in _server.Connections.Where(o => string.Equals(o.MachineName, machineName, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Disconnected(c);
            }
        }

        public void Disconnected(ClientConnection c)
        {
            if (c.Authenticated && c.MachineName != null)
            {
                c.Authenticated = false;
                foreach (var o in _server.Connections.Where(o => o != c && o.CustProfileId == c.CustProfileId))
                {
                    o.Push(Name, "ConnectionRemoved", c.MachineName);
                }
            }
        }

        /// <summary>Pushes a client method to the signed-in services of a profile (and to local endpoints for async commands).</summary>
        public int Push(int custProfileId, string method, params object[] args)
        {
            bool toLocal = method == "PreProcessCommand" || method == "PostProcessCommand";
            int n = 0;
            foreach (var c in _server.Connections.Where(o => (o.Authenticated && o.CustProfileId == custProfileId.ToString())
                || (toLocal && o.LocalServiceKey != null)))
            {
                c.Push(Name, method, args);
                n++;
            }
            return n;
        }
    }
}
