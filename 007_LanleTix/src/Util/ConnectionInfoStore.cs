/*
 * Keeps one XML file per user that holds this installation's integration service id and a
 * Connection element with saved credentials for each cloud connection. Every public method loads
 * the whole file, reads or changes it and writes it back while holding one lock, so a
 * read-modify-write in this process never interleaves with another. When the file is missing,
 * reads see an empty Connections root, and the file is only created on the first write.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrateVex.Pub.Utils;

namespace LanleTix.Util
{
    /// <summary>
    /// The user's own settings file (&lt;HostedClientDataPath&gt;&lt;user&gt;/DranonoIntSvcsConnections.xml):
    /// the integration service id of this installation and, per cloud connection, the saved
    /// credentials. Passwords are kept as given (the callers pass them encrypted).
    /// </summary>
    public class ConnectionInfoStore
    {
        /// <summary>
        /// The lock is static, so every instance in this process shares it, including instances for
        /// different users.
        /// </summary>
        private static readonly object _lock = new object();
        private readonly string _user;

        public ConnectionInfoStore(string user)
        {
            _user = user;
        }

        private string FilePath
        {
            // A backslash in the user name becomes an underscore, so "DOMAIN\bob" gets the folder
            // "DOMAIN_bob" under the hosted client data path.
            get { return Path.Combine(Utils.GetHostedClientDataPath(), _user.Replace("\\", "_"), "DranonoIntSvcsConnections.xml"); }
        }

        /// <summary>The stored integration service id; a new one is made and saved the first time.</summary>
        public string GetOrCreateConnectionId()
        {
            // The check and the save happen under one lock, so two callers in this process that
            // start together get the same id.
            lock (_lock)
            {
                XDocument doc = Load();
                string id = (string)doc.Root.Attribute("ConnectionId");
                // A ConnectionId attribute that is present but empty is treated as missing and is
                // replaced.
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                    doc.Root.SetAttributeValue("ConnectionId", id);
                    Save(doc);
                }
                return id;
            }
        }

        /// <summary>The saved credentials of a connection; empty strings and false when none are saved.</summary>
        public void Get(string serviceConnection, out string custProfileId, out string userName, out string password, out bool saveCredentials)
        {
            lock (_lock)
            {
                // When no connection matches, c is null, and the ?. operators turn every attribute
                // into its default: "" or false.
                XElement c = Find(Load(), serviceConnection);
                custProfileId = (string)c?.Attribute("CustProfileId") ?? "";
                userName = (string)c?.Attribute("UserName") ?? "";
                password = (string)c?.Attribute("Password") ?? "";
                // The explicit bool? conversion returns null when the attribute is absent, but
                // throws on text that is not an XML boolean.
                saveCredentials = (bool?)c?.Attribute("SaveCredentials") ?? false;
            }
        }

        public void Set(string serviceConnection, string custProfileId, string userName, string password, bool saveCredentials)
        {
            lock (_lock)
            {
                XDocument doc = Load();
                XElement c = Find(doc, serviceConnection);
                // An unknown connection name gets a new Connection element, so a name is stored at
                // most once as long as the case-insensitive Find is used.
                if (c == null)
                {
                    c = new XElement("Connection", new XAttribute("Name", serviceConnection));
                    doc.Root.Add(c);
                }
                // Null arguments are stored as empty strings, which Get reads back as "".
                c.SetAttributeValue("CustProfileId", custProfileId ?? "");
                c.SetAttributeValue("UserName", userName ?? "");
                c.SetAttributeValue("Password", password ?? "");
                c.SetAttributeValue("SaveCredentials", saveCredentials);
                Save(doc);
            }
        }

        private static XElement Find(XDocument doc, string serviceConnection)
        {
            // Names match without regard to case, so "Prod" finds a connection saved as "PROD".
            return doc.Root.Elements("Connection")
                .FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), serviceConnection, StringComparison.OrdinalIgnoreCase));
        }

        private XDocument Load()
        {
            string file = FilePath;
            // The document built for a missing file exists only in memory.
            return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Connections"));
        }

        private void Save(XDocument doc)
        {
            string file = FilePath;
            // The per-user folder may not exist yet, so it is created before the save.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            doc.Save(file);
        }
    }
}
