// Stand-in for the accounting-system framework (BrateVex.Platform.FormatMapper): the real framework DLL
// with the accounting package behind it can't be had. This replacement answers from the XML files of
// the accounting folder (see AccountingFolder) and asks its caller through the same callbacks the
// framework raises: configuration, format, transaction ids, partner ids, transaction configuration,
// next document number, activity and log messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using BrateVex.Pub.Integration;
using BrateVex.Pub.Integration.Enumerations;

namespace BrateVex.Platform.FormatMapper
{
	public class TcFrameworkInterface
	{
		private const string RESPONSE_ROOT = "TcBspFrameworkResponse";
		private const string TRANSACTIONS = "Transactions";

		public event FormatMapperEventArgs.FormatMapperEvtHandler OnRequestConfiguration;
		public event FormatMapperEventArgs.FormatMapperEvtHandler OnRequestTransactionConfiguration;
		public event FormatMapperEventArgs.FormatMapperEvtHandler OnRequestFormat;
		public event FormatMapperEventArgs.FormatMapperEvtHandler OnRequestTransactionId;
		public event FormatMapperEventArgs.FormatMapperEvtHandler OnRequestPartnerId;
		public event FormatMapperEventArgs.FormatMapperEvtHandler OnUpdateTransactionConfiguration;
		public event FormatMapperEventArgs.FormatMapperEvtHandler OnLogActivity;
		public event IntegrationConfigurationEventArgs.IntegrationConfigurationEvtHandler OnRequestNextDocumentNumber;
		public event IntegrationLoggingEventArgs.IntegrationLoggingEvtHandler OnLogMessage;

		/// <summary>Prefix of the field tokens in a format (the item list uses "Field_").</summary>
		public string TokenPrefix { get; set; }

		public CallerContext Context { get; private set; }

		private AccountingFolder _folder;

		public TcFrameworkInterface(CallerContext context)
		{
			Context = context;
			TokenPrefix = string.Empty;
		}

		#region Setup lists

		public XmlNode GetAddresses(XmlNode parameters)
		{
			return GetSetupList("Addresses", parameters);
		}

		public XmlNode GetItems(XmlNode parameters)
		{
			return GetSetupList("Items", parameters);
		}

		public XmlNode GetPartnerNames(XmlNode parameters)
		{
			return GetSetupList("Partners", parameters);
		}

		/// <summary>
		/// The records of one list that match the parameters, each as a row element named after the
		/// list, holding the fields the format asks for (all simple fields when it names none).
		/// </summary>
		private XmlNode GetSetupList(string list, XmlNode parameters)
		{
			OpenCompany();
			string format = Ask(OnRequestFormat, this, $"<Format List=\"{list}\" />");
			List<string> fields = FormatFields(format);

			XElement result = new XElement("FrameworkData");
			foreach (XElement record in Filter(_folder.Load(list), parameters))
			{
				XElement row = new XElement(list);
				foreach (XElement field in SimpleFields(record))
				{
					if (fields.Count == 0 || fields.Contains(field.Name.LocalName, StringComparer.OrdinalIgnoreCase))
						row.Add(new XElement(field.Name.LocalName, field.Value));
				}
				result.Add(row);
			}
			Log($"{list}: {result.Elements().Count()} record(s) read from {_folder.FileOf(list)}.");
			return ToXmlNode(result);
		}

		#endregion

		#region Transactions

		/// <summary>
		/// The transactions that match the parameters (fields; FromDate/ToDate bound the Date field),
		/// under ResponseData/FrameworkTransactions as rows of Transactions. The keys are first handed
		/// to the caller as one list, then each key and partner name is asked for its platform id: a
		/// known key is a transaction already processed by the platform.
		/// </summary>
		public XmlNode GetTransactionList(XmlNode parameters)
		{
			OpenCompany();
			List<XElement> records = Filter(_folder.Load(TRANSACTIONS), parameters).ToList();

			XElement keys = new XElement(RESPONSE_ROOT, new XElement("Keys",
				records.Select(r => new XElement("Key", AccountingFolder.Field(r, "TransactionKey")))));
			Ask(OnRequestTransactionId, this, keys.ToString(SaveOptions.DisableFormatting));

			XElement list = new XElement("FrameworkTransactions");
			foreach (XElement record in records)
			{
				XElement row = new XElement(TRANSACTIONS);
				foreach (XElement field in SimpleFields(record))
					row.Add(new XElement(field.Name.LocalName, field.Value));
				string txnId = Ask(OnRequestTransactionId, this, AccountingFolder.Field(record, "TransactionKey"));
				string account = AccountingFolder.Field(record, "AccountID");
				string partnerId = string.IsNullOrEmpty(account) ? null : Ask(OnRequestPartnerId, this, account);
				SetField(row, "TransactionStatus", string.IsNullOrEmpty(txnId) ? "New" : "Processed");
				SetField(row, "PlatformTransactionID", txnId ?? string.Empty);
				SetField(row, "PartnerConfigID", partnerId ?? string.Empty);
				list.Add(row);
			}
			Log($"Transaction list: {records.Count} transaction(s) read from {_folder.FileOf(TRANSACTIONS)}.");
			return ToXmlNode(new XElement(RESPONSE_ROOT, new XElement("ResponseData", list)));
		}

		/// <summary>
		/// The whole transactions whose keys the parameters carry, each with the FormatConfigID of its
		/// partner's configuration; a key not in the accounting system gives an error status.
		/// </summary>
		public XmlNode GetTransactions(XmlNode parameters)
		{
			OpenCompany();
			List<XElement> records = _folder.Load(TRANSACTIONS);
			XElement result = new XElement(RESPONSE_ROOT);
			XElement txns = new XElement(TRANSACTIONS);
			result.Add(txns);
			foreach (string key in KeysOf(parameters).Distinct())
			{
				XElement record = records.FirstOrDefault(r => AccountingFolder.Field(r, "TransactionKey") == key);
				if (record == null)
				{
					result.Add(Status("Error", $"Transaction {key} was not found in the accounting system.", key));
					continue;
				}
				XElement txn = new XElement(record);
				string config = Ask(OnRequestTransactionConfiguration, this, TxnConfigRequest(record, null));
				XElement parms = ParseOrNull(config);
				if (parms != null && parms.Attribute("FormatConfigID") != null)
					txn.SetAttributeValue("FormatConfigID", parms.Attribute("FormatConfigID").Value);
				txns.Add(txn);
			}
			Log($"GetTransactions: {txns.Elements().Count()} transaction(s) read.");
			return ToXmlNode(result);
		}

		/// <summary>
		/// Writes the transactions of the export document into the accounting system: each gets its
		/// partner's configuration, the next document number when it has none, price checks against the item list
		/// (logged as activity), and its configuration is updated with the last document number.
		/// </summary>
		public XmlNode ExportTransactions(XmlDocument exportData)
		{
			OpenCompany();
			XElement root = XElement.Parse(exportData.OuterXml);
			List<XElement> docs = root.Name.LocalName == "Transaction" ? new List<XElement> { root } : root.Elements().ToList();
			List<XElement> items = _folder.Load("Items");
			List<XElement> existing = _folder.Load(TRANSACTIONS);
			List<XElement> written = new List<XElement>();
			XElement lastParameters = null;

			foreach (XElement doc in docs)
			{
				XElement txn = new XElement(doc);
				string type = AccountingFolder.Field(txn, "TransactionType") ?? txn.Name.LocalName;
				string config = Ask(OnRequestTransactionConfiguration, this, TxnConfigRequest(txn, type));
				XElement parms = ParseOrNull(config);

				// A document without its own number gets the platform's next one (else the file's next).
				string number = AccountingFolder.Field(txn, "TransactionID");
				if (string.IsNullOrEmpty(number))
				{
					IntegrationConfigurationEventArgs numberArgs = new IntegrationConfigurationEventArgs();
					numberArgs.PartnerLevelSettings = parms != null && (string)parms.Attribute("PartnerLevelSettings") == "true";
					numberArgs.NextDocumentControl = type;
					OnRequestNextDocumentNumber?.Invoke(this, numberArgs);
					number = numberArgs.NextDocumentNumber;
				}
				if (string.IsNullOrEmpty(number))
					number = NextNumber(existing.Concat(written), type);

				SetField(txn, "TransactionType", type);
				SetField(txn, "TransactionID", number);
				if (string.IsNullOrEmpty(AccountingFolder.Field(txn, "TransactionKey")))
					SetField(txn, "TransactionKey", type + "-" + number);
				if (string.IsNullOrEmpty(AccountingFolder.Field(txn, "Date")))
					SetField(txn, "Date", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
				written.Add(txn);

				string key = AccountingFolder.Field(txn, "TransactionKey");
				foreach (XElement warning in PriceWarnings(txn, items, key))
					Ask(OnLogActivity, this, warning.ToString(SaveOptions.DisableFormatting));
				Ask(OnLogActivity, this, Status("Information", $"{type} {number} created for {AccountingFolder.Field(txn, "AccountID")}.", key).ToString(SaveOptions.DisableFormatting));

				if (parms != null)
				{
					parms.SetAttributeValue("LastDocumentNumber", number);
					lastParameters = parms;
					XElement update = new XElement("Request",
						new XElement("AccountID", AccountingFolder.Field(txn, "AccountID")),
						new XElement("FormatName", type),
						new XElement("Configuration", parms.ToString(SaveOptions.DisableFormatting)));
					Ask(OnUpdateTransactionConfiguration, this, update.ToString(SaveOptions.DisableFormatting));
				}
			}
			_folder.Append(TRANSACTIONS, written);
			Log($"ExportTransactions: {written.Count} transaction(s) written to {_folder.FileOf(TRANSACTIONS)}.");

			XElement result = new XElement(RESPONSE_ROOT, new XElement("SkipUpdateConfiguration", lastParameters == null ? "true" : "false"));
			if (lastParameters != null)
				result.Add(lastParameters);
			return ToXmlNode(result);
		}

		/// <summary>Opens the company and tells whether its accounting folder is there.</summary>
		public XmlNode TestConnection()
		{
			OpenCompany();
			bool connected = System.IO.Directory.Exists(_folder.Path);
			return ToXmlNode(new XElement(RESPONSE_ROOT,
				new XElement("Connected", connected ? "true" : "false"),
				new XElement("DataFolder", _folder.Path)));
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Asks the caller for the company configuration (the Formats sender collects the plug-in
		/// header) and opens the company's accounting folder.
		/// </summary>
		private void OpenCompany()
		{
			Formats formats = new Formats();
			string config = Ask(OnRequestConfiguration, formats, $"<Configuration Context=\"{Context}\" />");
			string folder = null;
			foreach (string xml in formats.Headers.Concat(new[] { config }))
			{
				XElement x = ParseOrNull(xml);
				if (x == null)
					continue;
				XElement e = x.DescendantsAndSelf().FirstOrDefault(d => d.Name.LocalName == "DataFolder");
				XAttribute a = x.DescendantsAndSelf().Attributes("DataFolder").FirstOrDefault();
				folder = e != null ? e.Value : a != null ? a.Value : folder;
			}
			_folder = new AccountingFolder(string.IsNullOrEmpty(folder) ? AccountingFolder.DefaultPath() : folder);
		}

		private string Ask(FormatMapperEventArgs.FormatMapperEvtHandler handler, object sender, string request)
		{
			if (handler == null)
				return null;
			FormatMapperEventArgs e = new FormatMapperEventArgs(request);
			handler(sender, e);
			return e.Response;
		}

		private void Log(string message)
		{
			OnLogMessage?.Invoke(this, new IntegrationLoggingEventArgs(message));
		}

		private static string TxnConfigRequest(XElement txn, string formatName)
		{
			return new XElement("Request",
				new XElement("AccountID", AccountingFolder.Field(txn, "AccountID") ?? string.Empty),
				new XElement("FormatName", formatName ?? AccountingFolder.Field(txn, "TransactionType") ?? string.Empty))
				.ToString(SaveOptions.DisableFormatting);
		}

		private static XElement Status(string severity, string message, string key)
		{
			return new XElement("Status",
				new XAttribute("StatusSeverity", severity),
				new XAttribute("StatusMessage", message),
				new XAttribute("TransactionKey", key ?? string.Empty));
		}

		/// <summary>A warning for each line whose item is unknown or whose price differs from the item list.</summary>
		private static IEnumerable<XElement> PriceWarnings(XElement txn, List<XElement> items, string key)
		{
			foreach (XElement line in txn.Descendants().Where(d => d.Elements().Any(f => f.Name.LocalName == "ItemNumber")))
			{
				string itemNumber = AccountingFolder.Field(line, "ItemNumber");
				XElement item = items.FirstOrDefault(i => AccountingFolder.Field(i, "ItemNumber") == itemNumber);
				if (item == null)
				{
					yield return Status("Warning", $"Price Verification Warning: For Item {itemNumber}, the item is not in the item list.", key);
					continue;
				}
				if (decimal.TryParse(AccountingFolder.Field(line, "UnitPrice"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal sent)
					&& decimal.TryParse(AccountingFolder.Field(item, "Price"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal listed)
					&& sent != listed)
				{
					yield return Status("Warning", $"Price Difference for Item: {itemNumber}, sent {sent.ToString(CultureInfo.InvariantCulture)}, price list {listed.ToString(CultureInfo.InvariantCulture)}.", key);
				}
			}
		}

		/// <summary>One more than the highest numeric TransactionID of the type.</summary>
		private static string NextNumber(IEnumerable<XElement> records, string type)
		{
			long max = 0;
			foreach (XElement r in records.Where(r => AccountingFolder.Field(r, "TransactionType") == type))
			{
				if (long.TryParse(AccountingFolder.Field(r, "TransactionID"), out long n) && n > max)
					max = n;
			}
			return (max + 1).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Field names of a format: its Field elements' text, else its tokens (whitespace or comma
		/// separated text); a token prefix is taken off.
		/// </summary>
		private List<string> FormatFields(string format)
		{
			List<string> tokens;
			XElement x = ParseOrNull(format);
			if (x != null)
				tokens = x.Descendants("Field").Select(f => f.Value).ToList();
			else
				tokens = (format ?? string.Empty).Split(new[] { ' ', ',', ';', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			return tokens.Select(t => !string.IsNullOrEmpty(TokenPrefix) && t.StartsWith(TokenPrefix) ? t.Substring(TokenPrefix.Length) : t).ToList();
		}

		/// <summary>
		/// Records whose fields equal each parameter; FromDate and ToDate bound the Date field, and
		/// an empty parameter matches all.
		/// </summary>
		private static IEnumerable<XElement> Filter(IEnumerable<XElement> records, XmlNode parameters)
		{
			List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();
			if (parameters != null)
			{
				foreach (XmlNode n in parameters.ChildNodes)
				{
					if (n.NodeType == XmlNodeType.Element && n.SelectNodes("*").Count == 0 && n.InnerText.Trim().Length > 0)
						conditions.Add(new KeyValuePair<string, string>(n.LocalName, n.InnerText.Trim()));
				}
			}
			foreach (XElement r in records)
			{
				bool match = true;
				foreach (var c in conditions)
				{
					if (c.Key == "FromDate" || c.Key == "ToDate")
					{
						DateTime bound, date;
						if (!DateTime.TryParse(c.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out bound)
							|| !DateTime.TryParse(AccountingFolder.Field(r, "Date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
							continue;
						match &= c.Key == "FromDate" ? date >= bound : date <= bound;
					}
					else
					{
						match &= string.Equals(AccountingFolder.Field(r, c.Key), c.Value, StringComparison.OrdinalIgnoreCase);
					}
				}
				if (match)
					yield return r;
			}
		}

		/// <summary>Transaction keys carried by request parameters (TxnID/TransactionKey/Key, as element or attribute).</summary>
		private static IEnumerable<string> KeysOf(XmlNode parameters)
		{
			if (parameters == null)
				yield break;
			string[] names = { "TxnID", "TransactionKey", "Key" };
			foreach (XElement e in XElement.Parse(parameters.OuterXml).DescendantsAndSelf())
			{
				foreach (string name in names)
				{
					XAttribute a = e.Attribute(name);
					if (a != null && a.Value.Length > 0)
						yield return a.Value;
				}
				if (names.Contains(e.Name.LocalName) && !e.HasElements && e.Value.Length > 0)
					yield return e.Value;
			}
		}

		private static IEnumerable<XElement> SimpleFields(XElement record)
		{
			return record.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XElement(a.Name.LocalName, a.Value))
				.Concat(record.Elements().Where(e => !e.HasElements));
		}

		private static void SetField(XElement record, string name, string value)
		{
			XElement e = record.Element(name);
			if (e != null)
				e.Value = value;
			else
				record.Add(new XElement(name, value));
		}

		private static XElement ParseOrNull(string xml)
		{
			if (string.IsNullOrWhiteSpace(xml))
				return null;
			try
			{
				return XElement.Parse(xml);
			}
			catch (XmlException)
			{
				return null;
			}
		}

		private static XmlNode ToXmlNode(XElement e)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(e.ToString(SaveOptions.DisableFormatting));
			return doc.DocumentElement;
		}

		#endregion
	}
}
