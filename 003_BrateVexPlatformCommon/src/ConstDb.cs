/*
 * Collects the literal names that data-access code passes to the database and to DataSet
 * containers in one class. These cover database names, stored procedure names and their parameter
 * names, DataSet, DataTable and column names, user-defined table type names, and a few integer
 * codes for folders, lock ids and format kinds. Nothing is computed at run time: every member is a
 * compile-time constant, and only two of them take their value from another constant instead of a
 * literal. Many texts repeat under different constant names, so editing one constant changes only
 * the callers that use that symbol. Parameter texts mostly start with "@_" plus a letter, "@_i" in
 * input groups and "@_o" in output groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrateVex.Platform.Common
{
    /// <summary>
    /// C# treats every const member as static, so code reads them as ConstDb.NAME with no instance.
    /// No constructor is declared, so the compiler-supplied public one still allows new ConstDb(),
    /// though the instance holds no data. The compiler copies const values into every assembly that
    /// reads them. After a value is edited here, each dependent assembly must be rebuilt, or it
    /// keeps using the old text.
    /// </summary>
    public class ConstDb
    {
        /// <summary>
        /// The archive, shared and reports names below are this text plus an underscore suffix,
        /// e.g. "Integrator" + "_Archive" gives "Integrator_Archive". Each is written out as its
        /// own literal, so renaming this base does not carry over to them.
        /// </summary>
        public const string DB_NAME_INT = "Integrator";
        public const string DB_NAME_INT_ARCHIVE = "Integrator_Archive";
        public const string DB_NAME_INT_SHARED = "Integrator_Shared";
        public const string DB_NAME_INT_REPORTS = "Integrator_Reports";
        /// <summary>
        /// Unlike the names above, this one starts in lower case. Keep the exact letters, since the
        /// constant's text is the whole name, and a server whose collation compares case would
        /// treat a re-cased name as a different database.
        /// </summary>
        public const string DB_NAME_TCNET_MAIN_MONITOR = "tcnetMainMonitor";

        //Long Journey Project-RTP Variables
        public const string DB_NAME_CENTRALREPOSITORY = "CentralRepositoryDB";
        /// <summary>
        /// This name, the central repository name above and the plugin mapping name below do not
        /// follow the Integrator base-plus-suffix pattern used at the top of the class.
        /// </summary>
        public const string DB_NAME_TRANSACTIONATOR = "Transactionator";
        /// <summary>
        /// Also begins in lower case, like the monitor name above, so the same caution about
        /// keeping the exact letters applies.
        /// </summary>
        public const string DB_NAME_PLUGINMAPPINGDATABASE = "pluginMappingDatabase";

        /// <summary>
        /// Holds the same text, "TxnData", as the column constant DB_FIELD_TXN_DATA. The two are
        /// separate symbols, so renaming the DataSet by editing the column constant, or the other
        /// way round, would change the wrong name.
        /// </summary>
        public const string DS_DATASETNAME_TXNDATA = "TxnData";
        public const string DS_DATASETNAME_TXNLIST = "TxnList";
        public const string DS_DATASETNAME_TXNUPDATE = "TxnUpdate";
        /// <summary>
        /// Same text, "Options", as DB_TABLE_LBL_OPTIONS in the data loader group; a search by
        /// value finds both even though they sit in different groups.
        /// </summary>
        public const string DS_DATASETNAME_OPTIONS = "Options";

        /// <summary>
        /// Equal in text to DB_DATASET_TEMPDATA, which is filed as a DataSet name with the temp
        /// data procedures. Code that needs the table and code that needs the DataSet read
        /// "TempData" from different symbols.
        /// </summary>
        public const string DB_TABLE_TEMP_DATA = "TempData";

        /// <summary>
        /// A table name whose one listed column is DB_FIELD_ERRMESSAGE just below, so the container
        /// name and the column read from it stay together.
        /// </summary>
        public const string DB_TABLE_ERRORTABLE = "ErrorTable";
        public const string DB_FIELD_ERRMESSAGE = "ErrorMessage";

        /// <summary>
        /// Each outcome in this table has a flag column and a message column named by adding "Msg":
        /// Success/SuccessMsg, Error/ErrorMsg, Warning/WarningMsg, Failure/FailureMsg,
        /// Update/UpdateMsg and UpdateFailure/UpdateFailureMsg. StatusType stands apart and has no
        /// message partner.
        /// </summary>
        public const string DB_TABLE_STATUSTABLE = "StatusTable";
        public const string DB_FIELD_STATUS_TYPE = "StatusType";
        public const string DB_FIELD_SUCCESS = "Success";
        public const string DB_FIELD_ERROR = "Error";
        public const string DB_FIELD_WARNING = "Warning";
        public const string DB_FIELD_FAILURE = "Failure";
        public const string DB_FIELD_UPDATE = "Update";
        public const string DB_FIELD_UPDATE_FAILURE = "UpdateFailure";
        /// <summary>
        /// When adding an outcome, add both halves of the pair, e.g. a "Notice" flag would need
        /// "NoticeMsg". This keeps the six flag constants above and the six message constants here
        /// one-to-one.
        /// </summary>
        public const string DB_FIELD_SUCCESS_MSG = "SuccessMsg";
        public const string DB_FIELD_ERROR_MSG = "ErrorMsg";
        public const string DB_FIELD_WARNING_MSG = "WarningMsg";
        public const string DB_FIELD_FAILURE_MSG = "FailureMsg";
        public const string DB_FIELD_UPDATE_MSG = "UpdateMsg";
        public const string DB_FIELD_UPDATE_FAILURE_MSG = "UpdateFailureMsg";

        /// <summary>
        /// The three column constants below don't always match their text by name, so trace these
        /// columns by value, not by constant name.
        /// </summary>
        public const string DB_TABLE_CONFIGURATION = "Configuration";
        /// <summary>
        /// The column text is AutoGetIncomingTransactions, while the constant is called
        /// AUTO_GET_ON_SEND. Only the string reaches the database, so a search by value is the way
        /// to find every reader of this column.
        /// </summary>
        public const string DB_FIELD_AUTO_GET_ON_SEND = "AutoGetIncomingTransactions";
        public const string DB_FIELD_USE_COMM_HTTP = "UseCommHTTP";
        public const string DB_FIELD_TRADING_PARTNER_NAME_ALIAS = "TradingPartnerNameAlias";


        // for TXN Import
        public const string DB_FIELD_EDI_PARTNER_NAME = "EDIPartnerName";
        /// <summary>
        /// The text "PartnerName" also appears as DB_FIELD_WizAdmTxn_PartnerName and as column
        /// constants in both the company lookups and the transaction update groups. Those are
        /// independent symbols that happen to hold equal text.
        /// </summary>
        public const string DB_FIELD_PARTNER_NAME = "PartnerName";
        public const string DB_FIELD_PARTNER_ID = "PartnerID";
        /// <summary>
        /// The procedure DB_SPROC_PRT_UPDATE_DATE_CHANGED further down carries the same words in
        /// its name.
        /// </summary>
        public const string DB_FIELD_PARTNER_CONFIG_DATECHANGED = "PartnerConfigDateChanged";

        /// <summary>
        /// DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS takes its value from this constant, so
        /// changing this text also changes that one at the next build.
        /// </summary>
        public const string DB_TABLE_TXN_DATA = "Transactions";

        public const string DB_TABLE_CUSTOMER_PROFILE = "CustomerProfile";
        public const string DB_TABLE_TXN_EDIPARTNERDATA = "EDIPartnerData";

        public const string DB_FIELD_CUSTOMER_NAME = "CustomerName";

        /// <summary>
        /// Names a separate table from "Transactions" above, even though it is filed among the
        /// transaction field constants.
        /// </summary>
        public const string DB_TABLE_TXN_SOURCE_DATA = "SourceTransactions";

        /// <summary>
        /// The column text is "AccountID", although the constant says DOCID. DB_FIELD_ACCOUNT_ID
        /// and the ACCOUNTID column of the transaction update group hold the same text, so all
        /// three address one column name.
        /// </summary>
        public const string DB_FIELD_TXN_DOCID = "AccountID";
        /// <summary>
        /// Equal in text to DS_DATASETNAME_TXNDATA at the top of the class, but not linked to it.
        /// If the two names must keep agreeing, edit both by hand.
        /// </summary>
        public const string DB_FIELD_TXN_DATA = "TxnData";
        public const string DB_FIELD_TXN_NAME = "TxnName";
        /// <summary>
        /// "CustEdiId" differs from DB_FIELD_TXN_CUSTOMER_EDI_ID ("CustomerEdiID") a few lines
        /// down, so these are two columns, not two spellings of one. DB_PARAM_CUSTEDIID and the
        /// CUSTEDIID column of the update group carry this same text.
        /// </summary>
        public const string DB_FIELD_TXN_CUST_ID = "CustEdiId";
        /// <summary>
        /// ID and Qual columns come in pairs, here for the partner and two lines down for the
        /// customer. Each Qual text is the ID text plus "Qual", e.g. PartnerEdiID -&gt;
        /// PartnerEdiIDQual.
        /// </summary>
        public const string DB_FIELD_TXN_PARTNER_EDI_ID = "PartnerEdiID";
        public const string DB_FIELD_TXN_PARTNER_EDI_QUAL = "PartnerEdiIDQual";
        public const string DB_FIELD_TXN_CUSTOMER_EDI_ID = "CustomerEdiID";
        public const string DB_FIELD_TXN_CUSTOMER_EDI_QUAL = "CustomerEdiIDQual";
        /// <summary>
        /// The Stat-prefixed columns from here on hold per-transaction status. LiveTransactions is
        /// the one column in this run without the prefix.
        /// </summary>
        public const string DB_FIELD_TXN_INCOMPLETE = "StatIncomplete";
        /// <summary>
        /// Equal in text to DB_FIELD_TXN_STAT_TEST_DATA further down. StatReadOnly likewise appears
        /// under two constants, so either constant of each pair yields the same column name.
        /// </summary>
        public const string DB_FIELD_TXN_TESTMODE = "StatTestData";
        public const string DB_FIELD_TXN_NEWITEM = "StatNewItem";
        public const string DB_FIELD_TXN_NEWSTORE = "StatNewStore";
        /// <summary>
        /// "IntegrationType" is also the text of DB_FIELD_BSP_INTEGRATION_TYPE and
        /// DB_FIELD_INTEGRATION_TYPE: three constants, one column name.
        /// </summary>
        public const string DB_FIELD_TXN_INTEGRATIONTYPE = "IntegrationType"; 
        public const string DB_FIELD_TXN_OUTDATED = "StatOutdated";
        public const string DB_FIELD_TXN_SEND = "StatSend";
        public const string DB_FIELD_TXN_READ = "StatRead";
        public const string DB_FIELD_TXN_READ_ONLY = "StatReadOnly";
        public const string DB_FIELD_TXN_LIVE_TXNS = "LiveTransactions";
        public const string DB_FIELD_TXN_REJECTED = "StatRejected";
        public const string DB_FIELD_TXN_LOCKED = "StatLocked";
        public const string DB_FIELD_TXN_FULFILLMENT = "StatFulfillment";
        /// <summary>
        /// Ends in upper-case "ID". DB_FIELD_UCC128_PARTNER_CONFIG_ID spells the same words as
        /// "PartnerConfigId", so the two are different strings and match only where comparison
        /// ignores case.
        /// </summary>
        public const string DB_FIELD_TXN_PARTNER_CONFIG_ID = "PartnerConfigID";
        public const string DB_FIELD_TXN_PLUGIN_CONFIG_ID = "PlugInConfigID";
        public const string DB_FIELD_TXN_STORE_NUM = "StoreNum";
        public const string DB_FIELD_TXN_FILE_CTRL_NUM = "FileCtrlNum";
        public const string DB_FIELD_TXN_FUNC_CTRL_NUM = "FuncCtrlNum"; 
        public const string DB_FIELD_STANDARD_DOCUMENT = "StandardDocument";
        /// <summary>
        /// Same text as DB_FIELD_EDI_PARTNER_NAME in the import group and as the EDIPARTNERNAME
        /// column of the company lookups group.
        /// </summary>
        public const string DB_FIELD_TXN_EDI_PARTNER_NAME = "EDIPartnerName";
        public const string DB_FIELD_TXN_TXN_CTRL_NUM = "TxnCtrlNum";
        /// <summary>
        /// Folder columns come in three: current, previous and root folder ids. The
        /// DB_CONST_FOLDER_* integers near the end of the class are separate values, not column
        /// names.
        /// </summary>
        public const string DB_FIELD_TXN_FOLDER_ID = "FolderID";
        public const string DB_FIELD_TXN_OLD_FOLDER_ID = "OldFolderID";
        public const string DB_FIELD_TXN_ROOT_FOLDER_ID = "RootFolderID";
        public const string DB_FIELD_TXN_STAT_TEST_DATA = "StatTestData";
        public const string DB_FIELD_TXN_STAT_USER_CREATED = "StatUserCreated";
        public const string DB_FIELD_TXN_STAT_READ_ONLY = "StatReadOnly";
        /// <summary>
        /// Auto document date and number each have a value column and a Use flag column,
        /// UseAutoDocDate and UseAutoDocNum just below. The upgrade tooling constants
        /// DB_PARAM_USEAUTODOCDATE and DB_PARAM_USEAUTODOCNUM hold those flag texts unchanged.
        /// </summary>
        public const string DB_FIELD_TXN_AUTO_DOC_DATE = "AutoDocDate";
        public const string DB_FIELD_TXN_AUTO_DOC_NUM = "AutoDocNum";
        public const string DB_FIELD_TXN_USE_AUTO_DATE = "UseAutoDocDate";
        public const string DB_FIELD_TXN_USE_AUTO_NUM = "UseAutoDocNum";
        /// <summary>
        /// "AutoCreateUcc128" is not the same text as DB_FIELD_UCC128_AUTOCREATE ("Autocreate") in
        /// the Ucc128 group, which DB_PARAM_AUTOCREATE also holds.
        /// </summary>
        public const string DB_FIELD_TXN_AUTO_UCC128 = "AutoCreateUcc128";
        public const string DB_FIELD_TXN_ADDRESS_LOOKUP_ORDER = "TurnaroundAddressLookupOrder";
        /// <summary>
        /// Likewise distinct from DB_FIELD_UCC128_COMPANY, whose text is just "CompanyNumber".
        /// </summary>
        public const string DB_FIELD_TXN_COMPANY_UCC128 = "CompanyNumberUcc128";
        /// <summary>
        /// "ConsolidateASN" is also held by DB_FIELD_TXN_CONSOLIDATE_ASN and
        /// DB_FIELD_UCC128_CONSOLIDATE, so three constants name one column.
        /// </summary>
        public const string DB_FIELD_TXN_CONSOLIDATE = "ConsolidateASN";
        public const string DB_FIELD_TXN_PURE_CARTON = "PureCartonPickPack";
        /// <summary>
        /// DB_PARAM_PRIMARYITEMTOKEN and DB_PARAM_ITEMTRANSLATIONTOKEN in the upgrade tooling group
        /// hold these same two texts with no "@".
        /// </summary>
        public const string DB_FIELD_TXN_PRIMARY_ITEM_TOKEN = "PrimaryItemToken";
        public const string DB_FIELD_TXN_ITEM_TRANSLATION_TOKEN = "ItemTranslationToken";
        /// <summary>
        /// AltDocID also appears as DB_FIELD_ALT_DOC_ID and as the ALTDOCID column of the update
        /// group.
        /// </summary>
        public const string DB_FIELD_TXN_ALT_DOCID = "AltDocID";
        public const string DB_FIELD_TXN_PURCHASE_ORDER_NUMBER = "PurchaseOrderNum";
        /// <summary>
        /// DB_FIELD_AMOUNT in the activity group holds the different text "Amount", so the two name
        /// different columns.
        /// </summary>
        public const string DB_FIELD_TXN_AMOUNT = "TxnAmount";
        public const string DB_FIELD_TXN_TYPE = "TxnType";
        public const string DB_FIELD_TXN_GROUP = "TxnGroup";
        /// <summary>
        /// TxnID here and TxnIDs on the next line differ only by a trailing "s". Both are plain
        /// strings, so picking the wrong one gives a different column name with no compile error.
        /// </summary>
        public const string DB_FIELD_TXN_ID = "TxnID";
        public const string DB_FIELD_TXN_IDS = "TxnIDs";
        /// <summary>
        /// The update group holds both of these texts again, as its ACKID and DATEACKNOWLEDGED
        /// columns.
        /// </summary>
        public const string DB_FIELD_TXN_ACK_ID = "AckID";
        public const string DB_FIELD_TXN_ACK_DATE = "DateAcknowledged";
        public const string DB_FIELD_TXN_PARTNER_ACCOUNT_ID = "PartnerAccountingID";
        public const string DB_FIELD_TXN_PARTNER_INCOME_ACCOUNT = "PartnerGLIncomeAccount";
        public const string DB_FIELD_TXN_PARTNER_EXPENSE_ACCOUNT = "PartnerGLExpenseAccount";
        /// <summary>
        /// Same text as DB_FIELD_TXN_CONSOLIDATE above.
        /// </summary>
        public const string DB_FIELD_TXN_CONSOLIDATE_ASN = "ConsolidateASN";
        /// <summary>
        /// The consolidate options form two pairs, ConsolidateOnImport/ConsolidateOnTurnaround and
        /// ConsolidateTxnsOnImport/ConsolidateTxnsOnTurnaround, which are four distinct columns.
        /// DB_PARAM_CONSOLIDATEONIMPORT repeats the first text.
        /// </summary>
        public const string DB_FIELD_TXN_CONSOLIDATE_ON_IMPORT = "ConsolidateOnImport";
        public const string DB_FIELD_TXN_CONSOLIDATE_ON_TURNAROUND = "ConsolidateOnTurnaround";
        public const string DB_FIELD_TXN_CONSOLIDATE_TXNS_ON_IMPORT = "ConsolidateTxnsOnImport";
        public const string DB_FIELD_TXN_CONSOLIDATE_TXNS_ON_TURNAROUND = "ConsolidateTxnsOnTurnaround";
        /// <summary>
        /// Ends in "ID", while DB_FIELD_WizAdmTxn_ProfileId ends in "Id". The strings differ in
        /// case, and ProfileEdiId below is yet another column.
        /// </summary>
        public const string DB_FIELD_TXN_PROFILE_ID = "ProfileID";
        public const string DB_FIELD_TXN_PROFILE_EDI_ID = "ProfileEdiId";
        /// <summary>
        /// DateProcessed and DateChanged recur as DB_FIELD_DATE_PROCESSED and DB_FIELD_DATE_CHANGED
        /// and as the update group's date columns.
        /// </summary>
        public const string DB_FIELD_TXN_DATE_PROCESSED = "DateProcessed";
        public const string DB_FIELD_TXN_DATE_CHANGED = "DateChanged";
        /// <summary>
        /// A table name filed among the column constants. The four columns after it pair a
        /// production and a test ID, each with its Qual column.
        /// </summary>
        public const string DB_TABLE_TXN_PARTNER_IDS = "PartnerIds";
        /// <summary>
        /// The upgrade tooling group's DB_PARAM_PARTNERPRODID, DB_PARAM_PARTNERPRODIDQUAL,
        /// DB_PARAM_PARTNERTESTID and DB_PARAM_PARTNERTESTIDQUAL repeat these four texts exactly.
        /// </summary>
        public const string DB_FIELD_TXN_PARTNER_PROD_EDI_ID = "PartnerProdID";
        public const string DB_FIELD_TXN_PARTNER_PROD_EDI_QUAL = "PartnerProdIDQual";
        public const string DB_FIELD_TXN_PARTNER_TEST_EDI_ID = "PartnerTestID";
        public const string DB_FIELD_TXN_PARTNER_TEST_EDI_QUAL = "PartnerTestIDQual";
        public const string DB_FIELD_TXN_WARN_ON_NEW_ITEM = "WarnOnNewItem";
        public const string DB_FIELD_TXN_WARN_ON_NEW_ADDRESS = "WarnOnNewAddress";
        public const string DB_FIELD_TXN_FAIL_EXPORT_ON_WARNING = "FailExportOnWarning";
        public const string DB_FIELD_TXN_FULFILLMENT_TXN_TYPE = "FulfillmentTransactionType";
        public const string DB_FIELD_TXN_FULFILLMENT_DEFAULT_TXN = "FulfillmentDefaultTransaction";
        public const string DB_FIELD_TXN_SHIPMENT_XML = "ShipmentXml";
        public const string DB_FIELD_TXN_UNPROCESSED_TXN_COUNT = "UnprocessedTxnCount";
        public const string DB_FIELD_TXN_UPDATE_ADDRESSES_ON_GET = "UpdateAddressesOnGet";
        public const string DB_FIELD_TXN_UPDATE_ITEMS_ON_GET = "UpdateItemsOnGet";
        public const string DB_FIELD_TXN_FAUX_TXN_ID = "FauxTxnID";
        public const string DB_FIELD_TXN_TCNET_LOG_ID = "TCNetLogId";
        public const string DB_FIELD_FLAT_FILE_FMT_FAILED = "FlatFileFormatFailed";
        public const string DB_FIELD_INTEGRATOR_INSTANCE_TXNIDS_IN_XEDI = "IntegratorInstanceTxnIDsInxEDI";
        public const string DB_FIELD_EDI_DOCUMENT_TYPE = "EDIDocumentType";
        public const string DB_FIELD_ISA_CONTROL_NUMBER = "ISAControlNumber";
        public const string DB_FIELD_GS_CONTROL_NUMBER = "GSControlNumber";
        /// <summary>
        /// The text "ExportFileNamePartsDelimiter" contains "Parts".
        /// DB_FIELD_BSP_PRT_EXPORT_FILE_NAME_PARTS_DELIMITER holds "ExportFileNamePartDelimiter"
        /// without the "s", so the two name different columns and cannot replace each other.
        /// </summary>
        public const string DB_FIELD_EXPORT_FILE_NAME_PART_DELIMITER = "ExportFileNamePartsDelimiter";
        public const string DB_FIELD_TXN_CURRENCY_CODE = "CurrencyCode";

        // for BSP Export
        public const string DB_TABLE_BSP_COMPANY = "BspCompany";
        /// <summary>
        /// The table name just above with one "s" added. DATATABLE_BSP_COMPANYS repeats this text.
        /// </summary>
        public const string DB_TABLE_BSP_COMPANYS = "BspCompanys";
        public const string DB_FIELD_BSP_PLUGIN_ID = "BspPlugInID";
        public const string DB_FIELD_BSP_COMPANY_ID = "BspCompanyID";
        public const string DB_FIELD_COMPANY_NAME = "CompanyName";
        public const string DB_FIELD_COMPANY_ID = "CompanyID";
        /// <summary>
        /// Of these four GL account columns, GLIncomeAccount and GLExpenseAccount are also held by
        /// DB_FIELD_GL_INCOME_ACCOUNT and DB_FIELD_GL_EXPENSE_ACCOUNT in the item GL group. The
        /// command mapper group near the end names its GL columns with short texts such as
        /// "Income".
        /// </summary>
        public const string DB_FIELD_BSP_RECEIVABLES_ACCT = "GLReceivablesAccount";
        public const string DB_FIELD_BSP_PAYABLES_ACCT = "GLPayablesAccount";
        public const string DB_FIELD_BSP_INCOME_ACCT = "GLIncomeAccount";
        public const string DB_FIELD_BSP_EXPENSE_ACCT = "GLExpenseAccount";
        /// <summary>
        /// Export and import each have a file path, a launch path and launch parameters: six
        /// columns in two parallel trios. The label export adds its own path and launch parameters
        /// a few lines down.
        /// </summary>
        public const string DB_FIELD_BSP_EXPORT_FILE_PATH = "ExportFilePath";
        public const string DB_FIELD_BSP_EXPORT_LAUNCH_PATH = "ExportLaunchPath";
        public const string DB_FIELD_BSP_EXPORT_LAUNCH_PARAMS = "ExportLaunchParams";
        public const string DB_FIELD_BSP_IMPORT_FILE_PATH = "ImportFilePath";
        public const string DB_FIELD_BSP_IMPORT_LAUNCH_PATH = "ImportLaunchPath";
        public const string DB_FIELD_BSP_IMPORT_LAUNCH_PARAMS = "ImportLaunchParams";
        public const string DB_FIELD_BSP_IMPORT_FILE_SELECTION = "ImportFileSelection";
        public const string DB_FIELD_BSP_LABEL_EXPORT_FILE_PATH = "LabelExportFilePath";
        public const string DB_FIELD_BSP_LABELS_PER_DOCUMENT = "LabelsPerDocument";
        public const string DB_FIELD_BSP_SPLIT_LABELS = "SplitLabels";
        public const string DB_FIELD_BSP_LABEL_EXPORT_LAUNCH_PARAMS = "LabelExportLaunchParams";
        public const string DB_FIELD_BSP_NEXT_DOC_NUM = "NextDocumentNumber";
        public const string DB_FIELD_BSP_USE_UNIQUE_FILE_NAME = "UseUniqueExportFileName";
        public const string DB_FIELD_BSP_USE_GENERIC_FORMAT = "UseGenericExportFormat";
        public const string DB_FIELD_BSP_PROMPT_DIR_CLEAR = "PromptOnExportDirClear";
        public const string DB_FIELD_BSP_USE_LARGE_FILE_PROCESSING = "UseLargeFileProcessing";
        public const string DB_FIELD_BSP_EXPORT_FILE_TYPE = "ExportFileType";
        /// <summary>
        /// Same text as DB_FIELD_EXPORT_FILE_NAME in the custom file name group.
        /// </summary>
        public const string DB_FIELD_BSP_EXPORT_FILE_NAME = "ExportFileName";
        public const string DB_FIELD_BSP_IMPORT_FILE_TYPE = "ImportFileType";

        public const string DB_FIELD_BSP_FORMAT_ID = "BspFormatID";
        public const string DB_FIELD_BSP_FORMAT_NAME = "FormatName";
        public const string DB_FIELD_BSP_FORMAT_TYPE = "FormatType";
        public const string DB_FIELD_BSP_MAP = "Map";
        public const string DB_FIELD_BSP_ENABLE_SEQUENCING = "EnableSequencing";
        public const string DB_FIELD_BSP_USE_AUTO_LAUNCH = "UseAutoLaunch";
        public const string DB_FIELD_BSP_USE_LABEL_AUTO_LAUNCH = "UseLabelAutoLaunch";
        /// <summary>
        /// Same text, "FrameworkConfig", as DB_FIELD_FRAMEWORK_CONFIG in the framework group.
        /// </summary>
        public const string DB_FIELD_BSP_FRAMEWORK_CONFIG = "FrameworkConfig";
        public const string DB_FIELD_BSP_PLUGIN_HEADER = "PlugInHeader";
        /// <summary>
        /// One of five format category columns: flat file, framework, cloud, REST API and AS2. Each
        /// text ends in "Formats".
        /// </summary>
        public const string DB_FIELD_BSP_FLAT_FILE_FORMATS = "FlatFileFormats";
        public const string DB_FIELD_BSP_FRAMEWORK_FORMATS = "FrameworkFormats";
        public const string DB_FIELD_BSP_CLOUD_FORMATS = "CloudFormats";
        public const string DB_FIELD_BSP_REST_API_FORMATS = "RestApiFormats";
        public const string DB_FIELD_BSP_INTEGRATION_AS2_FORMATS = "IntegrationAS2Formats";
        public const string DB_FIELD_BSP_INTEGRATION_TYPE = "IntegrationType";
        public const string DB_FIELD_EXPORT_DISTINCT = "ExportTransactionsDistinctly";

        // for BSP Import
        public const string DB_FIELD_BSP_INVENTORY_IMPORT_FILE_PATH = "InventoryImportFilePath";
        /// <summary>
        /// Inventory import has its own path and selection columns, separate from ImportFilePath
        /// and ImportFileSelection in the export group.
        /// </summary>
        public const string DB_FIELD_BSP_INVENTORY_IMPORT_FILE_SELECTION = "InventoryImportFileSelection";

        public const string DB_FIELD_BSP_DEFAULT_ENCODING = "DefaultEncoding";

        //Company Export Setup encoding preference
        public const string DB_FIELD_BSP_PRT_EXPORT_FILE_NAME_PARTS_DELIMITER = "ExportFileNamePartDelimiter"; //a.k.a. BspPartDelimiter        

        // for AS2 FileName        
        public const string DB_FIELD_AS2_TO_ID = "AS2Id";

        /// <summary>
        /// DB_DATATABLE_NAME_CUSTOMEXPORTFILENAMES near the end holds the same
        /// "CustomExportFileNames" text.
        /// </summary>
        public const string DB_TABLE_CUSTOM_EXPORT_FILE_NAMES = "CustomExportFileNames";
        public const string DB_FIELD_BSP_FILE_NAME_ID = "BspFileNameID";
        public const string DB_FIELD_CUSTOM_OPTION = "CustomOption";
        public const string DB_FIELD_POSITION = "Position";
        public const string DB_FIELD_CUSTOM_OPTION_DATE_FORMAT = "CustomOptionDateFormat";

        /// <summary>
        /// Partner-level rows use FilePosition, FieldCategory, FieldValue and FieldValueDateFormat.
        /// These are the same four texts as DB_DATATABLE_COLUMN_FILEPOSITION through
        /// DB_DATATABLE_COLUMN_FIELDVALUEDATEFORMAT in the token information group.
        /// </summary>
        public const string DB_TABLE_PARTNER_CUSTOM_EXPORT_FILE_NAMES = "PartnerCustomExportFileNames";
        public const string DB_FIELD_FILE_POSITION = "FilePosition";
        public const string DB_FIELD_FIELD_CATEGORY = "FieldCategory";
        public const string DB_FIELD_FIELD_VALUE = "FieldValue";
        public const string DB_FIELD_VALUE_DATE_FORMAT = "FieldValueDateFormat";

        /// <summary>
        /// A table name whose text reads like a yes/no question. ExportFileName below is the only
        /// column listed with it.
        /// </summary>
        public const string DB_TABLE_HAS_PARTNER_CUSTOM_EXPORT_FILE_NAME_CONFIG = "HasPartnerCustomExportFileNameConfig";
        public const string DB_FIELD_EXPORT_FILE_NAME = "ExportFileName";

        /// <summary>
        /// The columns that follow pair a token, an operator and a comparison value with an
        /// OrderPrecedence and a SubFolder, next to an id and a partner folder.
        /// </summary>
        public const string DB_TABLE_AS2_INTEGRATION_FOLDER_SETTINGS = "AS2DocTypeFolderSettings";

        public const string DB_FIELD_AS2_INTEGRATION_FOLDER_SETTINGS_ID = "FolderSettingID";
        public const string DB_FIELD_ORDER_PRECEDENCE = "OrderPrecedence";
        public const string DB_FIELD_FIELD_TOKEN = "FieldToken";
        public const string DB_FIELD_FIELD_OPERATOR = "FieldOperator";
        public const string DB_FIELD_FIELD_COMPARISON_VALUE = "FieldComparsionValue";
        public const string DB_FIELD_SUB_FOLDER = "SubFolder";
        public const string DB_FIELD_AS2_PARTNER_FOLDER = "AS2TPFolder";

        public const string DB_TABLE_BSP_EDI_PARTNER_NAMES = "BspCompanyEdiPartners";

        public const string DB_TABLE_BSP_EXPORT_FORMATS = "ExportFormats";
        public const string DB_TABLE_BSP_IMPORT_FORMATS = "ImportFormats";
        /// <summary>
        /// Same text, "Companys", as DB_TABLE_COMPANYS in the company lookups group.
        /// </summary>
        public const string DB_TABLE_BSP_COMPANY_IDS = "Companys";
        public const string DB_TABLE_BSP_FORMATS = "Formats";
        /// <summary>
        /// The table text "CompanysIDs" and the next field's text "CompanyIDs" differ by one "s".
        /// DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS takes its value from
        /// this constant.
        /// </summary>
        public const string DB_TABLE_BSP_COMPANY_ACCOUNTS = "CompanysIDs";
        public const string DB_FIELD_BSP_COMPANY_ACCOUNTS = "CompanyIDs";
        
        //Framework Integration
        public const string DB_TABLE_FRAMEWORK_CONFIG = "FrameworkConfiguration";
        public const string DB_FIELD_FRAMEWORK_CONFIG = "FrameworkConfig";
        /// <summary>
        /// A flat-file export batching switch paired with its batch size column.
        /// </summary>
        public const string DB_FIELD_EXPORT_FLAT_FILE_BATCHING_ENABLED = "ExportFlatFileBatchingEnabled";
        public const string DB_FIELD_EXPORT_FLAT_FILE_BATCH_SIZE = "ExportFlatFileBatchSize";
        public const string DB_FIELD_FORMAT_CONFIG_ID = "FormatConfigID";
        /// <summary>
        /// An environment property name/value column pair.
        /// </summary>
        public const string DB_FIELD_ENVIRONMENT_PROPERTY_NAME = "EnvironmentPropertyName";
        public const string DB_FIELD_ENVIRONMENT_PROPERTY_VALUE = "EnvironmentPropertyValue";

        // Connector Constants
        public const string DB_DATASET_LABEL_DATA = "LabelData";

        /// <summary>
        /// ExportData names a DataSet here and a table two lines down. A DataSet's name and its
        /// tables' names are separate properties, so one text can serve both.
        /// </summary>
        public const string DB_DATASET_EXPORT_DATA = "ExportData";
        public const string DB_DATASET_SHIPPING_EXPORT_DATA = "ShippingExportData";
        public const string DB_TABLE_EXPORT_DATA = "ExportData";
        public const string DB_TABLE_EXPORT_REMAIN_TXN = "ExportRemainTxn";
        public const string DB_TABLE_EXPORT_EXCLUDE_TXN_LOCKS = "ExcludeExportTxnLocks";
        public const string DB_FIELD_EXPORT_MAIN_DATA = "MainData";
        public const string DB_FIELD_EXPORT_DETAIL_DATA = "DetailData";
        public const string DB_FIELD_EXPORT_FILE_EXT = "ExportFileExt";
        public const string DB_FIELD_EXPORT_SENT = "Sent";
        public const string DB_FIELD_EXPORT_FILE_GUID = "FileGuid";

        /// <summary>
        /// Import counterpart of DB_FIELD_EXPORT_FILE_EXT.
        /// </summary>
        public const string DB_FIELD_IMPORT_FILE_EXT = "ImportFileExt";

        /// <summary>
        /// Third constant holding the text "IntegrationType".
        /// </summary>
        public const string DB_FIELD_INTEGRATION_TYPE = "IntegrationType";

        public const string DB_DATASET_CLOUD_FLATFILE_FORMATS = "CloudFlatFileFormats";
        public const string DB_DATASET_EXPORT_STATUS = "ExportStatus";
        public const string DB_DATASET_IMPORT_DATA = "ImportData";
        /// <summary>
        /// The RequestPlugIn table, with RequestXml on the next line as its column.
        /// </summary>
        public const string DB_TABLE_REQUEST_PLUGIN = "RequestPlugIn";
        public const string DB_FIELD_REQUEST_XML = "RequestXml";
        public const string DB_TABLE_CLOUD_SCHED_RETURN_DATA = "CloudSchedReturnData";
        public const string DB_FIELD_IMPORT_REQUEST_DATA_TMPID = "ImportRequesDataTempID";

        // Sys Activity Integration Activity constants
        public const string DB_TABLE_SYS_ACT_INT_ACT_ID = "SysActIntegrationAct";
        public const string DB_FIELD_SYS_ACT_LOG_ID = "SysIntActLogId";

        // Sys Activity Integration Activity Get Constants
        public const string DB_DATASET_SYS_ACT_INT_ACT = "SysActIntegrationActGet";
        /// <summary>
        /// Same text as the DataSet constant just above, here naming the table inside it.
        /// </summary>
        public const string DB_TABLE_SYS_ACT_INT_ACT = "SysActIntegrationActGet";        
        public const string DB_FIELD_LOG_TYPE = "LogType";
        /// <summary>
        /// Equal to DB_FIELD_TXN_DATE_PROCESSED. AccountID, AltDocID and StoreNum below also repeat
        /// transaction column texts, while Amount differs from TxnAmount.
        /// </summary>
        public const string DB_FIELD_DATE_PROCESSED = "DateProcessed";
        public const string DB_FIELD_ACCOUNT_ID = "AccountID";
        public const string DB_FIELD_ALT_DOC_ID = "AltDocID";
        public const string DB_FIELD_STORE_NUM = "StoreNum";
        public const string DB_FIELD_AMOUNT = "Amount";
        public const string DB_FIELD_USER_NAME = "UserName";
        public const string DB_FIELD_DESCRIPTION = "Description";

        // Sys Activity Integration Activities Get Details Constants
        public const string DB_DATASET_SYS_INT_ACT_GET_DETAILS = "SystemIntActGetDetails";
        public const string DB_TABLE_SYS_ACT_DETAILS = "SysActivityDetails";
        /// <summary>
        /// Filed with the single input DB_PARAM_LOGID. The by-LogIds procedure below is filed with
        /// DB_PARAM_LOGIDS_XML instead.
        /// </summary>
        public const string DB_SPROC_SYS_ACT_INT_ACT_GET_DETAILS = "aptc_Sys_Act_Int_Act_GetDetails";
        public const string DB_PARAM_LOGID = "@_iLogId";

        // Sys Activity Integration Activities Get Details By LogIds Constants
        public const string DB_SPROC_SYS_ACT_INT_ACT_GET_DETAILS_BY_LOGIDS = "aptc_Sys_Act_Int_Act_Get_GetDetails_By_LogIds";
        public const string DB_PARAM_LOGIDS_XML = "@_iLogIdsXml";

        // Print Data Table
        public const string DB_DATASET_PRINT_DATA = "PrintData";

        // Addresses
        public const string DB_TABLE_ADDRESSES = "Addresses";
        /// <summary>
        /// Same text, "Status", as DB_FIELD_STATUS in the temp data group.
        /// </summary>
        public const string DB_FIELD_ADDRESS_STATUS = "Status";
        public const string DB_FIELD_ADDRESS_DATA = "AddressesXML";

        public const string DB_FIELD_ADDR_EDI_CODE = "EdiAddressCode";
        public const string DB_FIELD_ADDR_BUS_SYS_CODE = "BusSysAddressCode";
        public const string DB_FIELD_ADDR_NAME = "AddrName";
        public const string DB_FIELD_ADDR_ADDRESS1 = "Address1";
        public const string DB_FIELD_ADDR_ADDRESS2 = "Address2";
        public const string DB_FIELD_ADDR_ADDRESS3 = "Address3";
        public const string DB_FIELD_ADDR_ADDRESS4 = "Address4";
        public const string DB_FIELD_ADDR_CITY = "City";
        public const string DB_FIELD_ADDR_STATE = "State";
        public const string DB_FIELD_ADDR_ZIPCODE = "Zip";
        public const string DB_FIELD_ADDR_COUNTRY = "Country";
        public const string DB_FIELD_ADDR_TYPE = "AddrTypeId";
        public const string DB_FIELD_ADDR_ID = "AddressId";
        public const string DB_FIELD_ADDR_DEFAULT = "DefaultAddress";

        // Addr Wizard
        public const string DB_SPROC_WIZ_WIZARDADMINTXNSUMMARY_UPDATE = "aptc_Wiz_WizardAdminTxnSummary_Update";

        public const string DB_TABLE_WizardAdministrationTxnSummary = "WizardAdministrationSummary";
        public const string DB_FIELD_WizAdmTxn_ProfileId = "ProfileId";
        public const string DB_FIELD_WizAdmTxn_PartnerName = "PartnerName";
        public const string DB_FIELD_WizAdmTxn_StandardVersion = "StandardVersion";
        public const string DB_FIELD_WizAdmTxn_EdiDocNum = "EdiDocNum";
        public const string DB_FIELD_WizAdmTxn_TxnName = "TxnName";
        public const string DB_FIELD_WizAdmTxn_Direction = "Direction";
        public const string DB_FIELD_WizAdmTxn_Recommended = "Recommended";
        public const string DB_FIELD_WizAdmTxn_Standard = "Standard";

        /// <summary>
        /// Eight input parameters in the same order as the eight columns above. Keep both lists in
        /// step when one changes.
        /// </summary>
        public const string SP_INPUT_PARAM_WIZADMTXN_PROFILEID = "@_iProfileId";
        public const string SP_INPUT_PARAM_WIZADMTXN_PARTNERNAME = "@_iPartnerName";
        public const string SP_INPUT_PARAM_WIZADMTXN_STANDARDVERSION = "@_iStandardVersion";
        public const string SP_INPUT_PARAM_WIZADMTXN_EDIDOCNUM = "@_iEdiDocNum";
        public const string SP_INPUT_PARAM_WIZADMTXN_TXNNAME = "@_iTxnName";
        public const string SP_INPUT_PARAM_WIZADMTXN_DIRECTION = "@_iDirection";
        public const string SP_INPUT_PARAM_WIZADMTXN_RECOMMENDED = "@_iRecommended";
        public const string SP_INPUT_PARAM_WIZADMTXN_STANDARD = "@_iStandard";

        public const string SP_INPUT_PARAM_WIZADM_NOTES = "@_iNotes";
        public const string SP_INPUT_PARAM_WIZADM_ATTACH_FILENAME = "@_iFileName";
        public const string SP_INPUT_PARAM_WIZADM_ATTACH_CONTENT = "@_iContent";

        // Item Catalog
        public const string DB_TABLE_ITEM_CATALOG = "Items";
        /// <summary>
        /// ItemCatDataID pairs with SP_INPUT_PARAM_ITEM_CAT_DATA_ID and
        /// SP_OUTPUT_PARAM_ITEMCATDATAID. PrimaryItemValue and ItemTranslationValue pair with
        /// SP_INPUT_PARAM_PRIMARY_ITEM and SP_INPUT_PARAM_ITEM_TRANSLATION.
        /// </summary>
        public const string DB_FIELD_ITEM_CAT_ID = "ItemCatalogID";
        public const string DB_FIELD_ITEM_CAT_DATA = "ItemCatXML";
        public const string DB_FIELD_ITEM_CAT_DATA_ID = "ItemCatDataID";
        public const string DB_FIELD_ITEM_CAT_FIELD = "ItemField";
        public const string DB_FIELD_ITEM_PRIMARY_VALUE = "PrimaryItemValue";
        public const string DB_FIELD_ITEM_TRANSLATION_VALUE = "ItemTranslationValue";

        // Partner & Company Lookups
        public const string DB_TABLE_LOOKUPS = "Lookups";
        /// <summary>
        /// Partner and company lookups each pair a table with an XML column: Lookups/LookupXML and
        /// CompanyLookups/CompanyLookupXML. The defaults group below repeats the same shape.
        /// </summary>
        public const string DB_FIELD_LOOKUP_DATA = "LookupXML";
        public const string DB_TABLE_COMPANYLOOKUPS = "CompanyLookups";
        public const string DB_FIELD_COMPANYLOOKUP_DATA = "CompanyLookupXML";
        public const string DB_FIELD_LOOKUP_INTERNAL_VALUE = "InternalValue";
        public const string DB_FIELD_LOOKUP_EXTERNAL_VALUE = "ExternalValue";
        public const string DB_FIELD_LOOKUP_KEY_TYPE = "LookupKeyType";
        public const string DB_FIELD_LOOKUP_NAME = "LookupName";
        /// <summary>
        /// The column text is the short "DataID".
        /// </summary>
        public const string DB_FIELD_LOOKUP_DATA_ID = "DataID";        

        // Item GL Accounts
        public const string DB_TABLE_ITEM_GL_ACCOUNTS = "ItemGLAccounts";
        public const string DB_FIELD_ITEM_ID = "ItemID";
        public const string DB_FIELD_GL_INCOME_ACCOUNT = "GLIncomeAccount";
        public const string DB_FIELD_GL_EXPENSE_ACCOUNT = "GLExpenseAccount";
        public const string DB_FIELD_GL_COS_ACCOUNT = "GLCOSAccount";
        public const string DB_FIELD_ITEM_GL_ACCOUNTS_ID = "ItemGLAccountsID";

        // Partner Default Constants
        public const string DB_TABLE_DEFAULTS = "Defaults";
        /// <summary>
        /// Same table/XML-column shape as the lookups group: Defaults/DefaultXML and
        /// CompanyDefaults/CompanyDefaultXML.
        /// </summary>
        public const string DB_FIELD_DEFAULT_DATA = "DefaultXML";
        public const string DB_TABLE_COMPANYDEFAULTS = "CompanyDefaults";
        public const string DB_FIELD_COMPANYDEFAULT_DATA = "CompanyDefaultXML";

        // Company Lookups
        public const string DB_TABLE_COMPANYS = "Companys";

        //Recommended Field constants
        public const string DB_FIELD_FIELD1 = "Field1";
        public const string DB_FIELD_FIELD2 = "Field2";
        public const string DB_FIELD_FIELD3 = "Field3";
        public const string DB_FIELD_VALUE1 = "Value1";
        public const string DB_FIELD_VALUE2 = "Value2";
        public const string DB_FIELD_VALUE3 = "Value3";
        /// <summary>
        /// These four texts also appear as the DEFAULTEDIPARTNER, BSPCOMPANYEDIPARTNERSID,
        /// CONFIGTRANSVALUESID and ISHIDDEN columns of the company lookups procedure group.
        /// </summary>
        public const string DB_FIELD_DEFAULT_EDI_PARTNER = "DefaultEdiPartner";
        public const string DB_FIELD_BSP_COMPANY_EDI_PARTNERS_ID = "BspCompanyEdiPartnersID";
        public const string DB_FIELD_CONFIG_TRANS_VALUES_ID = "ConfigTransValuesID";
        public const string DB_FIELD_IS_HIDDEN = "IsHidden";

        // Log Data Table
        public const string DB_FIELD_LOG_DATA = "LogData";

        // Form & Report Plugin Constants
        public const string DB_DATASET_FORM_PLUGIN_DATA = "FormPlugInData";
        /// <summary>
        /// The plugin data table and its columns follow. PlugInForm is also held by
        /// DATATABLE_ROW_NAME_PLUGINFORM.
        /// </summary>
        public const string DB_DATASET_REPORT_PLUGIN_DATA = "ReportPlugInData";
        public const string DB_DATASET_PARTNER_PROFILE_DATA = "PartnerProfileData";
        public const string DB_TABLE_PLUGIN_DATA = "TxnPlugInData";
        public const string DB_FIELD_PLUGIN_FORM = "PlugInForm";
        public const string DB_FIELD_PLUGIN_REPORT = "PlugInReport";
        public const string DB_FIELD_PLUGIN_SCHEMA = "PlugInSchema";
        public const string DB_FIELD_PLUGIN_MAP = "PlugInMap";
        public const string DB_FIELD_PLUGIN_ID = "PlugInID";
        /// <summary>
        /// Each New* column sits beside a current-value column: NewPlugInMap/PlugInMap,
        /// NewPlugInID/PlugInID, NewTxnPlugInName/TxnPlugInName and NewEppVersion/EppVersion.
        /// </summary>
        public const string DB_FIELD_PLUGIN_NEW_MAP = "NewPlugInMap";
        public const string DB_FIELD_PLUGIN_NEW_ID = "NewPlugInID";
        public const string DB_FIELD_PLUGIN_NEW_PLUGIN_NAME = "NewTxnPlugInName";
        public const string DB_FIELD_PLUGIN_NEW_EPP_VERSION = "NewEppVersion";
        public const string DB_FIELD_PLUGIN_EPP_VERSION = "EppVersion";
        public const string DB_FIELD_PLUGIN_NAME = "TxnPlugInName";
        public const string DB_FIELD_PLUGIN_TURNAROUND_DOC_TYPE = "TurnaroundDocumentType";
        public const string DB_FIELD_PLUGIN_TURNAROUND_FORMAT = "TurnaroundFormat";        

        /// <summary>
        /// PlugInName below is shorter than TxnPlugInName above, so the two constants name
        /// different columns.
        /// </summary>
        public const string DB_FIELD_PLUGIN_NEWPLUGINVERSION = "NewPluginVersion";
        public const string DB_FIELD_PLUGIN_OLDPLUGINVERSION = "OldPluginVersion";
        public const string DB_FIELD_PLUGIN_NAME_EPP = "PlugInName";

        // Folder Constants
        public const string DB_TABLE_TXNFOLDERS = "Folders";
        /// <summary>
        /// Transaction folders and report folders are separate tables, with ReportSearchData beside
        /// them.
        /// </summary>
        public const string DB_TABLE_RPTFOLDERS = "RptFolders";
        public const string DB_TABLE_RPT_SEARCHDATA = "ReportSearchData";

        public const string DB_FIELD_FOLDERNAME = "FolderName";

        public const string DB_TABLE_TEMPLATES = "Templates";

        public const string DB_FIELD_REQUIRED_TOKENS = "UserRequiredTokens";
        public const string DB_FIELD_TOKEN_DEFAULTS = "UserTokenDefaults";
        public const string DB_FIELD_TP_REQUIRED_COLOR = "TPRequiredColor";
        public const string DB_FIELD_UD_REQUIRED_COLOR = "UDRequiredColor";

        public const string DB_TABLE_PLUGIN_FORMATS = "PlugInFormats";

        // Transaction Import Constants
        public const string DB_FIELD_IMPORT_DOC_TYPE = "ImportDocumentType";

        // Transaction Counters
        public const string DB_DATASET_COUNTERS = "PartnerCounters";
        public const string DB_TABLE_COUNTERS = "Counters";
        public const string DB_FIELD_COUNTER_NUM = "CounterNumber";
        public const string DB_FIELD_COUNTER_VAL = "CounterValue";

        // Framework API Constants
        public const string DB_TABLE_FRAMEWORK_KEYS = "FrameworkKeys";
        /// <summary>
        /// FrameworkKey is the column of the FrameworkKeys table. The Updates table's
        /// TransactionKey and TransactionStatus columns follow.
        /// </summary>
        public const string DB_FIELD_FRAMEWORK_KEY = "FrameworkKey";
        public const string DB_TABLE_UPDATES = "Updates";
        public const string DB_FIELD_TXNKEY = "TransactionKey";
        public const string DB_FIELD_TXNSTATUS = "TransactionStatus";

        // Framework API DataSet, Tables, Fields
        public const string DB_DATASET_FRAMEWORK_TXNS = "FrameworkTransactions";
        /// <summary>
        /// Same text as DB_TABLE_FRAMEWORK_KEYS above: one names a DataSet, the other a table.
        /// </summary>
        public const string DB_DATASET_FRAMEWORK_KEYS = "FrameworkKeys";
        public const string DB_DATASET_FRAMEWORK_PARTNERS = "FrameworkPartners";

        // Framework API DataSet, Tables, Fields
        public const string DB_DATASET_FRAMEWORK_TXNS_SAVE = "FrameworkTransactionsSave";

        // Framework API Constants
        public const string DB_TABLE_FRAMEWORK_SEARCHES = "Searches";
        public const string DB_FIELD_SEARCH_NAME = "SearchName";
        public const string DB_FIELD_SEARCH_PARAMS = "SearchParameters";

        public const string DB_PARAM_PROFILEID = "@_iCustProfileId";

        public const string DB_PARAM_PURPOSE = "@_iPurpose";
        /// <summary>
        /// Same text as DB_PARAM_PRT_PLUGIN_CONFIG in the export group.
        /// </summary>
        public const string DB_PARAM_PLUGIN_CONFIG_ID = "@_iPlugInConfigID";
        public const string DB_PARAM_ALLTRADINGPARTNERSSELECTED = "@_iAllTradingPartnersSelected";
        public const string DB_PARAM_INTEGRATORINSTANCENAME = "@_iIntegratorInstanceName";

        public const string DB_SPROC_CUST_PROFILE_IS_ACTIVE = "aptc_Cust_Profile_Is_Active";
        public const string DB_PARAM_PROFILE_IS_ACTIVE = "@_oProfileIsActive";

        public const string DB_PARAM_FORMAT_NAME = "@_iFormatName";
        public const string DB_PARAM_BSP_NAME = "@_iBspName";
        public const string DB_PARAM_MAP = "@_oMap";
        public const string DB_SPROC_BSP_GETFORMAT = "aptc_Bsp_GetFormat";

        /// <summary>
        /// A DataTable name, plus a row/column name whose text equals DB_FIELD_PLUGIN_FORM.
        /// </summary>
        public const string DATATABLE_TABLE_NAME_PLUGIN = "PlugIn";
        public const string DATATABLE_ROW_NAME_PLUGINFORM = "PlugInForm";

        // TC UpgradeToolingWeb
        public const string DB_SPROC_TCUPGRADETOOLING_TCERPMAPCREATOR_GETHANDLERDEPENDENCIES = "aptc_UpgradeTooling_TcErpMapCreator_GetHandlerDependencies";
        /// <summary>
        /// The plural form of this text is DB_PARAM_TRADING_PARTNER_PROFILE_IDS near the end.
        /// </summary>
        public const string DB_PARAM_TRADING_PARTNER_PROFILE_ID = "@_iTradingPartnerProfileID";
        /// <summary>
        /// From here to DB_PARAM_CONSOLIDATEONIMPORT, the DB_PARAM_ texts carry no "@" and equal
        /// column texts elsewhere, e.g. "CustEdiId" as in DB_FIELD_TXN_CUST_ID and "PartnerTestID"
        /// as in DB_FIELD_TXN_PARTNER_TEST_EDI_ID.
        /// </summary>
        public const string DB_PARAM_CUSTEDIID = "CustEdiId";
        public const string DB_PARAM_EDIIDQUAL = "EdiIdQual";
        public const string DB_PARAM_PARTNERTESTID = "PartnerTestID";
        public const string DB_PARAM_PARTNERTESTIDQUAL = "PartnerTestIDQual";
        public const string DB_PARAM_PARTNERPRODID = "PartnerProdID";
        public const string DB_PARAM_PARTNERPRODIDQUAL = "PartnerProdIDQual";
        public const string DB_PARAM_PRIMARYITEMID = "PrimaryItemID";
        public const string DB_PARAM_PRIMARYITEMTOKEN = "PrimaryItemToken";
        public const string DB_PARAM_ITEMTRANSLATIONTOKEN = "ItemTranslationToken";
        public const string DB_PARAM_USEAUTODOCNUM = "UseAutoDocNum";
        public const string DB_PARAM_USEAUTODOCDATE = "UseAutoDocDate";
        /// <summary>
        /// "Autocreate" matches DB_FIELD_UCC128_AUTOCREATE, not DB_FIELD_TXN_AUTO_UCC128.
        /// </summary>
        public const string DB_PARAM_AUTOCREATE = "Autocreate";
        public const string DB_PARAM_CONSOLIDATEONIMPORT = "ConsolidateOnImport";

        public const string DB_SPROC_TCUPGRADETOOLING_TCERPMAPCREATOR_GETBSPFORMAT = "aptc_UpgradeTooling_TcErpMapCreator_GetBSPFormat";
        /// <summary>
        /// A DataTable name filed with the BSP format procedure just above.
        /// </summary>
        public const string DATATABLE_INTEGRATOR_BSP_FORMATS = "IntegratorBSPFormats";

        public const string DB_SPROC_TCUPGRADETOOLING_TCERPMAPCREATOR_GENERATEDATA_GET = "aptc_UpgradeTooling_TcErpMapCreator_GenerateData_Get";
        public const string DB_PARAM_TRADING_PARTNER_MAP_NAME = "@_iTradingPartnerMapName";
        /// <summary>
        /// PlugInMap as a DataTable name. DB_FIELD_PLUGIN_MAP holds the same text as a column.
        /// </summary>
        public const string DATATABLE_TABLE_NAME_PLUGINMAP = "PlugInMap";

        /// <summary>
        /// The DataTable names after these mapper procedures are grouped with them. "GlAccounts"
        /// differs in case from DB_TABLE_GLACCOUNTS ("GLAccounts").
        /// </summary>
        public const string DB_SPROC_MAPPERHANDLER_EXPORTFORMATMAPPERREQUESTACCOUNTID = "aptc_Bsp_MapperHandler_ExportFormatMapperRequestAccountID";
        public const string DB_SPROC_MAPPERHANDLER_EXPORTFORMATMAPPERONREQUESTGLACCOUNT = "aptc_Bsp_MapperHandler_ExportFormatMapperOnRequestGlAccount";
        public const string DB_SPROC_MAPPERHANDLER_SEARCH_COMPANY_DEFAULT_BY_NAME = "aptc_Bsp_MapperHandler_Search_Company_Default_By_Name";
        public const string DB_SPROC_MAPPERHANDLER_SEARCH_PARTNER_DEFAULT_BY_NAME = "aptc_Bsp_MapperHandler_Search_Partner_Default_By_Name";
        public const string DATATABLE_GLACCOUNTS = "GlAccounts";
        public const string DATATABLE_CUSTOMER_DEFAULTS = "CustomerDefaults";
        public const string DATATABLE_BSP_COMPANYS = "BspCompanys";
 
        public const string DB_SPROC_MAPPINGHANDLER_GETTRADINGPARTNER = "aptc_Bsp_MapperHandler_GetTradingPartner";
        /// <summary>
        /// The single account id input filed with the trading partner procedure above.
        /// </summary>
        public const string DB_PARAM_ACCOUNTID = "@_iAccountID";
        
        public const string DB_SPROC_MAPPINGHANDLER_FORMATMAPPER_COMPANY_GET = "aptc_Bsp_MapperHandler_FormatMapper_Company_Get";
        public const string DB_PARAM_DEFAULT_NAME = "@_iDefaultName";
        
        public const string DB_BSP_MAPPERHANDLER_GETFIRSTORBLANKTRANSACTION = "aptc_Bsp_MapperHandler_PlugInConfigID_GetFirstOrBlankTxn";
        /// <summary>
        /// DB_FIELD_CUSTOMER_NAME holds the matching column text without the prefix.
        /// </summary>
        public const string DB_PARAM_CUSTOMER_NAME = "@_iCustomerName";

        /// <summary>
        /// Plural of DB_PARAM_PROFILEID, with one added "s".
        /// </summary>
        public const string DB_PARAM_PROFILEIDS = "@_iCustProfileIds";

        // Session Constants
        public const string DB_PARAM_SESSIONID = "@_iSessionId";

        // Request Constants
        public const string DB_PARAM_REQUEST_ID = "@_iRequestId";

        // Users Constants
        public const string DB_PARAM_USERNAME = "@_iUserName";
        public const string DB_PARAM_LANGUAGEID = "@_iLanguageID";
        public const string DB_PARAM_PASSWORD = "@_iPassword";
        public const string DB_PARAM_LASTACCESS = "@_iLastAccess";
        public const string DB_PARAM_ISACTIVE = "@_bIsActive";

        // Communications Constants
        public const string DB_PARAM_TCNET_USERNAME = "@_iTCNetUserName";
        public const string DB_PARAM_TCNET_PASSWORD = "@_iTCNetPassword";

        // Activity Constants
        public const string DB_PARAM_HJSESSION = "@_iHJSession";
        public const string DB_PARAM_ACTIVATEPROFILE = "@_iActivateProfile";

        public const string DB_PARAM_ACTIONTYPE = "@_iActionType";

        public const string DB_SPROC_LOG_INSERT = "aptc_Lg_Log_Insert";
        public const string DB_PARAM_ACTIVITYID = "@_iActivityID";
        public const string DB_PARAM_LOGTYPE = "@_iLogType";
        public const string DB_PARAM_LOGTIME = "@_iLogTime";
        public const string DB_PARAM_DESCRIPTION = "@_iDescription";
        public const string DB_PARAM_PERF_LOG_ID = "@_iPerfLogId";

        // Temp Table support
        public const string DB_SPROC_TEMPDATA_GET = "aptc_Sys_TempData_Get";
        public const string DB_SPROC_TEMPDATA_SET = "aptc_Sys_TempData_Set";
        public const string DB_SPROC_TEMPDATA_DELETE = "aptc_Sys_TempData_Delete";

        public const string DB_PARAM_TEMP_ID = "@_iTempId";
        public const string DB_PARAM_XML_DATA = "@_iXmlData";
        public const string DB_PARAM_TEXT_DATA = "@_iTextData";
        public const string DB_PARAM_BINARY_DATA = "@_iBinaryData";
        public const string DB_PARAM_TEMP_ID_OUT = "@_oTempId";
        /// <summary>
        /// Status equals DB_FIELD_ADDRESS_STATUS, and the TempData DataSet name below equals
        /// DB_TABLE_TEMP_DATA.
        /// </summary>
        public const string DB_FIELD_TEMP_ID = "TempId";
        public const string DB_FIELD_TEMP_NAME = "TempName";
        public const string DB_FIELD_XML_DATA = "XmlData";
        public const string DB_FIELD_TEXT_DATA = "TextData";
        public const string DB_FIELD_BINARY_DATA = "BinaryData";
        public const string DB_FIELD_STATUS = "Status";
        public const string DB_DATASET_TEMPDATA = "TempData";

        // Login Constants
        public const string DB_SPROC_LOG_EXISTS = "aptc_Usr_Login_Exists";
        public const string DB_SPROC_LOG_REFRESH = "aptc_Usr_Login_Refresh";

        // User Management Constants
        public const string DB_SPROC_USER_LIST = "aptc_Usr_Management_List";
        /// <summary>
        /// User management insert, update and delete, plus a list and two reads. DB_PARAM_ROLEID is
        /// the one parameter filed with them.
        /// </summary>
        public const string DB_SPROC_USER_INSERT = "aptc_Usr_User_Insert";
        public const string DB_SPROC_USER_UPDATE = "aptc_Usr_User_Update";
        public const string DB_SPROC_USER_DELETE = "aptc_Usr_User_Delete";
        public const string DB_SPROC_USER_GET_PERMISSIONS_LIST = "aptc_Usr_Get_Permissions_List";
        public const string DB_SPROC_USER_GET_PASSWORD = "aptc_Usr_Get_Password";
        public const string DB_PARAM_ROLEID = "@_iRoleId";

        // Txn DataSet & Tables
        // SPROC_TXN_COMPANYLOOKUPSBYCUSTPROFILEID_GET constants
        public const string DB_SPROC_TXN_GETCOMPANYLOOKUPSBYCUSTPROFILEID = "aptc_Txn_CompanyLookupsForEDIPartnerByCustProfileID_Get";
        /// <summary>
        /// Takes its value from DB_TABLE_BSP_COMPANY_ACCOUNTS, so it reads "CompanysIDs". The
        /// compiler resolves the reference, so editing that constant changes this one on the next
        /// build.
        /// </summary>
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS = DB_TABLE_BSP_COMPANY_ACCOUNTS;
        /// <summary>
        /// Most column constants in this group repeat texts defined elsewhere, such as "Field1",
        /// "PartnerConfigID" and "IsHidden". They are separate symbols tied to this procedure's
        /// result table.
        /// </summary>
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_FIELD1 = "Field1";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_VALUE1 = "Value1";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_FIELD2 = "Field2";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_VALUE2 = "Value2";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_FIELD3 = "Field3";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_VALUE3 = "Value3";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_PARTNERNAME = "PartnerName";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_PARTNERCONFIGID = "PartnerConfigID";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_EDIPARTNERNAME = "EDIPartnerName";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_TRANSLATIONVALUE = "TranslationValue";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_DEFAULTEDIPARTNER = "DefaultEdiPartner";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_BSPCOMPANYID = "BspCompanyID";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_BSPCOMPANYEDIPARTNERSID = "BspCompanyEdiPartnersID";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_CONFIGTRANSVALUESID = "ConfigTransValuesID";
        public const string DB_DATASET_SPROC_GETCOMPANYLOOKUPSBYCUSTPROFILEID_TABLE_COMPANYSIDS_COLUMN_ISHIDDEN = "IsHidden";

        // SPROC_TXN_UPDATE constants
        public const string DB_SPROC_TXN_UPDATE = "aptc_Txn_Transaction_Update";

        /// <summary>
        /// Takes its value from DB_TABLE_TXN_DATA, so it reads "Transactions" and follows that
        /// constant on rebuild.
        /// </summary>
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS = DB_TABLE_TXN_DATA;
        /// <summary>
        /// The columns below list this result table in one place. Most repeat texts found in the
        /// transaction field group, while DateDeleted and StatExportFailure appear nowhere else in
        /// the class.
        /// </summary>
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_TXNID = "TxnID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_ACKID = "AckID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_PARTNERID = "PartnerID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_PARTNEREDIID = "PartnerEdiID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_PARTNEREDIIDQUAL = "PartnerEdiIDQual";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_CUSTEDIID = "CustEdiId";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_PARTNERCONFIGID = "PartnerConfigID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_PLUGINCONFIGID = "PlugInConfigID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_FOLDERID = "FolderID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_OLDFOLDERID = "OldFolderID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_ROOTFOLDERID = "RootFolderID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_DATECHANGED = "DateChanged";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_DATEPROCESSED = "DateProcessed";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_DATEACKNOWLEDGED = "DateAcknowledged";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_DATEDELETED = "DateDeleted";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_FILECTRLNUM = "FileCtrlNum";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_FUNCCTRLNUM = "FuncCtrlNum";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_TXNCTRLNUM = "TxnCtrlNum";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_TXNAMOUNT = "TxnAmount";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_ACCOUNTID = "AccountID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STORENUM = "StoreNum";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_ALTDOCID = "AltDocID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_PLUGINID = "PlugInID";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_TXNTYPE = "TxnType";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATINCOMPLETE = "StatIncomplete";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATTESTDATA = "StatTestData";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATREAD = "StatRead";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATOUTDATED = "StatOutdated";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATSEND = "StatSend";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATREJECTED = "StatRejected";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATNEWITEM = "StatNewItem";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATNEWSTORE = "StatNewStore";
        /// <summary>
        /// The only Stat column in this list with no equal-text constant in the transaction field
        /// group above.
        /// </summary>
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATEXPORTFAILURE = "StatExportFailure";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATUSERCREATED = "StatUserCreated";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_STATFULFILLMENT = "StatFulfillment";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_PARTNERNAME = "PartnerName";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_TXNNAME = "TxnName";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_TXNGROUP = "TxnGroup";
        /// <summary>
        /// Equals DB_DATATABLE_COLUMN_EDIALIAS in the token information group.
        /// </summary>
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_EDIALIAS = "EdiAlias";
        public const string DB_DATASET_SPROC_TXN_UPDATE_TABLE_TRANSACTIONS_COLUMN_COMPANYNAME = "CompanyName";

        // SPROC_TXN_UPDATE_EDIPARTNER constants
        public const string DB_SPROC_TXN_UPDATE_EDIPARTNER = "aptc_Txn_Transaction_Update_EDIPartner";

        /// <summary>
        /// The load procedures come in four separate names: single, Multiple, TxnData-only and
        /// LinkBack.
        /// </summary>
        public const string DB_SPROC_TXN_LIST = "aptc_Txn_Transaction_List";
        public const string DB_SPROC_TXN_LOAD = "aptc_Txn_Transaction_Get";
        public const string DB_SPROC_TXN_LOAD_MULTIPLE = "aptc_Txn_Transaction_Get_Multiple";
        public const string DB_SPROC_TXN_LOAD_DATA = "aptc_Txn_Transaction_Get_TxnData";
        public const string DB_SPROC_RPT_LOAD_DATA = "aptc_Rpt_Transaction_Get_TxnData";
        public const string DB_SPROC_TXN_LOAD_LINKBACK = "aptc_Txn_Transaction_Get_LinkBack";
        public const string DB_SPROC_TXN_MOVE = "aptc_Txn_Transaction_Move";
        public const string DB_SPROC_TXN_COPY = "aptc_Txn_Transaction_Copy";
        public const string DB_SPROC_TXN_DELETE = "aptc_Txn_Transaction_Delete";
        public const string DB_SPROC_TXN_RESTORE = "aptc_Txn_Transaction_Restore";
        public const string DB_SPROC_TXN_FOLDERS_LIST = "aptc_Txn_Folders_List";
        /// <summary>
        /// Filed with the transaction procedures, though its text carries the Bsp prefix.
        /// </summary>
        public const string DB_SPROC_GRID_DATA_LIST = "aptc_Bsp_GridData_List";
        public const string DB_SPROC_RPT_FOLDERS_LIST = "aptc_Rpt_Folders_List";
        public const string DB_SPROC_TXN_NEW = "aptc_Txn_Transaction_Get_Blank";
        public const string DB_SPROC_TXN_NEW_BY_EDIID = "aptc_Txn_Transaction_Get_Blank_By_EdiId";
        public const string DB_SPROC_TXN_PLUGIN_GET = "aptc_Txn_PlugIn_Get";
        public const string DB_SPROC_TXN_PLUGIN_FOR_EXAMPLE_GET = "aptc_Txn_PlugIn_For_Example_Get";
        /// <summary>
        /// Nine grouped-for procedures: send, acknowledgment, export, fulfillment export, label
        /// export, shipping export, packing list export, label printing and turnaround.
        /// </summary>
        public const string DB_SPROC_TXN_GROUPED_FOR_SEND = "aptc_Txn_Transaction_Get_Grouped_For_Send";
        public const string DB_SPROC_TXN_GROUPED_FOR_ACK = "aptc_Txn_Transaction_Get_Grouped_For_Acknowledgment";
        public const string DB_SPROC_TXN_GROUPED_FOR_EXPORT = "aptc_Txn_Transaction_Get_Grouped_For_Export";
        public const string DB_SPROC_TXN_GROUPED_FOR_FULFILLMENT_EXPORT = "aptc_Txn_Transaction_Get_Grouped_For_FulfillmentExport";
        public const string DB_SPROC_TXN_GROUPED_FOR_LABEL_EXPORT = "aptc_Txn_Transaction_Get_Grouped_For_LabelExport";
        public const string DB_SPROC_TXN_GROUPED_FOR_SHIPPING_EXPORT = "aptc_Txn_Transaction_Get_Grouped_For_ShippingExport";        
        public const string DB_SPROC_TXN_GROUPED_FOR_PACKINGLIST_EXPORT = "aptc_Txn_Transaction_Get_Grouped_For_PackingListExport";                
        public const string DB_SPROC_TXN_GROUPED_FOR_LABEL_PRINT = "aptc_Txn_Transaction_Get_Grouped_For_LabelPrinting";
        public const string DB_SPROC_TXN_GROUPED_FOR_TURNAROUND = "aptc_Txn_Transaction_Get_Grouped_For_Turnaround";
        /// <summary>
        /// Acknowledgment procedures: inbound, outbound, a general set and a reject.
        /// </summary>
        public const string DB_SPROC_TXN_SET_ACK_INBOUND = "aptc_Txn_Acknowledgment_Set_Inbound";
        public const string DB_SPROC_TXN_SET_ACK_OUTBOUND = "aptc_Txn_Acknowledgment_Set_Outbound";
        public const string DB_SPROC_TXN_SET_ACK = "aptc_Txn_Acknowledgment_Set";
        public const string DB_SPROC_TXN_REJECT_ACK = "aptc_Txn_Acknowledgment_Reject";
        /// <summary>
        /// Read marking comes in single and Multi forms for both read and unread, plus a StatRead
        /// procedure. The SQLCLR group near the end lists aptc_Txn_MarkStatRead, which is a
        /// different name.
        /// </summary>
        public const string DB_SPROC_TXN_MARK_READ = "aptc_Txn_Mark_As_Read";
        public const string DB_SPROC_TXN_MARK_READ_MULTI = "aptc_Txn_Mark_As_Read_Multi";
        public const string DB_SPROC_TXN_MARK_UNREAD = "aptc_Txn_Mark_As_Unread";
        public const string DB_SPROC_TXN_MARK_UNREAD_MULTI = "aptc_Txn_Mark_As_Unread_Multi";
        public const string DB_SPROC_TXN_MARK_STATREAD = "aptc_Txn_Mark_StatRead";
        public const string DB_SPROC_TXN_SEARCH_LIST = "aptc_Txn_Search_List";
        public const string DB_SPROC_TXN_SEARCH_SAVE = "aptc_Txn_Search_Save";
        public const string DB_SPROC_TXN_SEARCH_DELETE = "aptc_Txn_Search_Delete";
        public const string DB_SPROC_TXN_SEARCH_CREATE = "aptc_Txn_Search_Create";
        /// <summary>
        /// Five import plugin lists, one each for general, ship, framework, pack-and-ship and
        /// inventory.
        /// </summary>
        public const string DB_SPROC_TXN_GET_IMPORT_PLUGINS = "aptc_Txn_ImportPlugIns_Get";
        public const string DB_SPROC_TXN_GET_SHIP_IMPORT_PLUGINS = "aptc_Txn_ShipImportPlugIns_Get";
        public const string DB_SPROC_TXN_GET_FRAMEWORK_IMPORT_PLUGINS = "aptc_Txn_Framework_ImportPlugIns_Get";
        public const string DB_SPROC_TXN_GET_PACKANDSHIP_IMPORT_PLUGINS = "aptc_Txn_PackAndShip_ImportPlugIns_Get";
        public const string DB_SPROC_TXN_GET_INVENTORY_IMPORT_PLUGINS = "aptc_Txn_Inventory_ImportPlugIns_Get";
        /// <summary>
        /// Restore from archive is a different procedure from DB_SPROC_TXN_RESTORE, which has no
        /// Archive suffix.
        /// </summary>
        public const string DB_SPROC_TXN_ARCHIVE = "aptc_Txn_Transaction_Archive";
        public const string DB_SPROC_TXN_RESTORE_ARCHIVE = "aptc_Txn_Transaction_Restore_Archive";
        public const string DB_SPROC_TXN_SEARCH_ARCHIVE_LIST = "aptc_Txn_Search_Archive_List";
        public const string DB_SPROC_TXN_ARCHIVE_DELETE = "aptc_Txn_Transaction_Delete_Archives";
        /// <summary>
        /// Framework search load, update and save, then key list, get and mark. Marking has both
        /// Processed and Unprocessed forms.
        /// </summary>
        public const string DB_SPROC_TXN_FRAMEWORK_SEARCH_LOAD = "aptc_Txn_Framework_Search_Load";
        public const string DB_SPROC_TXN_FRAMEWORK_SEARCH_UPDATE = "aptc_Txn_Framework_Search_Update";
        public const string DB_SPROC_TXN_FRAMEWORK_SEARCH_SAVE = "aptc_Txn_Framework_Search_Save";
        public const string DB_SPROC_TXN_FRAMEWORK_KEY_LIST = "aptc_Txn_Framework_Key_List";
        public const string DB_SPROC_TXN_FRAMEWORK_KEY_GET = "aptc_Txn_Framework_Key_Get";
        public const string DB_SPROC_TXN_FRAMEWORK_KEY_MARK_PROCESSED = "aptc_Txn_Framework_Key_Mark_Processed";
        public const string DB_SPROC_TXN_FRAMEWORK_KEY_MARK_UNPROCESSED = "aptc_Txn_Framework_Key_Mark_Unprocessed";
        public const string DB_SPROC_TXN_FRAMEWORK_SEARCH_GET_SCHEDULER_IMPORT_DATA = "aptc_Txn_Framework_Search_Get_Scheduler_Import_Data";
        public const string DB_SPROC_TXN_FLAG_FULFILLMENT_EXPORT_STATUS = "aptc_Txn_Flag_FullfillmentExportStatus";

        // Session Management
        public const string DB_SPROC_SESS_EXPIREDALL = "aptc_Ssn_Session_ExpireAll";
        /// <summary>
        /// ExpireAll, KillAll and KillAll_Except_User carry plural wording in their texts, beside
        /// the single-session Expire, Insert, Update, Delete and List.
        /// </summary>
        public const string DB_SPROC_SESS_EXPIRED = "aptc_Ssn_Session_Expire";
        public const string DB_SPROC_SESS_INSERT = "aptc_Ssn_Session_Insert";
        public const string DB_SPROC_SESS_UPDATE = "aptc_Ssn_Session_Update";
        public const string DB_SPROC_SESS_GETACTIVECOUNT = "aptc_Ssn_Session_GetActiveCount";
        public const string DB_SPROC_SESS_KILLALL = "aptc_Ssn_Session_KillAll";
        public const string DB_SPROC_SESS_KILLALL_EXCEPT_USER = "aptc_Ssn_Session_KillAll_Except_User";
        public const string DB_SPROC_SESS_SHUTDOWN_FOR_RESTORE = "aptc_Ssn_Session_ShutdownForRestore";        
        public const string DB_SPROC_SESS_DELETE = "aptc_Ssn_Session_Delete";
        public const string DB_SPROC_SESS_LIST = "aptc_Ssn_Session_List";        

        // Integrator Configuration Constants
        public const string DB_SPROC_SYSCONFIG_GET = "aptc_Sys_Config_Get";
        /// <summary>
        /// The cloud scheduler table and its two columns at the end of this group are filed with
        /// the configuration procedures.
        /// </summary>
        public const string DB_SPROC_SYSCONFIG_UPDATE = "aptc_Sys_Config_Update";
        public const string DB_SPROC_SYSCONFIG_GETCOMMHTTP = "aptc_Sys_Config_GetCommHTTP";
        public const string DB_SPROC_SYSCONFIG_TMOAUDITINGENABLED = "aptc_Sys_Config_DRANONOAuditingEnabled";
        public const string DB_SPROC_SYSCONFIG_TCNETUSEREXISTS = "aptc_Sys_Config_TcNetUserExists";
        public const string DB_SPROC_SYSCONFIG_GETCLOUDSCHEDULERCONFIG = "aptc_Sys_Config_GetCloudSchedulerConfig";
        public const string DB_SPROC_SYSCONFIG_GETDEFAULTLOCALIZATIONSETTINGS = "aptc_Sys_Config_GetDefaultLocalizationSettings";
        public const string DB_TABLE_SCH_TMOSCHEDULER_CLOUDCUSTPROFILEID = "CloudCustProfileIds";
        public const string DB_FIELD_CLOUD_CUSTPROFILE = "CloudCustProfile";
        public const string DB_FIELD_CLOUD_CUSTPROFILE_LOGGING = "LoggingEnabled";

        // Scheduler Constants
        public const string DB_SPROC_SCH_SCHEDULER_LIST = "aptc_Sch_Scheduler_List";
        /// <summary>
        /// The schedule detail procedures that follow come as matched Update and Insert sets.
        /// </summary>
        public const string DB_SPROC_SCH_GET_FRAMEWORKSETTINGS = "aptc_Sch_Scheduler_Get_Framework_Settings";
        public const string DB_SPROC_SCH_SCHEDULER_UPDATE = "aptc_Sch_Scheduler_Update";
        public const string DB_SPROC_SCH_SCHEDULER_DELETE = "aptc_Sch_Scheduler_Delete";
        public const string DB_SPROC_SCH_SCHEDULER_INSERT = "aptc_Sch_Scheduler_Insert";

        public const string DB_SPROC_SCH_SCHEDULER_DELETE_SCHEDULE_DATA = "aptc_Sch_Scheduler_Delete_Schedule_Data";
        /// <summary>
        /// Update and Insert each cover events plus daily, weekly and monthly schedules, four
        /// procedures per verb in the same order. Keep the two lists parallel when editing.
        /// </summary>
        public const string DB_SPROC_SCH_SCHEDULEDEVENTS_UPDATE = "aptc_Sch_ScheduledEvents_Update";
        public const string DB_SPROC_SCH_SCHEDULEDAILY_UPDATE = "aptc_Sch_ScheduleDaily_Update";
        public const string DB_SPROC_SCH_SCHEDULEWEEKLY_UPDATE = "aptc_Sch_ScheduleWeekly_Update";
        public const string DB_SPROC_SCH_SCHEDULEMONTHLY_UPDATE = "aptc_Sch_ScheduleMonthly_Update";

        public const string DB_SPROC_SCH_SCHEDULEDEVENTS_INSERT = "aptc_Sch_ScheduledEvents_Insert";
        public const string DB_SPROC_SCH_SCHEDULEDAILY_INSERT = "aptc_Sch_ScheduleDaily_Insert";
        public const string DB_SPROC_SCH_SCHEDULEWEEKLY_INSERT = "aptc_Sch_ScheduleWeekly_Insert";
        public const string DB_SPROC_SCH_SCHEDULEMONTHLY_INSERT = "aptc_Sch_ScheduleMonthly_Insert";

        /// <summary>
        /// Push, get next and error handling each also come in a DRANONO form placed beside the
        /// plain one. Finalize, reset and count have only the plain form.
        /// </summary>
        public const string DB_SPROC_SCH_SCHEDULER_PUSH_EVENTS = "aptc_Sch_Scheduler_Push_Events";
        public const string DB_SPROC_SCH_TMOSCHEDULER_PUSH_EVENTS = "aptc_Sch_DRANONOScheduler_Push_Events";
        public const string DB_SPROC_SCH_SCHEDULER_GETNEXT_QUEUED_EVENT = "aptc_Sch_Scheduler_GetNext_Queued_Event";
        public const string DB_SPROC_SCH_TMOSCHEDULER_GETNEXT_QUEUED_EVENT = "aptc_Sch_DRANONOScheduler_GetNext_Queued_Event";
        public const string DB_SPROC_SCH_SCHEDULER_FINALIZE_QUEUED_EVENT = "aptc_Sch_Scheduler_Finalize_Queued_Event";
        public const string DB_SPROC_SCH_SCHEDULER_RESET_QUEUED_EVENT = "aptc_Sch_Scheduler_Reset_Queued_Event";
        public const string DB_SPROC_SCH_SCHEDULER_GET_EVENTQUEUE_COUNT = "aptc_Sch_Scheduler_Get_EventQueue_Count";
        public const string DB_SPROC_SCH_SCHEDULER_HANDLE_QUEUED_EVENT_ERROR = "aptc_Sch_Scheduler_Handle_Queued_Event_Error";
        public const string DB_SPROC_SCH_TMOSCHEDULER_HANDLE_QUEUED_EVENT_ERROR = "aptc_Sch_DRANONOScheduler_Handle_Queued_Event_Error";

        /// <summary>
        /// SP_OUTPUT_PARAM_SCHEDULERCOMPUTER below is the output name grouped with these two.
        /// </summary>
        public const string DB_SPROC_SCH_SCHEDULER_ACTIVECOMPUTER_GET = "aptc_Sch_Scheduler_ActiveComputer_Get";
        public const string DB_SPROC_SCH_SCHEDULER_ACTIVECOMPUTER_SET = "aptc_Sch_Scheduler_ActiveComputer_Set";

        public const string DB_SPROC_SCH_SCHEDULER_FINALIZE_EVENT = "aptc_Sch_Scheduler_Finalize_Event";

        public const string DB_SPROC_SCH_SCHEDULER_GETALLCLOUDCUSTPROFILEID = "aptc_Sch_GetAllCloudCustProfileId ";
        public const string DB_SPROC_SCH_SCHEDULER_GETALLACTIVECONFIGUREDEVENTSFORCUSTPROFILE = "aptc_Sch_Scheduler_GetAllActiveConfiguredEventsForCustProfile";

        public const string SP_PARAM_CLOUDSCHEDULER = "@_iCloudScheduler";

        public const string SP_OUTPUT_PARAM_SCHEDULERCOMPUTER = "@_oSchedulerComputer";

        // Scheduler Search and Folder Insert SP Output Params
        public const string SP_PARAM_OUTPUT_SEARCHID = "@_oSearchId";
        public const string SP_PARAM_OUTPUT_FOLDERID = "@_oFolderId";

        // Setup Transaction constants
        public const string DB_SPROC_SETUPTXN_GET = "aptc_Prt_Transaction_Get";
        /// <summary>
        /// Partner setup procedures: get, update, custom export name rows save, an audit insert and
        /// two AS2 folder saves.
        /// </summary>
        public const string DB_SPROC_SETUPTXN_UPDATE = "aptc_Prt_Transaction_Update";
        public const string DB_SPROC_SETUPTXN_CUSTOMEXPORTFILENAMES_SAVE = "aptc_Prt_CustomExportNameRows_Save";
        public const string DB_SPROC_SETUPTXN_UPDATE_AUDIT = "aptc_Prt_Auditing_Insert_ttcPrtPluginConfig_Audit";        
        public const string DB_SPROC_SETUPTXN_AS2TPFOLDER_SAVE = "aptc_Prt_PartnerConfig_AS2TPFolder_Save";        
        public const string DB_SPROC_SETUPTXN_AS2DOCTYPEFOLDERSETTINGS_SAVE = "aptc_Prt_AS2DocTypeFolderSettingsRows_Save";   

        // Setup Item Catalog constants
        public const string DB_SPROC_SETUPITMCAT_LIST = "aptc_Prt_ItemCatalog_List";
        /// <summary>
        /// The single-row procedures below drop the "s" from Rows, so DB_SPROC_SETUPITEMCATROWS_ADD
        /// and DB_SPROC_ITEM_CAT_ADD name different procedures.
        /// </summary>
        public const string DB_SPROC_SETUPITMCAT_UPDATE = "aptc_Prt_ItemCatalog_Update";
        public const string DB_SPROC_SETUPITMCAT_CLEAR = "aptc_Prt_ItemCatalog_Clear";
        public const string DB_SPROC_SETUPITEMCATROWS_ADD = "aptc_Prt_ItemCatalogRows_Add";
        public const string DB_SPROC_SETUPITEMCATROWS_DELETE = "aptc_Prt_ItemCatalogRows_Delete";
        public const string DB_SPROC_SETUPITEMCATROWS_UPDATE = "aptc_Prt_ItemCatalogRows_Update";

        public const string DB_SPROC_ITEM_CAT_ADD = "aptc_Prt_ItemCatalogRow_Add";
        public const string DB_SPROC_ITEM_CAT_UPDATE = "aptc_Prt_ItemCatalogRow_Update";
        public const string DB_SPROC_ITEM_CAT_DELETE = "aptc_Prt_ItemCatalogRow_Delete";

        public const string DB_SPROC_ITEMCAT_SDK_GET = "aptc_Prt_ItemCat_Sdk_Get";

        // Setup Item Catalog SP Input Params
        public const string SP_INPUT_PARAM_PARTNERCONFIGID = "@_iPartnerConfigID";

        public const string SP_INPUT_PARAM_ITEMOVERRIDE = "@_bItemOverride";
        public const string SP_INPUT_PARAM_OVERRIDEFIELDID = "@_iItemOverrideFieldID";
        public const string SP_INPUT_PARAM_PRIMARYITEMID = "@_iPrimaryItemID";
        public const string SP_INPUT_PARAM_ITEMCATID = "@_iItemCatalogID";
        public const string SP_INPUT_PARAM_INPUTXML = "@_iInputXml";
        public const string SP_INPUT_PARAM_DELETE_ROWS = "@_iDeletedXml";
        public const string SP_INPUT_PARAM_MODIFIED_ROWS = "@_iModifiedXml";
        public const string SP_INPUT_PARAM_ADDED_ROWS = "@_iAddedXml";
        public const string SP_INPUT_PARAM_DATA_DELETE_ROWS = "@_iDataDeletedXml";
        public const string SP_INPUT_PARAM_DATA_MODIFIED_ROWS = "@_iDataModifiedXml";
        public const string SP_INPUT_PARAM_DATA_ADDED_ROWS = "@_iDataAddedXml";

        public const string SP_INPUT_PARAM_PRTNR_DELETE_ROWS = "@_iPartnerDeletedXml";
        public const string SP_INPUT_PARAM_PRTNR_MODIFIED_ROWS = "@_iPartnerModifiedXml";
        public const string SP_INPUT_PARAM_PRTNR_ADDED_ROWS = "@_iPartnerAddedXml";

        public const string SP_INPUT_PARAM_PRIMARY_ITEM = "@_iPrimaryItemValue";
        public const string SP_INPUT_PARAM_ITEM_TRANSLATION = "@_iItemTranslationValue";
        public const string SP_INPUT_PARAM_ITEM_CAT_XML = "@_iItemCatXML";
        public const string SP_INPUT_PARAM_ITEM_CAT_DATA_ID = "@_iItemCatDataID";
        public const string SP_INPUT_PARAM_ITEM_CAT_IS_SAVE_EVENT = "@_iIsSaveEvent";

        public const string SP_INPUT_PARAM_GET_SPECIAL_TOKENS = "@_iGetSpecialTokens";

        public const string SP_INPUT_PARAM_SEARCH_PARAMETER_XML = "@_iSearchParameterXml";

        public const string SP_INPUT_PARAM_PACK_AND_SHIP_PROFILE_ID = "@_iPackAndShipProfileId";
        public const string SP_INPUT_PARAM_AS2TPFOLDER = "@_iAS2TPFolder";

        // Setup Item Catalog SP Output Params
        public const string SP_OUTPUT_PARAM_ITEMCATDATAID = "@_oItemCatDataID";
        /// <summary>
        /// The plural output adds an "s" to the singular. The same singular/plural pairing recurs
        /// in the output checks group.
        /// </summary>
        public const string SP_OUTPUT_PARAM_ITEMCATDATAIDS = "@_oItemCatDataIDs";

        public const string SP_OUTPUT_PARAM_BSPCOMPANYLOOKUPDATAID = "@_oBspCompanyLookupDataID";

        public const string SP_OUTPUT_PARAM_OUTPUTXML = "@_oOutputXml";

        public const string SP_OUTPUT_PARAM_LOGID = "@_oLogId";
        public const string DB_SPROC_SYS_INT_ACT_LOG_LOGID = "aptc_Sys_Act_Int_Act_Log_LogId";

        // Setup Business System constants
        public const string DB_SPROC_SETUPBSP_GET = "aptc_Bsp_BusinessSystemSetup_Get";
        /// <summary>
        /// Company rows use Update, Insert, Delete and Save as separate procedure names, with a
        /// Before_Insert_Get procedure among them.
        /// </summary>
        public const string DB_SPROC_SETUPBSP_UPDATE = "aptc_Bsp_BusinessSystemSetup_Update";
        public const string DB_SPROC_BSP_COMPANY_UPDATE = "aptc_Bsp_CompanyRows_Update";
        public const string DB_SPROC_BSP_COMPANY_INSERT = "aptc_Bsp_CompanyRows_Insert";
        public const string DB_SPROC_BSP_COMPANY_BEFORE_INSERT_GET = "aptc_Bsp_BusinessSystemSetup_Company_Before_Insert_Get";
        public const string DB_SPROC_BSP_COMPANY_DELETE = "aptc_Bsp_CompanyRows_Delete";
        public const string DB_SPROC_BSP_COMPANY_LIST = "aptc_Bsp_SetupCompany_List";
        public const string DB_SPROC_BSP_COMPANY_MOVE = "aptc_Bsp_SetupCompany_Move";
        public const string DB_SPROC_BSP_COMPANYINTEGRATION_LIST = "aptc_Bsp_CompanyIntegration_List";
        public const string DB_SPROC_BSP_COMPANY_SAVE = "aptc_Bsp_CompanyRows_Save";
        public const string DB_SPROC_BSP_COMPANYEXPORTFILENAME_SAVE = "aptc_Bsp_CompanyExportFileNamesRows_Save";
        public const string DB_SPROC_BSP_COMPANYGRIDSETTINGS_SAVE = "aptc_Bsp_CompanyGridSettingsRows_Save";        
        /// <summary>
        /// The procedure text ends in UpdateAll, though the constant says SAVE, so trace it by the
        /// text.
        /// </summary>
        public const string DB_SPROC_BSP_COMPANYGLACCOUNTS_SAVE = "aptc_Bsp_CompanyGLAccounts_UpdateAll";

        // Setup Business System Item GL constants
        public const string DB_SPROC_BSP_COMPANYITEMGLACCOUNTS_SAVE = "aptc_Bsp_CompanyItemGLAccountsRows_Save";
        /// <summary>
        /// The single-row item GL procedures are filed later, in the company item GL group.
        /// </summary>
        public const string DB_SPROC_BSP_COMPANYITEMGLACCOUNTS_CLEAR = "aptc_Bsp_CompanyItemGLAccounts_Clear";
        public const string DB_SPROC_BSP_COMPANYITEMGLACCOUNTS_LIST = "aptc_Bsp_CompanyItemGLAccounts_List";

        // Setup Business System EDI Ids constants
        public const string DB_SPROC_BSP_COMPANYEDIIDS_UPDATE = "aptc_Bsp_CompanyEdiIdRows_Update";

        // Setup Business System Company Lookups constants
        public const string DB_SPROC_BSP_COMPANYDEFAULTLOOKUP_SAVE = "aptc_Bsp_CompanyDefaultLookupRows_Save";
        /// <summary>
        /// DB_SPROC_BSP_COMPANYDEFAULTLOOKUP_SAVE just above is a separate defaults procedure from
        /// these lookup ones.
        /// </summary>
        public const string DB_SPROC_BSP_COMPANYLOOKUP_LIST = "aptc_Bsp_CompanyLookups_List";
        public const string DB_SPROC_BSP_COMPANYLOOKUP_SAVE = "aptc_Bsp_CompanyLookupRows_Save";
        public const string DB_SPROC_BSP_COMPANYLOOKUP_CLEAR = "aptc_Bsp_CompanyLookups_Clear";
        public const string DB_SPROC_BSP_COMPANYLOOKUPROW_INSERT = "aptc_Bsp_CompanyLookupRow_Insert";
        public const string DB_SPROC_BSP_COMPANYLOOKUPROW_UPDATE = "aptc_Bsp_CompanyLookupRow_Update";
        public const string DB_SPROC_BSP_COMPANYLOOKUPROW_DELETE = "aptc_Bsp_CompanyLookupRow_Delete";

        // Setup Business System Shipping constants
        public const string DB_SPROC_BSP_SHIPPINGEXPORTFILENAME_SAVE = "aptc_Bsp_ShippingExportFileNamesRows_Save";

        // Setup Business System EDI Partners constants
        public const string DB_SPROC_BSP_EDIPARTNERS_UPDATE = "aptc_Bsp_Edi_Partners_Update";
        /// <summary>
        /// The plural EDI partners update and this singular update are different procedure names.
        /// </summary>
        public const string DB_SPROC_BSP_EDIPARTNER_UPDATE = "aptc_Bsp_Edi_Partner_Update";
        public const string DB_SPROC_BSP_EDIPARTNERS_LIST = "aptc_Bsp_EDIPartners_List";

        // Report packinglist Containers
        public const string DB_SPROC_RPT_CONTAINERS_INSERT = "aptc_Rpt_Containers_Insert";
        /// <summary>
        /// Container procedures for the packing list report: insert, then delete and update.
        /// </summary>
        public const string DB_SPROC_RPT_CONTAINERS_DELETE = "aptc_Rpt_Containers_Delete";
        public const string DB_SPROC_RPT_CONTAINERS_UPDATE = "aptc_Rpt_Containers_Update";


        // Setup Trading Partner constants
        public const string DB_SPROC_SETUPBSP_CUSTEDI_GET = "aptc_Prt_Customer_Edi_Get";
        /// <summary>
        /// The procedure text ends in _Update, though the constant says SAVE.
        /// </summary>
        public const string DB_SPROC_SETUPBSP_CUSTEDI_SAVE = "aptc_Prt_Customer_Edi_Update";
        public const string SP_INPUT_PARAM_CUSTEDIID = "@_iCustEdiId";
        public const string SP_INPUT_PARAM_COUNT = "@_iCount";

        // Setup Partner constants
        public const string DB_SPROC_SETUP_PARTNER_GET = "aptc_Prt_Partner_Config_Get";
        public const string DB_SPROC_SETUP_PARTNER_SAVE = "aptc_Prt_Partner_Config_Update";

        // Setup Partner Ucc constants
        public const string DB_SPROC_PRT_UCC128_GET = "aptc_Prt_Ucc128_Get";
        public const string DB_SPROC_PRT_UCC128_GET_BLOCK = "aptc_Prt_Ucc128_Get_Block";
        public const string DB_SPROC_PRT_UCC128_UPDATE = "aptc_Prt_Ucc128_Update";
        public const string DB_SPROC_PRT_UCC128_INSERT = "aptc_Prt_Ucc128_Insert";
        public const string DB_SPROC_PRT_UCC128_DELETE = "aptc_Prt_Ucc128_Delete";
        public const string DB_INPUT_PARAM_UCC128_XML = "@_iUcc128Xml";
        public const string DB_INPUT_PARAM_UCC128_PARTNER_CONFIG_ID = "@_iPartnerConfigId";
        /// <summary>
        /// Among the columns that follow, ConsolidateASN and Autocreate share their text with
        /// transaction and upgrade tooling constants.
        /// </summary>
        public const string DB_DATASET_UCC128 = "Ucc128Data";
        public const string DB_TABLE_UCC128 = "Ucc128";
        public const string DB_FIELD_UCC128_EXTENSION = "Extension";
        public const string DB_FIELD_UCC128_COMPANY = "CompanyNumber";
        public const string DB_FIELD_UCC128_SERIALNUM = "SerialNumber";
        public const string DB_FIELD_UCC128_AUTOCREATE = "Autocreate";
        public const string DB_FIELD_UCC128_CONSOLIDATE = "ConsolidateASN";
        /// <summary>
        /// Ends in lower-case "d", so it differs from DB_FIELD_TXN_PARTNER_CONFIG_ID
        /// ("PartnerConfigID").
        /// </summary>
        public const string DB_FIELD_UCC128_PARTNER_CONFIG_ID = "PartnerConfigId";
        /// <summary>
        /// Also held by DB_FIELD_LBL_CONTAINER_CODE in the data loader group.
        /// </summary>
        public const string DB_FIELD_UCC128_CONTAINER_CODE = "ContainerCode";

        // Setup Labels constants
        public const string DB_SPROC_PRT_LABELS_GET = "aptc_Prt_SetupLabels_Get";

        // Setup Addresses constants       
        public const string DB_SPROC_PRT_ADDRESSES_LIST = "aptc_Prt_Addresses_List";
        /// <summary>
        /// Rows and single forms of update, insert and delete are separate procedure names here, as
        /// in the item catalog group.
        /// </summary>
        public const string DB_SPROC_PRT_ADDRESSES_CLEAR = "aptc_Prt_Addresses_Clear";
        public const string DB_SPROC_PRT_ADDRESSES_DEFAULT = "aptc_Prt_Addresses_Default";
        public const string DB_SPROC_PRT_ADDRESSESROWS_UPDATE = "aptc_Prt_AddressesRows_Update";
        public const string DB_SPROC_PRT_ADDRESSESROWS_INSERT = "aptc_Prt_AddressesRows_Insert";
        public const string DB_SPROC_PRT_ADDRESSESROWS_DELETE = "aptc_Prt_AddressesRows_Delete";
        public const string DB_SPROC_PRT_ADDRESSES_UPDATE = "aptc_Prt_Addresses_Update";
        public const string DB_SPROC_PRT_ADDRESSES_INSERT = "aptc_Prt_Addresses_Insert";
        public const string DB_SPROC_PRT_ADDRESSES_DELETE = "aptc_Prt_Addresses_Delete";
        public const string DB_SPROC_PRT_EDIPARTNERS_INSERT = "aptc_Prt_EdiPartners_Insert";
        public const string DB_SPROC_PRT_EDIPARTNER_INSERT = "aptc_Prt_EdiPartner_Insert";
        public const string DB_SPROC_PRT_ADDRESSES_CHECKEXISTS = "aptc_Prt_Addresses_CheckExists";
        public const string DB_SPROC_PRT_INSERT_ADDRESSES_AUDIT = "aptc_Prt_Auditing_Insert_ttcPrtAddresses_Audit";

        //Auto Turnaround Constant
        public const string DB_SPROC_AUTO_TURNAROUND_DOC_SETTINGS_GET = "aptc_Prt_TxnAutoTurnaround_Doc_Settings_Get";

        //Auto Turnaround Constant
        public const string DB_SPROC_AUTO_TURNAROUND_DOCS_UPDATE = "aptc_Prt_TxnSetup_Auto_Turnaround_Docs_Update";

        // Custom Export File Name constants
        public const string DB_SPROC_CUSTOM_EXPORT_FILE_NAMES_UPDATE = "aptc_Bsp_Company_CustomExportFileNames_Update";

        // UDT constants
        public const string DB_TYPE_CUSTOM_EXPORT_FILE_NAMES = "dbo.aptc_CustomExportFileNameTable";
        /// <summary>
        /// A schema-qualified table type name. The "dbo." prefix is part of the value, as it is for
        /// the custom export file name type just above.
        /// </summary>
        public const string DB_TYPE_AUTO_TURNAROUND_DOCS = "dbo.aptc_AutoTurnaroundDocsTable";

        // AUTO_TURNAROUND_DOCS constants
        public const string DB_PARAM_ADDED = "@_iAdded";
        /// <summary>
        /// Added, modified and deleted inputs for the auto turnaround docs. The six columns after
        /// them sit under the same heading.
        /// </summary>
        public const string DB_PARAM_MODIFIED = "@_iModified";
        public const string DB_PARAM_DELETED = "@_iDeleted";
        public const string DB_FIELD_SOURCE_TXN_NAME = "SourceTxnName";
        public const string DB_FIELD_AUTO_TXN_NAME = "AutoTxnName";
        public const string DB_FIELD_AUTO_SEND_TXN = "AutoSendTxn";
        public const string DB_FIELD_NOTIFY_ON_ERROR = "NotifyOnError";
        public const string DB_FIELD_EMAIL_ASSIGNEES = "EmailAssignees";
        public const string DB_FIELD_DOC_INDEX = "DocIndex";

        // Additional Address Constants
        public const string DB_PARAM_EDI_ADDRESS_CODE = "@_iEdiAddressCode";
        public const string DB_PARAM_BUS_SYS_ADDRESS_CODE = "@_iBusSysAddressCode";
        public const string DB_PARAM_ADDR_TYPE_ID = "@_iAddrTypeId";
        public const string DB_PARAM_ADDR_NAME = "@_iAddrName";
        public const string DB_PARAM_ADDRESS_1 = "@_iAddress1";
        public const string DB_PARAM_ADDRESS_2 = "@_iAddress2";
        public const string DB_PARAM_ADDRESS_3 = "@_iAddress3";
        public const string DB_PARAM_ADDRESS_4 = "@_iAddress4";
        public const string DB_PARAM_CITY = "@_iCity";
        public const string DB_PARAM_STATE = "@_iState";
        public const string DB_PARAM_ZIP = "@_iZip";
        public const string DB_PARAM_COUNTRY = "@_iCountry";
        public const string DB_PARAM_ADDRESS_ID = "@_iAddressId";
        public const string DB_PARAM_ADDRESS_IDS_MULTIPLE = "@_iAddressIDs";
        public const string DB_PARAM_OUTPUT_ADDRESS_ID = "@_oAddressId";
        public const string DB_PARAM_OUTPUT_ADDRESS_ID_MULTIPLE = "@_oAddressIDs";
        public const string DB_PARAM_OUTPUT_ADDED = "@_oAdded";
        public const string DB_PARAM_OUTPUT_CANCELLED = "@_oCancelled";
        public const string DB_PARAM_INPUT_CANCELLED = "@_iCancelled";
        public const string DB_PARAM_NEW_ENTRY = "@_iNewEntry";
        public const string DB_PARAM_DEFAULT_ADDRESS = "@_iDefaultAddress";
        public const string DB_PARAM_DEFAULT_ADDRESS_ID = "@_iDefaultAddressId";

        // Export Constants
        public const string DB_SPROC_PRT_GET_PLUGIN_BYNAME = "aptc_Prt_PlugIn_Get_ByName";
        /// <summary>
        /// Plugin lookups by name come in three: general, report and form.
        /// </summary>
        public const string DB_SPROC_PRT_GET_PROFILEDATA = "aptc_Prt_Get_ProfileData";
        public const string DB_SPROC_PRT_GET_REPORT_PLUGIN_BYNAME = "aptc_Prt_Report_PlugIn_Get_ByName";
        public const string DB_SPROC_PRT_GET_FORM_PLUGIN_BYNAME = "aptc_Prt_Form_PlugIn_Get_ByName";
        public const string DB_SPROC_PRT_TEMPLATE_LIST = "aptc_Prt_Template_List";
        public const string DB_SPROC_PRT_TEMPLATE_LOAD = "aptc_Prt_Template_Get";
        public const string DB_SPROC_PRT_TEMPLATE_UPDATE = "aptc_Prt_Template_Update";
        public const string DB_SPROC_PRT_DOCUMENT_NUMBER_GET = "aptc_Prt_Document_Number_Get";
        public const string DB_SPROC_PRT_CONTROL_NUMBER_GET = "aptc_Prt_Control_Number_Get";
        public const string DB_SPROC_PRT_CONTROL_NUMBER_GET_GROUP = "aptc_Prt_Control_Number_Get_Group";
        public const string DB_SPROC_PRT_COUNTER_VALUE_GET = "aptc_Prt_Counter_Value_Get";
        public const string DB_PARAM_TXN_PLUGIN_NAME = "@_iTxnPlugInName";
        /// <summary>
        /// Same text as SP_INPUT_PARAM_PARTNERCONFIGID. The plugin config input just after equals
        /// DB_PARAM_PLUGIN_CONFIG_ID.
        /// </summary>
        public const string DB_PARAM_PRT_PARTNER_CONFIG = "@_iPartnerConfigID";
        public const string DB_PARAM_PRT_PLUGIN_CONFIG = "@_iPlugInConfigID";
        public const string DB_PARAM_PRT_DOC_NUM = "@_oDocumentNumber";
        public const string DB_PARAM_PRT_CTRL_NUM = "@_oControlNumber";
        public const string DB_PARAM_PRT_GROUP_SIZE = "@_iGroupSize";
        public const string DB_PARAM_PRT_CTRL_INDEX = "@_iControlIndex";
        public const string DB_PARAM_PRT_PLUGIN = "@_iPlugInID";
        public const string DB_PARAM_TXN_FOLDERID = "@_iFolderID";
        /// <summary>
        /// Paging and ordering inputs: page number, page size, order parameters and filter
        /// parameters.
        /// </summary>
        public const string DB_PARAM_PAGE_NUMBER = "@_iPageNumber";
        public const string DB_PARAM_PAGE_SIZE = "@_iPageSize";
        public const string DB_PARAM_ORDER = "@_iOrderParams";
        public const string DB_PARAM_FILTER = "@_iFilterParams";

        // Inbound Constants
        public const string DB_PARAM_TXN_OLD_FOLDERID = "@_iOldFolderID";
        public const string DB_PARAM_TXN_NEW_FOLDERID = "@_iNewFolderID";
        public const string DB_PARAM_TXN_ID = "@_iTxnID";
        public const string DB_PARAM_TXN_IDS = "@_iTxnIDs";
        public const string DB_PARAM_TXN_IDS_STR = "@_sTxnIDs";
        /// <summary>
        /// Equal in text to DB_PARAM_OUT_TXN_ID.
        /// </summary>
        public const string DB_PARAM_TXN_ID_OUT = "@_oTxnID";
        public const string DB_PARAM_TXN_XML = "@_iTxnXml";
        public const string DB_PARAM_TXN_EDIPARTNER = "@_sEDIPartner";
        /// <summary>
        /// Four integration-kind inputs (cloud flat file, REST API, AS2 file and pack-and-ship),
        /// plus the pack-and-ship EPP id.
        /// </summary>
        public const string DB_PARAM_CLOUD_FLAT_FILE = "@_iCloudFlatFile";
        public const string DB_PARAM_REST_API_INTEGRATION = "@_iRestApiIntegration";
        public const string DB_PARAM_AS2_INTEGRATION = "@_iAS2FileIntegration";
        public const string DB_PARAM_PACK_AND_SHIP = "@_iPackAndShip";
        public const string DB_PARAM_PACK_AND_SHIP_EPP_ID = "@_iPackAndShipEppId";

        // Batch Framework Constants 
        public const string DB_PARAM_TXN_DATA = "@_iTxnData";
        public const string DB_PARAM_TXN_DATA_OUT = "@_oTxnData";
        public const string DB_PARAM_TXN_NEW_STORE = "@_iStatNewStore";
        public const string DB_PARAM_TXN_NEW_ITEM = "@_iStatNewItem";
        public const string DB_PARAM_TXN_FORCE_DELETE = "@_iForceDelete";
        public const string DB_PARAM_PRT_COUNTER_NUM = "@_iCounterNumber";
        public const string DB_PARAM_PRT_COUNTER_VAL = "@_oCounterValue";
        public const string DB_PARAM_PRT_EDFPREFIX = "@_iEdfPrefix";

        // Export constants
        public const string DB_SPROC_BSP_DOCUMENT_NUMBER_GET = "aptc_Bsp_Document_Number_Get";
        /// <summary>
        /// Document number get and block get for BSP. Their output DB_PARAM_BSP_DOC_NUM equals
        /// DB_PARAM_PRT_DOC_NUM.
        /// </summary>
        public const string DB_SPROC_BSP_DOCUMENT_NUMBER_GET_BLOCK = "aptc_Bsp_Document_Number_Get_Block";
        public const string DB_PARAM_BSP_COMPANY_ID = "@_iBspCompanyID";
        public const string DB_PARAM_BSP_PLUGIN_ID = "@_iBspPlugInID";
        public const string DB_PARAM_NEXT_DOCUMENT_CONTROL_NAME = "@_iNextDocumentControl";
        public const string DB_PARAM_BSP_DOC_NUM = "@_oDocumentNumber";
        public const string DB_PARAM_BSP_IS_HIDDEN = "@_iIsHidden";

        // Export package constants
        public const string DB_PARAM_INCLUDE_LOOKUPS = "@_iIncludeLookups";
        /// <summary>
        /// Export package switches for lookups, GL accounts and addresses.
        /// </summary>
        public const string DB_PARAM_INCLUDE_GLACCOUNTS = "@_iIncludeGLAccounts";
        public const string DB_PARAM_INCLUDE_ADDRESSES = "@_iIncludeAddresses";

        // Item catalog constants
        public const string DB_PARAM_EDI_PARTNER_NAME = "@_iEDIPartnerName";
        public const string DB_PARAM_EDI_PARTNER = "@_iEDIPartner";
        public const string DB_PARAM_TRANSLATION_VALUE = "@_iTranslationValue";
        public const string DB_PARAM_TRANSACTION_STATREAD = "@_iStatRead";
        public const string DB_PARAM_FRAMEWORK_KEY = "@_iFrameworkKey";
        public const string DB_PARAM_FRAMEWORK_SEARCH_ID = "@_iSearchID";
        public const string DB_PARAM_SEARCH_ID = "@_iSearchId";
        public const string DB_PARAM_FRAMEWORK_SEARCH_PARAMS = "@_iFrameworkParameters";
        public const string DB_PARAM_FRAMEWORK_SEARCH_NAME = "@_iFrameworkSearchName";
        public const string DB_PARAM_MIGRATION_ISMIGRATION = "@IsMigration";
        public const string DB_PARAM_KEY_TYPE = "@_iKeyType";
        public const string DB_PARAM_FORMAT_CATEGORY = "@_iFormatCategory";
        public const string DB_PARAM_FULFILLED = "@_iFulfilled";
        public const string DB_PARAM_INCLUDE_FORMAT_COUNTS = "@_bIncludeFormatCounts";
        public const string DB_PARAM_TCNET_LOG_ID = "@_iTCNetLogId";

        // EDI Partner constants
        public const string DB_SPROC_PRT_EDI_PARTNERS_LIST = "aptc_Prt_Edi_Partners_List";
        /// <summary>
        /// The EDI partner procedures include three update variants and data update, delete and
        /// insert. The two XML inputs below are grouped with them.
        /// </summary>
        public const string DB_SPROC_PRT_EDI_PARTNERS_CLEAR = "aptc_Prt_Edi_Partners_Clear";
        public const string DB_SPROC_PRT_EDI_PARTNERS_EXPORT = "aptc_Prt_Edi_Partners_Export";
        public const string DB_SPROC_PRT_EDI_PARTNERS_UPDATE = "aptc_Prt_Edi_Partners_Update";
        public const string DB_SPROC_PRT_EDI_PARTNERS_SETUP_UPDATE = "aptc_Prt_Edi_Partners_Setup_Update";
        public const string DB_SPROC_PRT_EDI_PARTNERS_TRANSFLD_UPDATE = "aptc_Prt_Edi_Partners_TransFld_Update";
        public const string DB_SPROC_PRT_EDI_PARTNER_DATA_UPDATE = "aptc_Prt_Edi_Partner_Data_Update";
        public const string DB_SPROC_PRT_EDI_PARTNER_DATA_DELETE = "aptc_Prt_Edi_Partner_Data_Delete";
        public const string DB_SPROC_PRT_EDI_PARTNER_DATA_INSERT = "aptc_Prt_Edi_Partner_Data_Insert";
        public const string DB_SPROC_PRT_EDI_PARTNER_UPDATE = "aptc_Prt_Edi_Partner_Update";
        public const string DB_SPROC_PRT_EDI_PARTNER_DELETE = "aptc_Prt_Edi_Partner_Delete";
        public const string DB_PARAM_PRT_EDI_PARTNERS = "@_iEdiPartnersXml";
        public const string DB_PARAM_PRT_TRANS_FIELDS = "@_iTranslationFldsXml";
        public const string DB_PARAM_SELECTED = "@_iSelected";
        public const string DB_PARAM_CONFIG_TRANSFLDS_ID = "@_iConfigTransFldsID";
        public const string DB_PARAM_FIELD1 = "@_iField1";
        public const string DB_PARAM_VALUE1 = "@_iValue1";
        public const string DB_PARAM_FIELD2 = "@_iField2";
        public const string DB_PARAM_VALUE2 = "@_iValue2";
        public const string DB_PARAM_FIELD3 = "@_iField3";
        public const string DB_PARAM_VALUE3 = "@_iValue3";
        public const string DB_PARAM_CONFIG_TRANSVALUES_ID = "@_iConfigTransValuesID";
        public const string DB_PARAM_BSP_COMPANY_EDI_PARTNERS_ID = "@_iBspCompanyEdiPartnersID";
        /// <summary>
        /// Five audit insert procedures, one for each table named after "Insert_" in the text.
        /// </summary>
        public const string DB_SPROC_BSP_AUDITING_INSERT_TTCBSPCOMPANYEDIPARTNERS_AUDIT = "aptc_BSP_Auditing_Insert_ttcBspCompanyEdiPartners_Audit";
        public const string DB_SPROC_PRT_AUDITING_INSERT_TTCPRTCONFIGTRANSFLDS_AUDIT = "aptc_Prt_Auditing_Insert_ttcPrtConfigTransFlds_Audit";
        public const string DB_SPROC_PRT_AUDITING_INSERT_TTCPRTCONFIGTRANSVALUES_AUDIT = "aptc_Prt_Auditing_Insert_ttcPrtConfigTransValues_Audit";
        public const string DB_SPROC_PRT_AUDITING_INSERT_TTCPRTDEFAULTDATA_AUDIT = "aptc_Prt_Auditing_Insert_ttcPrtDefaultData_Audit";
        public const string DB_SPROC_PRT_AUDITING_INSERT_TTCPRTLOOKUPDATA_AUDIT = "aptc_Prt_Auditing_Insert_ttcPrtLookupData_Audit";

        // GL Account Constants
        public const string DB_SPROC_PRT_GL_ACCT_GET = "aptc_Prt_GLAcct_Get";
        public const string DB_SPROC_PRT_GL_ACCT_UPDATE = "aptc_Prt_GLAcct_Update";

        // Control Dates Constants
        public const string DB_SPROC_SYS_CTRL_DATES_GET = "aptc_Sys_CtrlDates_Get";
        public const string DB_PARAM_CTRL_DATES = "@_xmlCtrlDates";

        // Lookup and Default Constants
        public const string DB_SPROC_PRT_LOOKUPS_LIST = "aptc_Prt_Lookups_List";
        /// <summary>
        /// Lookup list, save and clear, plus three single-value reads: default, external and
        /// internal.
        /// </summary>
        public const string DB_SPROC_PRT_LOOKUPS_SAVE = "aptc_Prt_LookupRows_Save";
        public const string DB_SPROC_PRT_LOOKUPS_CLEAR = "aptc_Prt_Lookups_Clear";
        public const string DB_SPROC_PRT_LOOKUPS_GETDEFAULTVALUE = "aptc_Prt_Lookups_GetDefaultValue";
        public const string DB_SPROC_PRT_LOOKUPS_GETEXTERNALVALUE = "aptc_Prt_Lookups_GetExternalValue";
        public const string DB_SPROC_PRT_LOOKUPS_GETINTERNALVALUE = "aptc_Prt_Lookups_GetInternalValue";

        // Install Constants
        public const string DB_SPROC_XCPP_INSTALL = "aptc_XCPP_Install";
        public const string DB_SPROC_XEPP_INSTALL = "aptc_XEPP_Install";
        public const string DB_SPROC_XBSP_INSTALL = "aptc_XBSP_Install";
        public const string DB_SPROC_XELP_INSTALL = "aptc_XELP_Install";
        public const string DB_SPROC_XLTP_INSTALL = "aptc_XLTP_Install";
        public const string DB_SPROC_XEDI_INSTALL = "aptc_XEDI_Install";
        public const string DB_PARAM_CPP_XML = "@xmlCPP";
        public const string DB_PARAM_EPP_XML = "@xmlEPP";
        public const string DB_PARAM_BSP_XML = "@xmlBSP";

        // Scheduling Constants
        public const string DB_SPROC_PLUGIN_LIST = "aptc_Txn_PlugInList_Get";
        /// <summary>
        /// Plugin and company list procedures, filed as scheduling constants.
        /// </summary>
        public const string DB_SPROC_COMPANY_LIST = "aptc_Txn_CompanyList_Get";

        // Lock Constants
        public const string DB_SPROC_LOCKS_SET = "aptc_Ssn_Locks_Set";
        /// <summary>
        /// Lock set has single and multiple forms. Deletes come by id, by multiple ids, by user and
        /// by lock type, plus a remove. DB_SQLCLR_MULTIPLE_LOCKS_DELETE later is a separate name.
        /// </summary>
        public const string DB_SPROC_MULTIPLELOCKS_SET = "aptc_Ssn_MultipleLocks_Set";
        public const string DB_SPROC_LOCKSID_DELETE = "aptc_Ssn_LocksID_Delete";
        public const string DB_SPROC_MULTIPLE_LOCKSID_DELETE = "aptc_Ssn_MultipleLocksID_Delete";
        public const string DB_SPROC_LOCKS_USER_DELETE = "aptc_Ssn_LocksUser_Delete";
        public const string DB_SPROC_LOCKS_TYPE_DELETE = "aptc_Ssn_LocksLockType_Delete";
        public const string DB_SPROC_LOCK_REMOVE = "aptc_Ssn_Lock_Remove";
        public const string DB_PARAM_ID = "@_iID";
        public const string DB_PARAM_LOCK_TYPE = "@_iLockType";
        public const string DB_PARAM_LOCK_ID = "@_iLockID";
        public const string DB_PARAM_OLOCK_ID = "@_oLockID";
        public const string DB_PARAM_LOCK_MSG = "@_oLockMsg";
        public const string DB_PARAM_ID_LIST = "@_iIDList";
        public const string DB_PARAM_LOCK_ID_LIST = "@_iLocksIDList";
        public const string DB_FIELD_LOCK_ID = "LockID";
        public const string DB_FIELD_LOCK_RESULT = "LockResult";
        public const string DB_FIELD_ID = "ID";
        public const string DB_FIELD_LOCK_TYPE = "LockType";
        /// <summary>
        /// Three lock type texts, with numeric ids just below that pair by position: Communications
        /// 9999, Export 9998, Import 9997.
        /// </summary>
        public const string DB_LOCKTYPE_COMMUNICATION = "Communications";
        public const string DB_LOCKTYPE_EXPORT = "Export";
        public const string DB_LOCKTYPE_IMPORT = "Import";
        /// <summary>
        /// The three ids are distinct ints counting down by one, unlike the string lock types
        /// above.
        /// </summary>
        public const int DB_LOCKID_COMMUNICATION = 9999;
        public const int DB_LOCKID_EXPORT = 9998;
        public const int DB_LOCKID_IMPORT = 9997;

        // Item Cataloging Constants
        public const string DB_PARAM_PARTNER_ID = "@_iPartnerID";
        public const string DB_PARAM_PRIMARY_ITEM = "@_iPrimaryItem";
        public const string DB_SPROC_ITEM_CAT_TXN_ADD = "aptc_Prt_ItemCatalogTxn_Add";

        // New Address Constants
        public const string DB_SPROC_ADDR_MULT_INSERT = "aptc_Prt_AddressesRowsMultiple_Insert";
        
        // Results Table
        public const string DB_TABLE_RESULTS = "Results";
        /// <summary>
        /// Results columns: a message, a transaction index, and source and destination transaction
        /// ids.
        /// </summary>
        public const string DB_FIELD_MESSAGE = "Message";
        public const string DB_FIELD_TXN_INDEX = "TxnIndex";
        public const string DB_FIELD_SRC_TXNID = "SrcTxnID";
        public const string DB_FIELD_DST_TXNID = "DstTxnID";


        /// <summary>
        /// Two lock category texts, separate from the three lock type texts above.
        /// </summary>
        public const string DB_LOCK_TXN = "Transaction";
        public const string DB_LOCK_FRAMEWORK = "Framework";

        // Folder Constants.
        public const int DB_CONST_FOLDER_INBOX = 1;
        /// <summary>
        /// After inbox = 1 on the line above, the codes run received 2, outbox 3, sent 4, deleted
        /// 5. Each of the five values is unique.
        /// </summary>
        public const int DB_CONST_FOLDER_RECEIVED = 2;
        public const int DB_CONST_FOLDER_OUTBOX = 3;
        public const int DB_CONST_FOLDER_SENT = 4;
        public const int DB_CONST_FOLDER_DELETED = 5;

        // Database Admin Constants
        public const string DB_SPROC_DBADMIN_GET = "aptc_Sys_DbAdmin_Get";
        public const string DB_SPROC_DBADMIN_SAVE = "aptc_Sys_DbAdmin_Save";

        // Document Setup Constants
        public const string DB_SPROC_SETUP_LIST = "aptc_Prt_Setup_List";

        // Transaction Folder Constants
        public const string DB_SPROC_FOLDER_RENAME = "aptc_Txn_Folder_Rename";
        /// <summary>
        /// Report folders have their own add, delete and rename procedures below, plus report move
        /// and search get/set.
        /// </summary>
        public const string DB_SPROC_FOLDER_DELETE = "aptc_Txn_Folder_Delete";
        public const string DB_SPROC_FOLDER_ADD = "aptc_Txn_Folder_Add";

        // Report Folder Constants
        public const string DB_SPROC_REPORT_FOLDER_ADD = "aptc_Rpt_Folder_Add";
        public const string DB_SPROC_REPORT_FOLDER_DELETE = "aptc_Rpt_Folder_Delete";
        public const string DB_SPROC_REPORT_FOLDER_RENAME = "aptc_Rpt_Folder_Rename";
        public const string DB_SPROC_REPORT_MOVE = "aptc_Rpt_Report_Move";
        public const string DB_SPROC_REPORT_SEARCH_GET = "aptc_Rpt_Search_Get";
        public const string DB_SPROC_REPORT_SEARCH_SET = "aptc_Rpt_Search_Set";
        public const string DB_SPROC_REPORT_SCHD_GET = "aptc_Rpt_Schd_Get";

        // Constants for folder rename procedure
        public const string DB_PARAM_TXN_FOLDER_NAME = "@_iFolderName";
        /// <summary>
        /// Folder name and parent id inputs, filed under the folder rename heading.
        /// </summary>
        public const string DB_PARAM_TXN_PARENTID = "@_iParentId";

        // Label Template constants
        public const string DB_SPROC_LABEL_TEMPLATE_UPDATE = "aptc_Bsp_LabelTemplate_Update";
        /// <summary>
        /// Two label template updates, one Bsp and one NL. The name, data, version and type inputs
        /// follow.
        /// </summary>
        public const string DB_SPROC_NL_LABEL_TEMPLATE_UPDATE = "aptc_NL_LabelTemplate_Update";
        public const string DB_PARAM_TEMPLATE_NAME = "@_iTemplateName";
        public const string DB_PARAM_TEMPLATE_DATA = "@_iTemplateData";
        public const string DB_PARAM_TEMPLATE_VERSION = "@_iTemplateVersion";
        public const string DB_PARAM_TEMPLATE_TYPE = "@_iTemplateType";
        public const string DB_SPROC_LABEL_TEMPLATE_GET = "aptc_Bsp_LabelTemplate_Get";
        public const string DB_PARAM_LABEL_TEMPLATE_XML = "@_iLblXml";
        public const string DB_DATASET_LABEL_TEMPLATES = "LblPlugInData";
        public const string DB_TABLE_LABEL_TEMPLATES = "LabelTemplates";
        public const string DB_FIELD_TEMPLATE_NAME = "TemplateName";
        public const string DB_FIELD_TEMPLATE_DATA = "TemplateData";
        public const string DB_FIELD_DATE_CHANGED = "DateChanged";

        // System Activity constants
        public const string DB_SPROC_SYS_ACTIVITY_GET = "aptc_Sys_Activity_Get";
        /// <summary>
        /// Integration activity has get, clear, delete, rename, save search, get search and search
        /// procedures, and a cloud log get closes the group.
        /// </summary>
        public const string DB_SPROC_SYS_ACTIVITY_CLEAR = "aptc_Sys_Activity_Clear";
        public const string DB_SPROC_SYS_INT_ACTIVITY_GET = "aptc_Sys_Act_Integration_Activity_Get";
        public const string DB_SPROC_SYS_INT_ACTIVITY_CLEAR = "aptc_Sys_Act_Integration_Activity_Clear";
        public const string DB_SPROC_SYS_INT_ACTIVITY_DELETE = "aptc_Sys_Act_Int_Act_Delete";
        public const string DB_SPROC_SYS_INT_ACTIVITY_RENAME = "aptc_Sys_Act_Int_Act_Rename";
        public const string DB_SPROC_SYS_INT_ACTIVITY_SAVE_SEARCH = "aptc_Sys_Act_Int_Act_Save_Search";
        public const string DB_SPROC_SYS_INT_ACTIVITY_GET_SEARCH = "aptc_Sys_Act_Int_Act_Get_Search";
        public const string DB_SPROC_SYS_INT_ACTIVITY_SEARCH = "aptc_Sys_Act_Int_Act_Search";
        public const string DB_SPROC_SYS_INT_CLOUDLOG_GET = "aptc_Sys_Cloud_Integration_Log_Get";

        // Root folder constants
        public const string DB_PARAM_ROOT_FOLDER_ID = "@_oRootFolderID";
        public const string DB_SPROC_GET_ROOT_FOLDER = "aptc_Txn_GetRootFolder";
        public const string DB_PARAM_FOLDER_XML = "@_oFolderXml";
        public const string DB_SPROC_GET_FOLDER_INFO = "aptc_Txn_GetFolderInfo";
        public const string DB_PARAM_PARTNER_XML = "@_oPartnerXml";
        public const string DB_SPROC_GET_PARTNER_INFO = "aptc_Txn_GetPartnerInfo";
        public const string DB_PARAM_COMPANY_XML = "@_oCompanyXml";
        public const string DB_SPROC_GET_COMPANY_INFO = "aptc_Txn_GetCompanyInfo";
        public const string DB_SPROC_GET_CONFIG_INFO = "aptc_Sys_Configuration_For_Response";

        // Book keeping bookmark constants
        public const string DB_SPROC_PURGE_SYSACT = "aptc_Sys_DbAdmin_Purge_SysAct";
        /// <summary>
        /// The results table and its three count names follow these purge procedures.
        /// </summary>
        public const string DB_SPROC_PURGE_SYSACTINT = "aptc_Sys_DbAdmin_Purge_SysActInt";
        public const string DB_SPROC_PURGE_SESSION = "aptc_Sys_DbAdmin_Purge_Session";
        public const string DB_SPROC_PURGE_ALL = "aptc_Sys_DbAdmin_Purge_All";
        public const string DB_PARAM_ROW_COUNT = "@_oRowCount";
        public const string SP_INPUT_PARAM_RETURN_DELETED = "@_iReturnDeleted";
        public const string DB_TBL_PURGE_ALL_RESULTS = "PurgeResults";
        public const string DB_PURGE_ALL_SESSION_COUNT = "PurgeSessionCount";
        public const string DB_PURGE_ALL_ACTIVITY_COUNT = "PurgeSysActivityCount";
        public const string DB_PURGE_ALL_INTACTIVITY_COUNT = "PurgeIntSysActivityCount";
        public const string DB_SPROC_CLEAR_ITEMS = "aptc_Txn_ClearItems";
        public const string DB_PARAM_DELETE = "@_iDelete";

        // System version constants
        public const string DB_SPROC_GET_DB_VERSION = "aptc_Sys_GetDbVersion";
        public const string DB_PARAM_VERSION = "@_oVersion";

        public const string DB_SPROC_TXN_LIST_BY_CONTROL_NUMBER = "aptc_Txn_Transaction_List_By_FileCtrlNum";
        public const string DB_PARAM_TXN_FILECTRLNUM = "@_iFileCtrlNum";
        
        // Exists checks
        public const string DB_PARAM_DFLT_EDI_PARTNER = "@_iDefaultEdiPartner";
        public const string DB_PARAM_EXIST_CHECK = "@_iExistCheck";

        // Output Checks
        public const string DB_PARAM_BSPCOMPANYEDIPARTNERSID_OUTPUT = "@_oBspCompanyEdiPartnersID";
        /// <summary>
        /// Output ids come in singular and plural pairs, with the plural adding "s".
        /// DB_PARAM_PRTDEFAULTDATAID_OUTPUT equals DB_PARAM_OUT_PRT_DEFAULTDATA_ID later.
        /// </summary>
        public const string DB_PARAM_BSPCOMPANYEDIPARTNERSIDS_OUTPUT = "@_oBspCompanyEdiPartnersIDs";
        public const string DB_PARAM_CONFIGTRANSVALUESID_OUTPUT = "@_oConfigTransValuesID";
        public const string DB_PARAM_CONFIGTRANSVALUESIDS_OUTPUT = "@_oConfigTransValuesIDs";
        public const string DB_PARAM_PRTDEFAULTDATAID_OUTPUT = "@_oPrtDefaultDataID";
        public const string DB_PARAM_PRTDEFAULTDATAIDS_OUTPUT = "@_oPrtDefaultDataIDs";

        public const string DB_PARAM_PRTLOOKUPDATAID = "@_oPrtLookupDataID";
        public const string DB_PARAM_PRTLOOKUPDATAIDS = "@_oPrtLookupDataIDs";

        // ItemGLAccountID constants
        public const string DB_PARAM_ITEMGLACCOUNTSIDS = "@_oItemGLAccountsIDs";
        public const string DB_PARAM_ITEMGLACCOUNTSID_OUTPUT = "@_oItemGLAccountsID";

        // Company Constants
        public const string DB_FIELD_DISPLAY_FUNCTIONALACKNOWLEDGEMENTS = "DisplayFunctionalAcknowledgements";

        // SQLCLR Parameter Constants
        public const string DB_SQLCLR_PARAM_IDLIST = "@IDList";
        public const string DB_SQLCLR_PARAM_USERNAME = "@sUserName";
        public const string DB_SQLCLR_PARAM_SESSION_ID = "@iSessionId";
        public const string DB_SQLCLR_PARAM_LOCKTYPE = "@sLockType";
        public const string DB_SQLCLR_PARAM_INPUTXML = "@inputXml";
        public const string DB_SQLCLR_PARAM_REQUEST_ID = "@iRequestId";
        public const string DB_SQLCLR_PARAM_ERROR_COUNT = "@iErrorCount";
        public const string DB_SQLCLR_PARAM_SUCCESS_COUNT = "@iSuccessCount";
        public const string DB_SQLCLR_PARAM_FOLDERID = "@iFolderID";
        public const string DB_SQLCLR_PARAM_STATREAD = "@bStatRead";
        public const string DB_SQLCLR_PARAM_CUSTPROFILEID = "@iCustProfileId";

        // Sp Names corresponding to the SQLCLR functions
        public const string DB_SQLCLR_MULTIPLE_TXN_LOCKS_DELETE = "aptc_Ssn_MultipleLocks_Trans_Delete";
        /// <summary>
        /// Each of these names differs from the aptc_Txn_Transaction_* procedure of the same verb.
        /// </summary>
        public const string DB_SQLCLR_MULTIPLE_LOCKS_DELETE = "aptc_Ssn_MultipleLocks_Delete";
        public const string DB_SQLCLR_MOVE_TRANSACTIONS = "aptc_Txn_MoveTransactions";
        public const string DB_SQLCLR_COPY_TRANSACTIONS = "aptc_Txn_CopyTransactions";
        public const string DB_SQLCLR_DELETE_TRANSACTIONS = "aptc_Txn_DeleteTransactions";
        public const string DB_SQLCLR_RESTORE_TRANSACTIONS = "aptc_Txn_RestoreTransactions";
        public const string DB_SQLCLR_MARK_STATREAD = "aptc_Txn_MarkStatRead";

        // PartnerConfigDateChanged constants
        public const string DB_SPROC_PRT_UPDATE_DATE_CHANGED = "aptc_Prt_PartnerConfigDateChanged_Update";

        // Setup Transaction constants
        public const string DB_SPROC_PRT_DEFAULT_ROWS_INSERT = "aptc_Prt_DefaultDataRows_Insert";
        /// <summary>
        /// Default data and lookup data each come as Rows and single Row forms of insert, update
        /// and delete: twelve names in two parallel blocks of six.
        /// </summary>
        public const string DB_SPROC_PRT_DEFAULT_ROW_INSERT = "aptc_Prt_DefaultDataRow_Insert";
        public const string DB_SPROC_PRT_DEFAULT_ROWS_UPDATE = "aptc_Prt_DefaultDataRows_Update";
        public const string DB_SPROC_PRT_DEFAULT_ROW_UPDATE = "aptc_Prt_DefaultDataRow_Update";
        public const string DB_SPROC_PRT_DEFAULT_ROWS_DELETE = "aptc_Prt_DefaultDataRows_Delete";
        public const string DB_SPROC_PRT_DEFAULT_ROW_DELETE = "aptc_Prt_DefaultDataRow_Delete";
        public const string DB_SPROC_PRT_LOOKUP_ROWS_INSERT = "aptc_Prt_LookupDataRows_Insert";
        public const string DB_SPROC_PRT_LOOKUP_ROW_INSERT = "aptc_Prt_LookupDataRow_Insert";
        public const string DB_SPROC_PRT_LOOKUP_ROWS_UPDATE = "aptc_Prt_LookupDataRows_Update";
        public const string DB_SPROC_PRT_LOOKUP_ROW_UPDATE = "aptc_Prt_LookupDataRow_Update";
        public const string DB_SPROC_PRT_LOOKUP_ROWS_DELETE = "aptc_Prt_LookupDataRows_Delete";
        public const string DB_SPROC_PRT_LOOKUP_ROW_DELETE = "aptc_Prt_LookupDataRow_Delete";

        // Setup Transactions SP Input Params
        public const string DB_PARAM_PRT_DEFAULT_DATA_ID = "@_iPrtDefaultDataID";
        public const string DB_PARAM_BSP_DEFAULT_FIELDS_ID = "@_iBspDefaultFieldsID";
        public const string DB_PARAM_DEFAULT_VALUE = "@_iDefaultValue";
        public const string DB_PARAM_INTERNALE_VALUE = "@_iInternalValue";
        public const string DB_PARAM_EXTERNALE_VALUE = "@_iExternalValue";
        public const string DB_PARAM_PRT_LOOKUP_DATA_ID = "@_iPrtLookupDataID";
        public const string DB_PARAM_BSP_LOOKUP_FIELDS_ID = "@_iBspLookupFieldsID";

        // Setup Transactions SP Output Params
        public const string DB_PARAM_BSPCOMPANYLOOKUPDATAIDS = "@_oBspCompanyLookupDataIDs";

        // Setup Lookup constants
        public const string DB_PARAM_ISIMPORTEVENT = "@_iIsImportEvent";

        // DefaultData ExistsCheck constants
        public const string DB_SPROC_PRT_DEFAULTDATA_CHECKEXISTS = "aptc_Prt_DefaultData_CheckExists";
        public const string DB_SPROC_PRT_LOOKUPDATA_CHECKEXISTS = "aptc_Prt_LookupData_CheckExists";
        public const string DB_PARAM_OUT_PRT_DEFAULTDATA_ID = "@_oPrtDefaultDataID";
        public const string DB_PARAM_OUT_PRT_LOOKUPDATA_ID = "@_oPrtLookupDataID";
        public const string DB_PARAM_TYPE = "@_iType";

        // Setup Business System Company Lookup constants
        public const string DB_PARAM_BSP_COMPANY_LOOKUPDATA_ID = "@_iBspCompanyLookupDataID";

        // Company Item GL constants
        public const string DB_SPROC_BSP_ITEMGLROW_UPDATE = "aptc_Bsp_ItemGLRow_Update";
        /// <summary>
        /// Single-row item GL update, delete and insert. The company item GL inputs follow.
        /// </summary>
        public const string DB_SPROC_BSP_ITEMGLROW_DELETE = "aptc_Bsp_ItemGLRow_Delete";
        public const string DB_SPROC_BSP_ITEMGLROW_INSERT = "aptc_Bsp_ItemGLRow_Insert";

        // Company Item GL input parameters
        public const string DB_PARAM_ITEM_ID = "@_iItemID";
        public const string DB_PARAM_GL_INCOME_ACCOUNT = "@_iGLIncomeAccount";
        public const string DB_PARAM_GL_EXPENSE_ACCOUNT = "@_iGLExpenseAccount";
        public const string DB_PARAM_GL_COS_ACCOUNT = "@_iGLCOSAccount";
        public const string DB_PARAM_ITEM_GL_ACCOUNTS_ID = "@_iItemGLAccountsID";

        // Framework Constants
        public const string DB_SPROC_PRT_FRAMEWORK_PLUGINS_GET = "aptc_Prt_Framework_PlugIns_Get";
        /// <summary>
        /// Framework plugins get and config get in Prt and Bsp forms, plus a Bsp config update.
        /// </summary>
        public const string DB_SPROC_PRT_FRAMEWORK_CONFIG_GET = "aptc_Prt_Framework_Config_Get";
        public const string DB_SPROC_BSP_FRAMEWORK_CONFIG_GET = "aptc_Bsp_Framework_Config_Get";
        public const string DB_SPROC_BSP_FRAMEWORK_CONFIG_UPDATE = "aptc_Bsp_Framework_Config_Update";

        // Framework Format Constants
        public const string DB_SPROC_PRT_FORMATFRAMEWORK_CONFIG_GET = "aptc_Prt_FormatFramework_Config_Get";
        public const string DB_SPROC_PRT_FORMATFRAMEWORK_CONFIG_UPDATE = "aptc_Prt_FormatFramework_Config_Update";

        public const string DB_DATASET_FRAMEWORK_DATA = "FrameworkData";
        public const string DB_DATASET_FRAMEWORK_PLUGINS = "FrameworkPlugIns";
        public const string DB_DATASET_FRAMEWORK_CONFIGURATION = "FrameworkConfiguration";
        /// <summary>
        /// The integer codes below are filed with these two inputs.
        /// </summary>
        public const string SP_INPUT_PARAM_INTEGRATION_TYPE = "@_iIntegrationType";
        public const string SP_INPUT_PARAM_FORMAT_TYPE = "@_iFormatType";
        /// <summary>
        /// Format type codes run 0 to 3: import, export, address, item. The integration type codes
        /// are a separate 0/1 set, so the value 0 alone does not say which set it belongs to.
        /// </summary>
        public const int DB_VALUE_FORMAT_TYPE_IMPORT = 0;
        public const int DB_VALUE_FORMAT_TYPE_EXPORT = 1;
        public const int DB_VALUE_FORMAT_TYPE_ADDRESS = 2;
        public const int DB_VALUE_FORMAT_TYPE_ITEM = 3;
        /// <summary>
        /// Flat file 0 and framework 1 overlap numerically with format codes import 0 and export 1,
        /// so keep each value with its own parameter.
        /// </summary>
        public const int DB_VALUE_INTEGRATION_TYPE_FLATFILE = 0;
        public const int DB_VALUE_INTEGRATION_TYPE_FRAMEWORK = 1;

        /// <summary>
        /// These use DB_TBL/DB_FLD constant prefixes instead of DB_TABLE/DB_FIELD.
        /// </summary>
        public const string DB_TBL_SEARCHDATA = "SearchData";
        public const string DB_FLD_SEARCHVALUES = "SearchValues";

        //  Import Processing Constants
        public const string DB_FLD_IMPORT_PROCESSING_MODE = "ImportProcessingMode";

        //  Get Company Constants
        public const string DB_SPROC_BSP_COMPANY_GET = "aptc_Bsp_Company_Get";

        // Get Connection String
        public const string DB_SPROC_GET_CONNECTION_STR = "aptc_Twk_GetConnectionString";
        public const string DB_SPROC_GET_DW_CONNECTION_STR = "aptc_Twk_GetIntegratorDWConnectionString";
        public const string DB_PARAM_CONNECTION_STR = "@_oConnectionStr";
        public const string DB_PARAM_DO_NOT_CACHE = "@_oDoNotCache";

        //Get Scheduler Machine string
        public const string DB_SPROC_GET_SCHEDULER_SETTINGS = "aptc_Twk_GetSchedulerSettings";
        public const string DB_PARAM_SCHED_MACHINE_STR = "@_sSched_Computer";
        //Get TraceFlag
        public const string DB_SPROC_GET_TRACE_FLAG = "aptc_Twk_GetTracing";
        public const string DB_PARAM_TRACE_FLAG = "@_oTracing";
        /// <summary>
        /// Reporting Constants
        /// </summary>
        public const string DB_PARAM_STATUS = "@_iStatus";
        /// <summary>
        /// Reporting filter inputs. From/To pairs bound the date and document number ranges.
        /// </summary>
        public const string DB_PARAM_FROMDATE = "@_iFromDate";
        public const string DB_PARAM_TODATE = "@_iToDate";
        public const string DB_PARAM_DOCTYPE = "@_iDocType";
        public const string DB_PARAM_FROMDOCNUM = "@_iFromDocNum";
        public const string DB_PARAM_TODOCNUM = "@_iToDocNum";
        public const string DB_PARAM_TRADINGPARTNERS = "@_iTradingPartners";
        public const string DB_PARAM_FOLDERID = "@_iFolderID";

        /// <summary>
        /// TM Server Instrumentation Constants
        /// </summary>
        public const string DB_PARAM_TM_SERVER = "@_iTMServer";
        public const string DB_PARAM_TM_FILE_LOG_ID = "@_iTMFileLogID";

        // Get Profile Id
        public const string DB_SPROC_GET_PROFILE_ID = "aptc_Sys_GetProfileId";
        public const string DB_PARAM_OUT_PROFILEID = "@_oCustProfileId";

        // Next Document Number Constants
        public const string DB_SPROC_CUST_GET_NEXT_DOC_NUMBER = "aptc_Cust_NextDocumentNumberGet";
        public const string DB_SPROC_PRT_GET_NEXT_DOC_NUMBER = "aptc_Prt_NextDocumentNumberGet";
        public const string DB_PARAM_OUT_NEXT_DOC_NUMBER = "@_oNextDocumentNumber";
        /// <summary>
        /// The input form of DB_FIELD_FORMAT_CONFIG_ID.
        /// </summary>
        public const string DB_PARAM_FORMAT_CONFIG_ID = "@_iFormatConfigID";

        // external id for transactions
        public const string DB_SPROC_TXN_EXTERNALIDENTIFIER_EXTERNAL_ID_SET = "aptc_Txn_ExternalIdSet";
        public const string DB_SPROC_TXN_EXTERNALIDENTIFIER_EXTERNAL_ID_GET = "aptc_Txn_ExternalIdGet";
        public const string DB_PARAM_DOCUMENT_ID = "@_iDocumentId";
        public const string DB_PARAM_OUT_UNIQUE_ID = "@_oUniqueID";
        public const string DB_PARAM_OUT_USERNAME = "@_oUserName";
        public const string DB_PARAM_OUT_TXN_ID = "@_oTxnID";

        // set bsp cust profile Id's
        public const string DB_SPROC_SET_BSPCUSTPROFILE = "aptc_Bsp_SetBspCustProfile";

        // Get Package Rows
        public const string DB_PARAM_PACKAGE_ID = "@_iPackageID";

        // Constants to get folder name from db.
        public const string DB_SPROC_TXN_GET_FOLDER_NAME = "aptc_Txn_GetFolderName";
        /// <summary>
        /// The output filed with DB_SPROC_TXN_GET_FOLDER_NAME.
        /// </summary>
        public const string DB_PARAM_OUT_FOLDER_NAME = "@_oFolderName";

        //Version Constants
        public const string DB_VERSION_SUPPORTS_FRAMEWORK = "02.00.00"; //incorrectly named supports xRouter
        public const string DB_VERSION_SUPPORTS_ONLINE = "03.00.00";

        // Get Db Info Constants
        public const string DB_SPROC_SYS_DBINFO_GET = "aptc_Sys_DBInfo_Get";
        /// <summary>
        /// Database info outputs: SQL edition and database size.
        /// </summary>
        public const string DB_PARAM_SQL_EDITION = "@_oSqlEdition";
        public const string DB_PARAM_DB_SIZE = "@_oDBSize";

        // Obsolete Structures
        [Obsolete]
        public const string DB_PARAM_EVN_PROPERTIES = "@_xProperties";

        /// <summary>
        /// This ObsoleteAttribute, like the one on the parameter above, has no message and no error
        /// flag. Code that references either constant still compiles, with a warning.
        /// </summary>
        [Obsolete]
        public const string DB_SPROC_GET_MULTIPLE_ENV_PROPS = "aptc_Twk_GetMultipleEnvironmentProperties";


        //Cleanup PlugIn Info SP
        public const string DB_SPROC_SYS_CLENAUP_PLUGINS = "aptc_Sys_Cleanup_PlugIns";

        // Constants to get product Key.
        public const string DB_TABLE_PRODUCT_KEY = "ProductKey";
        /// <summary>
        /// Same text, "ProductKey", for the table and the column.
        /// </summary>
        public const string DB_FIELD_PRODUCT_KEY = "ProductKey";

        // Constants to get Link ref for same app(e.g. iLink).
        public const string DB_SPROC_TXN_SHIPLINK_SAVE = "aptc_Txn_ShipmentsLink_Save";
        /// <summary>
        /// The link value input is filed with the save above. The get below is filed with doc id
        /// and store number inputs.
        /// </summary>
        public const string DB_PARAM_LINK_VALUE = "@_iLinkValue";
        public const string DB_SPROC_TXN_SHIPLINK_GET = "aptc_Txn_ShipmentLink_Get";
        public const string DB_PARAM_DOCID_VALUE = "@_iDocIDValue";
        public const string DB_PARAM_STORENUM_VALUE = "@_iStoreNumValue";

        //Reporting Enhancements Constants
        public const string DB_SPROC_RPT_REPORTLIST_GET = "aptc_Rpt_ReportList_Get";
        /// <summary>
        /// Report list, template, transaction update, consolidated update and report insert.
        /// </summary>
        public const string DB_SPROC_RPT_REPORTTEMPLATE_GET = "aptc_Rpt_ReportTemplate_Get";
        public const string DB_SPROC_RPT_TRANSACTION_UPDATE = "aptc_Rpt_Transaction_Update";
        public const string DB_SPROC_RPT_CONSOLIDATED_TRANSACTION_UPDATE = "aptc_Rpt_Transaction_Consolidated_Updated";
        public const string DB_SPROC_RPT_REPORT_INSERT = "aptc_Rpt_Report_Insert";
        
        //Packing List Report Constants
        public const string DB_SPROC_RPT_PACKINGLIST_INTEGRATION_DATA_GET = "aptc_Rpt_Transaction_Get_IntegrationData_For_PackingListExport";
        /// <summary>
        /// The report inputs after these cover type, name, version, data and three consolidation
        /// values.
        /// </summary>
        public const string DB_SPROC_PRT_PACKINGLIST_REPORTVERSION_UPDATE = "aptc_Prt_PackingList_ReportVersion_Update";
        public const string DB_PARAM_REPORTTYPE = "@_iReportType";
        public const string DB_PARAM_REPORTNAME = "@_iReportName";
        public const string DB_PARAM_REPORTVERSION = "@_iReportVersion";
        public const string DB_PARAM_REPORTDATA = "@_iReportData";
        public const string DB_PARAM_REPORT_CONSOLIDATION_LINK = "@_iConsolidationLink";
        public const string DB_PARAM_REPORT_CONSOLIDATED_TXNDATA = "@_iConsolidatedTxnData";
        public const string DB_PARAM_REPORT_CONSOLIDATED_FLAG = "@_iConsolidated";
        //Naming & versioning changes for release 4.8
        public const string DB_PARAM_PLRPTVERSION = "@_iPLRptVersion";
        public const string DS_DATASETNAME_PACK_RPTDATA = "PackingListReportData";
        public const string DS_DATASETNAME_PACK_RPTLIST = "PackingListReportList";
        public const string DS_DATASETNAME_PACK_PLUGINDATA = "PackingListPlugInData";

        //Reporting Enhancements Datasets & DataTables
        public const string DB_TABLE_REPORTS = "Reports";
        public const string DB_TABLE_PARTNER = "Partner";
        public const string DB_FIELD_REPORT_DATE = "ReportDate";
        public const string DB_FIELD_REPORT_DATA = "ReportData";
        public const string DB_FIELD_REPORT_CONSOLIDATIONID = "ReportConsolidationID";
        public const string DB_FIELD_REPORT_VERSION = "ReportVersion";
        public const string DB_FIELD_REPORT_BSP_PLUGIN_DATE = "ReportBspDate";
        public const string DB_FIELD_REPORT_RPT_PLUGIN_DATE = "ReportRptDate";
        public const string DB_FIELD_REPORT_DISPLAY_NAME = "ReportDisplayName";
        public const string DB_FIELD_REPORT_NAME = "ReportName";
        public const string DB_FIELD_REPORT_TYPE = "ReportType";
        public const string DB_FIELD_REPORT_SKU = "ReportSku";

        //Upgrade Tooling Constants
        public const string DB_PARAM_CUST_EDI_ID = "@_iCustEdiId";
        
        /// <summary>
        /// DB_PARAM_HST_TXNID equals DB_PARAM_TXN_ID, and DB_PARAM_HST_PARTNERCONFIGID equals
        /// DB_INPUT_PARAM_UCC128_PARTNER_CONFIG_ID.
        /// </summary>
        public const string DB_PARAM_HST_TXNID = "@_iTxnID";
        public const string DB_PARAM_HST_LINKED_TXNID = "@_iLinkedTxnID";
        public const string DB_PARAM_HST_DOCNUM = "@_iDocNum";
        public const string DB_PARAM_HST_ALTDOCNUM = "@_iAltDocNum";
        public const string DB_PARAM_HST_TXNTYPE = "@_iTxnType";
        public const string DB_PARAM_HST_LINKED_TXNTYPE = "@_iLinkedTxnType";
        public const string DB_PARAM_HST_INTDOCNUM = "@_iIntegratedDocNum";
        public const string DB_PARAM_HST_SHIPMENT_XML = "@_iShipmentXml";
        public const string DB_PARAM_HST_PARTNERCONFIGID = "@_iPartnerConfigId";
        public const string DB_PARAM_HST_ACTION_TYPE = "@_iActionID";
        public const string DB_PARAM_HST_ACTION_USER = "@_iActionUser";
        public const string DB_PARAM_HST_ACTION_DATE = "@_iActionDate";

        // Activity store proc constants
        public const string DB_SPROC_RPT_HIST_COMPANY_SET = "aptc_Rpt_HistoryCompany_Set";
        /// <summary>
        /// History activity setter, then report readers for flyout, headers, a faux link-back
        /// insert, linked id and EDI document number.
        /// </summary>
        public const string DB_SPROC_RPT_HIST_ACTIVITY_SET = "aptc_Rpt_HistoryActivity_Set";
        public const string DB_SPROC_RPT_TRANSACTIONFLYOUT_GET = "aptc_Rpt_TransactionFlyout_Get";
        public const string DB_SPROC_RPT_TRANSACTIONREPORTINGHEADERS_GET = "aptc_Rpt_TransactionReportingHeaders_Get";
        public const string DB_SPROC_RPT_HEADER_FAUXTXNID_INSERT = "aptc_Rpt_Header_FauxLinkbackId_Insert";
        public const string DB_SPROC_RPT_TRANSACTION_GET_LINKEDID = "aptc_Rpt_Transaction_Get_LinkedTxnID";
        public const string DB_SPROC_RPT_TRANSACTION_GET_EDIDOCNUM = "aptc_Rpt_Transaction_Get_EdiDocNumber";

        //Reporting Parameter store proc constants
        public const string DB_SPROC_RPT_HIST_SET_PARAMETERS = "aptc_Rpt_ReportingParameters_Set";
        public const string DB_PARAM_RPT_PARAM_XML = "@_iParameterXml";
        public const string DB_PARAM_RPT_PARAM_STR = "@_iParameterData";
        public const string DB_PARAM_RPT_QUERY = "@_iQuery";
        public const string DB_PARAM_RPT_REPORTDATAID = "@_iReportDataID";

        // Activity table constants
        public const string DS_DATASETNAME_REPORTING_DATA = "ReportingData";
        public const string DB_TABLE_RPT_PARAMS = "ReportingParameters";
        public const string DB_TABLE_RPT_HSTACTIVITIES = "HstActivities";

        /// <summary>
        /// Action columns, then report file columns that split a report into header, detail and
        /// footer.
        /// </summary>
        public const string DB_FIELD_RPT_ACTION_ID = "ActionID";
        public const string DB_FIELD_RPT_ACTION_NAME = "ActionName";
        public const string DB_FIELD_RPT_ACTION_LOCALIZATION_KEY = "LocalizationKey";
        public const string DB_FIELD_RPT_PARAM_XML = "ParameterXml";
        public const string DB_FIELD_RPT_PARAM_DATA = "ParameterData";
        public const string DB_FIELD_RPT_QUERY = "Query";
        public const string DB_FIELD_RPT_REPORT_DATA_ID = "ReportDataID";
        public const string DB_FIELD_RPT_REPORT_FILENAME = "ReportFileName";
        public const string DB_FIELD_RPT_REPORT_HEADER = "ReportHeader";
        public const string DB_FIELD_RPT_REPORT_DETAIL = "ReportDetail";
        public const string DB_FIELD_RPT_REPORT_FOOTER = "ReportFooter";

        //Txn History Constants
        public const string DB_SPROC_RPT_TXNHIST_GET = "aptc_Rpt_TransactionHistory_Get";
        /// <summary>
        /// Query procedures carry a Header, Detail or Footer suffix in their text. The BSP type
        /// input closes the group.
        /// </summary>
        public const string DB_SPROC_RPT_HSTACTIVITIES_GETALL = "aptc_Rpt_HstActivities_GetAll";
        public const string DB_SPROC_RPT_TXNQUERY_HEADER_GET = "aptc_Rpt_ReportQuery_Header_Get";
        public const string DB_SPROC_RPT_TXNQUERY_DETAIL_GET = "aptc_Rpt_ReportQuery_Detail_Get";
        public const string DB_SPROC_RPT_DUPORDERQUERY_DETAIL_GET = "aptc_Rpt_ReportQuery_DuplicateOrdersDetail_Get";
        public const string DB_SPROC_RPT_DUPCTRLNUMQUERY_DETAIL_GET = "aptc_Rpt_ReportQuery_DuplicateControlNumbersDetail_Get";
        public const string DB_SPROC_RPT_UNACKNOWLEDGEDQUERY_DETAIL_GET = "aptc_Rpt_ReportQuery_UnacknowledgedTransactionsDetail_Get";
        public const string DB_SPROC_RPT_REJECTEDACKNOWLEDGMENT_DETAIL_GET = "aptc_Rpt_ReportQuery_RejectedAcknowledgmentDetail_Get";
        public const string DB_SPROC_RPT_TXNDETAILQUERY_DETAIL_GET = "aptc_Rpt_ReportQuery_TxnDetail_Get";
        public const string DB_SPROC_RPT_SUMMARYQUERY_DETAIL_GET = "aptc_Rpt_ReportQuery_SummaryDetail_Get";
        public const string DB_SPROC_RPT_SUMMARYQUERY_FOOTER_GET = "aptc_Rpt_ReportQuery_SummaryFooter_Get";
        public const string DB_SPROC_RPT_RELATEDDOCQUERY_DETAIL_GET = "aptc_Rpt_ReportQuery_RelatedDocumentsDetail_Get";
        public const string DB_SPROC_RPT_INTEGRATION_DATA_EXPORT_GET = "aptc_Rpt_Transaction_Get_IntegrationData_For_Export";
        public const string DB_PARAM_BSP_TYPE = "@_iBspType";

        // Connection String List
        public const string DB_TABLE_CONNECTIONGSTRINGLIST = "ConnectionStringList";

        // Const for data loader
        public const string DB_TABLE_LBL_OPTIONS = "Options";
        /// <summary>
        /// Options just above equals DS_DATASETNAME_OPTIONS, and ContainerCode below equals
        /// DB_FIELD_UCC128_CONTAINER_CODE.
        /// </summary>
        public const string DB_TABLE_LBL_CONTAINERS = "Containers";
        public const string DB_FIELD_LBL_CONTAINER_CODE = "ContainerCode";
        public const string DB_FIELD_LBL_CONTAINER_ID = "ContainerID";
        public const string DB_FIELD_LBL_DC_NUM = "DCNumber";
        public const string DB_FIELD_LBL_STORE_NUM = "StoreNumber";
        public const string DB_FIELD_LBL_PO_NUM = "PONumber";
        public const string DB_FIELD_LBL_ITEM_NUM = "ItemNumber";
        public const string DB_FIELD_LBL_SHIPMENT_ID = "ShipmentID";
        public const string DB_FIELD_LBL_TRADING_PARTNER = "TradingPartner";

        //CW 3.4_SQL server 2012 Constants
        public const string DB_FIELD_INT_CLOUD_LOGGING = "IntegrationCloudLogging";
        public const string DB_FIELD_ASYNC_DEFAULT = "ASyncDefault";
        /// <summary>
        /// The ConnectionStringList table constant sits further up, in the connection string list
        /// group.
        /// </summary>
        public const string DB_FIELD_CONNECTIONGSTRING = "ConnectionString";

        // SPROC_AppPoolGet consts
        public const string DB_SPROC_TWK_GET_APPSERVER = "aptc_Twk_GetAppServer";
        /// <summary>
        /// Nav request id and async pool inputs, with an app server URL output.
        /// </summary>
        public const string DB_PARAM_TWK_NAV_REQUEST_ID = "@_iNavRequestId";
        public const string DB_PARAM_ASYNC_APP_POOL = "@_iIsAsyncPool";
        public const string DB_PARAM_OUTPUT_APP_SERVER_URL = "@_oAppServerUrl";

        // Integration Tooling Menu Constants
        public const string DB_SPROC_BSP_INTEGRATION_MENU_LIST = "aptc_Bsp_Integration_Menu_List";

        //Integraton Version Constants
        public const string DB_SPROC_CAPTURE_INT_SVC_VERSION = "aptc_CaptureIntSvcVersion";
        /// <summary>
        /// Version reads, one of them by SignalR id. The three inputs follow.
        /// </summary>
        public const string DB_SPROC_GET_INT_SVC_VERSIONS = "aptc_GetIntSvcVersions";
        public const string DB_SPROC_GET_INT_SVC_VERSION_BY_SIGNALRID = "aptc_GetIntSvcVersionBySignalRId";
        public const string DB_PARAM_INT_SVC_ID = "@_iIntSvcId";
        public const string DB_PARAM_INT_SVC_VERSION = "@_iIntSvcVersion";
        public const string DB_PARAM_SIGNALRID = "@_iSignalRId";

        // IntSvc constants
        public const string DB_DATASET_INT_SVC_INFO = "IntSvcInfo";
        /// <summary>
        /// Id here is the short text "Id". UserName equals DB_FIELD_SESS_USER_NAME and
        /// DB_FIELD_USER_NAME.
        /// </summary>
        public const string DB_FIELD_INT_SVC_INFO_ID = "Id";
        public const string DB_FIELD_INT_SVC_CUST_PROFILE_ID = "CustProfileId";
        public const string DB_FIELD_INT_SVC_ID = "IntSvcId";
        public const string DB_FIELD_INT_SVC_USER_NAME = "UserName";
        public const string DB_FIELD_INT_SVC_VERSION = "IntSvcVersion";
        public const string DB_FIELD_INT_SVC_DATE_ADDED = "DateAdded";
        public const string DB_FIELD_INT_SVC_DATE_MODIFIED = "DateModified";
        public const string DB_FIELD_INT_SVC_DATE_LAST_EVENT = "DateLastEvent";
        public const string DB_FIELD_INT_SVC_SIGNALRID = "SignalRId";

        // intsvc connection constants
        public const string DB_SPROC_INT_SVC_CONNECTION_SET = "aptc_IntSvc_Connection_Set";
        public const string DB_SPROC_INT_SVC_CONNECTION_DELETE = "aptc_IntSvc_Connection_Delete";
        public const string DB_SPROC_INT_SVC_CONNECTION_VERSION_GET = "aptc_IntSvc_ConnectionVersion_Get";
        public const string DB_PARAM_INT_SVC_COMPUTER_NAME = "@_iComputerName";
        public const string DB_PARAM_INT_SVC_ACTIVE_COMPUTER_NAME_OUT = "@_oActiveComputerName";
        public const string DB_PARAM_INT_SVC_VERSION_OUT = "@_oIntSvcVersion";

        //Cloud Integration (API\FlatFile) Constants
        public const string DB_SPROC_TXN_FRAMEWORK_CLOUD_GET = "aptc_Txn_Framework_CloudFormat_Get";
        /// <summary>
        /// Cloud format get procedures for Txn and Prt scopes.
        /// </summary>
        public const string DB_SPROC_PRT_FRAMEWORK_CLOUD_GET = "aptc_Prt_Framework_CloudFormat_Get";
        public const string DB_PARAM_LOG_DATA = "@_iLogData";

        //Integration Cloud Log Constants
        public const string DB_SPROC_LOG_INTERGRATION_CLOUD_LOG_INSERT = "aptc_Lg_IntegrationCloudLog_Insert";

        //Connection String List Constants
        public const string DB_SPROC_TWK_GETCONNECTIONSTRINGLIST = "aptc_Twk_GetConnectionStringList";

        // Perf Log Constants
        public const string DB_PARAM_PERF_LOGID_IN = "@_iLogId";
        public const string DB_PARAM_PERF_LOGID_OUT = "@_oLogId";
        public const string DB_PARAM_PERF_SDKDINTERFACE = "@_iSdkInterface";
        public const string DB_PARAM_PERF_CUSTPROFILEID = "@_iCustProfileId";
        public const string DB_PARAM_PERF_SESSIONID = "@_iSessionId";
        public const string DB_PARAM_PERF_START_TIME = "@_iStartTime";
        public const string DB_PARAM_PERF_END_TIME = "@_iEndTime";
        public const string DB_PARAM_PERF_PROCESS_ID = "@_iProcessID";
        public const string DB_PARAM_PERF_COMPUTER_NAME = "@_iComputerName";
        public const string DB_PARAM_PERF_AVAIL_START_MEMORY = "@_iAvailStartMemory";
        public const string DB_PARAM_PERF_AVAIL_END_MEMORY = "@_iAvailEndMemory";
        public const string DB_PARAM_PERF_REQUEST_SIZE = "@_iRequestSize";
        public const string DB_PARAM_PERF_RESPONSE_SIZE = "@_iResponseSize";
        public const string DB_PARAM_PERF_EXCEPTION = "@_iException";
        public const string DB_PARAM_PERF_EXCEPTION_DETAILS = "@_iExceptionDetails";
        public const string DB_PARAM_PERF_REQUEST = "@_iRequest";
        public const string DB_PARAM_PERF_RESPONSE = "@_iResponse";
        public const string DB_PARAM_PERF_IS_ASYNC = "@_bIsAsyncEvent";
        public const string DB_PARAM_PERF_ASYNC_EVENT_NAME = "@_sAsyncEventName";
        public const string DB_PARAM_PERF_ASYNC_ALERT_ID = "@_iAsyncAlertID";
        public const string DB_PARAM_PERF_TCNET_LOG_ID = "@_iTCNetLogId";
        public const string DB_PARAM_PERF_SOURCE_COMPUTER_NAME = "@_iSourceComputerName";
        public const string DB_PARAM_PERF_REQUEST_ID = "@_iRequestID";
        public const string DB_PARAM_PERF_REQUEST_SEQUENCE_ID = "@_iRequestSequenceID";
        public const string DB_PARAM_PERF_HJ_SESSION_ID = "@_iHJSessionID";
        public const string DB_PARAM_PERF_CLIENT_TYPE = "@_iClientType";
        /// <summary>
        /// The insert procedure filed with the performance parameters above.
        /// </summary>
        public const string DB_SPROC_PERF_LOG_INSERT = "aptc_Performance_Log_Insert";

        //Environment properties get consts
        public const string DB_PARAM_PROP_KEY = "@_iPropKey";
        /// <summary>
        /// Key and machine inputs, with a value output.
        /// </summary>
        public const string DB_PARAM_PROP_VALUE = "@_oValue";
        public const string DB_PARAM_MACHINE_NAME = "@_iMachineName";
        public const string DB_SPROC_ENV_PROP_GET = "aptc_Twk_GetEnvironmentProperty";

        // Get Package Batch Status
        public const string DB_FIELD_FILE_NAME = "FileName";
        /// <summary>
        /// The company procedures below read by id, by name and all ids, and check for cloud flat
        /// file or AS2 formats.
        /// </summary>
        public const string DB_FIELD_BATCH_GUID = "BatchGuid";
        public const string DB_PARAM_COMPANY_ID = "@_iCompanyID";
        public const string DB_PARAM_COMPANY_NAME = "@_iCompanyName";
        public const string DB_SPROC_BSP_COMPANY_ID_GET = "aptc_Bsp_Company_CompanyID_Get";
        public const string DB_SPROC_BSP_COMPANY_NAME_GET = "aptc_Bsp_Company_Name_Get";
        public const string DB_SPROC_BSP_COMPANY_ALL_IDS_GET = "aptc_Bsp_Company_All_IDs_Get";
        public const string DB_SPROC_BSP_COMPANY_HAS_CLOUD_FF_FORMATS = "aptc_Bsp_Company_HasCloudFlatFileFormats";
        public const string DB_SPROC_BSP_COMPANY_HAS_AS2_FORMATS = "aptc_Bsp_Company_HasAS2FileFormats";        

        // XEDI Constants
        public const string DB_PARAM_FILE_NAME = "@_sFileName";
        public const string DB_PARAM_FOR_DOC_CONVERTER_WS = "@_iForDocConverterWs";
        public const string DB_PARAM_FILE_NAMES = "@_iFileNames";
        public const string DB_PARAM_BATCH_GUID = "@_iBatchGuid";
        public const string DB_PARAM_XEDI_DATA = "@_xXediData";
        public const string DB_PARAM_PARTNER_PROFILE_ID = "@_iPartnerProfileId";
        public const string DB_PARAM_PARTNER_NAME = "@_iPartnerName";
        public const string DB_PARAM_LABEL_PROFILEID = "@_iProfileId";
        public const string DB_PARAM_ERROR_MESSAGE = "@_iErrorMessage";
        public const string DB_PARAM_OUTPUT_XEDI_DATA = "@_oXediData";
        public const string DB_PARAM_DATE_SUBMITTED = "@_iDateSubmitted";
        public const string DB_PARAM_GVSTXNIDS = "@_iIntegratorInstanceTxnIDsInxEDI";
        public const string DB_PARAM_EDI_DOCUMENT_TYPE = "@_iEDIDocumentType";
        public const string DB_PARAM_ISA_CONTROL_NUMBER = "@_iISAControlNumber";
        public const string DB_PARAM_GS_CONTROL_NUMBER = "@_iGSControlNumber";

        public const string DB_FIELD_DATE_SUBMITTED = "DateSubmitted";
        public const string DB_FIELD_TM_SERVER = "TMServer";
        public const string DB_FIELD_TM_FILE_LOG_ID = "TMFileLogID";
        public const string DB_FIELD_XEDI_DATA = "XediData";
        /// <summary>
        /// Status update comes in four forms: single, Batch, Multiple and
        /// MultipleFile_SingleStatus.
        /// </summary>
        public const string DB_SPROC_TRANSACTION_QUEUE_STATUS_UPDATE = "aptc_Twk_TransactionQueue_StatusUpdate";
        public const string DB_SPROC_TRANSACTION_QUEUE_STATUS_UPDATE_BATCH = "aptc_Twk_TransactionQueue_StatusUpdate_Batch";
        public const string DB_SPROC_TRANSACTION_QUEUE_STATUS_UPDATE_MULTIPLE = "aptc_Twk_TransactionQueue_StatusUpdate_Multiple";
        public const string DB_SPROC_TRANSACTION_QUEUE_STATUS_UPDATE_MULTIPLE_FILE_SINGLE_STATUS = "aptc_Twk_TransactionQueue_StatusUpdate_MultipleFile_SingleStatus";
        public const string DB_SPROC_TRANSACTION_QUEUE_SET = "aptc_Twk_TransactionQueue_Set";
        public const string DB_SPROC_TRANSACTION_QUEUE_DELETE = "aptc_Twk_TransactionQueue_Delete";
        public const string DB_SPROC_TRANSACTION_QUEUE_STATUS_GET = "aptc_Twk_TransactionQueue_StatusGet";
        public const string DB_SPROC_TRANSACTION_QUEUE_GET = "aptc_Twk_TransactionQueue_Get";
        /// <summary>
        /// DB_SPROC_TRANSACTION_QUEUE_GET_RAWDATA a few lines down holds this exact procedure text,
        /// so both constants name one procedure.
        /// </summary>
        public const string DB_SPROC_TRANSACTION_QUEUE_GET_DATA_FOR_RAW_TM_VIEW = "aptc_Twk_TransactionQueue_GetDataForTMRawDataView";
        public const string DB_SPROC_TRANSACTION_QUEUE_UPDATE_XEDIDATA = "aptc_Twk_TransactionQueue_UpdateXediData";
        public const string DB_SPROC_TRANSACTION_QUEUE_GET_PSDTOOL = "aptc_Twk_TransactionQueue_Get_PSDTool";
        public const string DB_SPROC_TRANSACTION_QUEUE_GET_ORPHANS = "aptc_Twk_TransactionQueue_Get_Orphans";
        public const string DB_SPROC_TRANSACTION_QUEUE_ARCHIVE_ADD = "aptc_TransactionQueue_Archive_Add";
        public const string DB_SPROC_TRANSACTION_QUEUE_GET_RAWDATA = "aptc_Twk_TransactionQueue_GetDataForTMRawDataView";

        /// <summary>
        /// The DataSet and table share the text ActiveSessions.
        /// </summary>
        public const string DB_DATASET_ACTIVE_SESSIONS = "ActiveSessions";
        public const string DB_TABLE_ACTIVE_SESSIONS = "ActiveSessions";
        public const string DB_FIELD_SESS_CUST_PROFILE_ID = "CustProfileId";
        public const string DB_FIELD_SESS_SESSION_ID = "SessionId";
        public const string DB_FIELD_SESS_USER_NAME = "UserName";
        public const string DB_FIELD_SESS_CREATE_TIME = "CreateTime";
        public const string DB_FIELD_SESS_LAST_ACCESS = "LastAccess";

        //Item Audit Log Constants
        public const string DB_PARAM_ITEM_AUDIT_LOG_ID = "@_iLogId";
        public const string DB_PARAM_ITEM_AUDIT_LOG_TIME = "@_iLogTime";
        public const string DB_PARAM_ITEM_AUDIT_ACTION = "@_iAction";
        public const string DB_PARAM_ITEM_AUDIT_CUST_PROFILE_ID = "@_iCustProfileId";
        public const string DB_PARAM_ITEM_AUDIT_PARTNER_CONFIG_ID = "@_iPartnerConfigId";
        public const string DB_PARAM_ITEM_AUDIT_ITEM_CATALOG_ID = "@_iItemCatalogId";
        public const string DB_PARAM_ITEM_AUDIT_TXN_COUNT = "@_iTxnCount";
        public const string DB_PARAM_ITEM_AUDIT_ITEM_COUNT = "@_iItemCount";
        public const string DB_PARAM_ITEM_AUDIT_UNIQUE_ITEM_COUNT = "@_iUniqueItemCount";
        public const string DB_SPROC_ITEM_AUDIT_INSERT = "aptc_Item_Audit_Log_Insert";

        //Reporting Item Audit Log Constants
        public const string DB_PARAM_RPT_ITEM_AUDIT_TXN_ID = "@_iTxnId";
        public const string DB_PARAM_RPT_ITEM_AUDIT_CUST_PROFILE_ID = "@_iCustProfileId";
        public const string DB_PARAM_RPT_ITEM_AUDIT_PARTNER_CONFIG_ID = "@_iPartnerConfigId";
        public const string DB_PARAM_RPT_ITEM_AUDIT_ITEM_CATALOG_ID = "@_iItemCatalogId";
        public const string DB_PARAM_RPT_ITEM_AUDIT_PRIMARY_ITEM_ID = "@_iPrimaryItemId";
        public const string DB_SPROC_RPT_ITEM_AUDIT_INSERT = "aptc_Rpt_Item_Audit_Insert";

        //For Transaction data options
        public const string DB_PARAM_TXN_INCLUDE_TXNDATA = "@_iIncludeTxnData";
        //Table Limit Constants
        public const string DB_SPROC_UPDATE_STATS_ADDRESSES = "aptc_Txn_Addresses_Update_Statistics";
        /// <summary>
        /// Five update-statistics procedures come with four table limit inputs after them, one
        /// covering lookups.
        /// </summary>
        public const string DB_SPROC_UPDATE_STATS_PARTNER_LOOKUPS = "aptc_Txn_PartnerLookups_Update_Statistics";
        public const string DB_SPROC_UPDATE_STATS_COMPANY_LOOKUPS = "aptc_Txn_CompanyLookups_Update_Statistics";
        public const string DB_SPROC_UPDATE_STATS_ITEMS = "aptc_Txn_ItemCatalog_Update_Statistics";
        public const string DB_SPROC_UPDATE_STATS_GL_ACCOUNTS = "aptc_Txn_ItemGlAccount_Update_Statistics";
        public const string DB_PARAM_TBL_LIMIT_ADDRESSES = "@_iAddressTableLimit";
        public const string DB_PARAM_TBL_LIMIT_LOOKUPS = "@_iLookupTableLimit";
        public const string DB_PARAM_TBL_LIMIT_ITEMS = "@_iItemTableLimit";
        public const string DB_PARAM_TBL_LIMIT_GL_ACCOUNTS = "@_iGlAccountTableLimit";

        //Item search store proc
        public const string DB_SPROC_TXN_ITEM_SEARCH_PRIMARY = "aptc_Txn_Item_Search_By_PrimaryItemValue";
        /// <summary>
        /// Item search by translation value, beside the search by primary value above. The field
        /// and value inputs follow.
        /// </summary>
        public const string DB_SPROC_TXN_ITEM_SEARCH_TRANSLATION = "aptc_Txn_Item_Search_By_TranslationValue";
        public const string DB_PARAM_ITEM_FIELD = "@_iItemField";
        public const string DB_PARAM_ITEM_VALUE = "@_iItemValue";

        //Address search store proc
        public const string DB_SPROC_TXN_ADDRESS_SEARCH_EDI_ADDRESS_CODE = "aptc_Txn_Address_Search_By_EdiAddressCode";
        /// <summary>
        /// Address searches by business system code, postal code, id and default, beside the EDI
        /// code search above.
        /// </summary>
        public const string DB_SPROC_TXN_ADDRESS_SEARCH_BUS_SYSTEM_CODE = "aptc_Txn_Address_Search_By_BusinessSystemCode";
        public const string DB_SPROC_TXN_ADDRESS_SEARCH_POSTAL_CODE = "aptc_Txn_Address_Search_By_PostalCode";
        public const string DB_SPROC_TXN_ADDRESS_SEARCH_ADDRESS_ID = "aptc_Txn_Address_Search_By_AddressId";
        public const string DB_SPROC_TXN_ADDRESS_SEARCH_DEFAULT = "aptc_Txn_Address_Search_By_Default";
        public const string DB_PARAM_ADDR_TYPE = "@_iAddrType";
        public const string DB_PARAM_ADDR_CODE = "@_iAddrCode";
        public const string DB_PARAM_ADDR_ID = "@_iAddrId";

        //GL Account search store procs
        public const string DB_SPROC_TXN_ITEM_GL_SEARCH = "aptc_Txn_ItemGlAccount_Search_By_Item";

        //Lookups search store procs
        public const string DB_SPROC_TXN_LOOKUP_SEARCH_PARTNER_INTERNAL = "aptc_Txn_Lookups_Search_Partner_By_InternalValue";
        /// <summary>
        /// Lookup searches cover partner and company scopes by internal and external value, four
        /// procedures with name and value inputs.
        /// </summary>
        public const string DB_SPROC_TXN_LOOKUP_SEARCH_PARTNER_EXTERNAL = "aptc_Txn_Lookups_Search_Partner_By_ExternalValue";
        public const string DB_SPROC_TXN_LOOKUP_SEARCH_COMPANY_INTERNAL = "aptc_Txn_Lookups_Search_Company_By_InternalValue";
        public const string DB_SPROC_TXN_LOOKUP_SEARCH_COMPANY_EXTERNAL = "aptc_Txn_Lookups_Search_Company_By_ExternalValue";
        public const string DB_PARAM_LOOKUP_NAME = "@_iLookupName";
        public const string DB_PARAM_LOOKUP_VALUE = "@_iLookupValue";

        // Batch Contants - Replaces Summary Rows
        public const string DB_SPROC_TXN_FRAMEWORK_BATCH_SET = "aptc_Txn_Framework_Batch_Set";
        public const string DB_SPROC_TXN_FRAMEWORK_BATCH_GET = "aptc_Txn_Framework_Batch_Get";
        public const string DB_SPROC_TXN_FRAMEWORK_BATCH_CLEANUP = "aptc_Txn_Framework_Batch_Cleanup";
        public const string DB_SPROC_TXN_FRAMEWORK_BATCH_ROLLBACK = "aptc_Txn_Framework_Batch_Rollback";
        public const string DB_SPROC_TXN_FRAMEWORK_BATCH_STATUS_SET = "aptc_Txn_Framework_Batch_Status_Set";
        public const string DB_PARAM_BATCH_ID = "@_iBatchID";
        public const string DB_PARAM_BATCH_SEQUENCE_ID = "@_iBatchSequenceID";
        public const string DB_PARAM_TXN_SEQUENCE_ID = "@_iTxnSequenceID";
        public const string DB_PARAM_CONSOLIDATION_KEY = "@_iConsolidationKey";
        public const string DB_PARAM_RESPONSE_DATA = "@_iResponseData";
        public const string DB_PARAM_ROLLBACK = "@_iRollback";
        public const string DB_PARAM_REMOVE_ON_ROLLBACK = "@_iRemoveOnRollback";
        public const string DB_PARAM_ASYNC_PREPARE_COMPLETE = "@_bAsyncPrepareComplete";
        public const string DB_PARAM_ASYNC_FINALIZE_COMPLETE = "@_bAsyncFinalizeComplete";
        public const string DB_PARAM_LOCK = "@_iLock";
        /// <summary>
        /// The DataSet and table share the text BatchFrameworkData.
        /// </summary>
        public const string DB_DATASETNAME_BATCH_FRAMEWORK_DATA = "BatchFrameworkData";
        public const string DB_TABLENAME_BATCH_FRAMEWORK_DATA = "BatchFrameworkData";
        public const string DB_FIELD_CONSOLIDATION_KEY = "ConsolidationKey";
        public const string DB_FIELD_RESPONSE_DATA = "ResponseData";
        public const string DB_FIELD_BATCH_SEQUENCE_ID = "BatchSequenceID";
        public const string DB_FIELD_TXN_SEQUENCE_ID = "TxnSequenceID";
        public const string DB_FIELD_BATCH_ID = "BatchID";
        public const string DB_FIELD_ROLLBACK = "Rollback";
        public const string DB_FIELD_REMOVE_ON_ROLLBACK = "RemoveOnRollback";
        public const string DB_FIELD_CANCELLED = "Cancelled";
        public const string DB_FIELD_ASYNC_PREPARE_COMPLETE = "AsyncPrepareComplete";
        public const string DB_FIELD_ASYNC_FINALIZE_COMPLETE = "AsyncFinalizeComplete";

        // For Product Key
        public const string DB_SPROC_CUST_PRODUCT_KEY_GET = "aptc_Cust_Profile_ProductKey_Get";
        public const string DB_PARAM_CUST_PRODUCT_PROFILE_ID = "@_iCustProfileId";
        public const string DB_PARAM_CUST_PROFILE_PRODUCT_KEY = "@_oProfileProductKey";

        // FlatFile monitoring constants
        public const string DB_FIELD_FLAT_FILE_ID = "FlatFileID";
        public const string DB_FIELD_FLAT_FILE_NAME = "FlatFileName";
        public const string DB_FIELD_COMPLETED = "Completed";
        public const string DB_FIELD_SUCCEEDED = "Succeeded";
        public const string DB_FIELD_FAILED = "Failed";
        public const string DB_PARAM_FLAT_FILE_ID = "@_oFlatFileID";
        public const string DB_PARAM_FLAT_FILE_NAME = "@_sFlatFileName";
        public const string DB_PARAM_SUCCEEDED = "@_bSucceeded";
        public const string DB_PARAM_FLAT_FILES_XML = "@_xmlFlatFiles";
        /// <summary>
        /// DB_SPROC_FLAT_FILE_ADD and DB_SPROC_FLAT_FILES_ADD differ by one "S" in the constant and
        /// by FlatFileData versus FlatFiles in the text, so they name different procedures.
        /// </summary>
        public const string DB_SPROC_FLAT_FILES_ADD = "aptc_Txn_FlatFiles_Add";
        public const string DB_SPROC_FLAT_FILES_UPDATE = "aptc_Txn_FlatFiles_Update";
        public const string DB_SPROC_FLAT_FILE_ADD  = "aptc_Txn_FlatFileData_Add";
        public const string DB_SPROC_FLAT_FILE_STATUS_UPDATE = "aptc_Txn_FlatFileData_Status_Update";
        public const string DB_SPROC_FLAT_FILE_STATUS_GET = "aptc_Txn_FlatFileData_Status_Get";
        public const string DB_SPROC_FLAT_FILES_DELETE = "aptc_Txn_FlatFileData_Delete";

        /// <summary>
        /// These columns are followed by async event procedures for get, cancel, abort, a
        /// cancellation check and a status set.
        /// </summary>
        public const string DB_FIELD_LOG_ID = "LogId";
        public const string DB_FIELD_REQUEST = "Request";
        public const string DB_FIELD_RESPONSE = "Response";
        public const string DB_FIELD_SYSAC_PER_LOG_ID = "PerformanceLogId";
        public const string DB_SPROC_GET_ASYNC_EVENTS = "aptc_Performance_Log_AsyncEvents_Get";
        public const string DB_SPROC_GET_SYSACT_BY_PERF_LOGID = "aptc_Lg_Log_Get_By_PerformanceLogIDs";
        public const string DB_SPROC_SET_ASYNC_EVENT_CANCELLED = "aptc_Performance_Log_AsyncEvents_Cancel";
        public const string DB_SPROC_SET_ASYNC_EVENT_ABORT = "aptc_Performance_Log_AsyncEvents_Abort";
        public const string DB_SPROC_GET_ASYNC_EVENT_IS_CANCELLED = "aptc_Performance_Log_AsyncEvent_Is_Cancelled_Get";
        public const string DB_SPROC_SET_ASYNC_EVENT_STATUS = "aptc_Performance_Log_AsyncStatus_Set";

        /// <summary>
        /// Shipping import type columns, local and cloud.
        /// </summary>
        public const string DB_FIELD_SHIPPING_IMPORT_TYPE = "ShippingImportType";
        public const string DB_FIELD_CLOUD_SHIP_IMPORT_TYPE = "CloudShippingImportType";

        //Framework Perf Log constants
        public const string DB_PARAM_ASYNC_EVENTID = "@_iAsyncEventId";
        public const string DB_PARAM_ASYNC_EVENTID_OUT =  "@_oAsyncEventId";
        public const string DB_PARAM_ASYNC_CUST_PROFILE_ID = "@_iCustProfileId";
        public const string DB_PARAM_ASYNC_SESSION_ID = "@_iSessionId";
        public const string DB_PARAM_ASYNC_USERNAME = "@_iUserName";
        public const string DB_PARAM_ASYNC_USERNAME_OUT = "@_oUserName";
        public const string DB_PARAM_ASYNC_COMPUTER_NAME = "@_iComputerName";
        public const string DB_PARAM_ASYNC_STATUS = "@_iStatus";
        public const string DB_PARAM_ASYNC_STATUS_OUT = "@_oStatus";
        public const string DB_PARAM_ASYNC_SUBMISSION_TIME = "@_iSubmissionTime";
        public const string DB_PARAM_ASYNC_START_TIME = "@_iStartTime";
        public const string DB_PARAM_ASYNC_END_TIME = "@_iEndTime";
        public const string DB_PARAM_ASYNC_EVENT_ID = "@_iEventID";
        public const string DB_PARAM_ASYNC_MODE = "@_iMode";
        public const string DB_PARAM_ASYNC_REQUEST_ID = "@_iRequestID";
        public const string DB_PARAM_ASYNC_REQUEST_SEQUENCE_ID = "@_iRequestSequenceID";
        public const string DB_PARAM_ASYNC_SDK_INTERFACE = "@_iSdkInterface";
        public const string DB_PARAM_ASYNC_EVENT_NAME = "@_iAsyncEventName";
        public const string DB_PARAM_ASYNC_REQUEST = "@_iRequest";
        public const string DB_PARAM_ASYNC_REQUEST_OUT = "@_oRequest";
        public const string DB_PARAM_ASYNC_RESPONSE = "@_iResponse";
        public const string DB_PARAM_ASYNC_RESPONSE_OUT = "@_oResponse";
        public const string DB_PARAM_ASYNC_UPDATE_HEARTBEAT = "@_iUpdateHeartbeat";
        /// <summary>
        /// DB_TABLE_EXPORT_EXCLUDE_TXN_LOCKS holds the matching text "ExcludeExportTxnLocks"
        /// without the prefix.
        /// </summary>
        public const string DB_PARAM_ASYNC_EXCLUDE_TXN_LOCKS = "@_iExcludeExportTxnLocks";
        public const string DB_PARAM_ASYNC_REQUEST_ID_OUT = "@_oRequestID";
        public const string DB_PARAM_ASYNC_REQUEST_SEQUENCE_ID_OUT = "@_oRequestSequenceID";
        /// <summary>
        /// Async event procedures: get, set, update, start, cancel, complete and list, plus get/set
        /// pairs for status and response and a request get.
        /// </summary>
        public const string DB_SPROC_ASYNC_EVENT_GET = "aptc_AsyncEvent_Get";
        public const string DB_SPROC_ASYNC_EVENT_SET = "aptc_AsyncEvent_Set";
        public const string DB_SPROC_ASYNC_EVENT_UPDATE = "aptc_AsyncEvent_Update";
        public const string DB_SPROC_ASYNC_EVENT_START = "aptc_AsyncEvent_Start";
        public const string DB_SPROC_ASYNC_EVENT_CANCEL = "aptc_AsyncEvent_Cancel";
        public const string DB_SPROC_ASYNC_EVENT_COMPLETE = "aptc_AsyncEvent_Complete";
        public const string DB_SPROC_ASYNC_EVENT_LIST = "aptc_AsyncEvent_List";
        public const string DB_SPROC_ASYNC_EVENT_STATUS_GET = "aptc_AsyncEvent_Status_Get";
        public const string DB_SPROC_ASYNC_EVENT_STATUS_SET = "aptc_AsyncEvent_Status_Set";
        public const string DB_SPROC_ASYNC_EVENT_REQUEST_GET = "aptc_AsyncEvent_Request_Get";
        public const string DB_SPROC_ASYNC_EVENT_RESPONSE_GET = "aptc_AsyncEvent_Response_Get";
        public const string DB_SPROC_ASYNC_EVENT_RESPONSE_SET = "aptc_AsyncEvent_Response_Set";
        public const string DB_FIELD_ASYNC_EVENT_ID = "AsyncEventID";

        //locks
        public const string DB_SPROC_SSN_LOCKS_GET = "aptc_Ssn_Locks_Get";
        /// <summary>
        /// The DataSet filed with the locks get procedure above.
        /// </summary>
        public const string DB_DATASET_LOCKS = "Locks";

        // Duplicate EDI Document Numbers
        public const string DB_FIELD_EDI_DOC_NUM = "EdiDocNum";

        /// <summary>
        /// A schema-qualified table type name, with "dbo." as part of the text.
        /// </summary>
        public const string DB_TYPE_GENERIC_ID_TABLE = "dbo.aptc_GenericIDTable";

        // For Auto Turnaround
        public const string DB_SPROC_FLAG_AUTO_TURNAROUND = "aptc_Txn_Flag_AutoTurnaround";

        public const string DB_TYPE_TXN_AND_COMP_TABLE = "dbo.aptc_TxnAndCompanyTable";

        //For Fulfillment Multi-File
        public const string DB_SPROC_FLAG_MULTI_FULFILLMENT_EXPORT_STATUS = "aptc_Txn_Flag_Multi_FulfillmentExportStatus";

        //For enabling technical ack for file deleted semantic
        public const string DB_SPROC_TXN_GET_TYPES = "aptc_Txn_GetTypes";

        // Acknowledgement constants.
        public const string DB_SPROC_ACK_QUEUE_INSERT = "aptc_Acknowledgement_Queue_Insert";
        /// <summary>
        /// These acknowledgement procedures are followed by their inputs and outputs.
        /// </summary>
        public const string DB_SPROC_ACK_QUEUE_GET = "aptc_Acknowledgement_Queue_Get";
        public const string DB_SPROC_ACK_BEGIN_PROCESSING = "aptc_Acknowledgement_Begin_Processing";
        public const string DB_SPROC_ACK_END_PROCESSING = "aptc_Acknowledgement_End_Processing";
        public const string DB_SPROC_ACK_SET_ALARM = "aptc_Acknowledgement_Set_Alarm";
        public const string DB_SPROC_ACK_ORPHANS_PROCESS = "aptc_Acknowledgement_Orphans_Process";
        public const string DB_SPROC_ACK_SET_PULSE = "aptc_Ack_Pulse_Set";
        public const string DB_SPROC_ACK_IS_READY_TO_PROCESS = "aptc_Ack_IsReadyToProcess";
        /// <summary>
        /// Rate, threshold and retry inputs filed with the acknowledgement procedures.
        /// </summary>
        public const string DB_PARAM_ALARM_TIME = "@_iAlarmTime";
        public const string DB_PARAM_PULSE_RATE = "@_iPulseRate";
        public const string DB_PARAM_PROCESSING_ACK_ID = "@_iProcessingAckID";
        public const string DB_PARAM_ACTIVE_REQ_RATE = "@_iActiveReqRate";
        public const string DB_PARAM_SEND_COUNT_THRESHOLD = "@_iSendCountThreshold";
        public const string DB_PARAM_IS_RETRY = "@_iIsRetry";
        public const string DB_OUT_PARAM_READY_TO_PROCESS = "@_oReadyToProcess";
        public const string DB_OUT_PARAM_ALREADY_PROCESSING = "@_oAlreadyProcessing";
        public const string DB_OUT_PARAM_ACK_PROCESSING_ID = "_oProcessingAckID";
        /// <summary>
        /// The processing ack id table parameter, its type and its ProcessingAckID column. The
        /// singular input is DB_PARAM_PROCESSING_ACK_ID.
        /// </summary>
        public const string DB_PARAM_PROCESSING_ACK_ID_TABLE = "@_iProcessingAckIDs";
        public const string DB_TYPE_PROCESSING_ACK_ID_TABLE = "dbo.aptc_ProcessingAckID_Table";
        public const string DB_FIELD_PROCESSING_ACK_ID = "ProcessingAckID";

        //Transaction and Data Transaction Field empowerment
        //Data Tranform services
        public const string SPROC_TXN_DATA_GET = "aptc_Txn_Data_Get";

        //Obfuscation procedure
        public const string SPROC_TXN_OBFUSCATION_TXNDATA_SAVE = "aptc_Txn_Obfuscated_TxnData_Save";

        public const string DB_SPROC_MIGRATIONSERVICE_GETEVENTLOCKABLE = "aptc_MigrationService_GetEventLockable";

        // Migration Service (aptc_MS) proc constants
        public const string DB_SPROC_MIGRATIONSERVICE_LOCKS_GET = "aptc_MigrationService_Lock_Get";
        
        public const string DB_OUT_PARAM_LOCK = "@_oLock";
        public const string DB_OUT_PARAM_LOCKTYPE = "@_oLockType";

        //Added EDI Partner Name for Mapper in Batch Upload
        public const string DB_IN_PARAM_SDKINTERFACE = "@_iSDKInterface";

        //Create command mapper inerfaces
        public const string DB_TABLE_GLACCOUNTS = "GLAccounts";
        /// <summary>
        /// GL columns in this table use short texts such as "Income" and "Expense", unlike
        /// GLIncomeAccount elsewhere. The trading partner and company variants below use full
        /// texts.
        /// </summary>
        public const string DB_FIELD_INCOME_ACCOUNT = "Income";
        public const string DB_FIELD_EXPENSE_ACCOUNT = "Expense";
        public const string DB_FIELD_COSTOFSALES_ACCOUNT = "CostOfSales";
        public const string DB_FIELD_RECEIVABLES_ACCOUNT = "Receivables";
        public const string DB_FIELD_PAYABLES_ACCOUNT = "Payables";
        public const string DB_FIELD_TP_INCOME_ACCOUNT = "TradingPartnerIncomeAccount";
        public const string DB_FIELD_TP_EXPENSE_ACCOUNT = "TradingPartnerExpenseAccount";
        public const string DB_FIELD_COMPANY_INCOME_ACCOUNT = "CompanyIncomeAccount";
        public const string DB_FIELD_COMPANY_EXPENSE_ACCOUNT = "CompanyExpenseAccount";
        public const string DB_FIELD_COMPANY_PAYABLES_ACCOUNT = "CompanyPayablesAccount";
        public const string DB_FIELD_COMPANY_RECEIVABLES_ACCOUNT = "CompanyReceivablesAccount";
        public const string DB_FIELD_DEFAULT_NAME = "DefaultName";
        public const string DB_FIELD_DEFAULT_VALUE = "DefaultValue";

        public const string DB_PARAM_GLACCOUNT = "@_iGLAccount";

        //SHA Upgrade tooling constants
        public const string DB_SPROC_UT_PARTNETSETUP_SEARCH_INBOUND = "aptc_UpgradeTooling_PartnerSetups_Search_Inbound";
        /// <summary>
        /// The item GL accounts search carries an extra Txn part in its procedure text.
        /// </summary>
        public const string DB_SPROC_UT_PARTNETSETUP_SEARCH_OUTBOUND = "aptc_UpgradeTooling_PartnerSetups_Search_Outbound";
        public const string DB_SPROC_UT_LOOKUPS_SEARCH = "aptc_UpgradeTooling_Lookups_Search";
        public const string DB_SPROC_UT_DEFAULTS_SEARCH = "aptc_UpgradeTooling_Defaults_Search";
        public const string DB_SPROC_UT_ITEMGLACCOUNTS_SEARCH = "aptc_Txn_UpgradeTooling_ItemGLAccounts_Search";

        /// <summary>
        /// CustomExportFileNames below equals DB_TABLE_CUSTOM_EXPORT_FILE_NAMES.
        /// </summary>
        public const string DB_DATATABLE_TXNPLUGINMAP = "TxnPluginMap";
        public const string DB_DATATABLE_TOKENINFOPERMAP = "TokenInfoPerMap";
        public const string DB_DATATABLE_NAME_CUSTOMEXPORTFILENAMES = "CustomExportFileNames";
        public const string DB_TABLE_FLATFILE_DOC_FORMATS = "FlatFileDocFormats";

        //columns of token information data table
        public const string DB_DATATABLE_COLUMN_TOKENID = "TokenID";
        /// <summary>
        /// FilePosition through FieldValueDateFormat repeat the partner custom export file name
        /// columns. PlugInConfigID repeats DB_FIELD_TXN_PLUGIN_CONFIG_ID.
        /// </summary>
        public const string DB_DATATABLE_COLUMN_TOKENDISPLAYNAME = "TokenDisplayName";
        public const string DB_DATATABLE_COLUMN_TOKENTYPEISDATE = "TokenTypeIsDate";
        public const string DB_DATATABLE_COLUMN_EPPDOCUMENTTYPE = "EPPDocumentType";
        public const string DB_DATATABLE_COLUMN_FILEPOSITION = "FilePosition";
        public const string DB_DATATABLE_COLUMN_FIELDCATEGORY = "FieldCategory";
        public const string DB_DATATABLE_COLUMN_FIELDVALUE = "FieldValue";
        public const string DB_DATATABLE_COLUMN_FIELDVALUEDATEFORMAT = "FieldValueDateFormat";
        public const string DB_DATATABLE_COLUMN_TOKENNOLONGEREXISTSINMAP = "TokenNoLongerExistsInMap";
        public const string DB_DATATABLE_COLUMN_TOKENCAPTION = "TokenCaption";
        public const string DB_DATATABLE_COLUMN_EDIALIAS = "EdiAlias";
        public const string DB_DATATABLE_COLUMN_PLUGINCONFIG = "PlugInConfigID";

        // Trading Partner Token Inbound
        public const string DB_SPROC_BSP_LU_TRADING_PARTNER_TOKENS_GET_INBOUND_TOKEN_CAPTIONS = "aptc_BSP_Lu_TradingPartnerTokens_GetInboundTokenCaptions";
        /// <summary>
        /// The plural profile ids input pairs with DB_PARAM_TRADING_PARTNER_PROFILE_ID.
        /// </summary>
        public const string DB_TABLE_INBOUND_TOKEN_CAPTIONS = "InboundTokenCaptions";
        public const string DB_PARAM_TRADING_PARTNER_PROFILE_IDS = "@_iTradingPartnerProfileIDs";

        //SHA Upgrade tooling constants
        public const string DB_SPROC_TCNETMAIN_GET_DEFAULT_DELIMITER_PARAMS = "ap_Rel_Default_SetDelimiters_Params_Get";
        /// <summary>
        /// These parameters use a bare "@" with no "_i", and the procedure just above starts "ap_"
        /// rather than "aptc_", so they follow a different naming set from the rest of the class.
        /// </summary>
        public const string DB_PARAM_TCNET_PARTNER_PROFILE_ID = "@PartnerProfileId";
        public const string DB_PARAM_CUSTOMER_PROFILE_ID = "@CustProfileId";
        public const string DB_PARAM_TRANSACTION_TYPE = "@TxnType";
        public const string DB_PARAM_TRANSACTION_STANDARD = "@TxnStandard";
        public const string DB_PARAM_TRANSACTION_VERSION = "@TxnVersion";
        public const string DB_DATATABLE_NAME_DEFAULTDELIMITERS = "DefaultDelimiters";

        //Date Code Regex
        public const string DATECODE_TWO_DIGIT_YEAR = "{%y}";
        /// <summary>
        /// Each date code is literal text in braces with a percent sign, and case selects the
        /// field. "{%y}" just above is the two-digit year, "{%Y}" the four-digit year, "{%m}" the
        /// month name and "{%M}" the month number, so matching must keep case.
        /// </summary>
        public const string DATECODE_FOUR_DIGIT_YEAR = "{%Y}";
        public const string DATECODE_ABBREVIATED_MONTH_NAME = "{%m}";
        public const string DATECODE_MONTH_AS_NUMBER = "{%M}";
        public const string DATECODE_ABBREVIATED_DAY_NAME = "{%d}";
        /// <summary>
        /// Day codes follow the same rule: "{%d}" is the abbreviated day name and "{%D}" the day
        /// number. The time codes "{%H}", "{%N}" and "{%S}" are all upper case, with N for minutes
        /// since M is the month number.
        /// </summary>
        public const string DATECODE_DAY_AS_NUMBER = "{%D}";
        public const string DATECODE_HOUR_24_HOUR_FORMAT = "{%H}";
        public const string DATECODE_MINUTES_BASE60 = "{%N}";
        public const string DATECODE_SECONDS_BASE60 = "{%S}";
    }
}
