/*
 * Loads address, item and partner-name lists through a framework interface object and wraps each
 * reply in a Response that names a user control and carries its data. Each list method first
 * stores the request's partner config ID, session data and control dates in instance fields. It
 * then sends a reduced plugin request through ProcessRequest and, if that status is not
 * Successful, returns the plugin response unchanged. Otherwise it builds a new
 * TcFrameworkInterface, attaches its configuration, format and logging handlers, calls the
 * matching framework method, reads the returned XML into a DataSet, and copies the plugin
 * response's fields onto a new Response. Every call overwrites shared fields such as
 * pluginResponse, oInterface, oFrameworkResponse and dsFrameworkData, so overlapping calls on one
 * instance would overwrite each other's state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using BrateVex.Platform.FormatMapper;
using System.Net.Security;

using BrateVex.Pub.Common;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Config;
using BrateVex.Pub.Common.DataObjects.dsoItemSync;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Common.DataObjects.dsoAddressSync;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoCustomerAddresses;
using BrateVex.Pub.Common.DataObjects.dsoLabelData;
using BrateVex.Pub.Common.DataObjects.dsoLabelTemplates;
using BrateVex.Pub.Common.DataObjects.dsoPartnerCounters;
using BrateVex.Pub.Common.DataObjects.dsoCompanyCounters;
using BrateVex.Pub.Common.Utils;
using BrateVex.Pub.Common.EventLogID;
using BrateVex.Pub.Log;
using EldeNix.Encoding;
using EldeNix.Utils;
using System.ServiceModel;
using System.Management;
using System.Configuration.Install;
using Newtonsoft.Json;
using System.Diagnostics.Eventing.Reader;
using BrateVex.Pub.Integration;
using BrateVex.Svcs.WAWF;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Drawing.Text;
using System.Reflection.Emit;

namespace LanleTix
{
    public partial class Sdk
    {
        #region Members

        /// <summary> Event delegate for Async Event Status</summary>
        public delegate void AsyncEventStatusUpdate(object sender, AsyncEventStatusArgs e);
        /// <summary>
        /// Public event for Asynchronous event status 
        /// </summary>
        public event AsyncEventStatusUpdate OnUpdateAsyncEventStatus;
        private TxnEventArgs txnExportStatusUpdate;
        /// <summary>
        /// Set to a new instance by each list method, so handlers attached in one call are never
        /// added again to the object used by a later call.
        /// </summary>
        private TcFrameworkInterface oInterface;
        /// <summary>
        /// XML node last returned by GetAddresses, GetItems or GetPartnerNames; each list call
        /// overwrites it before reading it into dsFrameworkData.
        /// </summary>
        private XmlNode oFrameworkResponse;
        /// <summary>
        /// XML of the caller's event data, captured before a null Parameters is replaced with a
        /// default, so it shows the request as it arrived.
        /// </summary>
        private XmlNode oFrameworkRequest;
        /// <summary>
        /// Rebuilt under the name "FrameworkData" on each list call, then loaded into the control
        /// data of the returned Response.
        /// </summary>
        private DataSet dsFrameworkData;
        private XmlNodeReader reader;
        /// <summary>
        /// Result of the latest ProcessRequest call; the list methods return it as-is on failure,
        /// and on success copy its status, session, configuration and permission fields into their
        /// own response.
        /// </summary>
        private Response pluginResponse;
        private Response exportResponse;
        private Response _MergedImportResponses = null;

        private LogMgr _logMgr = new LogMgr();
        private bool _bFirstFrameworkKeyRequest = true;
        private bool _bFirstPartnerIDRequest = true;
        /// <summary>
        /// Overwritten from the incoming event args at the start of every list method, then copied
        /// into the plugin request.
        /// </summary>
        private int _iPartnerConfigID = 0;
        private int _iFormatConfigID = 0;
        private int _iBspCompanyID = 0;
        private int _iBspPlugInID = 0;
        private SessionData _sessionData = null;
        private ControlDates _controlDates = null;
        private bool bDebug = false;

        private string _sCurrentFileGuid = string.Empty;
        private bool bTxnBatchingExport = false;

        private string _sLabelTemplateFolder = string.Empty;
        private string _sRemoteServiceAddress = string.Empty;

        dsoFrameworkEdiPartners dsFrameworkEdiPartners = null;
        dsoFrameworkPlugIns dsFrameworkPlugIns = null;
        dsoTransactionList dsTransactionList = null;
        dsoFrameworkTransactions dsFrameworkTransactions = null;
        dsoExportData dsExportData = null;
        dsoImportData dsFrameworkImportData = null;
        dsoLabelData dsLabelData = null;
        dsoLabelTemplates dsLabelTemplates = null;
        dsoPartnerCountersData dsPartnerCountersData = null;

        Dictionary<string, string> _localLockedFiles = new Dictionary<string, string>();

        /// <summary>
        /// Starts at -1 cast to the enum, a value distinct from the 0 that GetImportProcessingMode
        /// returns for empty or unmatched parameters.
        /// </summary>
        EnumPublic.ImportProcessingMode _eProcessingMode = ((EnumPublic.ImportProcessingMode)(-1));

        List<TxnFrameworkEventArgs> importQueue = new List<TxnFrameworkEventArgs>();

        private List<XmlDocument> lstFrameRequestXml = new List<XmlDocument>();

        //start Framwork Key cache section....
        private ConcurrentDictionary<string, int> _frameworkKeysDictionary = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Created once in the constructor from the remote service address and the
        /// "BasicHttpBinding_IDorveRixService" endpoint name.
        /// </summary>
        DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient;

        //The following four variables are used to manage Framework Key caching...
        private int _iTotalFrameworkKeyPages = 1;
        private int _iCurrentFrameworkKeyPage = 0;
        /// <summary>
        /// Paired with the two page counters above, which start with one total page and the current
        /// page at 0.
        /// </summary>
        const int FRAMEWORK_KEY_PAGE_SIZE = 100000;
        private string _sIntegrationServiceID;
        private string _sIntegrationServiceVersion;

        private List<string> _liFilesMovedToImportErrorFolderOnSDKError = new List<string>();

        #endregion

        #region ' Constants '

        #region ' SDK Messages '

        /// <summary>
        /// Both phase suffixes begin with a space, so they can be appended directly to another
        /// message.
        /// </summary>
        public const string PHASE_EXPORT = " (Export Phase)";
        public const string PHASE_STATUS = " (Status Phase)";
        private const string MSG_ERASE_PROMPT = "Exporting data to company {0} in \"{1}\"\r\rFiles with the \"{2}\" extension have been located in the {3} directory.\r\rThey will be removed before exporting if they are for the transaction type(s) that you are currently exporting, and you are not using a unique file name.\r\rDo you want to continue?";
        /// <summary>
        /// Joins the four separate erase-prompt parts with a blank line (\r\r) between each pair,
        /// giving the same layout as the single MSG_ERASE_PROMPT format string.
        /// </summary>
        private const string MSG_ERASE_PROMPT_TEMPLATE = "{0}\r\r{1}\r\r{2}\r\r{3}";
        /// <summary>
        /// Text between ## markers is a token to be replaced with a value, as opposed to the {n}
        /// slots that String.Format fills.
        /// </summary>
        private const string MSG_ERASE_PROMPT_EXPORTDATA = "Exporting data to company ##COMPANYNAME## in '##BSPNAME##'";
        private const string MSG_ERASE_PROMPT_FILELOCATION_EXIST = "Files with the '##FILEEXTENSION##' extension have been located in the ##FILEPATH## directory.";
        private const string MSG_ERASE_PROMPT_FILEREMOVED = "They will be removed before exporting if they are for the transaction type(s) that you are currently exporting, and you are not using a unique file name.";
        private const string MSG_ERASE_PROMPT_CONTINUE = "Do you want to continue?";
        private const string MSG_ERASE_SUCCESS = "##FILECOUNT## files with the file extension ##FILEEXTENSION## in the ##FILEPATH## directory have been deleted.";
        private const string MSG_PROGRESS_LABELPLUGIN = "Retrieving label plugin data.  Please wait.";
        private const string MSG_TXN_EXPORT_CANCELED = "Transaction export has been canceled";
        private const string MSG_SHP_EXPORT_CANCELED = "Shipping export has been canceled";
        private const string MSG_NO_EXPORT_DIR = "Export directory has not been defined for company ##COMPANYNAME## / ##BSPNAME##";
        private const string MSG_NO_LBL_LAUNCH_DIR = "Unable to print labels for company ##COMPANYNAME##, the labeling launch path has not been defined.";
        private const string MSG_NO_LBL_TEMPLATES = "No label templates will be saved for this company.";
        private const string MSG_NO_LBL_EXPORT_DIR = "Unable to print labels for company ##COMPANYNAME##, the labeling export directory has not been defined.";
        private const string MSG_NO_LBL_TEMPLATE_DIR = "Unable to print labels for company ##COMPANYNAME##, the labeling template directory has not been defined in the labeling utility.";
        private const string MSG_LBL_LAUNCH_ERROR = "Unable to launch labeling utility for company {0},\r    Error = {1}\r    Launch command = {2}";
        private const string MSG_LBL_LAUNCH_ERROR_TEMPLATE = "{0}\r    {1}\r    {2}";
        private const string MSG_LBL_LAUNCH_ERROR_UNABLELAUNCH = "Unable to launch labeling utility for company ##COMPANYNAME##,";
        private const string MSG_LBL_LAUNCH_ERROR_ERRORDETAIL = "Error = ##ERROR##";
        private const string MSG_LBL_LAUNCH_ERROR_LAUNCHCOMMAND = "Launch command = #LAUNCHCOMMAND#";
        private const string MSG_LBL_EXPORT_CANCELED = "Label export has been canceled";
        private const string INI_FILE_LABELING = "TrcLabelingUtility.ini";
        private const string INI_VAL_TEMPLATE_PATH = "TemplatePath";
        private const string MSG_IMPORT_NO_FILES = "No data files were found to import.";
        private const string MSG_IMPORT_NO_TXNS = "No transactions were found to import.";
        private const string MSG_IMPORT_DATA = "Import data for company {0}";
        private const string MSG_IMPORT_SHIPPING_DATA = "Import shipping data for company {0}";
        private const string MSG_IMPORTING = "Importing transactions.  Please wait...";
        private const string XML_FRAMEWORK_STATUS_SEVERITY_WARNING = "Warning";
        private const string XML_FRAMEWORK_STATUS_SEVERITY_ATR = "StatusSeverity";
        private const string XML_FRAMEWORK_STATUS_MESSAGE_ATR = "StatusMessage";
        private const string XML_RESPONSE_NODE_TXNKEY = "TransactionKey";

        /// <summary>
        /// Both price messages end in a space so the item identifier can be appended straight after
        /// them.
        /// </summary>
        private const string MSG_PRICEVERIFICATION_WARNING = "Price Verification Warning: For Item ";
        private const string MSG_PRICEVERIFICATION_DIFF_WARNING = "Price Difference for Item: ";
        private const string MSG_TXNEXPORT_MULTIWARNING = "Warnings exist, please see Integration Activity for details.";
        private const string MSG_TXNEXPORT_MULTIWARNING_PRICEVER = "Price verification warnings exist, please see Integration Activity for details.";
        /// <summary>
        /// For example, with ##WARNINGCOUNT## replaced by 3 and ##TXNCOUNT## by 10, the price
        /// version reads "3 of the 10 transactions exported have price verification warnings."
        /// </summary>
        private const string MSG_TXNEXPORT_WARNING_COUNT = "##WARNINGCOUNT## of the transactions exported have warnings.";
        private const string MSG_TXNEXPORT_PRICE_WARNING_COUNT = "##WARNINGCOUNT## of the ##TXNCOUNT## transactions exported have price verification warnings.";
        private const string MSG_REMOTE_REQUEST_ERROR = "An error occurred attempting to send the request to the remote server. This could be due to the request size being too large, please reduce the size of the request if possible and try again.";
        private const string MSG_INTEGRATIONSERVICEID_IS_NULL = "IntegrationServiceID is null! Please configure this in 'Integration Settings' screen in DRANONO.";

        /// <summary>
        /// {0} is the framework method constant and {1} the calling method; for example, formatting
        /// with "GetAddresses()" and "GetFrameworkAddressList()" gives "Start Call to Framework
        /// DLL. Framework DLL Method: 'GetAddresses()' (within DranonoIntSvcs Method:
        /// GetFrameworkAddressList())."
        /// </summary>
        private const string MSG_LOG_START_CALL_FRAMEWORK_DLL = "Start Call to Framework DLL. Framework DLL Method: \'{0}\' (within DranonoIntSvcs Method: {1}).";
        private const string MSG_LOG_END_CALL_FRAMEWORK_DLL = "End Call to Framework DLL. Framework DLL Method: \'{0}\' (within DranonoIntSvcs Method: {1}).";
        /// <summary>
        /// The batch versions add an event ID in {2} and a batch number in {3}, and the row-count
        /// versions add the current and total framework export rows in the same slots.
        /// </summary>
        private const string MSG_LOG_START_CALL_FRAMEWORK_DLL_BATCHES = "Start Call to Framework DLL. Framework DLL Method: \'{0}\' (Called from DranonoIntSvcs Method: {1}). EventId: {2} BatchNum: {3}";
        private const string MSG_LOG_END_CALL_FRAMEWORK_DLL_BATCHES = "End Call to Framework DLL. Framework DLL Method: \'{0}\' (Called from DranonoIntSvcs Method: {1}). EventId: {2} BatchNum: {3}";
        private const string MSG_LOG_START_CALL_FRAMEWORK_DLL_ROWCOUNT_FRAMEWORK_EXPORT_ROWS_ONLY = "Start Call to Framework DLL. Framework DLL Method: \'{0}\' (within DranonoIntSvcs Method: {1}). Current Framework Export Row: {2}, Total Framework Export Rows: {3}";
        private const string MSG_LOG_END_CALL_FRAMEWORK_DLL_ROWCOUNT_FRAMEWORK_EXPORT_ROWS_ONLY = "End Call to Framework DLL. Framework DLL Method: \'{0}\' (within DranonoIntSvcs Method: {1}). Current Framework Export Row: {2}, Total Framework Export Rows: {3}";

        /// <summary>
        /// Used only as the {0} argument of the start and end log formats, so the log names the
        /// framework call being timed.
        /// </summary>
        private const string FRAMEWORK_DLL_METHOD_GET_TRANSACTIONS = "GetTransactions()";

        private const string FRAMEWORK_DLL_METHOD_GET_ITEMS = "GetItems()";
        private const string FRAMEWORK_DLL_METHOD_GET_PARTNER_NAMES = "GetPartnerNames()";

        private const string FRAMEWORK_DLL_METHOD_GET_TRANSACTION_LIST = "GetTransactionList()";
        private const string FRAMEWORK_DLL_METHOD_EXPORT_TRANSACTIONS = "ExportTransactions()";
        private const string FRAMEWORK_DLL_METHOD_GET_ADDRESSES = "GetAddresses()";
        private const string FRAMEWORK_DLL_METHOD_TEST_CONNECTION = "TestConnection()";

        private const string L10N_GROUP_ID = "DranonoIntegrationService-LanleTix.Sdk";
        private const string L10N_CALLING_APP = "DranonoIntSvcs";

        #endregion

        #region ' Framework File Monitor '
        /// <summary>
        /// Four import file selection modes numbered 0 to 3: ask or take all, for local or network
        /// files.
        /// </summary>
        private const int IMPORT_FILE_SELECTION_ASK_LOCAL = 0;
        private const int IMPORT_FILE_SELECTION_ALL_LOCAL = 1;
        private const int IMPORT_FILE_SELECTION_ASK_NETWORK = 2;
        private const int IMPORT_FILE_SELECTION_ALL_NETWORK = 3;
        private const int FILE_MONITOR_THREAD_SLEEP = 60000;
        private const int FLAT_FILE_MONITOR_TIMEOUT = 2;

        #endregion

        #endregion

        #region ' Public Interface '

        /// <summary>
        /// Stores the remote address, integration service identity and debug flag, then creates the
        /// service client that later calls use. Debug defaults to false when omitted.
        /// </summary>
        public Sdk(string RemoteServiceAddress, string IntegrationServiceID, string IntegrationServiceVersion, bool Debug = false)
        {
            // Each public method logs under its own block of event IDs (64001-64002 here,
            // 64010-64014 for addresses, 64020-64024 for items, 64030-64034 for partners), and
            // each return point has its own ID, so the log shows which exit was taken.
            DranonoIntSvcLog.LogMessage("Start Sdk Constructor", EventLogEntryType.Information, 64001);

            this._sRemoteServiceAddress = RemoteServiceAddress;
            _sIntegrationServiceID = IntegrationServiceID;
            this._sIntegrationServiceVersion = IntegrationServiceVersion;
            this.bDebug = Debug;

            // Accepts a server certificate only when SslPolicyErrors is None. ServicePointManager
            // is static, so this callback applies to every connection in the application domain
            // that consults it, and each new Sdk assigns it again.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            // Create the service client instance
            remoteDorveRixServiceClient = PriraDor.GetDorveRixServiceClientInstance(RemoteServiceAddress, "BasicHttpBinding_IDorveRixService");
            // Assigned through the type rather than an instance, so each new Sdk replaces the
            // client held there for all code that reads it.
            BrateVexServiceLocalizationShared.RemoteDorveRixServiceClient = remoteDorveRixServiceClient;

            DranonoIntSvcLog.LogMessage("End Sdk Constructor", EventLogEntryType.Information, 64002);
        }

        #endregion

        public Response GetFrameworkAddressList(BrateVex.Pub.Common.Wcf.Request request)
        {
            DranonoIntSvcLog.LogMessage("Start GetFrameworkAddressList()", EventLogEntryType.Information, 64010);

            //---------------------------------------------------------
            AddressSyncEventArgs reqAse = (AddressSyncEventArgs)request.EventData;
            // These three fields are overwritten at the start of each list call, before the plugin
            // request is sent, so even a call that fails the plugin step changes them.
            _iPartnerConfigID = reqAse.PartnerConfigID;
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;

            oFrameworkRequest = request.EventData.ToXml();
            //---------------------------------------------------------
            AddressSyncEventArgs reqAsePlugin = new AddressSyncEventArgs();
            reqAsePlugin.SdkInterface = EnumSdkServices.SdkInterfaces.AddressSync;
            reqAsePlugin.PartnerConfigID = _iPartnerConfigID;
            reqAsePlugin.RequestUser = request.EventData.RequestUser;

            pluginResponse = ProcessRequest(reqAsePlugin, false);

            // On any status other than Successful, the plugin response is returned and no
            // framework call is made; oInterface and dsFrameworkData then still hold whatever an
            // earlier call left.
            if (pluginResponse.WcfStatus != WcfStatus.Successful)
            {
                DranonoIntSvcLog.LogMessage("End GetFrameworkAddressList() #1", EventLogEntryType.Information, 64011);
                return pluginResponse;
            }

            // Built with the UserInterface caller context. The configuration and format handlers
            // are attached before GetAddresses is called, so they are in place for any events
            // raised during that call.
            oInterface = new TcFrameworkInterface(BrateVex.Pub.Integration.Enumerations.CallerContext.UserInterface);
            oInterface.OnRequestConfiguration += new
                FormatMapperEventArgs.FormatMapperEvtHandler(
                SetupList_OnRequestConfiguration);
            oInterface.OnRequestFormat += new
                FormatMapperEventArgs.FormatMapperEvtHandler(
                SetupList_OnRequestFormat);

            // Integration logging
            oInterface.OnLogMessage += new
                BrateVex.Pub.Integration.IntegrationLoggingEventArgs.IntegrationLoggingEvtHandler(OnLogMessage);

            // Parameters is passed straight to GetAddresses, so a null value is first replaced by
            // an empty Parameters element set as a string. This changes the caller's event args
            // object, after oFrameworkRequest has already been captured.
            if (reqAse.Parameters == null)
            {
                reqAse.ParametersAsString = "<Parameters />";
            }

            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_ADDRESSES, "GetFrameworkAddressList()"),
                EventLogEntryType.Information, 64012);

            oFrameworkResponse = oInterface.GetAddresses(reqAse.Parameters);

            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_ADDRESSES, "GetFrameworkAddressList()"),
                EventLogEntryType.Information, 64013);

            // ReadXml infers tables and columns from the elements of the returned node, so the
            // DataSet's shape follows whatever XML the framework sends back.
            reader = new XmlNodeReader(oFrameworkResponse);
            dsFrameworkData = new DataSet("FrameworkData");
            dsFrameworkData.ReadXml(reader);

            // The eight status, session and configuration fields are copied from the plugin
            // response. UserControl1 uses a nested initializer without new, which sets properties
            // on the object Response already holds there; if Response left it null, this would
            // throw a NullReferenceException.
            Response asResp = new Response
            {
                ConfigurationData = pluginResponse.ConfigurationData,
                ControlDates = pluginResponse.ControlDates,
                CustomerProfile = pluginResponse.CustomerProfile,
                FolderData = pluginResponse.FolderData,
                ResponseStatus = pluginResponse.ResponseStatus,
                SessionData = pluginResponse.SessionData,
                UserPermissions = pluginResponse.UserPermissions,
                WcfStatus = pluginResponse.WcfStatus,
                UserControl1 = {
					ControlName = "TcSetupPartnersAddresses",
					DataSetName = "Addresses",
					ControlData = new dsoAddressSync()
				},
                UserControl2 = null
            };

            // Fills the new dsoAddressSync from the inferred DataSet. The filled data travels to
            // the caller inside UserControl1 with the control name "TcSetupPartnersAddresses".
            asResp.UserControl1.ControlData.Load(dsFrameworkData, false);

            DranonoIntSvcLog.LogMessage("End GetFrameworkAddressList() #2", EventLogEntryType.Information, 64014);

            return asResp;
        }

        public Response GetFrameworkItemList(BrateVex.Pub.Common.Wcf.Request request)
        {
            DranonoIntSvcLog.LogMessage("Start GetFrameworkItemList()", EventLogEntryType.Information, 64020);

            //---------------------------------------------------------
            ItemSyncEventArgs reqIse = (ItemSyncEventArgs)request.EventData;
            // Same request handling as the address list: the fields are overwritten, the request
            // XML is captured, and a reduced ItemSync plugin request is sent before any framework
            // call.
            _iPartnerConfigID = reqIse.PartnerConfigID;
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;

            oFrameworkRequest = request.EventData.ToXml();
            //---------------------------------------------------------
            ItemSyncEventArgs reqIsePlugin = new ItemSyncEventArgs();
            reqIsePlugin.SdkInterface = EnumSdkServices.SdkInterfaces.ItemSync;
            reqIsePlugin.PartnerConfigID = _iPartnerConfigID;
            reqIsePlugin.RequestUser = request.EventData.RequestUser;

            pluginResponse = ProcessRequest(reqIsePlugin, false);

            // A failed plugin step returns its response directly and skips the framework item
            // call.
            if (pluginResponse.WcfStatus != WcfStatus.Successful)
            {
                DranonoIntSvcLog.LogMessage("End GetFrameworkItemList() #1", EventLogEntryType.Information, 64021);
                return pluginResponse;
            }

            oInterface = new TcFrameworkInterface(BrateVex.Pub.Integration.Enumerations.CallerContext.UserInterface);
            // The item list is the only list call that sets a token prefix, "Field_"; the address
            // and partner interfaces keep whatever default TcFrameworkInterface has.
            oInterface.TokenPrefix = "Field_";
            oInterface.OnRequestConfiguration += new
                FormatMapperEventArgs.FormatMapperEvtHandler(
                SetupList_OnRequestConfiguration);
            oInterface.OnRequestFormat += new
                FormatMapperEventArgs.FormatMapperEvtHandler(
                SetupList_OnRequestFormat);

            // Integration logging
            oInterface.OnLogMessage += new
                BrateVex.Pub.Integration.IntegrationLoggingEventArgs.IntegrationLoggingEvtHandler(OnLogMessage);

            // A null Parameters is replaced by an empty element before GetItems, which receives
            // reqIse.Parameters directly.
            if (reqIse.Parameters == null)
            {
                reqIse.ParametersAsString = "<Parameters />";
            }

            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_ITEMS, "GetFrameworkItemList()"),
                EventLogEntryType.Information, 64022);

            oFrameworkResponse = oInterface.GetItems(reqIse.Parameters);

            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_ITEMS, "GetFrameworkItemList()"),
                EventLogEntryType.Information, 64023);

            reader = new XmlNodeReader(oFrameworkResponse);
            dsFrameworkData = new DataSet("FrameworkData");
            dsFrameworkData.ReadXml(reader);

            // The item reply is returned in the "TcItemCatalog" control under the data set name
            // "Items", with the same eight fields copied from the plugin response.
            Response asResp = new Response
            {
                ConfigurationData = pluginResponse.ConfigurationData,
                ControlDates = pluginResponse.ControlDates,
                CustomerProfile = pluginResponse.CustomerProfile,
                FolderData = pluginResponse.FolderData,
                ResponseStatus = pluginResponse.ResponseStatus,
                SessionData = pluginResponse.SessionData,
                UserPermissions = pluginResponse.UserPermissions,
                WcfStatus = pluginResponse.WcfStatus,
                UserControl1 = {
					ControlName = "TcItemCatalog",
					DataSetName = "Items",
					ControlData = new dsoItemSync()
				},
                UserControl2 = null
            };

            asResp.UserControl1.ControlData.Load(dsFrameworkData, false);

            DranonoIntSvcLog.LogMessage("EndGetFrameworkItemList() #2", EventLogEntryType.Information, 64024);

            return asResp;
        }

        public Response GetFrameworkPartnerNameList(BrateVex.Pub.Common.Wcf.Request request)
        {
            DranonoIntSvcLog.LogMessage("Start GetFrameworkPartnerNameList()", EventLogEntryType.Information, 64030);

            //---------------------------------------------------------
            PartnerSyncEventArgs reqPse = (PartnerSyncEventArgs)request.EventData;
            // Same pattern with the PartnerSync interface: store the request state, capture its
            // XML, then run the plugin request before the framework call.
            _iPartnerConfigID = reqPse.PartnerConfigID;
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;

            oFrameworkRequest = request.EventData.ToXml();
            //---------------------------------------------------------
            PartnerSyncEventArgs reqPsePlugin = new PartnerSyncEventArgs();
            reqPsePlugin.SdkInterface = EnumSdkServices.SdkInterfaces.PartnerSync;
            reqPsePlugin.PartnerConfigID = _iPartnerConfigID;
            reqPsePlugin.RequestUser = request.EventData.RequestUser;

            pluginResponse = ProcessRequest(reqPsePlugin, false);

            // A failed plugin step returns its response directly and skips GetPartnerNames.
            if (pluginResponse.WcfStatus != WcfStatus.Successful)
            {
                DranonoIntSvcLog.LogMessage("End GetFrameworkPartnerNameList() #1", EventLogEntryType.Information, 64031);
                return pluginResponse;
            }

            oInterface = new TcFrameworkInterface(BrateVex.Pub.Integration.Enumerations.CallerContext.UserInterface);
            oInterface.OnRequestConfiguration += new
                FormatMapperEventArgs.FormatMapperEvtHandler(
                SetupList_OnRequestConfiguration);
            oInterface.OnRequestFormat += new
                FormatMapperEventArgs.FormatMapperEvtHandler(
                SetupList_OnRequestFormat);

            // Integration logging
            oInterface.OnLogMessage += new
                BrateVex.Pub.Integration.IntegrationLoggingEventArgs.IntegrationLoggingEvtHandler(OnLogMessage);

            // A null Parameters is replaced by an empty element before GetPartnerNames, which
            // receives reqPse.Parameters directly.
            if (reqPse.Parameters == null)
            {
                reqPse.ParametersAsString = "<Parameters />";
            }

            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_PARTNER_NAMES, "GetFrameworkPartnerNameList()"),
                EventLogEntryType.Information, 64032);

            oFrameworkResponse = oInterface.GetPartnerNames(reqPse.Parameters);


            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_PARTNER_NAMES, "GetFrameworkPartnerNameList()"),
                EventLogEntryType.Information, 64033);

            reader = new XmlNodeReader(oFrameworkResponse);
            dsFrameworkData = new DataSet("FrameworkData");
            dsFrameworkData.ReadXml(reader);

            // Partner names go into the "TcSetupEDIPartners" control under the data set name
            // "Partners", backed by a dsoFrameworkPartners object.
            Response asResp = new Response
            {
                ConfigurationData = pluginResponse.ConfigurationData,
                ControlDates = pluginResponse.ControlDates,
                CustomerProfile = pluginResponse.CustomerProfile,
                FolderData = pluginResponse.FolderData,
                ResponseStatus = pluginResponse.ResponseStatus,
                SessionData = pluginResponse.SessionData,
                UserPermissions = pluginResponse.UserPermissions,
                WcfStatus = pluginResponse.WcfStatus,
                UserControl1 = {
					ControlName = "TcSetupEDIPartners",
					DataSetName = "Partners",
					ControlData = new dsoFrameworkPartners()
				},
                UserControl2 = null
            };

            asResp.UserControl1.ControlData.Load(dsFrameworkData, false);

            DranonoIntSvcLog.LogMessage("End GetFrameworkPartnerNameList() #2", EventLogEntryType.Information, 64034);

            return asResp;
        }

        /// <summary>
        /// Finds the first element, in document order, whose Type attribute is "Transactions" and
        /// whose Name attribute is "ProcessingMode", and converts its text to the enum. For
        /// example, an element &lt;Parameter Type="Transactions"
        /// Name="ProcessingMode"&gt;1&lt;/Parameter&gt; gives "1", which parses to the member with
        /// value 1.
        /// </summary>
        private BrateVex.Pub.Common.EnumPublic.ImportProcessingMode GetImportProcessingMode(string sParams)
        {
            // Null or empty parameter text short-circuits to 0 without parsing any XML.
            if (String.IsNullOrEmpty(sParams))
            {
                return (BrateVex.Pub.Common.EnumPublic.ImportProcessingMode)0;
            }

            // XDocument.Parse throws an XmlException on malformed text, and nothing here catches
            // it, so a bad parameter string fails the call.
            XDocument oXDoc = XDocument.Parse(sParams);

            string sProcessingMode = string.Empty;
            // On an XDocument, Descendants includes the root element, so a matching root is found
            // as well. The break keeps the first match even if later elements also match.
            foreach (XElement xeCurrentElement in oXDoc.Descendants())
            {
                if (xeCurrentElement.HasAttributes)
                {
                    // Attribute("Type") returns null on an element that has other attributes but
                    // no Type, and the string cast turns that into no match. The same applies to
                    // Name below, once Type equals "Transactions".
                    if ("Transactions".Equals((string)xeCurrentElement.Attribute("Type")))
                    {
                        if ("ProcessingMode".Equals((string)xeCurrentElement.Attribute("Name")))
                        {
                            // Value joins all text under the element, including text in any child
                            // elements.
                            sProcessingMode = xeCurrentElement.Value;
                            break;
                        }
                    }
                }
            }
            // If no element matched, sProcessingMode is still empty and maps to the value 0, as
            // empty parameters do. A non-empty value that is not a member name or number throws. A
            // numeric string parses even when it names no defined member.
            if (sProcessingMode == string.Empty)
            {
                return (BrateVex.Pub.Common.EnumPublic.ImportProcessingMode)0;
            }
            return (BrateVex.Pub.Common.EnumPublic.ImportProcessingMode)Enum.Parse(typeof(BrateVex.Pub.Common.EnumPublic.ImportProcessingMode), sProcessingMode);
        }

        

        /// <summary>
        /// Convenience overload for callers that do not need the list's string output: it calls the
        /// two-argument overload and discards that value.
        /// </summary>
        public Response GetFrameworkTransactionList(BrateVex.Pub.Common.Wcf.Request request)
        {
            string sListRetVal = string.Empty;
            return GetFrameworkTransactionList(request, out sListRetVal);
        }
    }
        
}
