// Stand-in for Windows' netsh.exe (the http.sys part only), for running the programs under Mono on Linux.
// It keeps URL reservations and SSL certificate bindings in a text file (NETSH_STUB_FILE, default
// <HostedClientDataPath>netsh-http.txt) and answers, printing what netsh prints and with its exit codes (0 / 1):
//   netsh http add urlacl url=<url> user=<user>      netsh http delete urlacl url=<url>
//   netsh http show urlacl [url=<url>]
//   netsh http add sslcert ipport=<ip:port> certhash=<hex> appid={guid} [certstorename=<store>]
//   netsh http delete sslcert ipport=<ip:port>       netsh http show sslcert [ipport=<ip:port>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace NetshStub
{
	internal static class Program
	{
		private const string ERR_EXISTS = "Cannot create a file when that file already exists.";
		private const string ERR_NOT_FOUND = "The system cannot find the file specified.";
		private const string ERR_PARAMETER = "The parameter is incorrect.";

		private static int Main(string[] args)
		{
			if (args.Length < 3 || !args[0].Equals("http", StringComparison.OrdinalIgnoreCase))
			{
				Console.WriteLine("The following command was not found: " + string.Join(" ", args) + ".");
				return 1;
			}

			string verb = args[1].ToLowerInvariant();
			string noun = args[2].ToLowerInvariant();
			Dictionary<string, string> param = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string a in args.Skip(3))
			{
				int eq = a.IndexOf('=');
				if (eq > 0)
					param[a.Substring(0, eq)] = a.Substring(eq + 1);
			}

			string file = Environment.GetEnvironmentVariable("NETSH_STUB_FILE");
			if (string.IsNullOrEmpty(file))
				file = BrateVex.Pub.Utils.Utils.GetHostedClientDataPath() + "netsh-http.txt";

			// One netsh at a time: the file is held exclusively while it is read and rewritten.
			using (FileStream fs = OpenLocked(file))
			{
				List<string[]> entries = new StreamReader(fs).ReadToEnd()
					.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(l => l.TrimEnd('\r').Split('\t')).ToList();
				int rc = Run(verb, noun, param, entries);
				fs.SetLength(0);
				StreamWriter w = new StreamWriter(fs);
				foreach (string[] e in entries)
					w.Write(string.Join("\t", e) + "\n");
				w.Flush();
				return rc;
			}
		}

		private static FileStream OpenLocked(string file)
		{
			for (int i = 0; ; i++)
			{
				try { return new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
				catch (IOException) when (i < 100) { Thread.Sleep(50); }
			}
		}

		// Entries: {"urlacl", url, user} and {"sslcert", ipport, certhash, appid, certstorename}.
		private static int Run(string verb, string noun, Dictionary<string, string> p, List<string[]> entries)
		{
			Console.WriteLine();
			if (noun == "urlacl")
			{
				string url;
				p.TryGetValue("url", out url);
				string[] found = url == null ? null : entries.FirstOrDefault(e => e[0] == "urlacl" && e[1].Equals(url, StringComparison.OrdinalIgnoreCase));
				switch (verb)
				{
					case "add":
						string user;
						if (url == null || !p.TryGetValue("user", out user) || !url.EndsWith("/"))
							return Fail("Url reservation add failed", 87, ERR_PARAMETER);
						if (found != null)
							return Fail("Url reservation add failed", 183, ERR_EXISTS);
						entries.Add(new[] { "urlacl", url, user });
						Console.WriteLine("URL reservation successfully added");
						Console.WriteLine();
						return 0;
					case "delete":
						if (url == null)
							return Fail("Url reservation delete failed", 87, ERR_PARAMETER);
						if (found == null)
							return Fail("Url reservation delete failed", 2, ERR_NOT_FOUND);
						entries.Remove(found);
						Console.WriteLine("URL reservation successfully deleted");
						Console.WriteLine();
						return 0;
					case "show":
						Console.WriteLine("URL Reservations: ");
						Console.WriteLine("----------------- ");
						Console.WriteLine();
						foreach (string[] e in entries.Where(e => e[0] == "urlacl" && (url == null || e == found)))
						{
							Console.WriteLine("    Reserved URL            : " + e[1] + " ");
							Console.WriteLine("        User: " + e[2]);
							// Listen and Delegate are printed fixed, and add ignores listen= and
							// delegate=; netsh on Windows takes both and shows what was set.
							Console.WriteLine("            Listen: Yes");
							Console.WriteLine("            Delegate: No");
							Console.WriteLine();
						}
						Console.WriteLine();
						return 0;
				}
			}
			else if (noun == "sslcert")
			{
				string ipport;
				p.TryGetValue("ipport", out ipport);
				string[] found = ipport == null ? null : entries.FirstOrDefault(e => e[0] == "sslcert" && e[1] == ipport);
				switch (verb)
				{
					case "add":
						string hash, appid, store;
						if (ipport == null || !p.TryGetValue("certhash", out hash) || !p.TryGetValue("appid", out appid))
							return Fail("SSL Certificate add failed", 87, ERR_PARAMETER);
						if (found != null)
							return Fail("SSL Certificate add failed", 183, ERR_EXISTS);
						// The hash is kept unchecked; netsh on Windows fails if no certificate
						// with that hash is in the named store.
						entries.Add(new[] { "sslcert", ipport, hash, appid, p.TryGetValue("certstorename", out store) ? store : "MY" });
						Console.WriteLine("SSL Certificate successfully added");
						Console.WriteLine();
						return 0;
					case "delete":
						if (found == null)
							return Fail("SSL Certificate deletion failed", 2, ERR_NOT_FOUND);
						entries.Remove(found);
						Console.WriteLine("SSL Certificate successfully deleted");
						Console.WriteLine();
						return 0;
					case "show":
						Console.WriteLine("SSL Certificate bindings: ");
						Console.WriteLine("------------------------- ");
						Console.WriteLine();
						foreach (string[] e in entries.Where(e => e[0] == "sslcert" && (ipport == null || e == found)))
						{
							Console.WriteLine("    IP:port                      : " + e[1]);
							Console.WriteLine("    Certificate Hash             : " + e[2]);
							Console.WriteLine("    Application ID               : " + e[3]);
							Console.WriteLine("    Certificate Store Name       : " + e[4]);
							Console.WriteLine();
						}
						return 0;
				}
			}
			Console.WriteLine("The following command was not found: http " + verb + " " + noun + ".");
			return 1;
		}

		private static int Fail(string what, int code, string text)
		{
			Console.WriteLine(what + ", Error: " + code);
			Console.WriteLine(text);
			Console.WriteLine();
			return 1;
		}
	}
}
