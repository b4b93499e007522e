/*
 * Converts a binary map definition, read field by field from a seekable stream through LegacyIO,
 * into an XmlDocument whose root holds a header, four groups of formats (import, export, partner,
 * item), lookups and trailer settings, and can save that document as an XML file. Parse(Stream)
 * reads the header first, then hands the same stream to one per-format method for each entry, so
 * every method must read in the exact order the binary layout fixes. The layout version, read as
 * the very first integer, decides which optional fields exist anywhere after it. Header values,
 * the format node being parsed, the error text and four framework flags live in fields shared by
 * all parse methods. Events report progress text, the finished header, each finished format and
 * completion.
 */
using System;
using System.IO;
using System.Xml;
using EldeNix.Utils;

namespace EldeNix.Map
{
	/// <summary>
	/// Holds the parsed document plus the settings that decide where it is saved. One instance can
	/// parse repeatedly; each Parse call replaces the document, the error text and the framework
	/// flags, while the path settings carry over between runs.
	/// </summary>
	public class CipParser
	{
		#region vars
		/// <summary>
		/// Empty string after a successful Parse and the first error's text otherwise, because
		/// AssembleErrorMessage writes only while it is empty. It stays null until Parse has run
		/// once.
		/// </summary>
		protected string sLastErrorMessage;
		/// <summary>
		/// Defaults to CipNone (0), so unless Options is set a parse neither saves the XML nor
		/// traps errors. The two constructors that parse at once always run with this default and
		/// let failures propagate.
		/// </summary>
		protected CipParserOptions eCipOptions;
		/// <summary>
		/// Rebuilt from scratch on every Parse call; exposed through the Xml property.
		/// </summary>
		protected XmlDocument xmlCipDocument;
		protected string sSourceFolder = "";
		/// <summary>
		/// Full path of the source file. Its setter rebuilds sDestinationFileName, so a destination
		/// assigned by hand is replaced whenever the source name changes.
		/// </summary>
		protected string sCipFileName = "";
		/// <summary>
		/// True sends the output beside the source file, false into sDestinationFolder; starts as
		/// true.
		/// </summary>
		protected bool bUseSourceFolder = true;
		protected string sDestinationFolder = "";
		/// <summary>
		/// Derived by BuildDestinationFileName unless assigned through DestinationFileName; Parse
		/// may still swap its extension for barcode maps.
		/// </summary>
		protected string sDestinationFileName = "";
		/// <summary>
		/// The first integer in the stream. Every later version check in the parse methods compares
		/// against it, so it has to be set before any other field is read.
		/// </summary>
		protected int oiBSPFileFormatVersion;
		/// <summary>
		/// Read only when the layout version is above 5, otherwise set to -1; written out as the
		/// AppLevel element.
		/// </summary>
		protected int oiAppLevel;
		/// <summary>
		/// False for layouts up to 5, which have no such field.
		/// </summary>
		protected bool obUseEDIListValues;
		/// <summary>
		/// True for layouts below 16, which carry no flag; read from the stream from layout 16 on.
		/// </summary>
		protected bool obIntegrated;
		/// <summary>
		/// Empty for layouts below 19.
		/// </summary>
		protected string osIntegratedBSPName;
		protected int oiSystemType;
		/// <summary>
		/// Integer type code from the header. ParseCipLookups reads it later to rewrite table
		/// types, so the header must be parsed before the lookups.
		/// </summary>
		protected int oiBSPType;
		/// <summary>
		/// These four start false on each Parse and are set only by the per-format methods, when a
		/// format's IntegrationType element is "1". Parse writes them into FrameworkOptions after
		/// every format is read, so a single enabled format of one kind turns that flag on for the
		/// whole map.
		/// </summary>
		protected bool obFrameworkEnabledItems;
		protected bool obFrameworkEnabledAddresses;
		protected bool obFrameworkEnabledTransactions;
		protected bool obFrameworkEnabledPartners;
		/// <summary>
		/// Format node being parsed. Each per-format method and ParseCipLookups set it first, so
		/// AssembleErrorMessage can look at the node that was in progress when a read failed.
		/// </summary>
		protected XmlNode xmlCurrentFormat;
		#endregion

		#region enums
		/// <summary>
		/// Flag values combine with bitwise OR, e.g. CipSaveBsp | CipTrapErrors = 128 + 256 = 384,
		/// and Parse tests each one with a bitwise AND against Options.
		/// </summary>
		[Flags]
		public enum CipParserOptions
		{
			CipNone = 0,
			CipSaveBsp = 128,
			CipTrapErrors = 256
		}
		/// <summary>
		/// Numbered from 0; SYSTEM_WINDOWS (0) is the value Parse stores when the layout is 6 or
		/// below and no system type is read.
		/// </summary>
		public enum CipSystemType
		{
			SYSTEM_WINDOWS,
			SYSTEM_MAC,
			SYSTEM_UNIX
		}
		/// <summary>
		/// Layout version numbers compared with oiBSPFileFormatVersion; a field guarded by a member
		/// exists in the stream only from that version on. CURRENT_BSP_FILE_LAYOUT and
		/// BSP_FILELAYOUT_STANDARD share 7, and the TIER_ members reuse 1 and 2; no TIER_ member is
		/// compared with the version in this file.
		/// </summary>
		public enum CipParserVersions
		{
			CURRENT_BSP_FILE_LAYOUT            = 7,
			BSP_FILELAYOUT_STANDARD            = 7,
			BSP_FILELAYOUT_SPLITFILE           = 9,
			BSP_FILELAYOUT_MORE_PARAMS         = 10,
			BSP_FILELAYOUT_LAUNCH              = 11,
			BSP_FILELAYOUT_LABELS              = 12,
			BSP_FILELAYOUT_SKU                 = 13,
			BSP_FILELAYOUT_ASN_IMPORT          = 14,
			BSP_FILELAYOUT_2ND_LINK            = 15,
			BSP_FILELAYOUT_NEXTGEN             = 16,
			BSP_FILELAYOUT_NEXTGEN_1_2         = 17,
			BSP_FILELAYOUT_NEXTGEN_1_3         = 18,
			BSP_FILELAYOUT_NEXTGEN_2_0         = 19,
			BSP_FILELAYOUT_NEXTGEN_2_0B        = 20,
			BSP_FILELAYOUT_NEXTGEN_2_1         = 21,
			BSP_FILELAYOUT_NEXTGEN_4_1         = 22,
			BSP_FILELAYOUT_NEXTGEN_4_1B        = 23,
			TIER_STANDARD                      = 1,
			TIER_CUSTOM                        = 2
		}
		/// <summary>
		/// BSPTYPE_ACCOUNTING is 0 and BSPTYPE_BARCODE is 1. Parse compares the BSPType text with
		/// the barcode value to rename the root, and ParseCipLookups tests oiBSPType against 1
		/// directly.
		/// </summary>
		public enum CipParserType
		{
			BSPTYPE_ACCOUNTING,
			BSPTYPE_BARCODE
		}
		/// <summary>
		/// FILETYPE_UNKNOWN is -1, so the members after it take 0, 1 and 2.
		/// </summary>
		public enum CipFileType
		{
			FILETYPE_UNKNOWN = -1,
			FILETYPE_COMMA_SEP,
			FILETYPE_TAB_SEP,
			FILETYPE_FIXED_LEN
		}
		/// <summary>
		/// Values 0 to 4 as read from the FrameworkParameters section; an integer outside this
		/// range reaches the default branch in Parse and its entry is read but dropped.
		/// </summary>
		public enum CipFrameworkParameterType
		{
			Configuration,
			Item,
			Address,
			Transaction,
			Partners
		}
		/// <summary>
		/// Slots 0 to 14 of an address record; every address loop runs j from 0 through
		/// ADDR_ACCOUNT_CODE, so each address reads exactly 15 parameter slots. ADDR_TYPE_PARAM and
		/// ADDR_TYPE_LINES reuse 0 and 1, so those two values map to more than one name.
		/// </summary>
		public enum CipAddressParams : int
		{
			ADDR_CODE       = 0,
			ADDR_CODE_QUAL  = 1,
			ADDR_NAME       = 2,
			ADDR_ADDRESS1   = 3,
			ADDR_ADDRESS2   = 4,
			ADDR_CITY       = 5,
			ADDR_STATE      = 6,
			ADDR_ZIP        = 7,
			ADDR_COUNTRY    = 8,
			ADDR_LINE1      = 9,
			ADDR_LINE2      = 10,
			ADDR_LINE3      = 11,
			ADDR_LINE4      = 12,
			ADDR_LINE5      = 13,
			ADDR_ACCOUNT_CODE = 14,
			ADDR_TYPE_PARAM = 0,
			ADDR_TYPE_LINES = 1
		}
		#endregion

		#region constructors
		/// <summary>
		/// Leaves every setting at its default; call Parse(string), or set SourceFileName and then
		/// call Parse(), to read a file.
		/// </summary>
		public CipParser(){}

		/// <summary>
		/// Sets the source path, which also derives the destination, and parses at once with
		/// default options, so a missing file or a read error throws out of the constructor.
		/// </summary>
		public CipParser(string SourceFileName)
		{
			this.SourceFileName = SourceFileName;
			this.Parse();
		}

		/// <summary>
		/// Parses the given stream at once. SourceFileName stays empty, so no destination name is
		/// built and any error text shows an empty FileName.
		/// </summary>
		public CipParser(Stream CipStream)
		{
			this.Parse(CipStream);
		}
		#endregion

		#region properties
		/// <summary>
		/// Set before calling Parse; the save flag is read only at the end of a successful run and
		/// the trap flag only in Parse's catch block.
		/// </summary>
		public CipParserOptions Options
		{
			get
			{
				return this.eCipOptions;
			}
			set
			{
				this.eCipOptions = value;
			}
		}
		public string SourceFileName
		{
			get
			{
				return this.sCipFileName;
			}
			set
			{
				this.sCipFileName = value;
				// Because the destination is rebuilt here, a DestinationFileName assigned earlier
				// is lost; assign DestinationFileName after the source name to keep a custom path.
				this.BuildDestinationFileName();
			}
		}
		public bool UseSourceFolder
		{
			get
			{
				return this.bUseSourceFolder;
			}
			set
			{
				this.bUseSourceFolder = value;
				// Turning the flag off while no destination folder is set leaves the current
				// destination name untouched; every other combination rebuilds it.
				if(this.bUseSourceFolder || this.sDestinationFolder != "")
					this.BuildDestinationFileName();
			}
		}
		public string DestinationFolder
		{
			get
			{
				return this.sDestinationFolder;
			}
			set
			{
				this.sDestinationFolder = value;
				// An empty folder switches back to writing beside the source; any other value
				// makes the folder the target, e.g. folder D:\out with source C:\in\map.cip gives
				// D:\out\map.xbsp.
				this.bUseSourceFolder= this.sDestinationFolder == "";
				this.BuildDestinationFileName();
			}
		}
		/// <summary>
		/// Empty after a successful Parse, otherwise the assembled error text; meaningful only once
		/// Parse has run.
		/// </summary>
		public string Status
		{
			get
			{
				return this.sLastErrorMessage;
			}
		}
		/// <summary>
		/// A new XmlDocument is created at each Parse, so a reference taken from an earlier run
		/// keeps the earlier result.
		/// </summary>
		public XmlDocument Xml
		{
			get
			{
				return this.xmlCipDocument;
			}
		}
		public string DestinationFileName
		{
			get
			{
				return this.sDestinationFileName;
			}
			set
			{
				this.sDestinationFileName = value;
				// Clearing bUseSourceFolder marks the name as custom, but nothing is rebuilt here;
				// a later change to SourceFileName, DestinationFolder, or setting UseSourceFolder
				// to true, overwrites it.
				this.bUseSourceFolder = false;
			}
		}
		#endregion

		#region events
		/*
		 * Raise an event for notifications only if there is a 
		 * event handler to avoid runtime errors.
		 */
		public event CipParserEventArgs.CipParserEvtHandler Notify;
		/// <summary>
		/// Handlers run synchronously on the parsing thread while the stream is still being read;
		/// Notify carries progress text for each format and for the lookups.
		/// </summary>
		protected virtual void OnNotify(CipParserEventArgs e)
		{
			if (Notify != null)
				this.Notify(this, e);
		}
		/// <summary>
		/// Raised once for each import, export, partner and item format node after it is fully
		/// read, and once more for the Lookups node.
		/// </summary>
		public event CipParserEventArgs.CipParserEvtHandler AfterFormat;
		protected virtual void OnAfterFormat(CipParserEventArgs e)
		{
			if (AfterFormat != null)
				this.AfterFormat(this, e);
		}
		/// <summary>
		/// Raised once, after the header and any FrameworkParameters are read and before the format
		/// groups begin; the argument wraps the BSP root element.
		/// </summary>
		public event CipParserEventArgs.CipParserEvtHandler AfterHeader;
		protected virtual void OnAfterHeader(CipParserEventArgs e)
		{
			if (AfterHeader != null)
				this.AfterHeader(this, e);
		}
		/// <summary>
		/// Raised after the whole stream is read and any barcode renaming is done, but before the
		/// optional save; the argument wraps the root element.
		/// </summary>
		public event CipParserEventArgs.CipParserEvtHandler AfterCompletion;
		protected virtual void OnAfterCompletion(CipParserEventArgs e)
		{
			if (AfterCompletion != null)
				this.AfterCompletion(this, e);
		}
		#endregion

		#region private_methods
		/// <summary>
		/// Derives the output path from the source path and replaces its last three characters with
		/// "xbsp", so it relies on a three-letter extension: C:\in\map.cip becomes C:\in\map.xbsp
		/// when the output goes beside the source.
		/// </summary>
		private void BuildDestinationFileName()
		{
			this.sDestinationFileName = "";
			string[] sParts;
			// With no source name the destination stays empty and no substring is taken, which
			// avoids cutting characters from an empty string.
			if(this.sCipFileName == "")
				return;
			if(this.bUseSourceFolder)
			{
				this.sDestinationFileName = this.sCipFileName;
			}
			else
			{
				this.sDestinationFileName = this.sDestinationFolder;
				// Keeps only the part after the last backslash; only '\' is treated as a
				// separator, so a path written with '/' is appended whole.
				sParts = this.sCipFileName.Split('\\');
				this.sDestinationFileName += "\\" + sParts[sParts.Length - 1];
			}
			// Cuts the final three characters of the combined path, e.g. D:\out\map.cip has 14
			// characters, keeps the first 11 (D:\out\map.) and appends xbsp.
			this.sDestinationFileName = this.sDestinationFileName.Substring(0, this.sDestinationFileName.Length - 3) + "xbsp";
		}
		/// <summary>
		/// Builds the error text only while none is recorded, so the first failure wins: an inner
		/// parse method records it under its own procedure name and rethrows, and the later call
		/// from Parse's catch adds nothing. Parts are joined with carriage returns, e.g. the
		/// exception message, then Procedure=ParseCipLookups, then FileName= and the source path,
		/// then the optional lines.
		/// </summary>
		private void AssembleErrorMessage(Exception err, string ProcedureName, string AdditionalData)
		{
			if (this.sLastErrorMessage == "")
			{
				this.sLastErrorMessage = err.Message
					+ "\r" + "Procedure=" + ProcedureName
					+ "\r" + "FileName=" + this.SourceFileName;
				// Adds the Format line only when the current format node has a child element named
				// Name; the indexer returns null otherwise.
				if(this.xmlCurrentFormat != null && this.xmlCurrentFormat["Name"] != null)
					this.sLastErrorMessage += "\r" + "Format=" + this.xmlCurrentFormat["Name"].InnerText;
				// Extra data is appended only when non-empty; every call in this class passes an
				// empty string.
				if (AdditionalData != "")
					this.sLastErrorMessage = this.sLastErrorMessage + "\r" + AdditionalData;
			}
		}
		#endregion

		#region parse_methods
		/// <summary>
		/// Opens the source file read-only with FileShare.None, so the FileStream constructor
		/// throws if the file is already open elsewhere in a conflicting mode, and that happens
		/// before any trapping applies. When Parse(Stream) returns normally the file is closed
		/// here; when it rethrows, it has already closed the stream itself.
		/// </summary>
		public bool Parse()
		{
			FileStream OFSCipDataFile = null;

			this.OnNotify(new CipParserEventArgs("Reading " + this.SourceFileName));
			OFSCipDataFile = new FileStream(this.sCipFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
			bool parse = Parse(OFSCipDataFile);
			OFSCipDataFile.Close();
			OFSCipDataFile = null;

			return parse;
		}

		/// <summary>
		/// Setting SourceFileName first rebuilds the destination path from the new name before the
		/// file is read.
		/// </summary>
		public bool Parse(string SourceFileName)
		{
			this.SourceFileName = SourceFileName;
			return this.Parse();
		}

		/// <summary>
		/// Reads the whole map in the stream's fixed order and returns true when no error was
		/// recorded. With CipTrapErrors set, a failure returns false and leaves the partly built
		/// document in Xml; without it the stream is closed and the exception rethrown.
		/// </summary>
		public bool Parse(Stream CipDataFile)
		{
			// These stay empty unless the layout version is 11 or more, and empty ones are not
			// written to the XML.
			string sAutoRunExport = "";
			string sAutoRunParamsExport = "";
			string sAutoRunImport = "";
			string sAutoRunParamsImport = "";

			XmlNode xmlProcessor = null;
			XmlNode xmlFormat = null;
			XmlNode xmlFormats = null;
			XmlNode xmlItems = null;
			XmlNode xmlParameters = null;

			// Each container is created the first time a parameter of that kind appears, so a kind
			// gets at most one container and kinds with no parameters get none.
			XmlNode xmlConfigItems = null;
			XmlNode xmlItemItems = null;
			XmlNode xmlAddressItems = null;
			XmlNode xmlTransactionItems = null;
			XmlNode xmlPartnerItems = null;

		 	if (this.xmlCipDocument != null)
				this.xmlCipDocument = null;
			// Cleared so AssembleErrorMessage records the first error of this run and the return
			// value reflects only this run.
			this.sLastErrorMessage = "";
			this.xmlCipDocument = new XmlDocument();
			// The declaration becomes the document's first child, which is why completion later
			// passes FirstChild.NextSibling to reach the root element.
			this.xmlCipDocument.AppendChild(this.xmlCipDocument.CreateXmlDeclaration("1.0", null, null));

			// Reset on every run because the format parsers only ever set these flags to true,
			// never back to false.
			this.obFrameworkEnabledItems = false;
			this.obFrameworkEnabledAddresses = false;
			this.obFrameworkEnabledTransactions = false;
			this.obFrameworkEnabledPartners = false;

			// Rewinds so a stream that was already read, or reused between runs, is parsed from
			// its start. This sits outside the try, so a stream that cannot seek throws even when
			// CipTrapErrors is set.
			CipDataFile.Position=0;
			try
			{
				xmlProcessor = this.xmlCipDocument.CreateElement("BSP");
				this.xmlCipDocument.AppendChild(xmlProcessor);

				// BSP File Format Version
				this.oiBSPFileFormatVersion = LegacyIO.SPJReadInteger(CipDataFile);
				// The version is kept both in the field, for all later checks, and as text in the
				// BSPFileFormatVersion element.
				XmlNode bspFileFormatVersion = xmlCipDocument.CreateElement("BSPFileFormatVersion");
				bspFileFormatVersion.InnerText = oiBSPFileFormatVersion.ToString();
				xmlProcessor.AppendChild(bspFileFormatVersion);

				// These five header fields exist in every layout version and are read in this
				// fixed order.
				xmlProcessor.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "Compiled"));
				xmlProcessor.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "Author"));
				xmlProcessor.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "AccountingSystemName"));
				xmlProcessor.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "AccountingSystemID"));
				xmlProcessor.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "PlugInVersion"));

				//Plugin app level
				if (this.oiBSPFileFormatVersion > 5)
					this.oiAppLevel = LegacyIO.SPJReadInteger(CipDataFile);
				else
					this.oiAppLevel = -1;
				// AppLevel is written for every version; layouts up to 5 carry no value in the
				// stream, so -1 is stored without reading anything.
				XmlNode appLevel = this.xmlCipDocument.CreateElement("AppLevel");
				appLevel.InnerText = this.oiAppLevel.ToString();
				xmlProcessor.AppendChild(appLevel);

				// PlugInNote is read in every layout, between AppLevel and UseEDIListValues, so
				// its position in the stream depends on whether AppLevel was present.
				XmlNode plugInNote = this.xmlCipDocument.CreateElement("PlugInNote");
				plugInNote.InnerText = LegacyIO.SPJReadShortString(CipDataFile);
				xmlProcessor.AppendChild(plugInNote);

				if (this.oiBSPFileFormatVersion > 5)
					this.obUseEDIListValues = LegacyIO.SPJReadBoolean(CipDataFile);
				else
					this.obUseEDIListValues = false;
				// bool.ToString gives "True" or "False", so this element always holds one of those
				// two words.
				XmlNode useEDIListValues = this.xmlCipDocument.CreateElement("UseEDIListValues");
				useEDIListValues.InnerText = this.obUseEDIListValues.ToString();
				xmlProcessor.AppendChild(useEDIListValues);

				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN)
					this.obIntegrated = LegacyIO.SPJReadBoolean(CipDataFile);
				else
					this.obIntegrated = true;
				// Older maps without the flag get "True", because the field defaults to integrated
				// below layout 16.
				XmlNode integrated = this.xmlCipDocument.CreateElement("Integrated");
				integrated.InnerText = this.obIntegrated.ToString();
				xmlProcessor.AppendChild(integrated);

				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
					this.osIntegratedBSPName = LegacyIO.SPJReadShortString(CipDataFile);
				else
					this.osIntegratedBSPName = "";
				// The name is read only from layout 19; earlier layouts get an empty element, not
				// a missing one.
				XmlNode integratedBSPName = this.xmlCipDocument.CreateElement("IntegratedBSPName");
				integratedBSPName.InnerText = this.osIntegratedBSPName;
				xmlProcessor.AppendChild(integratedBSPName);

				if (this.oiBSPFileFormatVersion > 6)
					this.oiSystemType = LegacyIO.SPJReadInteger(CipDataFile);
				else
					this.oiSystemType = (int) CipSystemType.SYSTEM_WINDOWS;
				// Layouts up to 6 store SYSTEM_WINDOWS, which is written as "0".
				XmlNode systemType = this.xmlCipDocument.CreateElement("SystemType");
				systemType.InnerText = this.oiSystemType.ToString();
				xmlProcessor.AppendChild(systemType);

				// From layout 11 the type is followed by four autorun strings in this order; below
				// that the type is BSPTYPE_ACCOUNTING, written as "0", and the strings stay empty.
				if (this.oiBSPFileFormatVersion >= 11)
				{
					this.oiBSPType = LegacyIO.SPJReadInteger(CipDataFile);
					sAutoRunExport = LegacyIO.SPJReadShortString(CipDataFile);
					sAutoRunParamsExport = LegacyIO.SPJReadShortString(CipDataFile);
					sAutoRunImport = LegacyIO.SPJReadShortString(CipDataFile);
					sAutoRunParamsImport = LegacyIO.SPJReadShortString(CipDataFile);
				}
				else
					this.oiBSPType = (int)CipParserType.BSPTYPE_ACCOUNTING;
				XmlNode bspType = this.xmlCipDocument.CreateElement("BSPType");
				bspType.InnerText = this.oiBSPType.ToString();
				xmlProcessor.AppendChild(bspType);

				// Each autorun element is written only when its string is non-empty, so readers of
				// the XML must treat a missing element as empty.
				if (sAutoRunExport.Length > 0)
				{
					XmlNode autoRunExport = this.xmlCipDocument.CreateElement("AutoRunExport");
					autoRunExport.InnerText = sAutoRunExport;
					xmlProcessor.AppendChild(autoRunExport);
				}
				if (sAutoRunParamsExport.Length > 0)
				{
					XmlNode autoRunParamsExport = this.xmlCipDocument.CreateElement("AutoRunParamsExport");
					autoRunParamsExport.InnerText = sAutoRunParamsExport;
					xmlProcessor.AppendChild(autoRunParamsExport);
				}
				if (sAutoRunImport.Length > 0)
				{
					XmlNode autoRunImport = this.xmlCipDocument.CreateElement("AutoRunImport");
					autoRunImport.InnerText = sAutoRunImport;
					xmlProcessor.AppendChild(autoRunImport);
				}
				if (sAutoRunParamsImport.Length > 0)
				{
					XmlNode autoRunParamsImport = this.xmlCipDocument.CreateElement("AutoRunParamsImport");
					autoRunParamsImport.InnerText = sAutoRunParamsImport;
					xmlProcessor.AppendChild(autoRunParamsImport);
				}

				// The FrameworkParameters block exists only from layout 19: a count, then per
				// entry a type integer and four fields.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
				{
					xmlFormat = this.xmlCipDocument.CreateElement("FrameworkParameters");
					xmlProcessor.AppendChild(xmlFormat);
					int iFormats = LegacyIO.SPJReadInteger(CipDataFile);
					for (int i = 0; i < iFormats; i++)
					{
						// The integer is cast without a range check; any value outside 0 to 4
						// reaches the default branch.
						CipFrameworkParameterType eParamType = (CipFrameworkParameterType) LegacyIO.SPJReadInteger(CipDataFile);
						switch(eParamType)
						{
							case(CipFrameworkParameterType.Item):
								// Each case follows the same pattern: create the container on
								// first use, append it under FrameworkParameters and point
								// xmlItems at it. Containers appear in order of first use, e.g.
								// types Address, Item, Address give Addresses with two Parameter
								// elements, then Items with one.
								if (xmlItemItems == null)
								{
									xmlItemItems = this.xmlCipDocument.CreateElement("Items");
									xmlFormat.AppendChild(xmlItemItems);
								}
								xmlItems = xmlItemItems;
								break;
							case(CipFrameworkParameterType.Address):
								if (xmlAddressItems == null)
								{
									xmlAddressItems = this.xmlCipDocument.CreateElement("Addresses");
									xmlFormat.AppendChild(xmlAddressItems);
								}
								xmlItems = xmlAddressItems;
								break;
							case(CipFrameworkParameterType.Transaction):
								if (xmlTransactionItems == null)
								{
									xmlTransactionItems = this.xmlCipDocument.CreateElement("Transactions");
									xmlFormat.AppendChild(xmlTransactionItems);
								}
								xmlItems = xmlTransactionItems;
								break;
							case(CipFrameworkParameterType.Configuration):
								if (xmlConfigItems == null)
								{
									xmlConfigItems = this.xmlCipDocument.CreateElement("Configuration");
									xmlFormat.AppendChild(xmlConfigItems);
								}
								xmlItems = xmlConfigItems;
								break;
							case(CipFrameworkParameterType.Partners):
								if (xmlPartnerItems == null)
								{
									xmlPartnerItems = this.xmlCipDocument.CreateElement("Partners");
									xmlFormat.AppendChild(xmlPartnerItems);
								}
								xmlItems = xmlPartnerItems;
								break;
							// An unknown type leaves xmlItems null, so the entry is read and
							// dropped below.
							default:
								xmlItems = null;
								break;
						}

						if (xmlItems != null)
						{
							xmlParameters = this.xmlCipDocument.CreateElement("Parameter");
							xmlItems.AppendChild(xmlParameters);
							// Attribute reads must follow the stream order: Name, Description,
							// ControlType, Values.
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Description"));
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ControlType"));
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Values"));
						}
						else
						{
							// Reads the same four fields and discards them so the next entry
							// starts at the right position; leaving these reads out would shift
							// every later field in the stream.
							LegacyIO.SPJReadShortString(CipDataFile);
							LegacyIO.SPJReadShortString(CipDataFile);
							LegacyIO.SPJReadInteger(CipDataFile);
							LegacyIO.SPJReadShortString(CipDataFile);
						}
					}
				}

				// Handlers see the finished header before any format is read.
				this.OnAfterHeader(new CipParserEventArgs(xmlProcessor));

				// Every format group starts with FormatType, FormatFileSep and FormatFileExt, then
				// a count of formats, each of which is passed to the parser for that group.
				xmlFormats = this.xmlCipDocument.CreateElement("ImportFormats");
				this.xmlCipDocument["BSP"].AppendChild(xmlFormats);
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatType"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatFileSep"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "FormatFileExt"));
				// A count of zero yields an ImportFormats element with only its three attributes.
				int iFormat = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormat; i++)
				{
					xmlFormat = this.xmlCipDocument.CreateElement("ImportFormat");
					xmlFormats.AppendChild(xmlFormat);
					// The node is appended before parsing, so a failure leaves a partly filled
					// format in the document, and xmlCurrentFormat points at it for the error
					// text.
					this.ParseCipImportFormat(xmlFormat, CipDataFile);
					this.OnAfterFormat(new CipParserEventArgs(xmlFormat));
				}

				// Export formats use the same group header, followed by one ParseCipExportFormat
				// call per format.
				xmlFormats = this.xmlCipDocument.CreateElement("ExportFormats");
				this.xmlCipDocument["BSP"].AppendChild(xmlFormats);
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatType"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatFileSep"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "FormatFileExt"));
				iFormat = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormat; i++)
				{
					xmlFormat = this.xmlCipDocument.CreateElement("ExportFormat");
					xmlFormats.AppendChild(xmlFormat);
					this.ParseCipExportFormat(xmlFormat, CipDataFile);
					this.OnAfterFormat(new CipParserEventArgs(xmlFormat));
				}

				// Partner formats follow the export group, with the same three-attribute header
				// and count.
				xmlFormats = this.xmlCipDocument.CreateElement("PartnerFormats");
				this.xmlCipDocument["BSP"].AppendChild(xmlFormats);
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatType"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatFileSep"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "FormatFileExt"));
				iFormat = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormat; i++)
				{
					xmlFormat = this.xmlCipDocument.CreateElement("PartnerFormat");
					xmlFormats.AppendChild(xmlFormat);
					this.ParseCipPartnerFormat(xmlFormat, CipDataFile);
					this.OnAfterFormat(new CipParserEventArgs(xmlFormat));
				}

				// Item formats are the last format group before the lookups.
				xmlFormats = this.xmlCipDocument.CreateElement("ItemFormats");
				this.xmlCipDocument["BSP"].AppendChild(xmlFormats);
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatType"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatFileSep"));
				xmlFormats.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "FormatFileExt"));
				iFormat = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormat; i++)
				{
					xmlFormat = this.xmlCipDocument.CreateElement("ItemFormat");
					xmlFormats.AppendChild(xmlFormat);
					this.ParseCipItemFormat(xmlFormat, CipDataFile);
					this.OnAfterFormat(new CipParserEventArgs(xmlFormat));
				}

				// Lookups has no group attributes; ParseCipLookups reads its own count and
				// entries, and AfterFormat fires for it as for the formats.
				xmlFormat = this.xmlCipDocument.CreateElement("Lookups");
				this.xmlCipDocument["BSP"].AppendChild(xmlFormat);
				this.ParseCipLookups(xmlFormat, CipDataFile);
				this.OnAfterFormat(new CipParserEventArgs(xmlFormat));

				// SKU exists from layout 13 and is read after the lookups.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_SKU)
					this.xmlCipDocument["BSP"].AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "SKU"));

				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
				{
					// AssemblyName and ClassName exist from layout 19, read right after any SKU.
					this.xmlCipDocument["BSP"].AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "AssemblyName"));
					this.xmlCipDocument["BSP"].AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "ClassName"));

					iFormat = LegacyIO.SPJReadInteger(CipDataFile);
 					// xmlProcessor is reused here for the FrameworkOptions element, so from this
 					// point it no longer refers to the root.
 					xmlProcessor = this.xmlCipDocument.CreateElement("FrameworkOptions");
					this.xmlCipDocument["BSP"].AppendChild(xmlProcessor);

					// Written after all format groups so the flags include every IntegrationType
					// "1" found in any format. Example: a map whose only integrated format is an
					// item format gives ItemEnabled "True" and the other three "False".
					XmlNode itemEnabled = this.xmlCipDocument.CreateElement("ItemEnabled");
					itemEnabled.InnerText = this.obFrameworkEnabledItems.ToString();
					xmlProcessor.AppendChild(itemEnabled);

					XmlNode addressEnabled = this.xmlCipDocument.CreateElement("AddressEnabled");
					addressEnabled.InnerText = this.obFrameworkEnabledAddresses.ToString();
					xmlProcessor.AppendChild(addressEnabled);

					XmlNode transactionEnabled = this.xmlCipDocument.CreateElement("TransactionEnabled");
					transactionEnabled.InnerText = this.obFrameworkEnabledTransactions.ToString();
					xmlProcessor.AppendChild(transactionEnabled);

					XmlNode partnersEnabled = this.xmlCipDocument.CreateElement("PartnersEnabled");
					partnersEnabled.InnerText = this.obFrameworkEnabledPartners.ToString();
					xmlProcessor.AppendChild(partnersEnabled);
				}

				// BSPType holds the integer as text, so a barcode map matches "1". The lookup uses
				// the BSP path, so it must run before the root is renamed.
				if (this.xmlCipDocument.SelectSingleNode("BSP/BSPType").InnerText == ((int)CipParserType.BSPTYPE_BARCODE).ToString())
				{
					// Renames the root by text replacement on the serialized XML: the opening tag
					// is matched between the declaration's closing '>' and the first child's '<',
					// the closing tag after the last child's '>'. The document is then reloaded
					// from the edited string.
					string xmlOut = this.xmlCipDocument.InnerXml;
					xmlOut = xmlOut.Replace("><BSP><", "><ELP><");
					xmlOut = xmlOut.Replace("></BSP>", "></ELP>");
					this.xmlCipDocument.InnerXml = xmlOut;
					// String.Replace changes every ".xbsp" in the path, e.g. C:\in\map.xbsp
					// becomes C:\in\map.xelp; a destination set by hand without that extension is
					// left as it is.
					this.sDestinationFileName = this.sDestinationFileName.Replace(".xbsp", ".xelp");
				}

				// notify cip file completion
				this.OnAfterCompletion(new CipParserEventArgs(this.xmlCipDocument.FirstChild.NextSibling));

				// Save Cip Document if specified
				if((this.Options & (CipParserOptions.CipSaveBsp)) != 0)
				{
					// XmlTextWriter creates or overwrites the file at DestinationFileName; an
					// empty name, as after parsing a stream with no source name, makes the
					// constructor throw, and that goes through the catch below like any read
					// error.
					XmlTextWriter xmlWriter = new XmlTextWriter(this.DestinationFileName, null);
					xmlWriter.Indentation = 0;
					this.xmlCipDocument.Save(xmlWriter);
					xmlWriter.Close();
				}
			}
			catch(Exception err)
			{
				// When an inner parse method already recorded its error this call changes nothing,
				// so Status names the inner procedure.
				this.AssembleErrorMessage(err, "Parse", "");
				// Without CipTrapErrors the stream is closed here, even one the caller passed in,
				// and the original exception is rethrown; with it the method falls through and
				// returns false.
				if((this.Options & (CipParserOptions.CipTrapErrors)) == 0)
				{
					if(CipDataFile != null)
					{
						CipDataFile.Close();
						CipDataFile = null;
					}
					throw;
				}
			}

			// True exactly when no error text was recorded during this run.
			return this.sLastErrorMessage == "";
		}

		/// <summary>
		/// Reads one import format in layout order: identifiers and link settings, Columns, Rows
		/// with their columns and row IDs, Parameters, Values, Addresses, ConvertItems, AltDocs,
		/// FieldConversions, RowLinks and override settings, most gated by version. Any failure
		/// records the error under this method's name and rethrows to Parse.
		/// </summary>
		private void ParseCipImportFormat(XmlNode xmlFormat, Stream CipDataFile)
		{
			int iFormats = 0;
			int iFormatFileIDCol = 0;
			int iFormatFileColCount = 0;
			int iRowFileIDCol = 0;
			int iRowFileColCount = 0;

			bool bSplitFile = false;
			XmlNode xmlItems = null;
			XmlNode xmlColumns = null;
			XmlNode xmlColumn = null;
			XmlNode xmlRowID = null;
			XmlNode xmlRows = null;
			XmlNode xmlParameters = null;
			XmlNode xmlValues = null;
			XmlNode xmlConvertItem = null;
			XmlNode xmlAddress = null;
			XmlNode xmlAltDoc;
			XmlNode xmlAddressParams;
			XmlNode xmlFieldConversions;
			XmlNode xmlRowLinks;
			XmlNode xmlRowLink;
			XmlAttribute xmlAttrib;

			try
			{
				// Set first so an error anywhere in this format refers to this node.
				this.xmlCurrentFormat = xmlFormat;
				xmlFormat.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
				// Name is read before the notification so the progress message can include it.
				this.OnNotify(new CipParserEventArgs("Processing import format " + xmlFormat.Attributes["Name"].InnerText));

				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "Type"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "TPName"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierRow"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierCell"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierStr"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierExactMatch"));

				// Split-file settings are present from layout 8; below that the five elements are
				// still written, with false and zeros, so every import format has the same
				// elements.
				if (this.oiBSPFileFormatVersion > 7)
				{
					bSplitFile = LegacyIO.SPJReadBoolean(CipDataFile);
					iFormatFileIDCol = LegacyIO.SPJReadInteger(CipDataFile);
					iFormatFileColCount = LegacyIO.SPJReadInteger(CipDataFile);
					iRowFileIDCol = LegacyIO.SPJReadInteger(CipDataFile);
					iRowFileColCount = LegacyIO.SPJReadInteger(CipDataFile);
				}
				// These five elements come from the locals, so they hold either the values just
				// read or the defaults set at declaration.
				xmlFormat.AppendChild(LegacyIO.CreateElement(this.xmlCipDocument, bSplitFile, "SplitFile"));
				xmlFormat.AppendChild(LegacyIO.CreateElement(this.xmlCipDocument, iFormatFileIDCol, "HeaderFileIDCol"));
				xmlFormat.AppendChild(LegacyIO.CreateElement(this.xmlCipDocument, iFormatFileColCount, "HeaderFileColCount"));
				xmlFormat.AppendChild(LegacyIO.CreateElement(this.xmlCipDocument, iRowFileIDCol, "ItemFileIDCol"));
				xmlFormat.AppendChild(LegacyIO.CreateElement(this.xmlCipDocument, iRowFileColCount, "ItemFileColCount"));

				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "HeaderIncluded"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "HeaderMustBeInOrder"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "LinkTransName"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "LinkTransIDCol"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "LinkTransIDColStr"));
				// Store-number link fields come from layout 16 and the second link from 15; the
				// checks are independent, so a layout 15 map has the second link but no
				// store-number link.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "LinkStoreNumCol"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "LinkStoreNumColStr"));
				}
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_2ND_LINK)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "LinkTransIDCol2"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "LinkTransIDColStr2"));
				}
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "UniqueCol"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IgnoreRow"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "IgnoreValue"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "DocIDCol"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "AuxFormatOnly"));

				// The account and item identifier fields follow in every layout, each as column,
				// optional row, column string and parameter index.
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "AccountIDCol"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "AccountIDColStr"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "AccountIDParamIndex"));

				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemIDCol"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemIDRow"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "ItemIDColStr"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemIDParamIndex"));

				// Sequential and the two item-count fields exist from layout 3.
				if (this.oiBSPFileFormatVersion > 2)
				{
					xmlFormat.AppendChild(LegacyIO.ReadBooleanElement(this.xmlCipDocument, CipDataFile, "Sequential"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemCountRow"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemCountPosition"));
				}
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "TermsDescriptionColName"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "TermsStartDateColName"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "TermsDescriptionParamIndex"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "TermsStartDateParamIndex"));

				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "UserChargeAmountCalcStr"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "UserChargeAmountParam"));

				// IntegrationType "1" on any import format turns on the transactions flag for the
				// whole map.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationType"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationFormat"));
					if (xmlFormat["IntegrationType"].InnerText == "1")
						this.obFrameworkEnabledTransactions = true;
				}

				// IncludeEmptyColumnValues exists from layout 20 and is read as a boolean element.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0B)
				{
					xmlFormat.AppendChild(LegacyIO.ReadBooleanElement(this.xmlCipDocument, CipDataFile, "IncludeEmptyColumnValues"));
				}

				// Item Columns
				xmlItems = this.xmlCipDocument.CreateElement("Columns");
				xmlFormat.AppendChild(xmlItems);
				// Column count, then per column Title, DataType, SubType, Size and ItemLevel, with
				// attribute fields added from layouts 19 and 21.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlColumns = this.xmlCipDocument.CreateElement("Column");
					xmlItems.AppendChild(xmlColumns);
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAsBooleanAttribute(this.xmlCipDocument, CipDataFile, "ItemLevel"));

					// IsAttribute from layout 19 and the three attribute fields from 21; the same
					// gating is repeated in every column list of every format parser.
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));

					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
					{
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
					}
				}

				// Item Rows
				xmlItems = this.xmlCipDocument.CreateElement("Rows");
				xmlFormat.AppendChild(xmlItems);
				// Each row carries its header fields, its own column list and, from layout 4, a
				// RowIDs list.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlRows = this.xmlCipDocument.CreateElement("Row");
					xmlItems.AppendChild(xmlRows);
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RowType"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "IdentifierCell"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "IdentifierStr"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "CurrentFileRow"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopID"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopID"));
					// The LoopIDToken pair exists from layout 14, ChildOf from 19 and Description
					// from 22.
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_ASN_IMPORT)
					{
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopIDToken"));
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopIDToken"));
					}
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ChildOf"));

					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1)
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Description"));

					xmlColumns = this.xmlCipDocument.CreateElement("Columns");
					xmlRows.AppendChild(xmlColumns);
					// Row-level column count; these columns have no ItemLevel field, unlike the
					// format-level Columns above.
					int iColumns = LegacyIO.SPJReadInteger(CipDataFile);
					for(int j = 0; j < iColumns; j++)
					{
						xmlColumn = this.xmlCipDocument.CreateElement("Column");
						xmlColumns.AppendChild(xmlColumn);
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
						{
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
						}
					}
					// RowIDs exist from layout 4; each gives RowIndex, Position and Value in that
					// order.
					if (this.oiBSPFileFormatVersion > 3)
					{
						xmlColumns = this.xmlCipDocument.CreateElement("RowIDs");
						xmlRows.AppendChild(xmlColumns);
						int iRowIDs = LegacyIO.SPJReadInteger(CipDataFile);
						for (int j = 0; j < iRowIDs; j++)
						{
							xmlRowID = this.xmlCipDocument.CreateElement("RowID");
							xmlColumns.AppendChild(xmlRowID);
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RowIndex"));
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Position"));
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Value"));
						}
					}
				}

				// Parameters
				xmlItems = this.xmlCipDocument.CreateElement("Parameters");
				xmlFormat.AppendChild(xmlItems);
				// Below layout 23 a parameter has three index integers, plus two more from layout
				// 10; from layout 23 a single ParamIndexStr string replaces them all.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlParameters = this.xmlCipDocument.CreateElement("Parameter");
					xmlItems.AppendChild(xmlParameters);
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "StrValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadFloatAttribute(this.xmlCipDocument, CipDataFile, "NumValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FunctionType"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamType"));
					if (this.oiBSPFileFormatVersion < (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1B)
					{
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex1"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex2"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex3"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_MORE_PARAMS)
						{
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex4"));
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex5"));
						}
						else
						{
							// Layouts 9 and below lack these two fields, so "-1" fills them; e.g.
							// a layout 9 parameter reads ParamIndex1 to ParamIndex3 and gets
							// ParamIndex4 = ParamIndex5 = "-1".
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex4");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex5");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
						}
					}
					else
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ParamIndexStr"));
				}

				// Values
				xmlItems = this.xmlCipDocument.CreateElement("Values");
				xmlFormat.AppendChild(xmlItems);
				// Every entry is read to keep the stream aligned, but only those whose ParamIndex
				// is not "-1" are appended; e.g. three entries with ParamIndex 2, -1 and 5 leave
				// two Value elements.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				int iOutputValues = 0;
				for(int i = 0; i < iFormats; i++)
				{
					xmlValues = this.xmlCipDocument.CreateElement("Value");
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ID"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Level"));

					if (xmlValues.Attributes["ParamIndex"].InnerText != "-1")
					{
						xmlItems.AppendChild(xmlValues);
						iOutputValues++;
					}
				}

				// Addresses
				xmlItems = this.xmlCipDocument.CreateElement("Addresses");
				xmlFormat.AppendChild(xmlItems);
				// Each address has a type string, two boolean flags and then exactly 15 parameter
				// slots.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlAddress = this.xmlCipDocument.CreateElement("Address");
					xmlItems.AppendChild(xmlAddress);
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AddressType"));
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "ConvertLines"));
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "UseMultiStore"));

					xmlAddressParams = this.xmlCipDocument.CreateElement("AddressParameters");
					xmlAddress.AppendChild(xmlAddressParams);
					int iCount = 0;
					// Index counts every slot, kept or not, so a kept slot's Index equals its
					// CipAddressParams value, e.g. the ADDR_CITY slot keeps Index 5 even when
					// slots 0 to 4 were dropped.
					for(int j = 0; j <= (int)CipAddressParams.ADDR_ACCOUNT_CODE; j++)
					{
						xmlValues = this.xmlCipDocument.CreateElement("AddressParameter");
						xmlAttrib = this.xmlCipDocument.CreateAttribute("Index");
						xmlAttrib.InnerText = iCount.ToString();
						xmlValues.Attributes.SetNamedItem(xmlAttrib);
						xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
						xmlValues.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ColName"));

						// Slots whose ParamIndex is "-1" are read but not appended.
						if (xmlValues.Attributes["ParamIndex"].InnerText != "-1")
						{
							xmlAddressParams.AppendChild(xmlValues);
						}
						iCount++;
					}
				}

				// Convert Items
				xmlItems = this.xmlCipDocument.CreateElement("ConvertItems");
				xmlFormat.AppendChild(xmlItems);
				// Each convert item holds its ID, parameter index, calc string and condition
				// parameter, then version-dependent fields, then two condition triples.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlConvertItem = this.xmlCipDocument.CreateElement("ConvertItem");
					xmlItems.AppendChild(xmlConvertItem);
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ID"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "CondParamIndex"));
					// Level is read as a string, and only from layout 16.
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN)
						xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Level"));
					// From layout 2 ItemLevel and AddResult come from the stream; layout 1 gets
					// both as the literal "true" in lowercase, whereas elements built with
					// bool.ToString hold "True".
					if (this.oiBSPFileFormatVersion > 1)
					{
						xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAsBooleanAttribute(this.xmlCipDocument, CipDataFile, "ItemLevel"));
						xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAsBooleanAttribute(this.xmlCipDocument, CipDataFile, "AddResult"));
					}
					else
					{
						xmlAttrib = this.xmlCipDocument.CreateAttribute("ItemLevel");
						xmlAttrib.InnerText = "true";
						xmlConvertItem.Attributes.SetNamedItem(xmlAttrib);
						xmlAttrib = this.xmlCipDocument.CreateAttribute("AddResult");
						xmlAttrib.InnerText = "true";
						xmlConvertItem.Attributes.SetNamedItem(xmlAttrib);
					}
					// RemoveItem, the condition string and two condition triples follow in every
					// layout; SubLoop is added from layout 18.
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RemoveItem"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CondCalcStr"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond1CalcStr1"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1ParamIndex1"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond1CalcStr2"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1ParamIndex2"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1Condition"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond2CalcStr1"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2ParamIndex1"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond2CalcStr2"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2ParamIndex2"));
					xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2Condition"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_1_3)
						xmlConvertItem.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "SubLoop"));

				}

				// Alt Docs
				xmlItems = this.xmlCipDocument.CreateElement("AltDocs");
				xmlFormat.AppendChild(xmlItems);
				// Each alternate document names a format by FormatName and FormatIndex, with a
				// condition parameter and two condition triples; all fields are read in every
				// layout and every entry is appended.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlAltDoc = this.xmlCipDocument.CreateElement("AltDoc");
					xmlItems.AppendChild(xmlAltDoc);
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "CondParamIndex"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CondCalcStr"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "FormatName"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FormatIndex"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond1CalcStr1"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1ParamIndex1"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond1CalcStr2"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1ParamIndex2"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1Condition"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond2CalcStr1"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2ParamIndex1"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond2CalcStr2"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2ParamIndex2"));
					xmlAltDoc.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2Condition"));
				}

				// Field Conversions
				xmlItems = this.xmlCipDocument.CreateElement("FieldConversions");
				xmlFormat.AppendChild(xmlItems);
				// Field conversions use the same filter as Values: all are read, only entries with
				// ParamIndex other than "-1" are kept.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				iOutputValues = 0;
				for(int i = 0; i < iFormats; i++)
				{
					xmlFieldConversions = this.xmlCipDocument.CreateElement("FieldConversion");
					xmlFieldConversions.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
					xmlFieldConversions.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
					xmlFieldConversions.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));

					if (xmlFieldConversions.Attributes["ParamIndex"].InnerText != "-1")
					{
						xmlItems.AppendChild(xmlFieldConversions);
						iOutputValues++;
					}
				}

				// RowLinks exist from layout 16; every entry is appended, with no ParamIndex
				// filter.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN)
				{
					// Row Links
					xmlRowLinks = this.xmlCipDocument.CreateElement("RowLinks");
					xmlFormat.AppendChild(xmlRowLinks);
					iFormats = LegacyIO.SPJReadInteger(CipDataFile);
					for(int i = 0; i < iFormats; i++)
					{
						xmlRowLink = this.xmlCipDocument.CreateElement("RowLink");
						// Attributes are set before the element is appended; the read order is
						// Row, Link, PartnerName.
						xmlRowLink.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Row"));
						xmlRowLink.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Link"));
						xmlRowLink.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "PartnerName"));

						xmlRowLinks.AppendChild(xmlRowLink);
					}
				}

				// Override settings exist from layout 17, with OverrideFieldDelim added from
				// layout 22; the same fields close every format type.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_1_2)
				{
					// interchange settings
					XmlNode xmlOverrideFileSep = LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFileSep");
					xmlFormat.AppendChild(xmlOverrideFileSep);
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFormatType"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFileExt"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1)
						xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFieldDelim"));

				}
			}
			catch(Exception err)
			{
				// Records the error under this method's name and rethrows, so Parse's catch
				// applies the trap option.
				this.AssembleErrorMessage(err, "ParseCipImportFormat", "");
				throw;
			}
		}

		/// <summary>
		/// Reads one export format: header flags and IDs, optional link and split-file settings,
		/// Docs, Columns with ParamIndex and CalcStr, conditional Rows, Parameters, Addresses,
		/// ExtraRows, ConvertHeaders, ItemTransTitles, FieldConversions and override settings.
		/// Errors are recorded under this method's name and rethrown.
		/// </summary>
		private void ParseCipExportFormat(XmlNode xmlFormat, Stream CipDataFile)
		{
			XmlNode xmlDocs = null;
			XmlNode xmlDoc = null;
			XmlNode xmlItems = null;
			XmlNode xmlColumns = null;
			XmlNode xmlColumn = null;
			XmlNode xmlRows = null;
			XmlNode xmlParameters = null;
			XmlNode xmlValues = null;
			XmlNode xmlAddress = null;
			XmlNode xmlAddressParams = null;
			XmlNode xmlExtraRow = null;
			XmlNode xmlConvertHeader = null;
			XmlNode xmlDocConvertsOut = null;
			XmlNode xmlItemTitlesOut = null;
			XmlNode xmlItemTitleOut = null;
			XmlNode xmlFieldConversion = null;
			XmlAttribute xmlAttrib;

			int iFormats = 0;
			int iValues = 0;
			int iOutputValues = 0;

			try
			{
				this.xmlCurrentFormat = xmlFormat;
				xmlFormat.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
				this.OnNotify(new CipParserEventArgs("Processing export format " + xmlFormat.Attributes["Name"].InnerText));

				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "Type"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "TPName"));
				// Export formats have no format-identifier fields; after TPName come the flags
				// HeaderIncluded, HeaderSplit and RepeatHeaderInfo.
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "HeaderIncluded"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "HeaderSplit"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "RepeatHeaderInfo"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "DocIDCol"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemIDCol"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemIDRow"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "ItemIDColStr"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemIDParamIndex"));
				// In export formats the first link fields exist only from layout 12, whereas
				// import formats read them in every layout.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_LABELS)
				{
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "LinkTransName"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "LinkTransIDCol"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "LinkTransIDColStr"));
				}
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_2ND_LINK)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "LinkTransIDCol2"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "LinkTransIDColStr2"));
				}
				// Split-file settings are read from layout 9 as an int-as-boolean and four
				// integers; below that the same five elements get "False" and "0".
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_SPLITFILE)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "SplitFile"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "HeaderFileIDCol"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "HeaderFileColCount"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemFileIDCol"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "ItemFileColCount"));
				}
				else
				{
					xmlItems = this.xmlCipDocument.CreateElement("SplitFile");
					// false.ToString() produces "False", matching what a boolean element would
					// hold.
					xmlItems.InnerText = false.ToString();
					xmlFormat.AppendChild(xmlItems);
					xmlItems = this.xmlCipDocument.CreateElement("HeaderFileIDCol");
					xmlItems.InnerText = "0";
					xmlFormat.AppendChild(xmlItems);
					xmlItems = this.xmlCipDocument.CreateElement("HeaderFileColCount");
					xmlItems.InnerText = "0";
					xmlFormat.AppendChild(xmlItems);
					xmlItems = this.xmlCipDocument.CreateElement("ItemFileIDCol");
					xmlItems.InnerText = "0";
					xmlFormat.AppendChild(xmlItems);
					xmlItems = this.xmlCipDocument.CreateElement("ItemFileColCount");
					xmlItems.InnerText = "0";
					xmlFormat.AppendChild(xmlItems);
				}
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationType"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationFormat"));
					// IntegrationType "1" on an export format also turns on the transactions flag.
					if (xmlFormat["IntegrationType"].InnerText == "1")
						this.obFrameworkEnabledTransactions = true;
				}
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0B)
				{
					xmlFormat.AppendChild(LegacyIO.ReadBooleanElement(this.xmlCipDocument, CipDataFile, "IncludeEmptyColumnValues"));
				}

				xmlDocs = this.xmlCipDocument.CreateElement("Docs");
				xmlFormat.AppendChild(xmlDocs);
				// A count of document names, each stored as a Doc element with a Name attribute.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlDoc = this.xmlCipDocument.CreateElement("Doc");
					xmlDocs.AppendChild(xmlDoc);
					xmlDoc.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
				}

				// Columns
				xmlItems = this.xmlCipDocument.CreateElement("Columns");
				xmlFormat.AppendChild(xmlItems);
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlColumns = this.xmlCipDocument.CreateElement("Column");
					xmlItems.AppendChild(xmlColumns);
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAsBooleanAttribute(this.xmlCipDocument, CipDataFile, "ItemLevel"));
					// Export columns add ParamIndex and CalcStr after ItemLevel, and SubLoop from
					// layout 18.
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_1_3)
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "SubLoop"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
					{
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
					}
				}

				// Rows
				xmlItems = this.xmlCipDocument.CreateElement("Rows");
				xmlFormat.AppendChild(xmlItems);
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				// Export rows share the import row header but carry condition triples instead of a
				// RowIDs list.
				for(int i = 0; i < iFormats; i++)
				{
					xmlRows = this.xmlCipDocument.CreateElement("Row");
					xmlItems.AppendChild(xmlRows);
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RowType"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "IdentifierCell"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "IdentifierStr"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "CurrentFileRow"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopID"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopID"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_ASN_IMPORT)
					{
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopIDToken"));
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopIDToken"));
					}
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ChildOf"));

					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1)
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Description"));

					// Every export row carries two condition triples after its header fields, in
					// every layout.
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond1CalcStr1"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1ParamIndex1"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond1CalcStr2"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1ParamIndex2"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond1Condition"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond2CalcStr1"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2ParamIndex1"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Cond2CalcStr2"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2ParamIndex2"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Cond2Condition"));

					xmlColumns = this.xmlCipDocument.CreateElement("Columns");
					xmlRows.AppendChild(xmlColumns);
					// iValues is reused for the counts of several nested lists below; each list
					// reads its own count first.
					iValues = LegacyIO.SPJReadInteger(CipDataFile);
					for(int j = 0; j < iValues; j++)
					{
						xmlColumn = this.xmlCipDocument.CreateElement("Column");
						xmlColumns.AppendChild(xmlColumn);
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
						// Row columns in export formats also carry ParamIndex and CalcStr, unlike
						// import row columns.
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
						{
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
						}
					}
				}

				// Parameters
				xmlItems = this.xmlCipDocument.CreateElement("Parameters");
				xmlFormat.AppendChild(xmlItems);
				// Parameters follow the same version rules as in import formats: index integers
				// below layout 23, a single string from 23.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlParameters = this.xmlCipDocument.CreateElement("Parameter");
					xmlItems.AppendChild(xmlParameters);
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "StrValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadFloatAttribute(this.xmlCipDocument, CipDataFile, "NumValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FunctionType"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamType"));

					if (this.oiBSPFileFormatVersion < (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1B)
					{
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex1"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex2"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex3"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_MORE_PARAMS)
						{
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex4"));
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex5"));
						}
						else
						{
							// Layouts 9 and below get "-1" for the two index fields they do not
							// store.
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex4");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex5");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
						}
					}
					else
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ParamIndexStr"));
				}

				// Addresses
				xmlItems = this.xmlCipDocument.CreateElement("Addresses");
				xmlFormat.AppendChild(xmlItems);
				// Each address has a type, two flags and 15 parameter slots, as in import formats.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlAddress = this.xmlCipDocument.CreateElement("Address");
					xmlItems.AppendChild(xmlAddress);
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AddressType"));
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "ConvertLines"));
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "UseMultiStore"));

					xmlAddressParams = this.xmlCipDocument.CreateElement("AddressParameters");
					xmlAddress.AppendChild(xmlAddressParams);
					int iCount = 0;
					for(int j = 0; j <= (int)CipAddressParams.ADDR_ACCOUNT_CODE; j++)
					{
						xmlValues = this.xmlCipDocument.CreateElement("AddressParameter");
						xmlAttrib = this.xmlCipDocument.CreateAttribute("Index");
						xmlAttrib.InnerText = iCount.ToString();
						xmlValues.Attributes.SetNamedItem(xmlAttrib);
						xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
						xmlValues.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ColName"));

						// Here Index counts only kept slots: if slots 0 and 1 have ParamIndex -1
						// and slot 2 is kept, slot 2 gets Index 0.
						if (xmlValues.Attributes["ParamIndex"].InnerText != "-1")
						{
							xmlAddressParams.AppendChild(xmlValues);
							iCount++;
						}
					}
				}

				// ExtraRows
				xmlItems = this.xmlCipDocument.CreateElement("ExtraRows");
				xmlFormat.AppendChild(xmlItems);
				// Each extra row has a Placement and its own value list; all values are appended,
				// with no ParamIndex filter.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlExtraRow = this.xmlCipDocument.CreateElement("ExtraRow");
					xmlItems.AppendChild(xmlExtraRow);
					xmlExtraRow.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Placement"));

					xmlValues = this.xmlCipDocument.CreateElement("Values");
					xmlExtraRow.AppendChild(xmlValues);
					iValues = LegacyIO.SPJReadInteger(CipDataFile);
					iOutputValues = 0;
					for(int j = 0; j < iValues; j++)
					{
						xmlConvertHeader = this.xmlCipDocument.CreateElement("Value");
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ID"));
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Level"));
						xmlValues.AppendChild(xmlConvertHeader);
					}
				}

				// Convert Headers
				xmlItems = this.xmlCipDocument.CreateElement("ConvertHeaders");
				xmlFormat.AppendChild(xmlItems);
				// Each header has two calc string and index pairs and a Condition, followed by its
				// own value list.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlConvertHeader = this.xmlCipDocument.CreateElement("ConvertHeader");
					xmlItems.AppendChild(xmlConvertHeader);
					xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr1"));
					xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex1"));
					xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr2"));
					xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex2"));
					xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Condition"));

					xmlValues = this.xmlCipDocument.CreateElement("Values");
					xmlConvertHeader.AppendChild(xmlValues);
					iValues = LegacyIO.SPJReadInteger(CipDataFile);
					iOutputValues = 0;
					for(int j = 0; j < iValues; j++)
					{
						// xmlConvertHeader is reused for the values; the header node was already
						// appended and given its Values child, so it is not touched after this
						// point.
						xmlConvertHeader = this.xmlCipDocument.CreateElement("Value");
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ID"));
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
						xmlConvertHeader.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Level"));

						// Only values with a ParamIndex other than "-1" are kept, although all are
						// read.
						if (xmlConvertHeader.Attributes["ParamIndex"].InnerText != "-1")
						{
							xmlValues.AppendChild(xmlConvertHeader);
							iOutputValues++;
						}
					}
				}

				// Item Trans Titles
				xmlDocConvertsOut = this.xmlCipDocument.CreateElement("ItemTransTitles");
				xmlFormat.AppendChild(xmlDocConvertsOut);
				// Each entry gives IDName, Col and Row; every entry is appended.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlItemTitleOut = this.xmlCipDocument.CreateElement("ItemTransTitle");
					xmlDocConvertsOut.AppendChild(xmlItemTitleOut);
					xmlItemTitleOut.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "IDName"));
					xmlItemTitleOut.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Col"));
					xmlItemTitleOut.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Row"));
				}

				// Field Conversions
				xmlItemTitlesOut = this.xmlCipDocument.CreateElement("FieldConversions");
				xmlFormat.AppendChild(xmlItemTitlesOut);
				// Field conversions are read in full and kept only when ParamIndex is not "-1".
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				iOutputValues = 0;
				for(int i = 0; i < iFormats; i++)
				{
					xmlFieldConversion = this.xmlCipDocument.CreateElement("FieldConversion");
					xmlFieldConversion.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
					xmlFieldConversion.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
					xmlFieldConversion.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));

					if (xmlFieldConversion.Attributes["ParamIndex"].InnerText != "-1")
					{
						xmlItemTitlesOut.AppendChild(xmlFieldConversion);
						iOutputValues++;
					}
				}
				// Override settings from layout 17 and OverrideFieldDelim from 22 close the export
				// format.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_1_2)
				{
					// interchange settings
					XmlNode xmlOverrideFileSep = LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFileSep");
					xmlFormat.AppendChild(xmlOverrideFileSep);
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFormatType"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFileExt"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1)
						xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFieldDelim"));
				}
			}
			catch(Exception err)
			{
				// Records the error under this method's name and rethrows to Parse.
				this.AssembleErrorMessage(err, "ParseCipExportFormat", "");
				throw;
			}
		}

		/// <summary>
		/// Reads one partner format: identifiers, ignore settings, header flag, integration
		/// settings, Columns, Rows with row columns and RowIDs, Parameters, Values, Addresses and
		/// override settings. Errors are recorded under this method's name and rethrown.
		/// </summary>
		private void ParseCipPartnerFormat(XmlNode xmlFormat, Stream CipDataFile)
		{
			XmlNode xmlItems = null;
			XmlNode xmlAddress = null;
			XmlNode xmlAddressParams = null;
			XmlNode xmlColumns = null;
			XmlNode xmlColumn = null;
			XmlNode xmlRowID = null;
			XmlNode xmlRows = null;
			XmlNode xmlParameters = null;
			XmlNode xmlValues = null;
			XmlAttribute xmlAttrib;

			int iFormats = 0;

			try
			{
				this.xmlCurrentFormat = xmlFormat;
				xmlFormat.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
				this.OnNotify(new CipParserEventArgs("Processing partner format " + xmlFormat.Attributes["Name"].InnerText));

				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "Type"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "TPName"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierRow"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierCell"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierStr"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierExactMatch"));
				// Partner formats read IgnoreRow, IgnoreValue and HeaderIncluded right after the
				// identifier fields, with no link or split-file settings.
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IgnoreRow"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "IgnoreValue"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "HeaderIncluded"));
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationType"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationFormat"));
					// IntegrationType "1" turns on both the addresses and the partners flags.
					if (xmlFormat["IntegrationType"].InnerText == "1")
					{
						this.obFrameworkEnabledAddresses = true;
						this.obFrameworkEnabledPartners = true;
					}
				}
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0B)
				{
					xmlFormat.AppendChild(LegacyIO.ReadBooleanElement(this.xmlCipDocument, CipDataFile, "IncludeEmptyColumnValues"));
				}

				// Item Columns
				xmlItems = this.xmlCipDocument.CreateElement("Columns");
				xmlFormat.AppendChild(xmlItems);
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				// Format-level columns include ItemLevel, with attribute fields gated by layouts
				// 19 and 21.
				for(int i = 0; i < iFormats; i++)
				{
					xmlColumns = this.xmlCipDocument.CreateElement("Column");
					xmlItems.AppendChild(xmlColumns);
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAsBooleanAttribute(this.xmlCipDocument, CipDataFile, "ItemLevel"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
					{
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
					}
				}

				// Item Rows
				xmlItems = this.xmlCipDocument.CreateElement("Rows");
				xmlFormat.AppendChild(xmlItems);
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlRows = this.xmlCipDocument.CreateElement("Row");
					xmlItems.AppendChild(xmlRows);
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RowType"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "IdentifierCell"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "IdentifierStr"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "CurrentFileRow"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopID"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopID"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_ASN_IMPORT)
					{
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopIDToken"));
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopIDToken"));
					}
					// Partner rows stop at ChildOf and carry no Description in any layout.
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ChildOf"));

					xmlColumns = this.xmlCipDocument.CreateElement("Columns");
					xmlRows.AppendChild(xmlColumns);
					int iColumns = LegacyIO.SPJReadInteger(CipDataFile);
					for(int j = 0; j < iColumns; j++)
					{
						xmlColumn = this.xmlCipDocument.CreateElement("Column");
						xmlColumns.AppendChild(xmlColumn);
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
						{
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
						}
					}
					// RowIDs exist from layout 4, as in import formats.
					if (this.oiBSPFileFormatVersion > 3)
					{
						xmlColumns = this.xmlCipDocument.CreateElement("RowIDs");
						xmlRows.AppendChild(xmlColumns);
						int iRowIDs = LegacyIO.SPJReadInteger(CipDataFile);
						for (int j = 0; j < iRowIDs; j++)
						{
							xmlRowID = this.xmlCipDocument.CreateElement("RowID");
							xmlColumns.AppendChild(xmlRowID);
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RowIndex"));
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Position"));
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Value"));
						}
					}
				}

				// Parameters
				xmlItems = this.xmlCipDocument.CreateElement("Parameters");
				xmlFormat.AppendChild(xmlItems);
				// Parameters follow the same version rules as the other formats.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlParameters = this.xmlCipDocument.CreateElement("Parameter");
					xmlItems.AppendChild(xmlParameters);
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "StrValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadFloatAttribute(this.xmlCipDocument, CipDataFile, "NumValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FunctionType"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamType"));
					if (this.oiBSPFileFormatVersion < (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1B)
					{
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex1"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex2"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex3"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_MORE_PARAMS)
						{
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex4"));
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex5"));
						}
						else
						{
							// Layouts 9 and below get "-1" for the fourth and fifth index.
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex4");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex5");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
						}
					}
					else
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ParamIndexStr"));
				}

				// Item Values
				xmlItems = this.xmlCipDocument.CreateElement("Values");
				xmlFormat.AppendChild(xmlItems);
				// Values are read in full and kept only when ParamIndex is not "-1".
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				int iOutputValues = 0;
				for(int i = 0; i < iFormats; i++)
				{
					xmlValues = this.xmlCipDocument.CreateElement("Value");
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ID"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Level"));
					if (xmlValues.Attributes["ParamIndex"].InnerText != "-1")
					{
						xmlItems.AppendChild(xmlValues);
						iOutputValues++;
					}
				}

				// Addresses
				xmlItems = this.xmlCipDocument.CreateElement("Addresses");
				xmlFormat.AppendChild(xmlItems);
				// Each address reads 15 slots; as in export formats, Index counts only the kept
				// slots.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlAddress = this.xmlCipDocument.CreateElement("Address");
					xmlItems.AppendChild(xmlAddress);
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AddressType"));
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "ConvertLines"));
					xmlAddress.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "UseMultiStore"));

					xmlAddressParams = this.xmlCipDocument.CreateElement("AddressParameters");
					xmlAddress.AppendChild(xmlAddressParams);
					int iCount = 0;
					for(int j = 0; j <= (int)CipAddressParams.ADDR_ACCOUNT_CODE; j++)
					{
						xmlValues = this.xmlCipDocument.CreateElement("AddressParameter");
						xmlAttrib = this.xmlCipDocument.CreateAttribute("Index");
						xmlAttrib.InnerText = iCount.ToString();
						xmlValues.Attributes.SetNamedItem(xmlAttrib);
						xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
						xmlValues.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ColName"));

						if (xmlValues.Attributes["ParamIndex"].InnerText != "-1")
						{
							xmlAddressParams.AppendChild(xmlValues);
							iCount++;
						}
					}
				}

				// Override settings from layout 17 and OverrideFieldDelim from 22 close the
				// partner format.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_1_2)
				{
					// interchange settings
					XmlNode xmlOverrideFileSep = LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFileSep");
					xmlFormat.AppendChild(xmlOverrideFileSep);
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFormatType"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFileExt"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1)
						xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFieldDelim"));
				}
			}
			catch(Exception err)
			{
				// Records the error under this method's name and rethrows to Parse.
				this.AssembleErrorMessage(err, "ParseCipPartnerFormat", "");
				throw;
			}
		}

		/// <summary>
		/// Reads one item format; its layout is the partner layout without Addresses, and its Value
		/// entries carry an extra IDName string between CalcStr and ID. Errors are recorded under
		/// this method's name and rethrown.
		/// </summary>
		private void ParseCipItemFormat(XmlNode xmlFormat, Stream CipDataFile)
		{
			XmlNode xmlItems = null;
			XmlNode xmlColumns = null;
			XmlNode xmlColumn = null;
			XmlNode xmlRowID = null;
			XmlNode xmlRows = null;
			XmlNode xmlParameters = null;
			XmlNode xmlValues = null;
			XmlAttribute xmlAttrib;

			int iFormats = 0;

			try
			{
				this.xmlCurrentFormat = xmlFormat;
				xmlFormat.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
				this.OnNotify(new CipParserEventArgs("Processing item format " + xmlFormat.Attributes["Name"].InnerText));

				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "Type"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "TPName"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierRow"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierCell"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierStr"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "FormatIdentifierExactMatch"));
				xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IgnoreRow"));
				xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "IgnoreValue"));
				xmlFormat.AppendChild(LegacyIO.ReadIntAsBooleanElement(this.xmlCipDocument, CipDataFile, "HeaderIncluded"));
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
				{
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationType"));
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "IntegrationFormat"));
					// IntegrationType "1" on any item format turns on the items flag.
					if (xmlFormat["IntegrationType"].InnerText == "1")
						this.obFrameworkEnabledItems = true;
				}
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0B)
				{
					xmlFormat.AppendChild(LegacyIO.ReadBooleanElement(this.xmlCipDocument, CipDataFile, "IncludeEmptyColumnValues"));
				}

				// Item Columns
				xmlItems = this.xmlCipDocument.CreateElement("Columns");
				xmlFormat.AppendChild(xmlItems);
				// Format-level columns with ItemLevel and the attribute fields gated by layouts 19
				// and 21.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlColumns = this.xmlCipDocument.CreateElement("Column");
					xmlItems.AppendChild(xmlColumns);
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
					xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadIntAsBooleanAttribute(this.xmlCipDocument, CipDataFile, "ItemLevel"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
					{
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
						xmlColumns.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
					}
				}

				// Item Rows
				xmlItems = this.xmlCipDocument.CreateElement("Rows");
				xmlFormat.AppendChild(xmlItems);
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				// Item rows read the same header fields as partner rows, then their columns and,
				// from layout 4, RowIDs.
				for(int i = 0; i < iFormats; i++)
				{
					xmlRows = this.xmlCipDocument.CreateElement("Row");
					xmlItems.AppendChild(xmlRows);
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Name"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RowType"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "IdentifierCell"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "IdentifierStr"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "CurrentFileRow"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopID"));
					xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopID"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_ASN_IMPORT)
					{
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "LoopIDToken"));
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParentLoopIDToken"));
					}
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
						xmlRows.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ChildOf"));

					xmlColumns = this.xmlCipDocument.CreateElement("Columns");
					xmlRows.AppendChild(xmlColumns);
					int iColumns = LegacyIO.SPJReadInteger(CipDataFile);
					for(int j = 0; j < iColumns; j++)
					{
						xmlColumn = this.xmlCipDocument.CreateElement("Column");
						xmlColumns.AppendChild(xmlColumn);
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "DataType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "SubType"));
						xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Size"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_0)
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "IsAttribute"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_2_1)
						{
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadBooleanAttribute(this.xmlCipDocument, CipDataFile, "HasAttributes"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeName"));
							xmlColumn.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "AttributeValue"));
						}
					}
					if (this.oiBSPFileFormatVersion > 3)
					{
						xmlColumns = this.xmlCipDocument.CreateElement("RowIDs");
						xmlRows.AppendChild(xmlColumns);
						int iRowIDs = LegacyIO.SPJReadInteger(CipDataFile);
						for (int j = 0; j < iRowIDs; j++)
						{
							xmlRowID = this.xmlCipDocument.CreateElement("RowID");
							xmlColumns.AppendChild(xmlRowID);
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "RowIndex"));
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Position"));
							xmlRowID.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Value"));
						}
					}
				}

				// Parameters
				xmlItems = this.xmlCipDocument.CreateElement("Parameters");
				xmlFormat.AppendChild(xmlItems);
				// Parameters follow the same version rules as the other formats.
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				for(int i = 0; i < iFormats; i++)
				{
					xmlParameters = this.xmlCipDocument.CreateElement("Parameter");
					xmlItems.AppendChild(xmlParameters);
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "StrValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadFloatAttribute(this.xmlCipDocument, CipDataFile, "NumValue"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "FunctionType"));
					xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamType"));
					if (this.oiBSPFileFormatVersion < (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1B)
					{
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex1"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex2"));
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex3"));
						if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_MORE_PARAMS)
						{
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex4"));
							xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex5"));
						}
						else
						{
							// Layouts 9 and below get "-1" for the fourth and fifth index.
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex4");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
							xmlAttrib = this.xmlCipDocument.CreateAttribute("ParamIndex5");
							xmlAttrib.InnerText = "-1";
							xmlParameters.Attributes.SetNamedItem(xmlAttrib);
						}
					}
					else
						xmlParameters.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ParamIndexStr"));
				}

				// Item Values
				xmlItems = this.xmlCipDocument.CreateElement("Values");
				xmlFormat.AppendChild(xmlItems);
				// Values are read in full and kept only when ParamIndex is not "-1".
				iFormats = LegacyIO.SPJReadInteger(CipDataFile);
				int iOutputValues = 0;
				for(int i = 0; i < iFormats; i++)
				{
					xmlValues = this.xmlCipDocument.CreateElement("Value");
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "CalcStr"));
					// IDName sits between CalcStr and ID only in item formats; the other value
					// lists go straight from CalcStr to ID.
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "IDName"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ID"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "ParamIndex"));
					xmlValues.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "Level"));
					if (xmlValues.Attributes["ParamIndex"].InnerText != "-1")
					{
						xmlItems.AppendChild(xmlValues);
						iOutputValues++;
					}
				}

				// Override settings from layout 17 and OverrideFieldDelim from 22 close the item
				// format.
				if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_1_2)
				{
					// interchange settings
					XmlNode xmlOverrideFileSep = LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFileSep");
					xmlFormat.AppendChild(xmlOverrideFileSep);
					xmlFormat.AppendChild(LegacyIO.ReadIntElement(this.xmlCipDocument, CipDataFile, "OverrideFormatType"));
					xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFileExt"));
					if (this.oiBSPFileFormatVersion >= (int)CipParserVersions.BSP_FILELAYOUT_NEXTGEN_4_1)
						xmlFormat.AppendChild(LegacyIO.ReadShortStringElement(this.xmlCipDocument, CipDataFile, "OverrideFieldDelim"));
				}
			}
			catch(Exception err)
			{
				// Records the error under this method's name and rethrows to Parse.
				this.AssembleErrorMessage(err, "ParseCipItemFormat", "");
				throw;
			}
		}

		/// <summary>
		/// Reads the lookup entries into the Lookups node: a count, then per entry Title,
		/// TableType, ExtData, IntData and Note, plus a derived Type attribute. It depends on
		/// oiBSPType from the header, so it must run after the header is parsed.
		/// </summary>
		private void ParseCipLookups(XmlNode xmlFormat, Stream CipDataFile)
		{
			try
			{
				this.xmlCurrentFormat = xmlFormat;
				this.OnNotify(new CipParserEventArgs("Processing lookups"));
				{
					XmlNode xmlLookup;
					XmlAttribute xmlAttrib;

					int iFormats = LegacyIO.SPJReadInteger(CipDataFile);
					for(int i = 0; i < iFormats; i++)
					{
						xmlLookup = this.xmlCipDocument.CreateElement("Lookup");
						xmlFormat.AppendChild(xmlLookup);
						xmlLookup.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Title"));
						xmlLookup.Attributes.SetNamedItem(LegacyIO.ReadIntAttribute(this.xmlCipDocument, CipDataFile, "TableType"));
                        // For barcode maps (oiBSPType 1) a TableType of "1" is rewritten to "2"
                        // right after it is read; other values pass through unchanged.
                        if (oiBSPType == 1 && xmlLookup.Attributes["TableType"].InnerText == "1")
                        {
                            xmlLookup.Attributes["TableType"].InnerText = "2";
                        }

						xmlLookup.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "ExtData"));
						xmlLookup.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "IntData"));
						xmlLookup.Attributes.SetNamedItem(LegacyIO.ReadShortStringAttribute(this.xmlCipDocument, CipDataFile, "Note"));
						// Type is "Default" when either ExtData or IntData is empty and "Lookup"
						// when both hold text; e.g. ExtData "A" with IntData "" gives Default.
						xmlAttrib = this.xmlCipDocument.CreateAttribute("Type");
						if(xmlLookup.Attributes["ExtData"].InnerText == "" || xmlLookup.Attributes["IntData"].InnerText == "")
							xmlAttrib.InnerText = "Default";
						else
							xmlAttrib.InnerText = "Lookup";
						xmlLookup.Attributes.SetNamedItem(xmlAttrib);
					}
				}
			}
			catch(Exception err)
			{
				// Records the error under this method's name and rethrows to Parse.
				this.AssembleErrorMessage(err, "ParseCipLookups", "");
				throw;
			}
		}
		#endregion
	}
}
