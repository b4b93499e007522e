/*
 * Carries a framework transaction event and builds its XML parameters. TxnID, TxnType and TxnName
 * are parallel lists that TxnAdd keeps aligned by index, and TxnData holds each transaction's XML
 * as text so that it stays serializable. AddParameters extends the base parameters with these
 * entries, and TxnDataAsXNode turns the stored text back into nodes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using BrateVex.Pub.Common.EnumPublic;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>
	/// A framework (accounting system) transaction event: list, import phases, validation. The
	/// transactions it names (TxnAdd) and the transaction data it carries (TxnDataAdd) go into the
	/// Parameters of ToXml as &lt;Transactions&gt;&lt;Transaction TransactionKey TransactionType
	/// TransactionName/&gt;&lt;/Transactions&gt; and &lt;TxnData&gt;...&lt;/TxnData&gt;.
	/// </summary>
	[DataContract]
	public class TxnFrameworkEventArgs : ParameterEventArgs
	{
		/// <summary>
		/// All lists start empty so TxnAdd, TxnDataAdd and AddParameters never meet a null list on
		/// a new instance.
		/// </summary>
		public TxnFrameworkEventArgs()
		{
			TxnID = new List<string>();
			TxnType = new List<string>();
			TxnName = new List<string>();
			TxnData = new List<string>();
			AsyncFrameworkImportEvents = new List<TxnFrameworkEventArgs>();
		}

		[DataMember] public TxnFrameworkEvent TxnFrameworkEvent { get; set; }
		[DataMember] public FrameworkImportPhase ImportPhase { get; set; }
		[DataMember] public ImportProcessingMode ImportProcessingMode { get; set; }
		[DataMember] public int BspCompanyID { get; set; }
		[DataMember] public int SearchID { get; set; }
		[DataMember] public bool RefreshData { get; set; }
		[DataMember] public bool CloudScheImport { get; set; }
		[DataMember] public bool CloudScheImportFirstBatch { get; set; }
		[DataMember] public string ImportRequesDataTempID { get; set; }
		[DataMember] public int BatchSequenceID { get; set; }
		[DataMember] public int FolderID { get; set; }
		[DataMember] public int PageNumber { get; set; }
		[DataMember] public int PageSize { get; set; }
		[DataMember] public int TxnCount { get; set; }
		[DataMember] public List<string> TxnID { get; set; }
		[DataMember] public List<string> TxnType { get; set; }
		[DataMember] public List<string> TxnName { get; set; }
		/// <summary>Transaction data as XML text, one entry per TxnDataAdd.</summary>
		[DataMember] public List<string> TxnData { get; set; }
		[DataMember] public List<TxnFrameworkEventArgs> AsyncFrameworkImportEvents { get; set; }

		public IEnumerable<XNode> TxnDataAsXNode
		{
			// Parses every entry again on each read into a new list; an entry that is not
			// well-formed XML throws XmlException here.
			get { return TxnData.Select(x => (XNode)XElement.Parse(x)).ToList(); }
		}

		/// <summary>
		/// Adds to all three lists at the same index: after two calls, index 1 holds the second
		/// key, type and name and TxnCount is 2.
		/// </summary>
		public void TxnAdd(string key, string type, string name)
		{
			TxnID.Add(key);
			TxnType.Add(type);
			TxnName.Add(name);
			TxnCount = TxnID.Count; // the Sdk reads the count of the transactions added
		}

		public void TxnClear()
		{
			TxnID.Clear();
			TxnType.Clear();
			TxnName.Clear();
			TxnCount = 0;
		}

		public void TxnDataAdd(XmlNode data)
		{
			// A whole document is reduced to its root element; a document without one yields null
			// and nothing is added.
			XmlNode element = data is XmlDocument ? ((XmlDocument)data).DocumentElement : data;
			if (element != null)
				TxnData.Add(element.OuterXml);
		}

		public void TxnDataAdd(XNode data)
		{
			// DisableFormatting stores the node on one line without added indentation.
			if (data != null)
				TxnData.Add(data.ToString(SaveOptions.DisableFormatting));
		}

		public void TxnDataClear()
		{
			TxnData.Clear();
		}

		protected override void AddParameters(XmlElement parameters)
		{
			base.AddParameters(parameters);
			XmlDocument doc = parameters.OwnerDocument;
			// The Transactions element is written only when there is at least one key.
			if (TxnID.Count > 0)
			{
				XmlElement txns = doc.CreateElement("Transactions");
				for (int i = 0; i < TxnID.Count; i++)
				{
					XmlElement txn = doc.CreateElement("Transaction");
					txn.SetAttribute("TransactionKey", TxnID[i] ?? "");
					// If TxnType or TxnName is shorter than TxnID, the missing entries become
					// empty attributes: with 3 keys and 1 type, the second and third get
					// TransactionType "".
					txn.SetAttribute("TransactionType", i < TxnType.Count ? TxnType[i] ?? "" : "");
					txn.SetAttribute("TransactionName", i < TxnName.Count ? TxnName[i] ?? "" : "");
					txns.AppendChild(txn);
				}
				parameters.AppendChild(txns);
			}
			if (TxnData.Count > 0)
			{
				XmlElement data = doc.CreateElement("TxnData");
				foreach (string xml in TxnData)
				{
					// Each entry is loaded into its own document and then imported, because a node
					// cannot be appended to a different document; malformed text throws
					// XmlException from LoadXml.
					XmlDocument part = new XmlDocument();
					part.LoadXml(xml);
					data.AppendChild(doc.ImportNode(part.DocumentElement, true));
				}
				parameters.AppendChild(data);
			}
		}
	}
}
