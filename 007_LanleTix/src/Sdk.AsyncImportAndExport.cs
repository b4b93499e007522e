/*
 * Runs framework imports and exports by turning an incoming Request into TxnFrameworkEventArgs and
 * passing them to ProcessRequest. When the import event carries an EventID, the async import first
 * loads the framework transaction data and, if reprocessing is on, sends processed transactions
 * for outbound validation. It then builds the phased import events and stores them on the
 * request's event data. Every stored event then becomes a connector read-inbound request, and the
 * eligible-transactions phase also calls the framework interface's GetTransactions; all of them
 * are submitted as one composite event. Along the way the methods write the shared fields
 * _sessionData, _controlDates, _iBspCompanyID, oFrameworkRequest, oInterface, oFrameworkResponse
 * and pluginResponse. Both export methods run PreProcessExport first and continue to
 * ProcessRequest only when it reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Management;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.EnumPublic;
using BrateVex.Pub.Common.EnumSdkServices;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Platform.FormatMapper;
using BrateVex.Pub.Integration.Enumerations;

namespace LanleTix
{
    public partial class Sdk
    {
        #region Public Methods ----------------------------------------------------

        /// <summary>
        /// ProcessAsyncFrameworkImport
        /// Process an async framework import event.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Response ProcessAsyncFrameworkImport(Request request)
        {
            // Set to true only after the composite request has been submitted; the finally block
            // reads it to decide whether the import lock is released.
            bool isSuccessfulFromMethodPespective = false;
            Response response = null;

            try
            {
                DranonoIntSvcLog.LogMessage("Start ProcessAsyncFrameworkImport()", EventLogEntryType.Information, 64070);

                // The cast assumes EventData is a TxnFrameworkEventArgs; any other type throws
                // InvalidCastException here, before any shared field is written.
                TxnFrameworkEventArgs eventArgs = (TxnFrameworkEventArgs)request.EventData;
                this._sessionData = request.SessionData;
                this._controlDates = request.ControlDates;

                int frameBSPCompanyID = 0;
                string frameworkConfig = null;

                // A non-null EventID means the phased event list is built here from the
                // framework's stored transactions; with a null EventID the list must already be
                // attached to the request's event data, and this block is skipped.
                if (eventArgs.EventID != null)
                {
                    // A failed lookup is returned unchanged; no unlock is sent for it, because the
                    // finally block acts only when EventID is null.
                    Response frameWResponse = GetFrameworkEventList(request, out frameBSPCompanyID, out frameworkConfig);
                    if(frameWResponse.WcfStatus != WcfStatus.WCF_SUCCESS)
                    {
                        return frameWResponse;
                    }
                    dsoFrameworkTransactions dsoTxn = null;
                    // The transaction data set may arrive on either user control, so the first
                    // control is tried and the second is used when the first holds no
                    // dsoFrameworkTransactions.
                    dsoTxn = frameWResponse.UserControl1.ControlData as dsoFrameworkTransactions;
                    if(dsoTxn == null)
                    {
                        dsoTxn = frameWResponse.UserControl2.ControlData as dsoFrameworkTransactions;
                    }
                     var isReprocess = false;
                    var paramXmlValue = string.Empty;
                    // Reprocessing stays off unless the first search row carries an XML Parameter
                    // element with Type "Transactions" and Name "TransactionReprocessing" whose
                    // text parses as a boolean; a value of "true" turns it on, while a missing
                    // element gives TryParse a null and leaves it false.
                    if (dsoTxn.SearchData.Rows.Any())
                    {
                        paramXmlValue = dsoTxn.SearchData.Rows[0].SearchValues;
                        if (!string.IsNullOrEmpty(paramXmlValue))
                        {
                            Boolean.TryParse(XDocument.Parse(paramXmlValue).Descendants("Parameter")
                                  .Where(nodeTxnReprocess => nodeTxnReprocess.Attribute("Type").Value == "Transactions"
                                                             && nodeTxnReprocess.Attribute("Name").Value == "TransactionReprocessing")
                                  .Select(nodeTxnReprocess => nodeTxnReprocess.Value).FirstOrDefault(), out isReprocess);
                        }
                    }


                    // The company's framework configuration is taken from the first BspCompany
                    // row; it is passed on only for local batch processing.
                    string ocfg;
                    ocfg = dsoTxn.BspCompany.Rows[0].FrameworkConfig;

                    // Process Validate Outbound Transaction requests
                    if (isReprocess)
                    {
                        // When reprocessing, only rows whose status is "Processed" go into one
                        // outbound-validation event; if none qualify the event is not sent, and a
                        // failed validation ends the import with that response.
                        var processedEventData = new TxnFrameworkEventArgs
                        {
                            SdkInterface = SdkInterfaces.FRAMEWORK_VALIDATE_OUTBOUND_TRANSACTIONS_REQUEST,
                            TxnFrameworkEvent = TxnFrameworkEvent.ValidateOutboundTransaction,
                            BspCompanyID = this._iBspCompanyID,
                            ImportProcessingMode = eventArgs.ImportProcessingMode
                        };

                        foreach (droTransactions txnData in dsoTxn.Transactions.Rows)
                        {
                            if (txnData.TransactionStatus == "Processed")
                            {
                                processedEventData.TxnAdd(txnData.TransactionKey, txnData.TransactionType, txnData.TransactionID);
                            }
                        }

                        if (processedEventData.TxnCount > 0)
                        {
                            var validateTxnResponse = ProcessRequest(processedEventData);
                            if (validateTxnResponse.WcfStatus != WcfStatus.WCF_SUCCESS)
                            {
                                return validateTxnResponse;
                            }
                        }
                    }
                    
                    // Phases are numbered by their position in this list, so BatchSequenceID is
                    // read from Count just before each Add: 0 for eligible transactions, then 1
                    // and 2 for the validate and organize phases.
                    var comboAsyncEventList = new List<TxnFrameworkEventArgs>();
                    comboAsyncEventList.Clear();

                    //Process These Import messages at Async and sync times
                    TxnFrameworkEventArgs lcEvt = new TxnFrameworkEventArgs();
                    // The RequestID of this first event is captured and copied into the later
                    // phase events, so all phases share one request identifier.
                    Guid? requestID = lcEvt.RequestID;
                    lcEvt.IsAsyncEvent = request.EventData.IsAsyncEvent;
                    lcEvt.AsyncEventName = request.EventData.AsyncEventName;
                    lcEvt.SdkInterface = eventArgs.SdkInterface;
                    lcEvt.ImportProcessingMode = eventArgs.ImportProcessingMode;
                    lcEvt.TxnFrameworkEvent = eventArgs.TxnFrameworkEvent;
                    lcEvt.BatchSequenceID = comboAsyncEventList.Count;
                    lcEvt.ImportPhase = FrameworkImportPhase.ImportEligibleTransactions;
                    lcEvt.ProgressMessage = MSG_IMPORTING;
                    lcEvt.CloudIntegrationRequest = eventArgs.CloudIntegrationRequest;
                    lcEvt.BspCompanyID = this._iBspCompanyID;
                    lcEvt.SearchID = -1;
                    // In local batch processing the company configuration travels on the event as
                    // its parameters string; the loop further down copies it onto the connector
                    // request.
                    if (eventArgs.ImportProcessingMode == ImportProcessingMode.BatchProcessingLocal)
                    {
                        lcEvt.ParametersAsString = ocfg;
                    }
                    comboAsyncEventList.Add(lcEvt);

                    // Every transaction row, whatever its status, is added to the
                    // eligible-transactions event; that event is already in the list, so the
                    // additions are visible through it.
                    foreach (droTransactions txnData in dsoTxn.Transactions.Rows)
                    {
                        lcEvt.TxnAdd(txnData.TransactionKey, txnData.TransactionType, txnData.TransactionID);
                    }

                    // Outside local batch mode, and only when the first event holds at least one
                    // transaction, two more phases are appended: a validation phase with no
                    // transactions and an organize phase that again holds every transaction. Local
                    // batch mode therefore always yields a single event.
                    if (eventArgs.ImportProcessingMode != ImportProcessingMode.BatchProcessingLocal && comboAsyncEventList[0].TxnCount > 0)
                    {
                        lcEvt = new TxnFrameworkEventArgs();
                        lcEvt.IsAsyncEvent = eventArgs.IsAsyncEvent;
                        lcEvt.AsyncEventName = eventArgs.AsyncEventName;
                        lcEvt.SdkInterface = eventArgs.SdkInterface;
                        lcEvt.TxnFrameworkEvent = eventArgs.TxnFrameworkEvent;
                        lcEvt.RequestID = requestID;
                        lcEvt.BatchSequenceID = comboAsyncEventList.Count;
                        lcEvt.ImportPhase = FrameworkImportPhase.ValidateInboundTransactionInterfaceRequest;
                        lcEvt.ProgressMessage = MSG_IMPORTING;
                        lcEvt.CloudIntegrationRequest = eventArgs.CloudIntegrationRequest;
                        lcEvt.ImportProcessingMode = eventArgs.ImportProcessingMode;
                        lcEvt.BspCompanyID = this._iBspCompanyID;
                        lcEvt.SearchID = -1;
                        comboAsyncEventList.Add(lcEvt);

                        lcEvt = new TxnFrameworkEventArgs();
                        lcEvt.IsAsyncEvent = eventArgs.IsAsyncEvent;
                        lcEvt.AsyncEventName = eventArgs.AsyncEventName;
                        lcEvt.SdkInterface = eventArgs.SdkInterface;
                        lcEvt.TxnFrameworkEvent = eventArgs.TxnFrameworkEvent;
                        lcEvt.RequestID = requestID;
                        lcEvt.BatchSequenceID = comboAsyncEventList.Count;
                        lcEvt.ImportPhase = FrameworkImportPhase.ImportInterfaceOrganizeToIntegration;
                        lcEvt.ProgressMessage = MSG_IMPORTING;
                        lcEvt.CloudIntegrationRequest = eventArgs.CloudIntegrationRequest;
                        lcEvt.ImportProcessingMode = eventArgs.ImportProcessingMode;
                        lcEvt.BspCompanyID = this._iBspCompanyID;
                        lcEvt.SearchID = -1;

                        foreach (droTransactions txnData in dsoTxn.Transactions.Rows)
                        {
                            lcEvt.TxnAdd(txnData.TransactionKey, txnData.TransactionType, txnData.TransactionID);
                        }

                        comboAsyncEventList.Add(lcEvt);
                    }

                    // The built list is stored on the request's own event object, which the shared
                    // path below reads back, so both entry paths continue from the same list.
                    TxnFrameworkEventArgs combinEvtArgs = (TxnFrameworkEventArgs)request.EventData;
                    combinEvtArgs.AsyncFrameworkImportEvents = comboAsyncEventList;
                }

                // Get a List of Events to process.
                List<TxnFrameworkEventArgs> comboFrameworkEventList = ((TxnFrameworkEventArgs)request.EventData).AsyncFrameworkImportEvents;

                // First() throws when the list is empty, and the company ID of the first event is
                // used for the rest of this call.
                this._iBspCompanyID = comboFrameworkEventList.First().BspCompanyID;
                this._sessionData = request.SessionData;
                this._controlDates = request.ControlDates;

                // Make a call to log that the system is about to start async.
                TxnEventArgs lockFrameworkEvent = new TxnEventArgs
                {
                    TxnEvt = TxnEvent.NoEvent,
                    SdkInterface = SdkInterfaces.ARCHIVE_MGR,
                    FormatType = FormatType.Database,
                    EventID = null
                };
                // An archive-manager request with no event ID is sent before the phases are
                // forwarded, and its response is kept in pluginResponse. A failure is only logged,
                // so the loop below still runs.
                pluginResponse = ProcessRequest(lockFrameworkEvent);

                if (pluginResponse.WcfStatus != WcfStatus.WCF_SUCCESS)
                {
                    DranonoIntSvcLog.LogMessage("End ProcessAsyncFrameworkImport() #1 (Failed)", EventLogEntryType.Information, 64071);
                }

                var asynchRequestList = new List<TxnFrameworkEventArgs>();

                // Now, loop through all elements in the comboFrameworkEventList 
                //  Call the plugin with only phase-2 events
                foreach (TxnFrameworkEventArgs lcEvtArgs in comboFrameworkEventList)
                {
                    // Each stored event is copied into a fresh connector read-inbound request with
                    // the same request, sequence, phase, mode, company and folder values, so the
                    // list passed on keeps the phase order built above.
                    TxnFrameworkEventArgs lcRequest = new TxnFrameworkEventArgs();
                    lcRequest.RequestID = lcEvtArgs.RequestID;
                    lcRequest.BatchSequenceID = lcEvtArgs.BatchSequenceID;
                    lcRequest.ImportPhase = lcEvtArgs.ImportPhase;
                    lcRequest.SdkInterface = SdkInterfaces.CONNECTOR_READINBOUND;
                    lcRequest.ImportProcessingMode = lcEvtArgs.ImportProcessingMode;
                    lcRequest.BspCompanyID = lcEvtArgs.BspCompanyID;
                    lcRequest.FolderID = lcEvtArgs.FolderID;

                    // Execute the call to plugin only if it's a phase2 eventargs
                    if (lcEvtArgs.ImportPhase == FrameworkImportPhase.ImportEligibleTransactions)
                    {
                        // This is the phase 2 block - when the Framework's plugin is asked to 
                        // fetch the transaction/status data. 
                        this.oFrameworkRequest = lcEvtArgs.ToXml();

                        // Only the eligible-transactions phase calls the framework interface. It
                        // serializes the event to XML, creates the interface in async mode and
                        // wires the configuration and logging callbacks before calling it.
                        this.oInterface = new TcFrameworkInterface(CallerContext.AsyncMode);

                        // Add the event handlers
                        this.oInterface.OnRequestConfiguration += Import_OnRequestConfiguration;
                        this.oInterface.OnRequestTransactionConfiguration += Import_OnRequestTransactionConfiguration;
                        this.oInterface.OnLogMessage += OnLogMessage;

                        // Read if there are commands    
                        XmlNode oXmlConfigNode = this.oFrameworkRequest[lcEvtArgs.SdkEnum]["Parameters"];
                        // The Parameters child of the element named by SdkEnum supplies the
                        // configuration; when it is absent, GetTransactions is not called and the
                        // request carries no fetched data.
                        if (oXmlConfigNode != null)
                        {
                            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_TRANSACTIONS, "ProcessAsyncFrameworkImport()"), EventLogEntryType.Information, 64072);
                            this.oFrameworkResponse = this.oInterface.GetTransactions(oXmlConfigNode);
                            DranonoIntSvcLog.LogMessage(String.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL, FRAMEWORK_DLL_METHOD_GET_TRANSACTIONS, "ProcessAsyncFrameworkImport()"), EventLogEntryType.Information, 64073);
                            // The framework's reply is attached to the connector request, so the
                            // next step receives the fetched data together with the transaction
                            // list.
                            lcRequest.TxnDataAdd(this.oFrameworkResponse);
                        }

                        if (lcEvtArgs.ImportProcessingMode == ImportProcessingMode.BatchProcessingLocal)
                        {
                            lcRequest.ParametersAsString = lcEvtArgs.ParametersAsString;
                        }
                    }

                    // Added this transaction to process later. 
                    for (int iTxn = 0; iTxn < lcEvtArgs.TxnCount; iTxn++)
                    {
                        // Transactions are copied index by index from the three parallel arrays
                        // TxnID, TxnType and TxnName, so each index must refer to the same
                        // transaction in all three.
                        lcRequest.TxnAdd(lcEvtArgs.TxnID[iTxn], lcEvtArgs.TxnType[iTxn], lcEvtArgs.TxnName[iTxn]);
                    }

                    asynchRequestList.Add(lcRequest);
                }

                // All phase requests travel inside one composite event, which reuses the incoming
                // event, request and sequence IDs and is always marked async.
                TxnFrameworkEventArgs rootCompositeFrameWorkEvent = new TxnFrameworkEventArgs();

                rootCompositeFrameWorkEvent.SdkInterface = SdkInterfaces.FRAMEWORK_COMPOSITE;
                rootCompositeFrameWorkEvent.EventID = request.EventData.EventID;
                rootCompositeFrameWorkEvent.RequestID = request.EventData.RequestID;
                rootCompositeFrameWorkEvent.RequestSequenceID = request.EventData.RequestSequenceID;
                rootCompositeFrameWorkEvent.IsAsyncEvent = true;
                rootCompositeFrameWorkEvent.AsyncEventName = request.EventData.AsyncEventName;
                rootCompositeFrameWorkEvent.AsyncFrameworkImportEvents = asynchRequestList;

                response = ProcessRequest(rootCompositeFrameWorkEvent);
                // The flag is set even when the composite response reports a failure; only an
                // exception before this line leaves it false.
                isSuccessfulFromMethodPespective = true;
                DranonoIntSvcLog.LogMessage("EndProcessAsyncFrameworkImport() #2 (Success)", EventLogEntryType.Information, 64074);
            }
            finally
            {
                // With a null EventID the flag stays false only when an exception escapes the try
                // block. The unlock request is then sent with LockedEventIsAsync set, and the
                // exception keeps propagating afterwards, so that response is never returned.
                if (request.EventData.EventID == null && !isSuccessfulFromMethodPespective)
                {
                    TxnEventArgs unLockFrameworkEvent = BuildLockEventArgs(SdkInterfaces.IMPORT_FRAMEWORK, true);
                    unLockFrameworkEvent.LockedEventIsAsync = true;

                    response = ProcessRequest(unLockFrameworkEvent);
                }
            }
            return response;
        }


        /// <summary>
        /// ProcessExport
        /// Process an export event.
        /// </summary>
        /// <param name="request">The export event request.</param>
        /// <returns></returns>
        public Response ProcessExport(Request request)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessExport", EventLogEntryType.Information, 64080);

            // Pre-processing gates the export: a failed response from it is returned unchanged and
            // no export request is sent.
            Response response = PreProcessExport(request);
            
            if (response.WcfStatus == WcfStatus.WCF_SUCCESS)
            {
                response = ProcessRequest(request.EventData);
                if (response.WcfStatus == WcfStatus.WCF_SUCCESS)
                {
                    // The request's identifying values are added to the response parameters, so
                    // PostProcessExport receives them along with the result. FolderID and the
                    // transaction count need EventData to be a TxnEventArgs; any other type throws
                    // InvalidCastException.
                    response.ResponseParameters.Add("SdkInterface", request.EventData.SdkInterface);
                    response.ResponseParameters.Add("RequestUser", request.EventData.RequestUser);
                    response.ResponseParameters.Add("EventID", request.EventData.EventID);
                    response.ResponseParameters.Add("CloudIntegrationRequest", request.EventData.CloudIntegrationRequest);
                    response.ResponseParameters.Add("CloudOnlyIntegrationRequest", request.EventData.CloudOnlyIntegrationRequest);
                    response.ResponseParameters.Add("FolderID", ((TxnEventArgs)request.EventData).FolderID);

                    // The transaction count, a false flag and the session's language ID are passed
                    // on; the null-conditional gives a null language ID instead of throwing when
                    // SessionData is null.
                    response = PostProcessExport(response, ((TxnEventArgs)request.EventData).TxnCount, false, request.SessionData?.LanguageID);
                }
            }

            DranonoIntSvcLog.LogMessage("End ProcessExport", EventLogEntryType.Information, 64081);

            return response;
        }


        /// <summary>
        /// ProcessAsyncExport
        /// Process an async export event.
        /// </summary>
        /// <param name="request">The async export event request.</param>
        /// <returns></returns>
        public Response ProcessAsyncExport(Request request)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessAsyncExport", EventLogEntryType.Information, 64090);

            // This uses the same gate as ProcessExport, but adds no response parameters and runs
            // no post-processing step.
            Response response = PreProcessExport(request);

            if (response.WcfStatus == WcfStatus.WCF_SUCCESS)
            {
                // When the AsyncExportStatusUpdate setting is on, PHASE_EXPORT is appended to the
                // async event name unless it already appears anywhere in it, so a repeated call
                // leaves the name unchanged. For example, a name N becomes N followed by
                // PHASE_EXPORT only once. AsyncEventName must not be null on this path.
                if (TcIntegrationConfiguration.AsyncExportStatusUpdate 
                    && request.EventData.AsyncEventName.LastIndexOf(PHASE_EXPORT) < 0)
                {
                    request.EventData.AsyncEventName += PHASE_EXPORT;
                }
                response = ProcessRequest(request.EventData);
            }

            DranonoIntSvcLog.LogMessage("End ProcessAsyncExport", EventLogEntryType.Information, 64091);

            return response;
        }
        #endregion
    }
}
