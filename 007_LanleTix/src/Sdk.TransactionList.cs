/*
 * Builds a list of framework transactions, or runs a scheduled import, by combining plugin
 * requests sent through ProcessRequest with a call to the TcFrameworkInterface GetTransactionList
 * method. GetFrameworkTransactionList first sends a company-information request, then optionally a
 * filter or result request, and sets the load options. It then turns the XML ResponseData children
 * into a DataSet and wraps that DataSet in a Response built from the last plugin response.
 * GetFrameworkEventList reads the scheduled event's settings to get a search ID and company ID. It
 * then either loops through cloud scheduler import batches or builds a filter request and hands it
 * to GetFrameworkTransactionList. Both methods share instance fields such as _iBspCompanyID,
 * _sessionData, _controlDates and pluginResponse.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoScheduler;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.EnumPublic;
using BrateVex.Pub.Common.EnumSdkServices;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Log;
using BrateVex.Pub.Utils;
using BrateVex.Platform.FormatMapper;
using BrateVex.Pub.Integration;
using BrateVex.Pub.Integration.Enumerations;

namespace LanleTix
{
    public partial class Sdk
    {
        /// <summary>
        /// Returns a Response whose UserControl1 holds the transaction list; parameters stays null
        /// unless a saved search is reused in cloudscheduler processing mode.
        /// </summary>
        public Response GetFrameworkTransactionList(Request request, out string parameters)
        {
      
            DranonoIntSvcLog.LogMessage("Start GetFrameworkTransactionList()", EventLogEntryType.Information, 64040, false);

            parameters = null;
            var forceRefresh = false;

            TxnFrameworkEventArgs e = (TxnFrameworkEventArgs)request.EventData;

            _iBspCompanyID = e.BspCompanyID;
            _eProcessingMode = e.ImportProcessingMode;
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;

            // Both first-request flags are set to true on every call, before any handler is
            // attached to the new interface.
            _bFirstFrameworkKeyRequest = true;
            _bFirstPartnerIDRequest = true;

            oFrameworkRequest = request.EventData.ToXml();
            var loadOptions = e.Parameters;

            // A preliminary format-mapper request for company information; its result becomes
            // pluginResponse, which supplies the session, configuration and status data copied
            // into the final response unless a later branch replaces it.
            var tempRequest = new TxnEventArgs()
            {
                TxnEvt = TxnEvent.GetTransactionList,
                SdkInterface = SdkInterfaces.SdkTxnFormatMapper,
                FormatType = 0,
                EventID = e.EventID,
                RequestUser = request.EventData.RequestUser,
                ProgressMessage = "Retrieving company information.  Please wait."
            };
            pluginResponse = ProcessRequest(tempRequest);
            if (pluginResponse.WcfStatus != WcfStatus.Success)
            {
                DranonoIntSvcLog.LogMessage("End GetFrameworkTransactionList() #1", EventLogEntryType.Information, 64041, false);
                return pluginResponse;
            }

            // create instance of framework DLL
            oInterface = new TcFrameworkInterface(CallerContext.Service);
            // Handlers are attached to the new interface created on each call, so the framework
            // can ask for configuration, transaction IDs and partner IDs during
            // GetTransactionList.
            oInterface.OnRequestConfiguration += TxnList_OnRequestConfiguration;
            oInterface.OnRequestTransactionId += TxnList_OnRequestTransactionId;
            oInterface.OnRequestPartnerId += TxnList_OnRequestPartnerId;
            oInterface.OnLogMessage += OnLogMessage;
            switch (e.SdkInterface)
            {
                // The filter and result cases send the caller's own request first and set
                // forceRefresh so that BspCompany and SearchData are carried into the final list.
                case SdkInterfaces.SdkTcFrameworkTxnListFilter:
                    forceRefresh = true;
                    pluginResponse = ProcessRequest(request.EventData);
                    if (pluginResponse.WcfStatus != WcfStatus.Success)
                    {
                        DranonoIntSvcLog.LogMessage("End GetFrameworkTransactionList() #2", EventLogEntryType.Information, 64042, false);
                        return pluginResponse;
                    }


                    // if client cannot get additional parameters, use previously applied listfilter request supplied by the user
                    if (loadOptions == null)
                    {
                        // With no parameters from the client, a positive SearchID reuses the first
                        // SearchData row of dsFrameworkTransactions; it supplies both the
                        // processing mode and the XML search values.
                        if (e.SearchID > 0)
                        {
                            _eProcessingMode = (ImportProcessingMode)dsFrameworkTransactions.SearchData.Rows[0].ImportProcessingMode;
                            string sSearchData = dsFrameworkTransactions.SearchData.Rows[0].SearchValues;
                            loadOptions = Utils.StringToXmlNode(sSearchData);
                            if (_eProcessingMode == ImportProcessingMode.cloudscheduler)
                            {
                                // Only in cloudscheduler mode is the raw search string passed back
                                // through the out parameter.
                                parameters = sSearchData;
                            }
                        }
                        else
                        {
                            // With no parameters and no saved search, the filter response is
                            // returned without calling the framework.
                            DranonoIntSvcLog.LogMessage("End GetFrameworkTransactionList() #3", EventLogEntryType.Information, 64043, false);
                            return pluginResponse;
                        }
                    }
                    break;

                case SdkInterfaces.SdkTcFrameworkTxnListResult:
                    forceRefresh = true;
                    pluginResponse = ProcessRequest(request.EventData);
                    // A result request that fails, or that asks for no refresh, ends here; the
                    // framework is queried again only when RefreshData is true.
                    if (pluginResponse.WcfStatus != WcfStatus.Success || e.RefreshData == false)
                    {
                        DranonoIntSvcLog.LogMessage("End GetFrameworkTransactionList() #4", EventLogEntryType.Information, 64044, false);
                        return pluginResponse;
                    }
                    break;

                // The plain list case sends no second request and does not copy search data.
                case SdkInterfaces.SdkTcFrameworkTxnList:
                    forceRefresh = false;
                    break;

                default:
                    // do nothing
                    break;
            }
            // The framework always gets an XML node; an empty Parameters element stands in when
            // nothing was supplied or restored.
            if (loadOptions == null)
                loadOptions = Utils.StringToXmlNode("<Parameters />");


            DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_TRANSACTION_LIST, "GetFrameworkTransactionList()"), EventLogEntryType.Information, 64045, false);
           

           

            oFrameworkResponse =  oInterface.GetTransactionList(loadOptions);
            DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_TRANSACTION_LIST, "GetFrameworkTransactionList()"), EventLogEntryType.Information, 64046, false);


            // convert XML to DataSet
            dsFrameworkData = new DataSet();
            // Each child of ResponseData is read separately into the same DataSet, so the tables
            // from all child nodes end up together in one DataSet.
            foreach (XmlNode node in oFrameworkResponse["ResponseData"].ChildNodes)
            {
                reader = new XmlNodeReader(node);
                dsFrameworkData.ReadXml(reader);
            }
            dsFrameworkData.DataSetName = "FrameworkTransactions";

            Response response = new Response();
            response.ConfigurationData = pluginResponse.ConfigurationData;
            response.ControlDates = pluginResponse.ControlDates;
            response.CustomerProfile = pluginResponse.CustomerProfile;
            response.FolderData = pluginResponse.FolderData;
            response.ResponseStatus = pluginResponse.ResponseStatus;
            response.SessionData = pluginResponse.SessionData;

            // For the cloud scheduler user name, the returned session ID is set to 0.
            if (response.SessionData.UserName != null && response.SessionData.UserName == "DRANONOCloudScheduler")
            {
                response.SessionData.SessionId = 0;
            }

            response.UserPermissions = pluginResponse.UserPermissions;
            response.WcfStatus = pluginResponse.WcfStatus;

            // The list goes in UserControl1 and UserControl2 is cleared, so callers read only one
            // control.
            response.UserControl1.ControlName = "TcFrameworkTxnList";
            response.UserControl1.DataSetName = "FrameworkTransactions";
            response.UserControl1.ControlData = new dsoFrameworkTransactions();
            response.UserControl1.ControlData.Load(dsFrameworkData, false);
            response.UserControl2 = null;

            if (forceRefresh == true)
            {
                // The framework XML holds no company or search tables, so after a filter or result
                // request these are taken from the plugin response's data object.
                dsoFrameworkTransactions dsFrameworkTransactions1 = (dsoFrameworkTransactions)response.UserControl1.ControlData;
                dsoFrameworkTransactions dsFrameworkTransactions2 = (dsoFrameworkTransactions)pluginResponse.UserControl1.ControlData;
                dsFrameworkTransactions1.BspCompany = dsFrameworkTransactions2.BspCompany;
                dsFrameworkTransactions1.SearchData = dsFrameworkTransactions2.SearchData;
            }
            DranonoIntSvcLog.LogMessage("End GetFrameworkTransactionList() #5", EventLogEntryType.Information, 64047, false);
            return response;
        }

        /// <summary>
        /// Returns the merged import statuses for a cloud scheduler import, or else the
        /// transaction-list Response; iBatchNum counts the batches processed after the first.
        /// </summary>
        public Response GetFrameworkEventList(Request request, out int iBatchNum, out string parameters)
        {
            TxnFrameworkEventArgs e = (TxnFrameworkEventArgs)request.EventData;
            iBatchNum = 0;
            parameters = null;
            dsoScheduler dsoSchedulerdata = null;
            Response pluginScheduleResponse = null;

            SchedulerEventArgs SchrequestArgs = new SchedulerEventArgs()
            {
                SdkInterface = SdkInterfaces.DataGetDataScheduler,
                RequestUser = request.EventData.RequestUser,
                ProgressMessage = "Retrieving schedule information.  Please wait.",           
            };

           

             pluginScheduleResponse = ProcessRequest(SchrequestArgs);
            if (pluginScheduleResponse.WcfStatus != WcfStatus.Success)
            {
               
                DranonoIntSvcLog.LogMessage("End ProcessImport #1a", EventLogEntryType.Information, 64051, false);
                return pluginScheduleResponse;
            }
            // The scheduler data object may sit in either user control, so UserControl2 is checked
            // when UserControl1 does not hold a dsoScheduler.
            dsoSchedulerdata = pluginScheduleResponse.UserControl1.ControlData as dsoScheduler;
            if (dsoSchedulerdata == null)
                dsoSchedulerdata = pluginScheduleResponse.UserControl2.ControlData as dsoScheduler;

            // The first scheduled event with a matching EventId must hold settings XML with
            // EventSettings/ImportSettings carrying SearchId and BspCompanyId attributes; for
            // example SearchId="12" gives iSearchId 12.
            XDocument xEventSettings = XDocument.Parse((dsoSchedulerdata.ScheduledEvents.Rows.Where(events => (events.EventId == e.EventID)).FirstOrDefault()).EventSettings);
            int iSearchId = Convert.ToInt32(xEventSettings.Element("EventSettings").Element("ImportSettings").Attribute("SearchId").Value);
            _iBspCompanyID = Convert.ToInt32(xEventSettings.Element("EventSettings").Element("ImportSettings").Attribute("BspCompanyId").Value);
            Response response = null;
            iBatchNum = 0;
            // Process First Batch.
            if (e.CloudScheImport==true)
            {
                // TxnFrameworkEventArgs is a class, so this is the same object as e and
                // request.EventData; the assignments below change the caller's event arguments
                // too.
                TxnFrameworkEventArgs TxnfwieventArgs = e;
                TxnfwieventArgs.BspCompanyID = _iBspCompanyID;
                TxnfwieventArgs.SearchID = iSearchId;
                TxnfwieventArgs.CloudScheImportFirstBatch = true;
                TxnfwieventArgs.RequestUser = request.EventData.RequestUser;
                response = ProcessRequest(TxnfwieventArgs);
                // Each batch's statuses are merged into _MergedImportResponses, and on Failure the
                // merged result so far is returned at once.
                _MergedImportResponses = MergeImportResponseStatuses(response);
                if (response.WcfStatus == WcfStatus.Failure)
                    return _MergedImportResponses;
                this.dsFrameworkImportData = (dsoImportData)response.UserControl1.ControlData;
                // Process remainign batches.
                while (this.dsFrameworkImportData.CloudSchedReturnData != null && this.dsFrameworkImportData.CloudSchedReturnData.Rows.Count > 0)
                {
                    string importRequesDataTempID = this.dsFrameworkImportData.CloudSchedReturnData.Rows[0].ImportRequesDataTempID;
                    TxnfwieventArgs.CloudScheImportFirstBatch = false;
                    TxnfwieventArgs.ImportRequesDataTempID = importRequesDataTempID;
                    TxnfwieventArgs.RequestUser = request.EventData.RequestUser;
                    response = ProcessRequest(TxnfwieventArgs);
                    _MergedImportResponses = MergeImportResponseStatuses(response);
                    if (response.WcfStatus == WcfStatus.Failure)
                        return _MergedImportResponses;
                    this.dsFrameworkImportData = (dsoImportData)response.UserControl1.ControlData;
                    // iBatchNum counts only the follow-up batches: a first batch plus two more
                    // gives 2.
                    iBatchNum++;

                 DranonoIntSvcLog.LogMessage(string.Format("End ProcessCloudSchedulerImport EventId:{0} BatchNum #{1}", e.EventID, iBatchNum), EventLogEntryType.Information, 64052, false);
                }

                DranonoIntSvcLog.LogMessage("End ProcessCloudSchedulerImport", EventLogEntryType.Information, 64053, false);
                return _MergedImportResponses;
            }

                // For a non-cloud run, a filter request is built from the session and control
                // dates held in fields, which GetFrameworkTransactionList assigns, rather than
                // from the incoming request.
                Request detailsrequest = new Request();
                detailsrequest.SessionData = _sessionData;
                detailsrequest.ControlDates = _controlDates;
                TxnFrameworkEventArgs eventArgs = new TxnFrameworkEventArgs();
                // Taking the filter branch with a positive SearchID lets
                // GetFrameworkTransactionList restore the saved search when the new arguments
                // carry no parameters.
                eventArgs.SdkInterface = SdkInterfaces.SdkTcFrameworkTxnListFilter;
                eventArgs.TxnFrameworkEvent = TxnFrameworkEvent.InvokeTxnList;
                eventArgs.BspCompanyID = _iBspCompanyID;
                eventArgs.SearchID = iSearchId;
                eventArgs.EventID = e.EventID;
                eventArgs.RequestUser = request.EventData.RequestUser;

                detailsrequest.EventData = eventArgs;
                response = GetFrameworkTransactionList(detailsrequest, out parameters);

                if (response.WcfStatus != WcfStatus.Success)
                {
                    // A failed list call is logged under its own message before the response is
                    // returned.
                    DranonoIntSvcLog.LogMessage("End ProcessImport #1b", EventLogEntryType.Information, 64054, false);
                    return response;
                }
                return response;
        }
    }   
}
