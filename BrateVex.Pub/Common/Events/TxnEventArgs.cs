/*
 * Carries one transaction event across the service boundary, with its ids, flags, import file and
 * collected results. The constructor creates all three lists so that the add helpers work on a new
 * instance. Status messages and changed partner framework configurations are appended during an
 * export and read back by the receiver, while the XML configuration travels as text and is parsed
 * only when Configuration is read.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using BrateVex.Pub.Common.EnumPublic;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>A transaction event (list, export, import, send, status update ...).</summary>
	[DataContract]
	public class TxnEventArgs : BaseEventArgs
	{
		/// <summary>
		/// Lists start empty, not null, so StatusMessageAdd and PartnerFrameworkConfigAdd can be
		/// called at once.
		/// </summary>
		public TxnEventArgs()
		{
			ExportCompanyIDs = new List<int>();
			StatusData = new List<TxnEventStatusData>();
			PartnerFrameworkConfigs = new List<TxnPartnerFrameworkConfig>();
		}

		[DataMember] public TxnEvent TxnEvt { get; set; }
		[DataMember] public int FormatType { get; set; }
		[DataMember] public int FolderID { get; set; }
		[DataMember] public string LanguageID { get; set; }
		[DataMember] public int BspCompanyID { get; set; }
		[DataMember] public int BspFormatID { get; set; }
		[DataMember] public int PlugInConfigID { get; set; }
		[DataMember] public int PartnerConfigID { get; set; }
		[DataMember] public int FormatConfigID { get; set; }
		[DataMember] public object NextDocumentControl { get; set; }
		[DataMember] public bool CloudScheExport { get; set; }
		[DataMember] public bool SkipFrameworkExport { get; set; }
		[DataMember] public ImportProcessingMode ImportProcessingMode { get; set; }
		[DataMember] public bool LockedEventIsAsync { get; set; }
		[DataMember] public int TxnCount { get; set; }
		[DataMember] public List<int> ExportCompanyIDs { get; set; }
		[DataMember] public List<TxnEventStatusData> StatusData { get; set; }
		[DataMember] public List<TxnPartnerFrameworkConfig> PartnerFrameworkConfigs { get; set; }
		[DataMember] public string ConfigurationAsString { get; set; }
		// one flat import file (or batch of it) sent by Sdk.ProcessImport
		[DataMember] public string FileName { get; set; }
		[DataMember] public string FileData { get; set; }

		/// <summary>The framework parameters returned by an export (kept as XML text on the wire).</summary>
		public XmlNode Configuration
		{
			// Each read parses the text into a new document, so edits to the returned node are
			// lost unless the node is assigned back; empty or invalid XML gives null.
			get { return BrateVex.Pub.Utils.Utils.StringToXmlNode(ConfigurationAsString); }
			// Stores the whole element as markup; assigning null clears the text.
			set { ConfigurationAsString = value == null ? null : value.OuterXml; }
		}

		public int StatusMessageCount
		{
			// Reports 0 rather than throwing when the list is null.
			get { return StatusData == null ? 0 : StatusData.Count; }
		}

		public void StatusMessageClear()
		{
			StatusData.Clear();
		}

		/// <summary>
		/// Appends without checking for a repeated file guid, so one file can hold several
		/// messages.
		/// </summary>
		public void StatusMessageAdd(string fileGuid, string message)
		{
			StatusData.Add(new TxnEventStatusData { FileGuid = fileGuid, Message = message });
		}

		public void PartnerFrameworkConfigAdd(int partnerConfigID, int bspFormatID, int formatConfigID, string frameworkConfig)
		{
			PartnerFrameworkConfigs.Add(new TxnPartnerFrameworkConfig
			{
				PartnerConfigID = partnerConfigID,
				BspFormatID = bspFormatID,
				FormatConfigID = formatConfigID,
				FrameworkConfig = frameworkConfig
			});
		}
	}
}
