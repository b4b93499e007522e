// Sdk.cs and Sdk.FrameworkEvents.cs name some data objects as dataset.row with only BrateVex.Pub.Common.DataObjects
// imported (dsoTransactionList.droBspCompanys); these aliases name the dataset classes of those namespaces.
global using dsoTransactionList = BrateVex.Pub.Common.DataObjects.dsoTransactionList.dsoTransactionList;
global using dsoExportData = BrateVex.Pub.Common.DataObjects.dsoExportData.dsoExportData;
global using dsoFrameworkEdiPartners = BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners.dsoFrameworkEdiPartners;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using BrateVex.Platform.FormatMapper;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoLabelData;
using BrateVex.Pub.Common.DataObjects.dsoLabelTemplates;
using BrateVex.Pub.Common.DataObjects.dsoPartnerCounters;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.EnumPublic;
using BrateVex.Pub.Common.EnumSdkServices;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Integration.Enumerations;
using EldeNix.Encoding;
using LanleTix.ImportService;

namespace LanleTix
{
    public partial class Sdk
    {
        /// <summary>
        /// Set only by the five-argument constructor; when true, FindParentWindow returns no owner,
        /// so prompts go out as service notifications.
        /// </summary>
        private bool _bTerminalServer = false;

        /// <summary>Exclusive streams on the flat import files being processed, shared by every Sdk of the process.</summary>
        private static Dictionary<string, FileStream> _globalLockedFiles = new Dictionary<string, FileStream>();

        /// <summary>
        /// Default texts of the connection test; TestFrameWorkConnection localizes them under keys
        /// equal to the constants' own names.
        /// </summary>
        private const string MSG_FRAMEWORK_CONNECTION_OK = "The connection to the accounting system was successful.";
        private const string MSG_FRAMEWORK_CONNECTION_FAILED = "Unable to connect to the accounting system.";

        /// <summary>The local endpoints' constructor: as the hub's, and it knows whether it runs on a terminal server.</summary>
        public Sdk(string RemoteServiceAddress, string IntegrationServiceID, string IntegrationServiceVersion, bool TerminalServer, bool Debug)
            : this(RemoteServiceAddress, IntegrationServiceID, IntegrationServiceVersion, Debug)
        {
            // The chained constructor runs first, so this flag is assigned after everything that
            // constructor sets up.
            _bTerminalServer = TerminalServer;
        }

        #region Remote requests

        /// <summary>
        /// Sends one event to the DorveRix service with this Sdk's session and control dates and
        /// keeps the data objects it returns for the framework callbacks (companies, framework
        /// transactions, partners, counters, plug-ins, labels, framework key pages). An async event
        /// the service took over is reported through OnUpdateAsyncEventStatus. A failed call gives a
        /// Failure response, not an exception.
        /// </summary>
        private Response ProcessRequest(BaseEventArgs e, bool bWaitForAck = true)
        {
            DranonoIntSvcLog.LogMessage(string.Format("Start ProcessRequest() {0}", e.SdkInterface), EventLogEntryType.Information, 64500);

            // The id is checked before anything is built: a null or empty id returns a Failure
            // carrying MSG_INTEGRATIONSERVICEID_IS_NULL, and no data object is kept.
            if (string.IsNullOrEmpty(_sIntegrationServiceID))
            {
                DranonoIntSvcLog.LogMessage(MSG_INTEGRATIONSERVICEID_IS_NULL, EventLogEntryType.Warning, 64501);
                return FailureResponse(MSG_INTEGRATIONSERVICEID_IS_NULL);
            }

            // Every request carries the Sdk's current session and control dates, so a method
            // acting for another user or date range must assign _sessionData and _controlDates
            // before calling here.
            Request request = new Request
            {
                SessionData = _sessionData,
                ControlDates = _controlDates,
                EventData = e,
                IntegrationServiceID = _sIntegrationServiceID,
                IntegrationServiceVersion = _sIntegrationServiceVersion,
                WaitForAck = bWaitForAck
            };
            // bDebug gates only the full request and response dumps; the start and end lines are
            // logged either way.
            if (bDebug)
                DranonoIntSvcLog.LogRequest(request);

            Response response;
            try
            {
                response = remoteDorveRixServiceClient.ProcessRequest(request);
            }
            catch (Exception ex)
            {
                DranonoIntSvcLog.LogException(ex, 64502);
                // A faulted channel can't be used again; later requests get a new client.
                remoteDorveRixServiceClient.Abort();
                // The new client is also handed to the shared localization holder, so localized
                // lookups go on using the same instance.
                remoteDorveRixServiceClient = PriraDor.GetDorveRixServiceClientInstance(_sRemoteServiceAddress, PriraDor.BASIC_HTTP_BINDING_ITCWCFSERVICE);
                BrateVexServiceLocalizationShared.RemoteDorveRixServiceClient = remoteDorveRixServiceClient;
                // The returned Failure carries two messages: the generic remote-request error
                // first, then the exception's own text.
                response = FailureResponse(MSG_REMOTE_REQUEST_ERROR);
                response.ResponseStatus.Add(new StatusData { MessageType = MessageType.Error, MessageData = ex.Message });
                return response;
            }
            // A null reply is answered like a failed call, but the client is kept.
            if (response == null)
                return FailureResponse(MSG_REMOTE_REQUEST_ERROR);
            if (bDebug)
                DranonoIntSvcLog.LogResponse(response);

            // Both user controls are inspected because a reply can carry one data object in each,
            // e.g. label data in UserControl1 and label templates in UserControl2.
            KeepResponseData(e, response.UserControl1);
            KeepResponseData(e, response.UserControl2);

            // The transaction data went out with this request; the caller adds again what it keeps.
            (e as TxnFrameworkEventArgs)?.TxnDataClear();

            // Only a successful async event that has a RequestID raises OnUpdateAsyncEventStatus;
            // a missing RequestSequenceID is reported as 0.
            if (e.IsAsyncEvent && e.RequestID.HasValue && response.WcfStatus == WcfStatus.Success)
            {
                OnUpdateAsyncEventStatus?.Invoke(this, new AsyncEventStatusArgs { RequestID = e.RequestID.Value, RequestSequenceID = e.RequestSequenceID ?? 0 });
            }

            DranonoIntSvcLog.LogMessage(string.Format("End ProcessRequest() {0} {1}", e.SdkInterface, response.WcfStatus), EventLogEntryType.Information, 64503);
            return response;
        }

        /// <summary>Keeps a returned data object in the field the callbacks read; a framework key page fills the key cache.</summary>
        private void KeepResponseData(BaseEventArgs e, UserControlData userControl)
        {
            // A null control or null ControlData matches no case, so the previously kept object
            // stays in place; each data type replaces only its own field.
            switch (userControl?.ControlData)
            {
                case dsoExportData exportData:
                    dsExportData = exportData;
                    break;
                case dsoTransactionList transactionList:
                    dsTransactionList = transactionList;
                    break;
                case dsoFrameworkTransactions frameworkTransactions:
                    dsFrameworkTransactions = frameworkTransactions;
                    break;
                case dsoFrameworkEdiPartners ediPartners:
                    dsFrameworkEdiPartners = ediPartners;
                    break;
                case dsoPartnerCountersData partnerCounters:
                    dsPartnerCountersData = partnerCounters;
                    break;
                case dsoFrameworkPlugIns plugIns:
                    dsFrameworkPlugIns = plugIns;
                    break;
                case dsoLabelData labelData:
                    dsLabelData = labelData;
                    break;
                case dsoLabelTemplates labelTemplates:
                    dsLabelTemplates = labelTemplates;
                    break;
                case dsoImportData importData:
                    dsFrameworkImportData = importData;
                    break;
                case dsoFrameworkKeys frameworkKeys:
                    // Key pages accumulate: each key is added or overwritten and none is removed
                    // here, so several pages together build one key-to-transaction map.
                    foreach (droFrameworkKeys key in frameworkKeys.FrameworkKeys.Rows)
                        _frameworkKeysDictionary[key.FrameworkKey] = key.TransactionID;
                    // The page number comes from the event when it is a TxnFrameworkEventArgs;
                    // otherwise the counter just advances by one, e.g. from 2 to 3.
                    _iCurrentFrameworkKeyPage = (e as TxnFrameworkEventArgs)?.PageNumber ?? _iCurrentFrameworkKeyPage + 1;
                    _iTotalFrameworkKeyPages = frameworkKeys.TotalPages;
                    break;
            }
        }

        /// <summary>
        /// The current session and control dates are echoed back, so a failure reply still carries
        /// the user context.
        /// </summary>
        private Response FailureResponse(string message)
        {
            Response response = new Response { WcfStatus = WcfStatus.Failure, SessionData = _sessionData, ControlDates = _controlDates };
            response.ResponseStatus.Add(new StatusData { MessageType = MessageType.Error, MessageData = message });
            return response;
        }

        /// <summary>The companies of the user with their settings (fills dsTransactionList).</summary>
        private Response RetrieveCompanyInfo(int? eventID, string requestUser)
        {
            // Sent with bWaitForAck false; the company list in the reply is kept in
            // dsTransactionList, which the export, label and import steps then search by
            // BspCompanyID.
            return ProcessRequest(new TxnEventArgs
            {
                TxnEvt = TxnEvent.RetrieveCompanyInfo,
                SdkInterface = SdkInterfaces.TransactionList,
                FormatType = 1,
                EventID = eventID,
                RequestUser = requestUser,
                ProgressMessage = "Retrieving company information.  Please wait."
            }, false);
        }

        /// <summary>The request's session and control dates become this Sdk's, then the event goes to the service as it is.</summary>
        private Response PassRequest(Request request, string sMethod, int iLogId)
        {
            DranonoIntSvcLog.LogMessage("Start " + sMethod, EventLogEntryType.Information, iLogId);
            // The request's session must be taken first, because ProcessRequest builds the
            // outgoing request from these fields.
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;
            // WaitForAck is the negation of IsAsyncEvent, e.g. an async label export is sent with
            // WaitForAck false.
            Response response = ProcessRequest(request.EventData, !request.EventData.IsAsyncEvent);
            // Start and end are logged under consecutive ids iLogId and iLogId + 1, e.g. 64520 and
            // 64521 for SendTransactions.
            DranonoIntSvcLog.LogMessage("End " + sMethod, EventLogEntryType.Information, iLogId + 1);
            return response;
        }

        /// <summary>Sends a status message to the platform activity log under the user's session.</summary>
        public void LogStatusMessage(SessionData sessionData, ControlDates controlDates, StatusData statusData)
        {
            // The message goes to the local event log first: Error maps to Error, Warning to
            // Warning, and every other type to Information.
            DranonoIntSvcLog.LogMessage(statusData.MessageData,
                statusData.MessageType == MessageType.Error ? EventLogEntryType.Error : statusData.MessageType == MessageType.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information,
                64510);
            // Assigning the given session replaces this Sdk's current one for all later requests
            // as well.
            _sessionData = sessionData;
            _controlDates = controlDates;
            // Sent with bWaitForAck false; RequestUser is null when sessionData is null.
            ProcessRequest(new StatusEventArgs
            {
                SdkInterface = SdkInterfaces.LogStatusMessage,
                MessageType = statusData.MessageType,
                MessageData = statusData.MessageData,
                RequestUser = sessionData?.UserName
            }, false);
        }

        /// <summary>
        /// Reuses the current session and dates; the export, label and import steps pass each
        /// collected message through here.
        /// </summary>
        private void LogStatusMessage(StatusData statusData)
        {
            LogStatusMessage(_sessionData, _controlDates, statusData);
        }

        /// <summary>The event that locks (or unlocks) an interface's processing for the current company.</summary>
        private TxnEventArgs BuildLockEventArgs(SdkInterfaces sdkInterface, bool bUnlock)
        {
            // Reads the current _iBspCompanyID and session user, so it must be built after both
            // are set for the company concerned.
            return new TxnEventArgs
            {
                TxnEvt = bUnlock ? TxnEvent.UnlockEvent : TxnEvent.LockEvent,
                SdkInterface = sdkInterface,
                BspCompanyID = _iBspCompanyID,
                FormatType = FormatType.Database,
                RequestUser = _sessionData?.UserName
            };
        }

        #endregion

        #region Jobs passed on to the service

        /// <summary>Sends the user's EDI documents (the service does the sending).</summary>
        public Response SendTransactions(Request request)
        {
            return PassRequest(request, "SendTransactions()", 64520);
        }

        /// <summary>Scheduler requests (events, schedules, triggers, lane groups, About) are answered by the service.</summary>
        public Response SchedulerRequest(Request request)
        {
            return PassRequest(request, "SchedulerRequest()", 64522);
        }

        /// <summary>Runs a report (shipment registration, integration sequencer) on the service.</summary>
        public Response RunReport(Request request)
        {
            return PassRequest(request, "RunReport()", 64524);
        }

        /// <summary>The detail lines of integration activity log entries.</summary>
        public Response GetIntSysActDetail(Request request)
        {
            return PassRequest(request, "GetIntSysActDetail()", 64526);
        }

        /// <summary>Hands an export to the fulfillment service; it runs there asynchronously.</summary>
        public Response ProcessAsyncFulfillmentExport(Request request)
        {
            return PassRequest(request, "ProcessAsyncFulfillmentExport()", 64528);
        }

        #endregion

        #region Framework

        /// <summary>Opens the company in the framework and reports whether the accounting system answers.</summary>
        public Response TestFrameWorkConnection(Request request)
        {
            DranonoIntSvcLog.LogMessage("Start TestFrameWorkConnection()", EventLogEntryType.Information, 64530);
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;
            // The company id is taken from either event type; when neither carries one it stays 0
            // and is filled from the first company the service returns.
            _iBspCompanyID = (request.EventData as TxnEventArgs)?.BspCompanyID ?? (request.EventData as TxnFrameworkEventArgs)?.BspCompanyID ?? 0;

            // A failed company retrieval is returned as it is, before any framework object is
            // created.
            pluginResponse = RetrieveCompanyInfo(request.EventData.EventID, request.EventData.RequestUser);
            if (pluginResponse.WcfStatus != WcfStatus.Success)
                return pluginResponse;
            if (_iBspCompanyID == 0)
                _iBspCompanyID = dsTransactionList.BspCompanys.Rows.Select(c => c.BspCompanyID).FirstOrDefault();

            // A new framework interface replaces any earlier one and gets this Sdk's configuration
            // and log handlers before it is called.
            oInterface = new TcFrameworkInterface(CallerContext.UserInterface);
            oInterface.OnRequestConfiguration += Import_OnRequestConfiguration;
            oInterface.OnLogMessage += OnLogMessage;

            StatusData status = new StatusData { MessageType = MessageType.Success, MessageData = MSG_FRAMEWORK_CONNECTION_OK };
            // sKey tracks the message in use so the localized text matches it; on an exception it
            // becomes null, because that message carries the exception text and is not looked up
            // by key.
            string sKey = "MSG_FRAMEWORK_CONNECTION_OK";
            try
            {
                DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_TEST_CONNECTION, "TestFrameWorkConnection()"), EventLogEntryType.Information, 64531);
                oFrameworkResponse = oInterface.TestConnection();
                DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_TEST_CONNECTION, "TestFrameWorkConnection()"), EventLogEntryType.Information, 64532);
                // The connection counts as made only when the reply has a Connected element whose
                // text is "true" in any letter case; a null reply or a missing element counts as a
                // failure.
                if (!string.Equals(oFrameworkResponse?.SelectSingleNode("//Connected")?.InnerText, "true", StringComparison.OrdinalIgnoreCase))
                {
                    status = new StatusData { MessageType = MessageType.Error, MessageData = MSG_FRAMEWORK_CONNECTION_FAILED };
                    sKey = "MSG_FRAMEWORK_CONNECTION_FAILED";
                }
            }
            catch (Exception ex)
            {
                DranonoIntSvcLog.LogException(ex, 64533);
                status = new StatusData { MessageType = MessageType.Error, MessageData = MSG_FRAMEWORK_CONNECTION_FAILED + " " + ex.Message };
                sKey = null;
            }
            // Localized returns the default text when no language id is set.
            if (sKey != null)
                status.MessageData = Localized(sKey, status.MessageData, _sessionData?.LanguageID);

            // Success or failure follows the status type; session and dates come from the
            // company-info reply, not from the request.
            Response response = new Response
            {
                WcfStatus = status.MessageType == MessageType.Error ? WcfStatus.Failure : WcfStatus.Success,
                SessionData = pluginResponse.SessionData,
                ControlDates = pluginResponse.ControlDates
            };
            response.ResponseStatus.Add(status);
            DranonoIntSvcLog.LogMessage("End TestFrameWorkConnection()", EventLogEntryType.Information, 64534);
            return response;
        }

        /// <summary>The setup lists ask for the partner's plug-in header and company configuration.</summary>
        private void SetupList_OnRequestConfiguration(object sender, FormatMapperEventArgs e)
        {
            DranonoIntSvcLog.LogMessage("Start SetupList_OnRequestConfiguration", EventLogEntryType.Information, 64300);
            // The plug-in of the current partner configuration is preferred; when none matches,
            // the first plug-in row is used, and with no plug-in data nothing is answered.
            droFrameworkPlugIns plugIn = dsFrameworkPlugIns?.FrameworkPlugIns.Rows.FirstOrDefault(p => p.PartnerConfigID == _iPartnerConfigID)
                                         ?? dsFrameworkPlugIns?.FrameworkPlugIns.Rows.FirstOrDefault();
            if (plugIn != null)
            {
                ((Formats)sender).AddFormat(plugIn.PlugInHeader);
                e.Response = plugIn.FrameworkConfig;
            }
            DranonoIntSvcLog.LogMessage("End SetupList_OnRequestConfiguration", EventLogEntryType.Information, 64301);
        }

        /// <summary>The setup lists ask for the format (fields) of the list named by the request's List attribute.</summary>
        private void SetupList_OnRequestFormat(object sender, FormatMapperEventArgs e)
        {
            DranonoIntSvcLog.LogMessage("Start SetupList_OnRequestFormat", EventLogEntryType.Information, 64310);
            XmlDocument xdRequest = new XmlDocument();
            // The request is an XML document whose root List attribute names the list, e.g.
            // List="Vendors" selects the row whose ListName is Vendors; a missing attribute gives
            // an empty string.
            xdRequest.LoadXml(e.Request);
            string sList = xdRequest.DocumentElement.GetAttribute("List");
            droSetupFormats format = dsFrameworkPlugIns?.SetupFormats.Rows.FirstOrDefault(f => f.ListName == sList);
            // When no row matches, e.Response is left as it was.
            if (format != null)
            {
                e.Response = format.Format;
            }
            DranonoIntSvcLog.LogMessage("End SetupList_OnRequestFormat", EventLogEntryType.Information, 64311);
        }

        /// <summary>The transaction list asks for the company's plug-in header and framework configuration.</summary>
        private void TxnList_OnRequestConfiguration(object sender, FormatMapperEventArgs e)
        {
            DranonoIntSvcLog.LogMessage("Start TxnList_OnRequestConfiguration", EventLogEntryType.Information, 64320);
            // Matches the company chosen by _iBspCompanyID; with no match or no company data, the
            // sender gets no header and e.Response is left untouched.
            droBspCompanys oBspCompany = dsTransactionList?.BspCompanys.Rows.FirstOrDefault(c => c.BspCompanyID == _iBspCompanyID);
            if (oBspCompany != null)
            {
                ((Formats)sender).AddFormat(oBspCompany.PlugInHeader);
                e.Response = oBspCompany.FrameworkConfig;
            }
            DranonoIntSvcLog.LogMessage("End TxnList_OnRequestConfiguration", EventLogEntryType.Information, 64321);
        }

        #endregion

        #region Export

        /// <summary>
        /// Loads the export companies (PostProcessExport reads them), makes sure each flat-file
        /// company has its export folder, and, for a run started by a user, asks before files of the
        /// flat-file extensions already there are replaced. Fails on a missing folder or a refusal.
        /// </summary>
        public Response PreProcessExport(Request request)
        {
            DranonoIntSvcLog.LogMessage("Start PreProcessExport", EventLogEntryType.Information, 64100);
            // The cast requires a TxnEventArgs; any other event type throws here.
            TxnEventArgs evt = (TxnEventArgs)request.EventData;
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;
            string languageId = _sessionData?.LanguageID;

            // GetExportCompanies refills dsTransactionList, which the loop below reads.
            pluginResponse = ProcessRequest(new TxnEventArgs
            {
                TxnEvt = TxnEvent.GetExportCompanies,
                SdkInterface = SdkInterfaces.TxnFormatConfiguration,
                FormatType = 1,
                EventID = evt.EventID,
                RequestUser = evt.RequestUser,
                ProgressMessage = "Retrieving company information.  Please wait."
            }, false);
            if (pluginResponse.WcfStatus != WcfStatus.Success)
            {
                DranonoIntSvcLog.LogMessage("End PreProcessExport #1", EventLogEntryType.Information, 64101);
                return pluginResponse;
            }

            List<StatusData> messages = new List<StatusData>();
            bool bFailed = false;
            // Only companies with flat-file formats are checked, and a null or empty
            // ExportCompanyIDs means all of them; e.g. IDs {3} checks company 3 alone.
            foreach (droBspCompanys company in dsTransactionList.BspCompanys.Rows
                         .Where(c => c.FlatFileFormats != 0 && (evt.ExportCompanyIDs == null || evt.ExportCompanyIDs.Count == 0 || evt.ExportCompanyIDs.Contains(c.BspCompanyID))))
            {
                // A missing folder records an error but does not stop the loop, so every company's
                // problems are reported in one run.
                if (string.IsNullOrEmpty(company.ExportFileNetworkPath))
                {
                    messages.Add(new StatusData
                    {
                        MessageType = MessageType.Error,
                        MessageData = Localized("MSG_NO_EXPORT_DIR", MSG_NO_EXPORT_DIR, languageId).Replace("##COMPANYNAME##", company.CompanyName).Replace("##BSPNAME##", company.BSPName)
                    });
                    bFailed = true;
                    continue;
                }
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(company.ExportFileNetworkPath);

                // Scheduled runs have nobody to ask.
                if (evt.EventID != null || !company.PromptOnExportDirClear)
                    continue;
                // Each flat-file extension is checked once; the first refusal ends the checks for
                // this company, but later companies are still asked.
                foreach (string ext in dsTransactionList.IntegrationFormats.Rows.Where(f => f.FlatFile).Select(f => f.NameExtension).Distinct())
                {
                    if (Directory.GetFiles(company.ExportFileNetworkPath, "*." + ext).Length == 0)
                        continue;
                    string prompt = string.Format(MSG_ERASE_PROMPT, company.CompanyName, company.BSPName, ext, company.ExportFileNetworkPath);
                    // With an owner window the question is modal to it; without one it is shown as
                    // a service notification. No is the default button.
                    IWin32Window winParent = FindParentWindow(evt.ClientType);
                    DialogResult answer = winParent != null
                        ? MessageBox.Show(winParent, prompt, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                        : MessageBox.Show(prompt, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.ServiceNotification);
                    if (answer != DialogResult.Yes)
                    {
                        messages.Add(new StatusData { MessageType = MessageType.Information, MessageData = Localized("MSG_TXN_EXPORT_CANCELED", MSG_TXN_EXPORT_CANCELED, languageId) });
                        bFailed = true;
                        break;
                    }
                }
            }

            // Every collected message also goes to the platform log, whether or not the run
            // failed.
            foreach (StatusData status in messages)
                LogStatusMessage(status);
            if (bFailed)
            {
                // On failure the company reply is reused, but its statuses are replaced by the
                // collected ones and its data objects are emptied, so the caller gets no export
                // data.
                pluginResponse.ResponseStatus.Clear();
                pluginResponse.ResponseStatus.AddRange(messages);
                pluginResponse.WcfStatus = WcfStatus.Failure;
                pluginResponse.UserControl1 = new UserControlData();
                pluginResponse.UserControl2 = new UserControlData();
            }
            DranonoIntSvcLog.LogMessage("End PreProcessExport #2", EventLogEntryType.Information, 64102);
            return pluginResponse;
        }

        /// <summary>
        /// Writes the shipping (ASN) export files into each company's shipping export folder, then
        /// sends one status update with a status per file and, without an EventID, ends the event.
        /// </summary>
        public Response PostProcessShipExport(Response response, bool bInitCompanies = true)
        {
            DranonoIntSvcLog.LogMessage("Start PostProcessShipExport()", EventLogEntryType.Information, 64150);
            // A failed export is handed back untouched, with no files written and no event ended.
            if (response.WcfStatus != WcfStatus.Success)
                return response;

            // With bInitCompanies the company list is reloaded under the response's session, using
            // its EventID and RequestUser parameters; false reuses the dsTransactionList already
            // held.
            if (bInitCompanies)
            {
                _sessionData = response.SessionData;
                _controlDates = response.ControlDates;
                pluginResponse = RetrieveCompanyInfo((int?)response.ResponseParameters["EventID"], (string)response.ResponseParameters["RequestUser"]);
                if (pluginResponse.WcfStatus != WcfStatus.Success)
                    return pluginResponse;
            }

            // The export's own statuses come first; the status-update and end-event messages are
            // appended after them.
            List<StatusData> statusMessages = new List<StatusData>(response.ResponseStatus);
            // Only UserControl1 is read; without export data there, the response goes back with no
            // status update and no end event.
            dsExportData = response.UserControl1.ControlData as dsoExportData;
            if (dsExportData == null)
                return response;

            TxnEventArgs statusUpdate = new TxnEventArgs
            {
                TxnEvt = TxnEvent.ExportStatusUpdate,
                SdkInterface = SdkInterfaces.TxnFormatConfigUpdate,
                FolderID = (int)response.ResponseParameters["FolderID"],
                RequestUser = (string)response.ResponseParameters["RequestUser"],
                ProgressMessage = "Updating transaction status.  Please wait."
            };
            int deleteCounter = 0;
            // Iterating over a ToList copy lets each row be deleted from the table inside the
            // loop.
            foreach (droExportData row in dsExportData.ExportData.Rows.ToList())
            {
                droBspCompanys company = dsTransactionList.BspCompanys.Rows.FirstOrDefault(c => c.BspCompanyID == row.BspCompanyID);
                // Rows of unknown companies or marked FlatFileFormatFailed are not written and get
                // no status entry, but they are still deleted.
                if (company != null && !row.FlatFileFormatFailed)
                {
                    // deleteCounter is raised once for each existing file replaced in the shipping
                    // folder.
                    SaveExportFile(company.ShippingExportNetworkPath, row, company, ref deleteCounter);
                    statusUpdate.StatusMessageAdd(row.FileGuid, "");
                }
                dsExportData.ExportData.Delete(row);
            }
            dsExportData.ExportData.DeletedRows.Clear();

            // The status update is sent only when at least one file was written; its failure marks
            // the export response failed but does not stop the end event.
            if (statusUpdate.StatusMessageCount > 0)
            {
                pluginResponse = ProcessRequest(statusUpdate, true);
                statusMessages.AddRange(pluginResponse.ResponseStatus);
                if (pluginResponse.WcfStatus != WcfStatus.Success)
                    response.WcfStatus = pluginResponse.WcfStatus;
            }

            Response shipResponse = response;
            // A null EventID marks a run not started by a scheduled event; only then is the end
            // event sent, and its reply is returned, keeping any earlier failure status.
            if (response.ResponseParameters["EventID"] == null)
            {
                shipResponse = ProcessRequest(new TxnEventArgs
                {
                    TxnEvt = TxnEvent.EndEventReceived,
                    SdkInterface = SdkInterfaces.TxnEvents,
                    FolderID = (int)response.ResponseParameters["FolderID"],
                    RequestUser = (string)response.ResponseParameters["RequestUser"]
                }, false);
                statusMessages.AddRange(shipResponse.ResponseStatus);
                if (response.WcfStatus != WcfStatus.Success)
                    shipResponse.WcfStatus = response.WcfStatus;
            }
            // Whichever response is returned carries all the collected messages, in order.
            shipResponse.ResponseStatus = statusMessages;
            DranonoIntSvcLog.LogMessage("End PostProcessShipExport()", EventLogEntryType.Information, 64151);
            return shipResponse;
        }

        /// <summary>
        /// Writes a flat export file (main data and, when present, its _detail file) into the
        /// folder, in the company's encoding: 0 is UTF-8 with a byte order mark. A fixed name
        /// replaces the file of the same name; a unique name gets a UTC time stamp.
        /// </summary>
        private string SaveExportFile(string sFolder, droExportData row, droBspCompanys company, ref int deleteCounter)
        {
            // Encoding 0 means UTF-8 written with a byte order mark; any other encoding number is
            // written without one.
            Encoding encoding = company.DefaultEncoding == 0 ? TcEncoding.GetEncoding(TcEncoding.EncodingType.utf_8) : TcEncoding.GetEncoding(company.DefaultEncoding);
            bool bOmitBOM = company.DefaultEncoding != 0;
            Directory.CreateDirectory(sFolder);
            // A unique name appends the delimiter and the UTC time to the millisecond, e.g. name
            // ASN with delimiter _ becomes ASN_ followed by 17 digits, then the extension.
            string sName = row.ExportFileName + (row.UseUniqueExportFileName ? row.ExportFileNamePartsDelimiter + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") : "");
            string sFile = Path.Combine(sFolder, sName + "." + row.ExportFileExt);
            // An existing file is first made writable, so a read-only attribute does not block the
            // delete.
            if (File.Exists(sFile))
            {
                File.SetAttributes(sFile, FileAttributes.Normal);
                File.Delete(sFile);
                deleteCounter++;
            }
            TcEncoding.SaveWithEncoding(sFile, row.MainData, encoding, bOmitBOM);
            // The detail file takes the same name with _detail before the extension, e.g. ASN.txt
            // and ASN_detail.txt, in the same encoding.
            if (!string.IsNullOrEmpty(row.DetailData))
                TcEncoding.SaveWithEncoding(Path.Combine(sFolder, sName + "_detail." + row.ExportFileExt), row.DetailData, encoding, bOmitBOM);
            return sFile;
        }

        /// <summary>
        /// Adds the count messages of the export warnings: how many exported transactions have
        /// price verification warnings and how many have other warnings.
        /// </summary>
        private void AddMessageToStatusBar(ref List<StatusData> StatusBarMessages, Dictionary<string, int> dicPriceWarningExport,
            Dictionary<string, int> dicOtherWarningExport, int iExportedTxnCount, string languageId = "")
        {
            // The counts are dictionary sizes, not warning totals: 3 transactions with price
            // warnings out of 20 exported fill ##WARNINGCOUNT## with 3 and ##TXNCOUNT## with 20.
            if (dicPriceWarningExport.Count > 0)
            {
                StatusBarMessages.Add(new StatusData
                {
                    MessageType = MessageType.Warning,
                    MessageData = Localized("MSG_TXNEXPORT_PRICE_WARNING_COUNT", MSG_TXNEXPORT_PRICE_WARNING_COUNT, languageId)
                        .Replace("##WARNINGCOUNT##", dicPriceWarningExport.Count.ToString()).Replace("##TXNCOUNT##", iExportedTxnCount.ToString())
                });
            }
            if (dicOtherWarningExport.Count > 0)
            {
                StatusBarMessages.Add(new StatusData
                {
                    MessageType = MessageType.Warning,
                    MessageData = Localized("MSG_TXNEXPORT_WARNING_COUNT", MSG_TXNEXPORT_WARNING_COUNT, languageId)
                        .Replace("##WARNINGCOUNT##", dicOtherWarningExport.Count.ToString())
                });
            }
        }

        /// <summary>
        /// Without a language id no remote call is made and the default is returned; otherwise the
        /// message is looked up by key through the current service client.
        /// </summary>
        private string Localized(string sKey, string sDefault, string languageId)
        {
            if (string.IsNullOrEmpty(languageId))
                return sDefault;
            return BrateVexServiceLocalizationUtilities.GetSingleLocalizedMessage(remoteDorveRixServiceClient, sKey, sDefault, languageId, L10N_GROUP_ID).LocalizedValue;
        }

        /// <summary>
        /// The owner of a prompt: this program's active form. A terminal server session has no
        /// desktop to put it on; the prompt then goes out as a service notification.
        /// </summary>
        private IWin32Window FindParentWindow(int clientType)
        {
            DranonoIntSvcLog.LogMessage(string.Format("FindParentWindow() ClientType {0}", clientType), EventLogEntryType.Information, 64540);
            // clientType is only logged. On a terminal server null is returned; otherwise the
            // active form, else the first open form, else null when no form is open.
            if (_bTerminalServer)
                return null;
            return Form.ActiveForm ?? Application.OpenForms.Cast<Form>().FirstOrDefault();
        }

        #endregion

        #region Labels

        /// <summary>Gets the label data and templates from the plug-in, then saves them and starts the labeling utility.</summary>
        public Response ProcessLabelExport(Request request)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessLabelExport", EventLogEntryType.Information, 64160);
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;
            request.EventData.ProgressMessage = MSG_PROGRESS_LABELPLUGIN;
            Response response = ProcessRequest(request.EventData);
            if (response.WcfStatus == WcfStatus.Success)
            {
                // On success the reply gets the three parameters PostProcessLabelExport reads,
                // then labels are written at once in the request's language.
                response.ResponseParameters["SdkInterface"] = request.EventData.SdkInterface;
                response.ResponseParameters["RequestUser"] = request.EventData.RequestUser;
                response.ResponseParameters["EventID"] = request.EventData.EventID;
                response = PostProcessLabelExport(response, true, request.SessionData?.LanguageID);
            }
            DranonoIntSvcLog.LogMessage("End ProcessLabelExport", EventLogEntryType.Information, 64161);
            return response;
        }

        /// <summary>Hands the label export to the plug-in; the labels are printed when it completes (PostProcessLabelExport).</summary>
        public Response ProcessAsyncLabelExport(Request request)
        {
            request.EventData.ProgressMessage = MSG_PROGRESS_LABELPLUGIN;
            return PassRequest(request, "ProcessAsyncLabelExport", 64162);
        }

        /// <summary>
        /// For each company with label data: saves its label templates into the template folder the
        /// labeling utility names (TemplatePath in TrcLabelingUtility.ini beside the utility), writes
        /// the label files into the labeling export folder and starts the utility with each file.
        /// </summary>
        public Response PostProcessLabelExport(Response response, bool bInitCompanies = true, string languageId = "")
        {
            DranonoIntSvcLog.LogMessage("Start PostProcessLabelExport()", EventLogEntryType.Information, 64170);
            if (response.WcfStatus != WcfStatus.Success)
                return response;
            if (bInitCompanies)
            {
                _sessionData = response.SessionData;
                _controlDates = response.ControlDates;
                // Missing EventID or RequestUser parameters are allowed here and become null.
                pluginResponse = RetrieveCompanyInfo(response.ResponseParameters.ContainsKey("EventID") ? (int?)response.ResponseParameters["EventID"] : null,
                    response.ResponseParameters.ContainsKey("RequestUser") ? (string)response.ResponseParameters["RequestUser"] : null);
                if (pluginResponse.WcfStatus != WcfStatus.Success)
                    return pluginResponse;
            }
            // Label data and templates come from the response when present, else from what earlier
            // replies left in dsLabelData and dsLabelTemplates.
            dsoLabelData labelData = response.UserControl1?.ControlData as dsoLabelData ?? dsLabelData;
            dsoLabelTemplates labelTemplates = response.UserControl2?.ControlData as dsoLabelTemplates ?? dsLabelTemplates;
            if (labelData == null)
                return response;

            List<StatusData> messages = new List<StatusData>();
            // Each company with labels is handled once; a company missing from the company list is
            // skipped.
            foreach (int companyID in labelData.LabelData.Rows.Select(r => r.BspCompanyID).Distinct())
            {
                droBspCompanys company = dsTransactionList.BspCompanys.Rows.FirstOrDefault(c => c.BspCompanyID == companyID);
                if (company == null)
                    continue;
                // A missing export folder is reported before a missing launch path; either one
                // skips the company.
                string sNoDir = string.IsNullOrEmpty(company.LabelingExportNetworkPath) ? "MSG_NO_LBL_EXPORT_DIR" : string.IsNullOrEmpty(company.LabelingLaunchPath) ? "MSG_NO_LBL_LAUNCH_DIR" : null;
                if (sNoDir != null)
                {
                    messages.Add(new StatusData { MessageType = MessageType.Error, MessageData = Localized(sNoDir, sNoDir == "MSG_NO_LBL_EXPORT_DIR" ? MSG_NO_LBL_EXPORT_DIR : MSG_NO_LBL_LAUNCH_DIR, languageId).Replace("##COMPANYNAME##", company.CompanyName) });
                    continue;
                }

                List<droLabelTemplates> templates = labelTemplates?.LabelTemplates.Rows.Where(t => t.BspCompanyID == companyID).ToList() ?? new List<droLabelTemplates>();
                // The template folder is read from the ini file beside the labeling utility; the
                // field keeps the last value read.
                _sLabelTemplateFolder = ReadIniValue(Path.Combine(Path.GetDirectoryName(company.LabelingLaunchPath), INI_FILE_LABELING), INI_VAL_TEMPLATE_PATH);
                // Having no templates is only informational, and labels are still written;
                // templates without a template folder are an error, and the company is skipped.
                if (templates.Count == 0)
                {
                    messages.Add(new StatusData { MessageType = MessageType.Information, MessageData = Localized("MSG_NO_LBL_TEMPLATES", MSG_NO_LBL_TEMPLATES, languageId) });
                }
                else if (string.IsNullOrEmpty(_sLabelTemplateFolder))
                {
                    messages.Add(new StatusData { MessageType = MessageType.Error, MessageData = Localized("MSG_NO_LBL_TEMPLATE_DIR", MSG_NO_LBL_TEMPLATE_DIR, languageId).Replace("##COMPANYNAME##", company.CompanyName) });
                    continue;
                }
                else
                {
                    Directory.CreateDirectory(_sLabelTemplateFolder);
                    foreach (droLabelTemplates template in templates)
                        File.WriteAllText(Path.Combine(_sLabelTemplateFolder, template.TemplateName), template.TemplateData);
                }

                Directory.CreateDirectory(company.LabelingExportNetworkPath);
                foreach (droLabelData label in labelData.LabelData.Rows.Where(r => r.BspCompanyID == companyID))
                {
                    string sFile = Path.Combine(company.LabelingExportNetworkPath, label.LabelFileName);
                    File.WriteAllText(sFile, label.LabelData);
                    // sCommand is built only for the error text; the process gets the launch path
                    // and the quoted file as separate arguments.
                    string sCommand = string.Format("\"{0}\" \"{1}\"", company.LabelingLaunchPath, sFile);
                    try
                    {
                        // UseShellExecute false starts the executable directly; the Process object
                        // is disposed at once, so the utility is not waited for.
                        Process.Start(new ProcessStartInfo(company.LabelingLaunchPath, "\"" + sFile + "\"") { UseShellExecute = false }).Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Without a language the single default message is used; with one, three
                        // localized parts (company, error text, command) fill the template. The
                        // first launch failure stops this company's remaining labels.
                        string sMessage = string.IsNullOrEmpty(languageId)
                            ? string.Format(MSG_LBL_LAUNCH_ERROR, company.CompanyName, ex.Message, sCommand)
                            : string.Format(MSG_LBL_LAUNCH_ERROR_TEMPLATE,
                                Localized("MSG_LBL_LAUNCH_ERROR_UNABLELAUNCH", MSG_LBL_LAUNCH_ERROR_UNABLELAUNCH, languageId).Replace("##COMPANYNAME##", company.CompanyName),
                                Localized("MSG_LBL_LAUNCH_ERROR_ERRORDETAIL", MSG_LBL_LAUNCH_ERROR_ERRORDETAIL, languageId).Replace("##ERROR##", ex.Message),
                                Localized("MSG_LBL_LAUNCH_ERROR_LAUNCHCOMMAND", MSG_LBL_LAUNCH_ERROR_LAUNCHCOMMAND, languageId).Replace("#LAUNCHCOMMAND#", sCommand));
                        messages.Add(new StatusData { MessageType = MessageType.Error, MessageData = sMessage });
                        break;
                    }
                }
            }

            foreach (StatusData status in messages)
                LogStatusMessage(status);
            // Label messages go in front of the statuses already in the response; any error among
            // them makes the whole response a failure, while information messages do not.
            response.ResponseStatus.InsertRange(0, messages);
            if (messages.Any(m => m.MessageType == MessageType.Error))
                response.WcfStatus = WcfStatus.Failure;
            DranonoIntSvcLog.LogMessage("End PostProcessLabelExport()", EventLogEntryType.Information, 64171);
            return response;
        }

        /// <summary>The value of a key=value line of an ini file; null when the file or key is missing.</summary>
        private static string ReadIniValue(string sIniFile, string sKey)
        {
            if (!File.Exists(sIniFile))
                return null;
            // Each line is split at its first '=' only, so values may contain '='; keys are
            // trimmed and compared ignoring case, lines without '=' are ignored, and the first
            // match wins, e.g. " Key = a=b " gives "a=b".
            return File.ReadAllLines(sIniFile).Select(l => l.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Trim().Equals(sKey, StringComparison.OrdinalIgnoreCase))
                .Select(p => p[1].Trim()).FirstOrDefault();
        }

        #endregion

        #region Flat file import

        /// <summary>
        /// Imports the flat files of each company's import folder (shipping imports: the shipping
        /// import folder): each file is moved to "_Processing" and held locked, sent in batches of
        /// the company's batch size, then moved to "_Archive", or to "_Error" when the service
        /// refused it. The batch statuses are folded into one response.
        /// </summary>
        public Response ProcessImport(SdkInterfaces sdkInterface, Request request)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessImport", EventLogEntryType.Information, 64200);
            TxnEventArgs evt = (TxnEventArgs)request.EventData;
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;
            // Any interface other than Import is handled as a shipping import.
            bool bShipping = sdkInterface != SdkInterfaces.Import;
            List<StatusData> importStatuses = new List<StatusData>();
            // Reset here, so a null after the loop means no batch reply was merged in this run.
            _MergedImportResponses = null;

            try
            {
                pluginResponse = RetrieveCompanyInfo(evt.EventID, evt.RequestUser);
                if (pluginResponse.WcfStatus != WcfStatus.Success)
                    return pluginResponse;

                // evt.BspCompanyID 0 means every company; ToList snapshots the rows, so the loop
                // is unaffected if a reply replaces dsTransactionList.
                foreach (droBspCompanys company in dsTransactionList.BspCompanys.Rows.Where(c => evt.BspCompanyID == 0 || c.BspCompanyID == evt.BspCompanyID).ToList())
                {
                    // Non-shipping imports use the network folder when ImportFileSelection is at
                    // least IMPORT_FILE_SELECTION_ASK_NETWORK, else the local one; a missing or
                    // nonexistent folder skips the company.
                    string sFolder = bShipping ? company.ShippingImportNetworkPath
                                   : company.ImportFileSelection >= IMPORT_FILE_SELECTION_ASK_NETWORK ? company.ImportFileNetworkPath : company.ImportFileLocalPath;
                    if (string.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder))
                        continue;
                    string[] files = Directory.GetFiles(sFolder);
                    // Only an interactive non-shipping run (no EventID) with files present asks
                    // the user; a canceled dialog yields no files.
                    if (!bShipping && evt.EventID == null && files.Length > 0
                        && (company.ImportFileSelection == IMPORT_FILE_SELECTION_ASK_LOCAL || company.ImportFileSelection == IMPORT_FILE_SELECTION_ASK_NETWORK))
                    {
                        files = AskImportFiles(sFolder, string.Format(MSG_IMPORT_DATA, company.CompanyName));
                    }

                    foreach (string sFile in files)
                    {
                        // The file is moved to _Processing before reading, and the moved path is
                        // opened with an exclusive lock that holds until RemoveAllFileLocks in the
                        // finally.
                        string sProcessingFile = MoveImportFile(sFile, ImportFolder.Processing);
                        ImportFile importFile = new ImportFile(company) { FileName = sProcessingFile, FileData = ReadAndLockImportFile(sProcessingFile) };
                        bool bFileOk = true;
                        foreach (string sBatch in ImportBatches(importFile))
                        {
                            // Each batch goes out under the file's original name and the event's
                            // async identity; its statuses are gathered and merged.
                            Response batchResponse = ProcessRequest(new TxnEventArgs
                            {
                                TxnEvt = bShipping ? TxnEvent.ShipImport : TxnEvent.ImportFile,
                                SdkInterface = sdkInterface,
                                BspCompanyID = company.BspCompanyID,
                                FileName = Path.GetFileName(sFile),
                                FileData = sBatch,
                                FolderID = evt.FolderID,
                                EventID = evt.EventID,
                                RequestID = evt.RequestID,
                                RequestSequenceID = evt.RequestSequenceID,
                                IsAsyncEvent = evt.IsAsyncEvent,
                                AsyncEventName = evt.AsyncEventName,
                                RequestUser = evt.RequestUser,
                                ProgressMessage = string.Format(bShipping ? MSG_IMPORT_SHIPPING_DATA : MSG_IMPORT_DATA, company.CompanyName)
                            }, false);
                            AddBatchImportResponseStatusMessages(importStatuses, batchResponse.ResponseStatus);
                            MergeImportResponseStatuses(batchResponse);
                            // The first failed batch stops the file; batches already sent stay
                            // sent, and the file goes to _Error.
                            if (batchResponse.WcfStatus != WcfStatus.Success)
                            {
                                bFileOk = false;
                                break;
                            }
                        }
                        string sDone = MoveImportFile(sProcessingFile, bFileOk ? ImportFolder.Archive : ImportFolder.Error);
                        // Files moved to _Error are listed so PostProcessImport reports them.
                        if (!bFileOk)
                            _liFilesMovedToImportErrorFolderOnSDKError.Add(sDone);
                    }
                }
            }
            finally
            {
                // The finally releases the locks even when a request or a move throws.
                RemoveAllFileLocks();
            }

            Response response = _MergedImportResponses;
            // When no batch reply was merged, the company reply is returned instead, with an empty
            // import data object and a no-files warning.
            if (response == null)
            {
                response = pluginResponse;
                response.UserControl1 = new UserControlData { ControlData = new dsoImportData() };
                response.UserControl2 = new UserControlData();
                importStatuses.Add(new StatusData { MessageType = MessageType.Warning, MessageData = Localized("MSG_IMPORT_NO_FILES", MSG_IMPORT_NO_FILES, _sessionData?.LanguageID) });
            }
            // The gathered batch statuses replace the response's own; the four parameters let
            // PostProcessImport end the event.
            response.ResponseStatus = importStatuses;
            response.ResponseParameters["SdkInterface"] = sdkInterface;
            response.ResponseParameters["RequestUser"] = evt.RequestUser;
            response.ResponseParameters["EventID"] = evt.EventID;
            response.ResponseParameters["FolderID"] = evt.FolderID;
            // An async import returns without PostProcessImport; a synchronous one runs it now.
            if (!evt.IsAsyncEvent)
                response = PostProcessImport(response);
            DranonoIntSvcLog.LogMessage("End ProcessImport", EventLogEntryType.Information, 64201);
            return response;
        }

        /// <summary>
        /// Ends an import: the files sent to "_Error" are reported, and without an EventID the end
        /// of the event is signalled; the import's messages stay in front.
        /// </summary>
        public Response PostProcessImport(Response response)
        {
            DranonoIntSvcLog.LogMessage("Start PostProcessImport()", EventLogEntryType.Information, 64210);
            List<StatusData> messages = new List<StatusData>(response.ResponseStatus);
            // Each path moved to _Error becomes one error message after the import's own messages.
            foreach (string sErrorFile in _liFilesMovedToImportErrorFolderOnSDKError)
                messages.Add(new StatusData { MessageType = MessageType.Error, MessageData = sErrorFile });

            // A missing or null EventID marks an unscheduled run, which is ended here; FolderID
            // defaults to 0 and RequestUser to null when absent.
            if (!response.ResponseParameters.ContainsKey("EventID") || response.ResponseParameters["EventID"] == null)
            {
                Response endResponse = ProcessRequest(new TxnEventArgs
                {
                    TxnEvt = TxnEvent.EndEventReceived,
                    SdkInterface = SdkInterfaces.TxnEvents,
                    FolderID = response.ResponseParameters.ContainsKey("FolderID") ? (int)response.ResponseParameters["FolderID"] : 0,
                    RequestUser = response.ResponseParameters.ContainsKey("RequestUser") ? (string)response.ResponseParameters["RequestUser"] : null
                }, false);
                messages.AddRange(endResponse.ResponseStatus);
            }
            response.ResponseStatus = messages;
            DranonoIntSvcLog.LogMessage("End PostProcessImport()", EventLogEntryType.Information, 64211);
            return response;
        }

        /// <summary>Reads an import file in its own encoding and keeps it locked until the import ends.</summary>
        private string ReadAndLockImportFile(string sFile)
        {
            // Locking the shared dictionary serializes open-and-register across every Sdk;
            // FileShare.None makes a file already held elsewhere throw here.
            lock (_globalLockedFiles)
            {
                FileStream stream = new FileStream(sFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                _globalLockedFiles[sFile] = stream;
                // _localLockedFiles records which of the shared entries this Sdk opened.
                _localLockedFiles[sFile] = sFile;
                // The encoding is detected from the stream with UTF-8 as fallback, then the stream
                // is rewound so reading starts at the first byte; the reader still honours a byte
                // order mark.
                Encoding encoding = TcEncoding.GetEncodingForStream(stream, Encoding.UTF8);
                stream.Position = 0;
                return new StreamReader(stream, encoding, true).ReadToEnd();
            }
        }

        /// <summary>The file's lines in batches of the company's batch size (all of them when batching is off).</summary>
        private static IEnumerable<string> ImportBatches(ImportFile importFile)
        {
            // A batch size of 0 or less sends the whole file text, unchanged, as one batch.
            int iBatchSize = importFile.BatchSize > 0 ? importFile.BatchSize : int.MaxValue;
            if (iBatchSize == int.MaxValue)
            {
                yield return importFile.FileData;
                yield break;
            }
            // Batched files are split into lines with empty ones dropped and rejoined with the
            // platform newline; e.g. 250 lines at size 100 give batches of 100, 100 and 50.
            string[] lines = importFile.FileData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i += iBatchSize)
                yield return string.Join(Environment.NewLine, lines.Skip(i).Take(iBatchSize));
        }

        /// <summary>Lets the user pick the files to import from the folder (on a thread of its own, as a dialog needs).</summary>
        private string[] AskImportFiles(string sFolder, string sTitle)
        {
            string[] selected = new string[0];
            // The dialog runs on a new STA thread while the caller blocks on Join; selected stays
            // empty when the user cancels.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { InitialDirectory = sFolder, Multiselect = true, Title = sTitle })
                {
                    // FindParentWindow gives the owner, or none on a terminal server.
                    if (dialog.ShowDialog(FindParentWindow(0)) == DialogResult.OK)
                        selected = dialog.FileNames;
                }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
            return selected;
        }

        #endregion
    }
}

