// Stand-in for the remote DorveRix service (hub side): a small server for the SignalR 2 protocol
// (negotiate with protocol 2.1, connect, reconnect, start, send, poll, abort, ping) over
// HttpListener, with the long polling and server-sent events transports. Mono's HttpListener has no
// WebSockets, so negotiate answers TryWebSockets=false.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorveRixStandIn
{
    /// <summary>One client connection: its messages (the cursor is their count) and hub state.</summary>
    public class ClientConnection
    {
        /// <summary>
        /// The list keeps every message of the connection for as long as the connection lives.
        /// ASP.NET SignalR's message bus keeps only a bounded buffer per connection, 1000 messages
        /// by default.
        /// </summary>
        private readonly List<JObject> _messages = new List<JObject>();
        public string Id { get; private set; }
        public string Transport { get; set; }
        public DateTime LastSeen { get; set; }
        public bool Closed { get; set; }
        // Hub state
        public string IntegrationServiceId { get; set; }
        public string MachineName { get; set; }
        public string CustProfileId { get; set; }
        public bool Authenticated { get; set; }
        public string LocalServiceKey { get; set; }

        public ClientConnection(string id) { Id = id; LastSeen = DateTime.UtcNow; }

        /// <summary>Told of every push (for the stand-in's call log).</summary>
        public static Action<ClientConnection, string, object[]> Pushed;

        /// <summary>Queues a client method call of a hub, e.g. ("IntegrationServiceHub", "ProcessIntegrationRequest", 1, 2).</summary>
        public void Push(string hub, string method, params object[] args)
        {
            var m = new JObject { ["H"] = hub, ["M"] = method, ["A"] = JArray.FromObject(args) };
            lock (_messages)
            {
                _messages.Add(m);
                Monitor.PulseAll(_messages);
            }
            Pushed?.Invoke(this, method, args);
        }

        /// <summary>Waits until there are messages after the cursor, or the timeout; returns them and the new cursor.</summary>
        public List<JObject> WaitMessages(int cursor, TimeSpan timeout, out int newCursor)
        {
            DateTime until = DateTime.UtcNow + timeout;
            lock (_messages)
            {
                while (_messages.Count <= cursor && !Closed)
                {
                    TimeSpan left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_messages, left))
                    {
                        break;
                    }
                }
                if (cursor > _messages.Count || cursor < 0) cursor = _messages.Count;
                newCursor = _messages.Count;
                return _messages.Skip(cursor).ToList();
            }
        }

        public int Cursor { get { lock (_messages) return _messages.Count; } }

        public void Close()
        {
            lock (_messages)
            {
                Closed = true;
                Monitor.PulseAll(_messages);
            }
        }
    }

    /// <summary>What a hub does with the calls of its clients.</summary>
    public interface IHub
    {
        /// <summary>Returns the value of the hub method (null for void).</summary>
        object Invoke(ClientConnection connection, string method, JArray args);
        void Disconnected(ClientConnection connection);
    }

    public class SignalRServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, ClientConnection> _connections = new ConcurrentDictionary<string, ClientConnection>();
        private readonly Dictionary<string, IHub> _hubs = new Dictionary<string, IHub>(StringComparer.OrdinalIgnoreCase);
        private Timer _sweep;
        /// <summary>
        /// This server holds a long poll open for at most 20 seconds. ASP.NET SignalR's default
        /// ConnectionTimeout is 110 seconds.
        /// </summary>
        public static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10);

        /// <param name="prefix">e.g. http://127.0.0.1:8080/signalr/</param>
        public SignalRServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void AddHub(string name, IHub hub) { _hubs[name] = hub; }

        public IEnumerable<ClientConnection> Connections { get { return _connections.Values.Where(c => !c.Closed); } }

        public void Start()
        {
            _listener.Start();
            _sweep = new Timer(_ => Sweep(), null, 5000, 5000);
            Task.Factory.StartNew(Listen, TaskCreationOptions.LongRunning);
        }

        public void Stop()
        {
            _sweep?.Dispose();
            foreach (var c in _connections.Values) c.Close();
            try { _listener.Stop(); } catch { }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { return; }
                Task.Factory.StartNew(() => Handle(ctx), TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>A long-polling client that stopped polling, or a closed stream, is a removed connection.</summary>
        private void Sweep()
        {
            foreach (var c in _connections.Values.ToList())
            {
                if (!c.Closed && c.Transport == "longPolling" && DateTime.UtcNow - c.LastSeen > PollTimeout + DisconnectTimeout)
                {
                    Remove(c);
                }
            }
        }

        private void Remove(ClientConnection c)
        {
            if (c.Closed) return;
            c.Close();
            ClientConnection removed;
            _connections.TryRemove(c.Id, out removed);
            Console.WriteLine("disconnected {0}", c.Id);
            foreach (var hub in _hubs.Values)
            {
                try { hub.Disconnected(c); } catch (Exception e) { Console.WriteLine(e); }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string action = req.Url.AbsolutePath.TrimEnd('/');
            action = action.Substring(action.LastIndexOf('/') + 1).ToLowerInvariant();
            string transport = req.QueryString["transport"];
            ClientConnection c = null;
            string token = req.QueryString["connectionToken"];
            if (token != null) _connections.TryGetValue(token, out c);
            try
            {
                switch (action)
                {
                    case "negotiate":
                        // The connection token handed out is the bare connection id. ASP.NET
                        // SignalR hands out a protected token that the client cannot read.
                        string id = Guid.NewGuid().ToString();
                        _connections[id] = new ClientConnection(id);
                        WriteJson(ctx, new JObject
                        {
                            ["Url"] = "/signalr", ["ConnectionToken"] = id, ["ConnectionId"] = id,
                            ["KeepAliveTimeout"] = 20.0, ["DisconnectTimeout"] = DisconnectTimeout.TotalSeconds,
                            ["ConnectionTimeout"] = PollTimeout.TotalSeconds, ["TryWebSockets"] = false,
                            ["ProtocolVersion"] = req.QueryString["clientProtocol"] ?? "2.1",
                            ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                        });
                        break;
                    case "ping":
                        WriteJson(ctx, new JObject { ["Response"] = "pong" });
                        break;
                    case "connect":
                    case "reconnect":
                    case "poll":
                        if (c == null) { Status(ctx, 404); break; }
                        c.Transport = transport;
                        c.LastSeen = DateTime.UtcNow;
                        int cursor;
                        if (!int.TryParse(req.QueryString["messageId"], out cursor)) cursor = c.Cursor;
                        if (transport == "serverSentEvents")
                        {
                            Stream(ctx, c, cursor, action == "connect");
                        }
                        else if (action == "connect")
                        {
                            WriteJson(ctx, new JObject { ["C"] = c.Cursor.ToString(), ["S"] = 1, ["M"] = new JArray() });
                        }
                        else
                        {
                            int next;
                            var messages = c.WaitMessages(cursor, PollTimeout, out next);
                            c.LastSeen = DateTime.UtcNow;
                            var body = new JObject { ["C"] = next.ToString(), ["M"] = new JArray(messages) };
                            if (c.Closed) body["D"] = 1;
                            WriteJson(ctx, body);
                        }
                        break;
                    case "start":
                        WriteJson(ctx, new JObject { ["Response"] = "started" });
                        break;
                    case "send":
                        if (c == null) { Status(ctx, 404); break; }
                        c.LastSeen = DateTime.UtcNow;
                        string form;
                        using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) form = reader.ReadToEnd();
                        // Parsed by hand: System.Web's HttpUtility switches Mono's configuration to the web one,
                        // and a WCF client in the same AppDomain (a test's) then finds none of its endpoints.
                        string data = form.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p[0] == "data")
                            .Select(p => Uri.UnescapeDataString(p.Length > 1 ? p[1].Replace('+', ' ') : "")).FirstOrDefault();
                        WriteJson(ctx, Invoke(c, JObject.Parse(data)));
                        break;
                    case "abort":
                        if (c != null) Remove(c);
                        Status(ctx, 200);
                        break;
                    default:
                        Status(ctx, 404);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("signalr {0}: {1}", action, e);
                try { Status(ctx, 500); } catch { }
            }
        }

        private JObject Invoke(ClientConnection c, JObject call)
        {
            string hubName = (string)call["H"];
            string method = (string)call["M"];
            var result = new JObject { ["I"] = call["I"] };
            IHub hub;
            if (hubName == null || !_hubs.TryGetValue(hubName, out hub))
            {
                result["E"] = "'" + hubName + "' Hub could not be resolved.";
                return result;
            }
            Console.WriteLine("invoke {0} {1}", c.Id, method);
            try
            {
                object r = hub.Invoke(c, method, (JArray)call["A"] ?? new JArray());
                // Any caller state sent in the call's "S" is ignored, and the result never carries
                // an "S". ASP.NET SignalR passes that state to the hub and sends changed state
                // back.
                if (r != null) result["R"] = JToken.FromObject(r);
            }
            catch (Exception e)
            {
                // The exception's message always reaches the client here. ASP.NET SignalR sends a
                // generic error unless detailed errors are enabled.
                result["E"] = e.Message;
            }
            return result;
        }

        /// <summary>Server-sent events: "initialized", the init message, then messages and keep-alives until the client goes.</summary>
        private void Stream(HttpListenerContext ctx, ClientConnection c, int cursor, bool init)
        {
            var resp = ctx.Response;
            resp.ContentType = "text/event-stream";
            resp.SendChunked = true;
            var output = resp.OutputStream;
            try
            {
                Event(output, "initialized");
                if (init)
                {
                    Event(output, new JObject { ["C"] = cursor.ToString(), ["S"] = 1, ["M"] = new JArray() }.ToString(Formatting.None));
                }
                while (!c.Closed)
                {
                    int next;
                    var messages = c.WaitMessages(cursor, KeepAlive, out next);
                    c.LastSeen = DateTime.UtcNow;
                    if (messages.Count > 0)
                    {
                        Event(output, new JObject { ["C"] = next.ToString(), ["M"] = new JArray(messages) }.ToString(Formatting.None));
                        cursor = next;
                    }
                    else
                    {
                        Event(output, "{}");
                    }
                }
            }
            catch (Exception)
            {
                // the client closed the stream
            }
            finally
            {
                try { resp.Close(); } catch { }
                if (_connections.ContainsKey(c.Id) && !c.Closed)
                {
                    // A client that does not come back on reconnect within the timeout is gone.
                    Task.Delay(DisconnectTimeout).ContinueWith(_ => { if (DateTime.UtcNow - c.LastSeen >= DisconnectTimeout) Remove(c); });
                }
            }
        }

        private static void Event(Stream output, string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        private static void WriteJson(HttpListenerContext ctx, JObject body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            ctx.Response.ContentType = "application/json; charset=UTF-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private static void Status(HttpListenerContext ctx, int code)
        {
            ctx.Response.StatusCode = code;
            ctx.Response.ContentLength64 = 0;
            ctx.Response.Close();
        }
    }
}
