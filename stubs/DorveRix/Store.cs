// Stand-in for the remote DorveRix service: what it keeps, as files in its data folder.
//   accounts.xml              <Accounts DefaultApplicationUrl="..."><Account CustProfileId="1" UserName="u" Password="p" [IntegrationServiceID="..."]/></Accounts>
//   queue/                    drop a Request (*.xml, DataContract form) to queue it, or a *.cmd line "Method arg..." to push it
//   requests/{cust}_{temp}.xml   queued requests not handed out yet (handed out ones move to requests/taken/)
//   responses/{cust}_{temp}.xml  what SetIntegrationResponse received
//   events/{SdkInterface}.xml    the data kept per event (a Response: partners, configuration, transactions...) for ProcessRequest
//   received/                 every Request that came in through ProcessRequest
//   async/{RequestID}_{Seq}.request.xml / .response.xml / .log   async events, their responses and what happened to them
//   calls.log                 one line per call received and per push sent
//   localization.xml          <Messages><Message LanguageID="" GroupID="" Key="">text</Message></Messages>
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using BrateVex.Pub.Common.Wcf;

namespace DorveRixStandIn
{
    public class Store
    {
        private readonly object _lock = new object();
        public string Root { get; private set; }

        public Store(string root)
        {
            Root = Path.GetFullPath(root);
            foreach (var d in new[] { "queue", "requests/taken", "responses", "events", "received", "async" })
            {
                Directory.CreateDirectory(Path.Combine(Root, d));
            }
        }

        public string PathOf(string relative) { return Path.Combine(Root, relative); }

        /// <summary>Writes a line to calls.log and the console.</summary>
        public void Log(string line)
        {
            lock (_lock)
            {
                File.AppendAllText(PathOf("calls.log"), line + Environment.NewLine);
            }
            Console.WriteLine(line);
        }

        public static T Read<T>(string file) where T : class
        {
            if (!File.Exists(file)) return null;
            using (var reader = XmlReader.Create(file))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        public static void Write<T>(string file, T value)
        {
            string tmp = file + ".tmp";
            using (var writer = XmlWriter.Create(tmp, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, value);
            }
            if (File.Exists(file)) File.Delete(file);
            File.Move(tmp, file);
        }

        /// <summary>The account that holds these credentials, or null.</summary>
        public XElement FindAccount(string custProfileId, string userName, string password)
        {
            return Accounts().FirstOrDefault(a =>
                ((string)a.Attribute("CustProfileId") ?? "").Trim() == (custProfileId ?? "").Trim() &&
                string.Equals((string)a.Attribute("UserName"), (userName ?? "").Trim(), StringComparison.OrdinalIgnoreCase) &&
                (string)a.Attribute("Password") == password);
        }

        /// <summary>The profile an integration service id was set up for in the cloud, or null.</summary>
        public string ProfileOfService(string integrationServiceId)
        {
            var a = Accounts().FirstOrDefault(x => (string)x.Attribute("IntegrationServiceID") == integrationServiceId);
            return a == null ? null : (string)a.Attribute("CustProfileId");
        }

        public string DefaultApplicationUrl
        {
            get
            {
                string f = PathOf("accounts.xml");
                return File.Exists(f) ? (string)XDocument.Load(f).Root.Attribute("DefaultApplicationUrl") ?? "" : "";
            }
        }

        private XElement[] Accounts()
        {
            string f = PathOf("accounts.xml");
            return File.Exists(f) ? XDocument.Load(f).Root.Elements("Account").ToArray() : new XElement[0];
        }

        /// <summary>Keeps a request to hand out and gives it the next TempID.</summary>
        public int Queue(Request request)
        {
            lock (_lock)
            {
                // The cloud gives an async event its id.
                if (request.EventData != null && request.EventData.IsAsyncEvent)
                {
                    request.EventData.RequestID = Guid.NewGuid();
                    request.EventData.RequestSequenceID = 1;
                }
                int temp = Directory.GetFiles(PathOf("requests"), "*.xml", SearchOption.AllDirectories)
                    .Concat(Directory.GetFiles(PathOf("responses"), "*.xml"))
                    .Select(f => int.Parse(Path.GetFileNameWithoutExtension(f).Split('_')[1]))
                    .DefaultIfEmpty(0).Max() + 1;
                Write(PathOf(string.Format("requests/{0}_{1}.xml", request.SessionData.CustProfileId, temp)), request);
                return temp;
            }
        }

        /// <summary>The queued requests not handed out yet, as (cust, temp).</summary>
        public Tuple<int, int>[] Pending()
        {
            return Directory.GetFiles(PathOf("requests"), "*.xml")
                .Select(f => Path.GetFileNameWithoutExtension(f).Split('_'))
                .Select(p => Tuple.Create(int.Parse(p[0]), int.Parse(p[1]))).ToArray();
        }

        /// <summary>Hands a queued request out once; later calls get null.</summary>
        public Request Take(int cust, int temp)
        {
            lock (_lock)
            {
                string name = string.Format("{0}_{1}.xml", cust, temp);
                var request = Read<Request>(PathOf("requests/" + name));
                if (request != null)
                {
                    string taken = PathOf("requests/taken/" + name);
                    if (File.Exists(taken)) File.Delete(taken);
                    File.Move(PathOf("requests/" + name), taken);
                }
                return request;
            }
        }

        public void SaveResponse(int cust, int temp, Response response)
        {
            Write(PathOf(string.Format("responses/{0}_{1}.xml", cust, temp)), response);
        }

        public void SaveReceived(Request request)
        {
            lock (_lock)
            {
                int n = Directory.GetFiles(PathOf("received")).Length + 1;
                Write(PathOf(string.Format("received/{0:D5}_{1}.xml", n, request.EventData?.SdkInterface)), request);
            }
        }

        /// <summary>The data kept for an event kind (a file under any name the kind has), or null.</summary>
        public Response EventData(Enum sdkInterface)
        {
            string file = Enum.GetNames(sdkInterface.GetType())
                .Where(n => Enum.Parse(sdkInterface.GetType(), n).Equals(sdkInterface))
                .Select(n => PathOf("events/" + n + ".xml")).FirstOrDefault(File.Exists);
            return file == null ? null : Read<Response>(file);
        }

        private string AsyncFile(Guid id, int seq, string kind)
        {
            return PathOf(string.Format("async/{0}_{1}.{2}", id, seq, kind));
        }

        public void SaveAsyncRequest(Guid id, int seq, Request request) { Write(AsyncFile(id, seq, "request.xml"), request); }
        public Request AsyncRequest(Guid id, int seq) { return Read<Request>(AsyncFile(id, seq, "request.xml")); }
        public void SaveAsyncResponse(Guid id, int seq, Response response) { Write(AsyncFile(id, seq, "response.xml"), response); }
        public Response AsyncResponse(Guid id, int seq) { return Read<Response>(AsyncFile(id, seq, "response.xml")); }

        /// <summary>Appends a line to the event's log: started, heartbeats, statuses, completion.</summary>
        public void AsyncLog(Guid id, int seq, string line)
        {
            lock (_lock)
            {
                File.AppendAllText(AsyncFile(id, seq, "log"), DateTime.UtcNow.ToString("o") + " " + line + Environment.NewLine);
            }
        }

        /// <summary>The last status written to the event's log, or null.</summary>
        public string AsyncStatus(Guid id, int seq)
        {
            string f = AsyncFile(id, seq, "log");
            if (!File.Exists(f)) return null;
            var status = File.ReadAllLines(f).Select(l => l.Split(' ')).Where(p => p.Length > 2 && p[1] == "Status").LastOrDefault();
            return status == null ? null : status[2];
        }

        public string Localize(string languageId, string groupId, string key)
        {
            string f = PathOf("localization.xml");
            if (!File.Exists(f)) return null;
            var m = XDocument.Load(f).Root.Elements("Message").FirstOrDefault(x =>
                string.Equals((string)x.Attribute("LanguageID"), languageId, StringComparison.OrdinalIgnoreCase) &&
                (string)x.Attribute("GroupID") == groupId && (string)x.Attribute("Key") == key);
            return m == null ? null : m.Value;
        }
    }
}
