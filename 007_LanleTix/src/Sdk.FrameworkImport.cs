/*
 * Runs a framework import for the services plugin SDK through one entry point,
 * ProcessFrameworkImport, which takes one of two paths depending on whether the incoming event
 * carries an EventID. With an EventID, it fetches the event's transaction list and splits it into
 * batches sized from the company's framework configuration. Each batch's data is pulled through a
 * TcFrameworkInterface and sent on with ProcessRequest, and non-async imports end with a Finalize
 * phase followed by Rollback or CleanUp. Without an EventID, it handles one phase described
 * entirely by the incoming event arguments. Both paths first request session information, and each
 * later ProcessRequest result is folded into _MergedImportResponses, which a completed run
 * returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using BrateVex.Platform.FormatMapper;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.EnumPublic;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Integration;
using BrateVex.Pub.Integration.Enumerations;
using BrateVex.Pub.Utils;

namespace LanleTix
{
    /// <summary>
    /// this class handles calls from framework clients to the services plugin sdk.
    /// </summary>
    public partial class Sdk
    {
        #region Public Methods

        /// <summary>
        /// Returns early with the failing event list response, the empty-list warning response, or
        /// a failed session response; otherwise it returns the merged statuses. It stores request
        /// state in instance fields such as _sessionData, importQueue, oInterface,
        /// oFrameworkResponse, pluginResponse and _MergedImportResponses, so the instance keeps the
        /// state of its latest run.
        /// </summary>
        public Response ProcessFrameworkImport(Request request)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessFrameworkImport()", System.Diagnostics.EventLogEntryType.Information, 64060);

            String parms;
            TxnFrameworkEventArgs frameworkImportQueueRequest;
            // The cast assumes EventData is a TxnFrameworkEventArgs; any other type throws
            // InvalidCastException here.
            TxnFrameworkEventArgs eventArgs = (TxnFrameworkEventArgs)request.EventData;
            
            // Session data, control dates and processing mode are stored before any other call,
            // since later steps such as the localization lookup read _sessionData.
            _sessionData = request.SessionData;
            _controlDates = request.ControlDates;
            _eProcessingMode = eventArgs.ImportProcessingMode;

            // batchLimit stays 0 unless configuration supplies a value, and importPartialFlag
            // decides whether that value is read at all.
            int batchLimit = 0;
            int txnCount = 0;
            bool importPartialFlag = false;
            int batchNum = 0;

            // A non-null EventID means the transaction list must be fetched and batched here; a
            // null one means the event arguments already describe a single phase and its
            // transactions.
            if (eventArgs.EventID != null)
            {
                // batchNum and parms come back from the lookup; batchNum is reset to 0 before the
                // batch loop, while parms is attached to batches only in async mode.
                Response gfeResponse = GetFrameworkEventList(request, out batchNum, out parms);
                if (gfeResponse.WcfStatus != WcfStatus.Success)
                {
                    return gfeResponse;
                }

                dsoFrameworkTransactions dso = null;
                // The transaction set may come back in either user control, so the second is
                // checked when the first does not hold a dsoFrameworkTransactions.
                dso = gfeResponse.UserControl1.ControlData as dsoFrameworkTransactions;
                if (dso == null)
                {
                    dso = gfeResponse.UserControl2.ControlData as dsoFrameworkTransactions;
                }

                // An empty transaction list ends the call with the lookup response plus a warning,
                // before configuration is read or session information is requested.
                if (dso.Transactions.Rows.Count == 0)
                {
                    StatusData status = new StatusData()
                    {
                        MessageType = MessageType.Warning,
                        MessageData = MSG_IMPORT_NO_TXNS
                    };

                    // The default message text is replaced by its localized value only when the
                    // session names a language; the lookup is given the message key together with
                    // the default text.
                    if (!String.IsNullOrEmpty(_sessionData.LanguageID))
                    {
                        var localizedMessage = BrateVexServiceLocalizationUtilities.GetSingleLocalizedMessage(remoteDorveRixServiceClient,
                                                               "MSG_IMPORT_NO_TXNS",
                                                               status.MessageData,
                                                               _sessionData.LanguageID,
                                                               L10N_GROUP_ID);
                        status.MessageData = localizedMessage.LocalizedValue;
                    }

                    gfeResponse.ResponseStatus.Add(status);

                    LogStatusMessage(status);

                    return gfeResponse;
                }

                // Only the first BspCompany row's FrameworkConfig is read; settings are direct
                // child elements whose Name attribute equals the wanted key.
                string bspConfigString = dso.BspCompany.Rows[0].FrameworkConfig;
                XElement el = null;
                string sNodeName = "Batching.ImportFlag";

                // Parse errors, including a null config string, are swallowed and leave el null,
                // so bad configuration falls back to importing everything in one batch.
                try
                {
                    el = XElement.Parse(bspConfigString).Elements().Where(elem => (string)elem.Attribute("Name") == sNodeName).FirstOrDefault();
                }
                catch { }

                if(el != null)
                {
                    // A value that is not a boolean leaves importPartialFlag false.
                    bool.TryParse(el.Value, out importPartialFlag);
                }

                // The batch size is read only when partial import is switched on; otherwise
                // batchLimit stays 0.
                if (importPartialFlag)
                {
                    el = null;
                    sNodeName = "Batching.Import";
                    try
                    {
                        el = XElement.Parse(bspConfigString).Elements().Where(elem => (string)elem.Attribute("Name") == sNodeName).FirstOrDefault();
                    }
                    catch { }

                    if (el != null)
                    {
                        int.TryParse(el.Value, out batchLimit);
                    }
                }

                // A missing, non-numeric, zero or negative limit becomes int.MaxValue, which puts
                // every transaction into one batch, because txnCount % int.MaxValue is 0 only at
                // the first transaction for any smaller count.
                if (batchLimit <= 0)
                {
                    batchLimit = int.MaxValue;
                }

                // The queue is instance state, so it is emptied before refilling; the batch loop
                // below drains it from the front.
                importQueue.Clear();
                frameworkImportQueueRequest = null;
                bool setRequestID = true;
                Guid? RequestID = null;

                foreach (droTransactions droTxn in dso.Transactions.Rows)
                {
                    // A new batch starts every batchLimit transactions. With 5 transactions and a
                    // limit of 2, batches start at txnCount 0, 2 and 4, giving sizes 2, 2 and 1
                    // with BatchSequenceID 0, 1 and 2.
                    if ((txnCount % batchLimit) == 0)
                    {
                        frameworkImportQueueRequest = new TxnFrameworkEventArgs();

                        // The first batch keeps the RequestID its constructor produced, and each
                        // later batch is given that same ID, so all batches of one import share
                        // one request.
                        if (setRequestID)
                        {
                            RequestID = frameworkImportQueueRequest.RequestID;
                            setRequestID = false;
                        }
                        else
                        {
                            frameworkImportQueueRequest.RequestID = RequestID;
                        }

                        frameworkImportQueueRequest.SdkInterface = eventArgs.SdkInterface;
                        frameworkImportQueueRequest.TxnFrameworkEvent = eventArgs.TxnFrameworkEvent;
                        frameworkImportQueueRequest.ImportProcessingMode = eventArgs.ImportProcessingMode;
                        frameworkImportQueueRequest.ProgressMessage = MSG_IMPORTING;
                        frameworkImportQueueRequest.BspCompanyID = _iBspCompanyID;
                        frameworkImportQueueRequest.SearchID = -1;
                        frameworkImportQueueRequest.FolderID = eventArgs.FolderID;
                        // The queue count before Add gives each batch a zero-based sequence number
                        // in queue order.
                        frameworkImportQueueRequest.BatchSequenceID = importQueue.Count();
                        frameworkImportQueueRequest.AsyncEventName = eventArgs.AsyncEventName;
                        frameworkImportQueueRequest.IsAsyncEvent = eventArgs.IsAsyncEvent;
                        // The event list parameters travel with the batch only for async
                        // processing.
                        if (eventArgs.ImportProcessingMode == ImportProcessingMode.Async)
                        {
                            frameworkImportQueueRequest.ParametersAsString = parms;
                        }

                        importQueue.Add(frameworkImportQueueRequest);
                    }

                    // Each transaction joins the most recently created batch; the name is left
                    // empty because the list row supplies only key and type.
                    frameworkImportQueueRequest.TxnAdd(droTxn.TransactionKey, droTxn.TransactionType, string.Empty);
                    txnCount++;
                }
            }
            else
            {
                // Without an EventID, the company ID is taken straight from the event arguments,
                // whereas the batching path uses whatever _iBspCompanyID already holds.
                _iBspCompanyID = eventArgs.BspCompanyID;
            }

            // Session information is requested on both paths before any transaction data is
            // fetched; a failure returns that response and skips the import.
            TxnEventArgs args = new TxnEventArgs();
            args.TxnEvt = TxnEvent.GetSessionInfo;
            args.SdkInterface = EnumSdkServices.SdkInterfaces.Dranono;
            args.FormatType = FormatTypes.Default;
            args.EventID = eventArgs.EventID;
            args.RequestUser = request.EventData.RequestUser;
            
            args.ProgressMessage = "Retrieving company information.  Please wait.";

            pluginResponse = ProcessRequest(args, false);
            if (pluginResponse.WcfStatus != WcfStatus.Success)
            {
                DranonoIntSvcLog.LogMessage("End ProcessFrameworkImport() #1", System.Diagnostics.EventLogEntryType.Information, 64061);
                return pluginResponse;
            }

            // The framework interface is built here, with configuration requests and log messages
            // routed back to this class's handlers.
            this.oInterface = new TcFrameworkInterface(CallerContext.OutboundQueueListener);
            this.oInterface.OnRequestConfiguration += new FormatMapperEventArgs.FormatMapperEvtHandler(Import_OnRequestConfiguration);
            this.oInterface.OnRequestTransactionConfiguration += new FormatMapperEventArgs.FormatMapperEvtHandler(Import_OnRequestTransactionConfiguration);
            this.oInterface.OnLogMessage += new IntegrationLoggingEventArgs.IntegrationLoggingEvtHandler(this.OnLogMessage);

            Response fWkResponse = null;

            if (eventArgs.EventID != null)
            {
                TxnFrameworkEventArgs frameworkRequest = null;
                batchNum = 0;

                // The consolidation object collects transaction data from every non-async batch,
                // so a closing Rollback or CleanUp covers all batches at once.
                TxnFrameworkEventArgs importResponseConsolidation = new TxnFrameworkEventArgs();
                // Batches are taken from the front of the queue and removed after processing; the
                // loop stops at the first batch whose ProcessRequest fails, leaving the remaining
                // batches in the queue unsent.
                while (importQueue.Any())
                {
                    DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL_BATCHES, FRAMEWORK_DLL_METHOD_GET_TRANSACTIONS, "ProcessFrameworkImport()", eventArgs.EventID, batchNum), System.Diagnostics.EventLogEntryType.Information, 64062);
                    // Each batch is serialized to XML, and only its Parameters element under the
                    // batch's SdkEnum key is passed to GetTransactions; the result is held in
                    // oFrameworkResponse.
                    oFrameworkResponse = this.oInterface.GetTransactions(importQueue[0].ToXml()[importQueue[0].SdkEnum]["Parameters"]);
                    DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL_BATCHES, FRAMEWORK_DLL_METHOD_GET_TRANSACTIONS, "ProcessFrameworkImport()", eventArgs.EventID, batchNum), System.Diagnostics.EventLogEntryType.Information, 64063);

                    // A fresh request per batch carries the batch's identifiers, the GetData phase
                    // and the fetched data, while company, folder, user and async settings come
                    // from this call.
                    frameworkRequest = new TxnFrameworkEventArgs();
                    if (eventArgs.ImportProcessingMode == ImportProcessingMode.Async)
                    {
                        frameworkRequest.ParametersAsString = importQueue[0].ParametersAsString;
                    }

                    frameworkRequest.SdkInterface = importQueue[0].SdkInterface;
                    frameworkRequest.TxnFrameworkEvent = importQueue[0].TxnFrameworkEvent;
                    frameworkRequest.RequestID = importQueue[0].RequestID;
                    frameworkRequest.BatchSequenceID = importQueue[0].BatchSequenceID;
                    frameworkRequest.ImportPhase = FrameworkImportPhase.GetData;
                    frameworkRequest.ImportProcessingMode = importQueue[0].ImportProcessingMode;
                    frameworkRequest.BspCompanyID = _iBspCompanyID;
                    frameworkRequest.FolderID = eventArgs.FolderID;
                    frameworkRequest.TxnDataAdd(oFrameworkResponse);
                    frameworkRequest.RequestUser = request.EventData.RequestUser;
                    
                    frameworkRequest.ProgressMessage = MSG_IMPORTING;
                    frameworkRequest.AsyncEventName = eventArgs.AsyncEventName;
                    frameworkRequest.IsAsyncEvent = eventArgs.IsAsyncEvent;
                    fWkResponse = ProcessRequest(frameworkRequest, false);

                    //merge response statuses
                    _MergedImportResponses = MergeImportResponseStatuses(fWkResponse);

                    frameworkRequest.TxnDataAdd(oFrameworkResponse);
                    
                    // Only non-async imports accumulate data for the closing phases; async imports
                    // send each batch and finish without Finalize, Rollback or CleanUp here.
                    if (eventArgs.ImportProcessingMode != ImportProcessingMode.Async)
                    {
                        // Header fields are copied from the first batch only, so the consolidation
                        // carries that batch's RequestID, its BatchSequenceID of 0 and its phase.
                        if (batchNum == 0)
                        {
                            importResponseConsolidation.SdkInterface = frameworkRequest.SdkInterface;
                            importResponseConsolidation.TxnFrameworkEvent = frameworkRequest.TxnFrameworkEvent;
                            importResponseConsolidation.RequestID = frameworkRequest.RequestID;
                            importResponseConsolidation.BatchSequenceID = frameworkRequest.BatchSequenceID;
                            importResponseConsolidation.ImportPhase = frameworkRequest.ImportPhase;
                            importResponseConsolidation.BspCompanyID = frameworkRequest.BspCompanyID;
                            importResponseConsolidation.FolderID = frameworkRequest.FolderID;
                            importResponseConsolidation.ProgressMessage = frameworkRequest.ProgressMessage;
                            importResponseConsolidation.ImportProcessingMode = frameworkRequest.ImportProcessingMode;
                        }

                        foreach (XNode node in frameworkRequest.TxnDataAsXNode)
                        {
                            importResponseConsolidation.TxnDataAdd(node);
                        }
                    }

                    // The batch is removed and batchNum advanced before the status check, so a
                    // failed batch is not retried and log numbers follow queue order.
                    importQueue.RemoveAt(0);
                    DranonoIntSvcLog.LogMessage(string.Format("End ProcessCloudSchedulerImport (Prepare) EventId:{0} BatchNum #{1}", eventArgs.EventID, batchNum), System.Diagnostics.EventLogEntryType.Information, 64064);
                    batchNum++;

                    // if it fails, we bail out and clean up
                    if (fWkResponse.WcfStatus != WcfStatus.Success)
                    {
                        break;
                    }
                } // while batch queue not empty

                // The closing phases run only for non-async imports that sent at least one batch;
                // frameworkRequest is then the last batch sent.
                if (eventArgs.ImportProcessingMode != ImportProcessingMode.Async && frameworkRequest != null)
                {
                    // The last request is emptied of transactions and data, so Finalize is sent
                    // with that batch's identifiers but no payload.
                    frameworkRequest.TxnClear();
                    frameworkRequest.TxnDataClear();

                    // Finalize runs only if every batch succeeded; its own result then decides
                    // between Rollback and CleanUp.
                    if (fWkResponse.WcfStatus == WcfStatus.Success)
                    {
                        frameworkRequest.ImportPhase = FrameworkImportPhase.Finalize;
                        fWkResponse = ProcessRequest(frameworkRequest, false);

                        //merge response statuses
                        _MergedImportResponses = MergeImportResponseStatuses(fWkResponse);
                        DranonoIntSvcLog.LogMessage(string.Format("End ProcessCloudSchedulerImport (Finalize) EventId:{0}", eventArgs.EventID), System.Diagnostics.EventLogEntryType.Information, 64065);
                    }

                    // Rollback follows a failed batch or a failed Finalize and is sent with the
                    // consolidated data of every batch sent, including a failing one; CleanUp
                    // follows success with the same data.
                    if (fWkResponse.WcfStatus != WcfStatus.Success)
                    {
                        importResponseConsolidation.ImportPhase = FrameworkImportPhase.Rollback;
                        fWkResponse = ProcessRequest(importResponseConsolidation, false);

                        //merge response statuses
                        _MergedImportResponses = MergeImportResponseStatuses(fWkResponse);
                        DranonoIntSvcLog.LogMessage(string.Format("End ProcessCloudSchedulerImport (Rollback) EventId:{0}", eventArgs.EventID), System.Diagnostics.EventLogEntryType.Information, 64066);
                    }
                    else
                    {
                        importResponseConsolidation.ImportPhase = FrameworkImportPhase.CleanUp;
                        fWkResponse = ProcessRequest(importResponseConsolidation, false);

                        //merge response statuses
                        _MergedImportResponses = MergeImportResponseStatuses(fWkResponse);
                        DranonoIntSvcLog.LogMessage(string.Format("End ProcessCloudSchedulerImport (Cleanup) EventId:{0}", eventArgs.EventID), System.Diagnostics.EventLogEntryType.Information, 64067);
                    }
                }
            }
            else
            {
                // This path handles one phase chosen by the caller: only GetData fetches
                // transactions, and other phases are forwarded with no fetched data.
                TxnFrameworkEventArgs frameworkRequest = new TxnFrameworkEventArgs();
                if (eventArgs.ImportPhase == FrameworkImportPhase.GetData)
                {
                    // The whole event is serialized and stored in oFrameworkRequest; the
                    // Parameters element under its SdkEnum key feeds GetTransactions.
                    oFrameworkRequest = eventArgs.ToXml();

                    this.oInterface = new TcFrameworkInterface(CallerContext.OutboundQueueListener);
                    this.oInterface.OnRequestConfiguration += new FormatMapperEventArgs.FormatMapperEvtHandler(Import_OnRequestConfiguration);
                    this.oInterface.OnRequestTransactionConfiguration += new FormatMapperEventArgs.FormatMapperEvtHandler(Import_OnRequestTransactionConfiguration);
                    this.oInterface.OnLogMessage += new IntegrationLoggingEventArgs.IntegrationLoggingEvtHandler(this.OnLogMessage);

                    DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_TRANSACTIONS, "ProcessFrameworkImport()"), System.Diagnostics.EventLogEntryType.Information, 64067);
                    oFrameworkResponse = this.oInterface.GetTransactions(oFrameworkRequest[eventArgs.SdkEnum]["Parameters"]);
                    DranonoIntSvcLog.LogMessage(string.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_TRANSACTIONS, "ProcessFrameworkImport()"), System.Diagnostics.EventLogEntryType.Information);

                    if (eventArgs.ImportProcessingMode == ImportProcessingMode.Async)
                    {
                        frameworkRequest.ParametersAsString = eventArgs.ParametersAsString;
                    }
                }
                else
                {
                    // Clearing the field keeps data fetched by an earlier call from being attached
                    // to a phase other than GetData.
                    oFrameworkResponse = null;
                }

                // Identifiers, phase and company are copied unchanged from the event arguments, so
                // the caller controls RequestID and BatchSequenceID on this path.
                frameworkRequest.SdkInterface = eventArgs.SdkInterface;
                frameworkRequest.TxnFrameworkEvent = eventArgs.TxnFrameworkEvent;
                frameworkRequest.RequestID = eventArgs.RequestID;
                frameworkRequest.BatchSequenceID = eventArgs.BatchSequenceID;
                frameworkRequest.ImportPhase = eventArgs.ImportPhase;
                frameworkRequest.ImportProcessingMode = eventArgs.ImportProcessingMode;
                frameworkRequest.BspCompanyID = eventArgs.BspCompanyID;
                frameworkRequest.FolderID = eventArgs.FolderID;

                if (oFrameworkResponse != null)
                {
                    frameworkRequest.TxnDataAdd(oFrameworkResponse);
                }

                frameworkRequest.RequestUser = request.EventData.RequestUser;
                
                frameworkRequest.ProgressMessage = MSG_IMPORTING;
                frameworkRequest.AsyncEventName = eventArgs.AsyncEventName;
                frameworkRequest.IsAsyncEvent = eventArgs.IsAsyncEvent;
                
                //Using the already existing transactions from the request object
                for (txnCount = 0; txnCount < eventArgs.TxnCount; txnCount++)
                {
                    // Transactions are copied by index from the parallel TxnID, TxnType and
                    // TxnName lists, up to TxnCount entries.
                    frameworkRequest.TxnAdd(eventArgs.TxnID[txnCount], eventArgs.TxnType[txnCount], eventArgs.TxnName[txnCount]);
                }

                // This path makes a single ProcessRequest call, and its statuses are merged into
                // _MergedImportResponses.
                fWkResponse = ProcessRequest(frameworkRequest, false);

                //merge response statuses
                _MergedImportResponses = MergeImportResponseStatuses(fWkResponse);
            }
            DranonoIntSvcLog.LogMessage("End ProcessFrameworkImport() #2", System.Diagnostics.EventLogEntryType.Information, 64068);
            // Both import paths return the merged statuses rather than the last single response;
            // the early exits above return their own responses instead.
            return _MergedImportResponses;
        }

        #endregion
    }
}
