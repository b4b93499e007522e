/*
 * Runs netsh "http show urlacl" once when constructed and turns its text output into URLACL
 * records, keeping only wildcard-host http and https reservations whose port parses, grouped by
 * user. Each "User" line is paired with the most recent "Reserved URL" line before it.
 * GetPortReservations then takes the first HTTP and first HTTPS reservation for a user. The static
 * UseUrlAcl separately decides, from configuration and an environment variable, whether this
 * lookup should be used at all.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanleTix
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Copies only the dictionary: each list is shared with the source, so adding to a list
		/// through the clone also changes the original registry.
		/// </summary>
		public static Dictionary<string, List<URLACL>> Clone(this Dictionary<string, List<URLACL>> dict)
		{
			Dictionary<string, List<URLACL>> clone = new Dictionary<string, List<URLACL>>();

			foreach (var entry in dict)
			{
				clone.Add(entry.Key, entry.Value);
			}

			return clone;
		}
	}

	/// <summary>
	/// Class to represent the netsh command http show urlacl, which writes existing URL registrations on a Windows machine to the command window,
	/// and parses them to find the IntSvcs URL registrations (http(s)://+:port).
	/// </summary>
	public class UrlAclPortFinder
	{
		private const string CFG_ENV_VAR_URLACL_BASED = "EnvVariableUrlAclBased";
		private const string CFG_ENV_VAR_USE_URLACL_VALUE = "EnvVarUseUrlAclValue";
		private const string OUTPUT_RESERVED_URL = "Reserved URL";
		private const string OUTPUT_USER = "User";
		private const string COLON = ":";
		private const string REGEX_EMPTY_STRING = @"\s+";
		private const string NETSH_EXE = "netsh.exe";
		private const string NETSH_COMMAND = "http show urlacl";
		private const string ERR_MSG_REGISTER_PORTS = "Please ensure a URLACL registration exists for HTTPS and HTTP to use URLACL based port determination.";

		/// <summary>
		/// Keys are user names as returned by GetLineValue, with all whitespace removed.
		/// </summary>
		private readonly Dictionary<string, List<URLACL>> _urlAclRegistry;
		private readonly Regex _whitespaceReplace;

		public Dictionary<string, List<URLACL>> UrlAclRegistryClone
		{
			get
			{
				return _urlAclRegistry.Clone();
			}
		}

		/// <summary>
		/// Starts netsh and blocks until it exits, so the registry is a snapshot taken at
		/// construction time.
		/// </summary>
		public UrlAclPortFinder()
		{
			_whitespaceReplace = new Regex(REGEX_EMPTY_STRING);
			_urlAclRegistry = new Dictionary<string, List<URLACL>>();

			ParseUrlAclOutput();
		}

		/// <summary>
		/// True only when the environment variable named in configuration has a value equal to the
		/// configured value, compared case-insensitively under the current culture.
		/// </summary>
		public static bool UseUrlAcl()
		{
			bool bUseUrlAclTrue = false;

			string sUrlAclValue;

			if (GetUrlAclVariableValue(out sUrlAclValue))
			{
				bUseUrlAclTrue = ConfigurationManager.AppSettings[CFG_ENV_VAR_USE_URLACL_VALUE].Equals(sUrlAclValue, StringComparison.CurrentCultureIgnoreCase);
			}

			return bUseUrlAclTrue;
		}

		/// <summary>
		/// Essentially the same as Environment.GetEnvironmentVariable but we need to account
		/// for the user/machine setting.
		/// </summary>
		private static bool GetUrlAclVariableValue(out string sVarValue)
		{
			bool bEnvVarExists = false;

			string sEnvVariableName = ConfigurationManager.AppSettings[CFG_ENV_VAR_URLACL_BASED];

			// A non-empty user-scope value wins; the machine scope is read only when the user
			// value is null or empty.
			sVarValue = Environment.GetEnvironmentVariable(sEnvVariableName, EnvironmentVariableTarget.User);

			if (string.IsNullOrEmpty(sVarValue))
			{
				//Do not favor machine setting over a user setting
				sVarValue = Environment.GetEnvironmentVariable(sEnvVariableName, EnvironmentVariableTarget.Machine);
				bEnvVarExists = !string.IsNullOrEmpty(sVarValue);
			}
			else
			{
				bEnvVarExists = true;
			}

			return bEnvVarExists;
		}

		private string GetUrlAclOutput()
		{
			string sOutput;

			try
			{
				string sNetSh = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), NETSH_EXE);

				Process p = new Process()
				{
					StartInfo = new ProcessStartInfo()
					{
						FileName = sNetSh,
						Arguments = NETSH_COMMAND,
						UseShellExecute = false,
						RedirectStandardOutput = true
					}
				};

				p.Start();

				// Reading all output before WaitForExit matters: waiting first could block forever
				// once netsh fills the redirected output pipe.
				sOutput = p.StandardOutput.ReadToEnd();

				p.WaitForExit();
			}
			catch (Exception xc)
			{
				//log error
				sOutput = string.Empty;
				DranonoIntegrationService.ServiceLog.WriteEntry(xc.ToString(),
					  EventLogEntryType.Error);
			}

			return sOutput;
		}

		private void ParseUrlAclOutput()
		{
			string[] arrLines = GetUrlAclOutput().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

			// Carries forward between lines; a User line seen before any Reserved URL line gets an
			// empty URL, which matches neither prefix and is dropped.
			string sReservedUrl = string.Empty;

			foreach (string sLine in arrLines)
			{
				if (sLine.Contains(OUTPUT_RESERVED_URL))
				{
					sReservedUrl = GetLineValue(sLine);
				}
				else if (sLine.Contains(OUTPUT_USER))
				{
					string sUser = GetLineValue(sLine);

					URLACL urlAcl = new URLACL() { ReservedURL = sReservedUrl, User = sUser };

					if (urlAcl.IsIntSvcsRegistration)
					{
						if (!_urlAclRegistry.ContainsKey(sUser))
						{
							_urlAclRegistry.Add(sUser, new List<URLACL>() { urlAcl });
						}
						else
						{
							_urlAclRegistry[sUser].Add(urlAcl);
						}
					}
				}
			}
		}

		/// <summary>
		/// Strips all whitespace, then returns everything after the first colon, e.g. "  User :
		/// DOMAIN\some user" becomes "DOMAIN\someuser"; with no colon IndexOf is -1 and the whole
		/// stripped string comes back.
		/// </summary>
		private string GetLineValue(string sRegistry)
		{
			//Clean up whitespace
			sRegistry = _whitespaceReplace.Replace(sRegistry, string.Empty);

			//RIGHT(sRegistry,LEN(sRegistry)-FIND(":",sRegistry)) in Excel parlance
			int iPos = sRegistry.IndexOf(COLON);
			string sRegistryValue = sRegistry.Substring(iPos + 1, sRegistry.Length - (iPos) - 1);

			return sRegistryValue;
		}

		/// <summary>
		/// True only when the user has both an HTTP and an HTTPS registration; when false, portPair
		/// may still hold one non-null side, and an error is logged.
		/// </summary>
		public bool GetPortReservations(string sUser, out PortPair portPair)
		{
			bool bExistsPortPair = false;
			portPair = null;

			if (_urlAclRegistry.ContainsKey(sUser))
			{
				bExistsPortPair = true;

				List<URLACL> lRegistrations = _urlAclRegistry[sUser];

				portPair = new PortPair()
				{
					HttpReservation = lRegistrations.FirstOrDefault(p => p.Protocol == URLACL.HttpProtocol.HTTP),
					HttpsReservation = lRegistrations.FirstOrDefault(p => p.Protocol == URLACL.HttpProtocol.HTTPS)
				};

				bExistsPortPair = portPair.HttpReservation != null && portPair.HttpsReservation != null;
			}

			if (!bExistsPortPair)
			{
				DranonoIntegrationService.ServiceLog.WriteEntry(ERR_MSG_REGISTER_PORTS, EventLogEntryType.Error);
			}

			return bExistsPortPair;
		}
	}

	/// <summary>
	/// Either side can be null when built by GetPortReservations for a user who lacks that
	/// protocol.
	/// </summary>
	public class PortPair
	{
		public URLACL HttpReservation { get; set; }
		public URLACL HttpsReservation { get; set; }
	}

	public class URLACL
	{
		const string HTTPS_RESERVATION = "https://+:";
		const string HTTP_RESERVATION = "http://+:";

		#region properties

		public bool IsIntSvcsRegistration { get; private set; }
		public int Port { get; private set; }

		private string _sUrlReservation;

		/// <summary>
		/// Stays None unless the URL starts with one of the two wildcard prefixes.
		/// </summary>
		public HttpProtocol Protocol { get; private set; } = HttpProtocol.None;

		public string User { get; set; }

		/// <summary>
		/// Every assignment re-parses the URL, so Protocol, Port and IsIntSvcsRegistration follow
		/// from the set value.
		/// </summary>
		public string ReservedURL
		{
			get
			{
				return _sUrlReservation;
			}
			set
			{
				_sUrlReservation = value;

				ParseUrlReservation();
			}
		}

		#endregion

		private void ParseUrlReservation()
		{
			if (_sUrlReservation.StartsWith(HTTPS_RESERVATION))
			{
				this.Protocol = HttpProtocol.HTTPS;
				ParsePort(HTTPS_RESERVATION);
			}
			else if (_sUrlReservation.StartsWith(HTTP_RESERVATION))
			{
				this.Protocol = HttpProtocol.HTTP;
				ParsePort(HTTP_RESERVATION);
			}
		}

		private void ParsePort(string sReservationStart)
		{
			try
			{
				int iPos = sReservationStart.Length;
				string sPort = _sUrlReservation.Substring(iPos, _sUrlReservation.Length - iPos - 1);

				int iPort = 0;

				// The assignment stores the TryParse result, so the registration counts only when
				// the port text is a valid integer.
				if (IsIntSvcsRegistration = int.TryParse(sPort, out iPort))
				{
					this.Port = iPort;
				}
			}
			catch
			{
				// Reached when the URL ends right at the prefix, making the substring length
				// negative.
				IsIntSvcsRegistration = false;
			}
		}


		public enum HttpProtocol
		{
			None = -1,
			HTTP = 0,
			HTTPS = 1,
		}
	}
}
