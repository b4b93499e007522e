/*
 * Finishes exports, helps with imports and chains a ship export on the shared Sdk state.
 * PostProcessExport takes the plug-in's export rows and handles them one at a time: rows of
 * IntegrationType 1 are passed to a new framework interface, and the rest are written as main and
 * detail files under their company's export path. It then sends one ExportStatusUpdate request for
 * all the files, optionally waits for it in a background loop, and merges the statuses into the
 * response. The import helpers fold batch status counts together, accumulate responses in
 * _MergedImportResponses, and move files between sibling _Processing, _Archive and _Error folders.
 * While they do this they keep exclusive streams in _globalLockedFiles and track this instance's
 * own entries in _localLockedFiles. ProcessShipExport runs the pre-process step, then the export
 * request, then the post-process step, and fills in the ResponseParameters that the export
 * post-processing reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Xml;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoImportConfiguration;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Interfaces;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Log;
using BrateVex.Pub.Utils;
using BrateVex.Platform.FormatMapper;
using EldeNix.Encoding;
using System.Configuration;
using LanleTix.ImportService;
using LanleTix.DorveRixServices;

namespace LanleTix
{
    public partial class Sdk
    {
        #region Export

        /// <summary>
        /// Reads EventID, RequestUser, FolderID, CloudIntegrationRequest and, when present,
        /// EventName from response.ResponseParameters, and unboxes them without type checks. The
        /// result is pluginResponse when loading companies fails or when an Error status comes back
        /// with an EventID. Otherwise it is exportResponse, or the end-event response, with the
        /// collected statuses placed in front.
        /// </summary>
        public Response PostProcessExport(Response response, int iExportedTxnCount, bool bInitCompanies = true, string languageId = "")
        {
            DranonoIntSvcLog.LogMessage("Start PostProcessExport()", EventLogEntryType.Information, 64110);

            List<StatusData> statusMessages = new();
            droBspCompanys exportCompany = null;
            StatusData statusData;

            System.IO.FileInfo cloudExportFile;
            string exportPath = string.Empty;
            string fileExt = string.Empty;
            string filePath = string.Empty;
            int iFilePathPosition = 0;

            // Kept in the instance field exportResponse; the end-event request near the end of the
            // method can replace it.
            exportResponse = response;

            // A response that has already failed is returned before any export row is looked at.
            if (exportResponse.WcfStatus != WcfStatus.Ok)
            {
                for (int i = statusMessages.Count - 1; i >= 0; i--)
                {
                    exportResponse.ResponseStatus.Insert(0, statusMessages[i]);
                }
                DranonoIntSvcLog.LogMessage("End PostProcessExport() #1", EventLogEntryType.Information, 64111);
                return exportResponse;
            }

            // Add call to init companies
            if (bInitCompanies)
            {
                // The incoming session data and control dates are stored in instance fields before
                // the company request is sent.
                _sessionData = response.SessionData;
                _controlDates = response.ControlDates;
                TxnEventArgs evtDataCompanies = new TxnEventArgs()
                {
                    TxnEvt = EnumPublic.TxnEvent.GetExportCompanies,
                    SdkInterface = EnumSdkServices.SdkInterfaces.TxnFormatConfiguration,
                    FormatType = 1,
                    EventID = (int?)response.ResponseParameters["EventID"],
                    RequestUser = (string)response.ResponseParameters["RequestUser"],
                    ProgressMessage = "Retrieving company information.  Please wait."
                };
                // The second argument is false, so this call does not wait for an acknowledgement.
                // A non-Ok result ends the method and returns the company response in place of the
                // export response, and no rows are processed.
                pluginResponse = ProcessRequest(evtDataCompanies, false);
                if (pluginResponse.WcfStatus != WcfStatus.Ok)
                {
                    DranonoIntSvcLog.LogMessage("End PostProcessExport() #2", EventLogEntryType.Information, 64112);
                    return pluginResponse;
                }
            }

            // The existing statuses of the export response are copied here so that they end up in
            // the list that is placed first in the final response.
            foreach (StatusData responseStatus in exportResponse.ResponseStatus)
            {
                statusMessages.Add(responseStatus);
            }

            // The cast throws InvalidCastException if ControlData holds another type. A null
            // ControlData gives null, and the export response is returned unchanged.
            dsExportData = (dsoExportData)exportResponse.UserControl1.ControlData;

            if (dsExportData is null)
            {
                DranonoIntSvcLog.LogMessage("End PostProcessExport() #2", EventLogEntryType.Information, 64113);
                return exportResponse;
            }

            // One status-update request collects every file of this export. Each row registers its
            // FileGuid, framework rows may attach a configuration, and the request is sent once
            // after the loop. Unboxing FolderID throws if the entry is null.
            txnExportStatusUpdate = new TxnEventArgs()
            {
                TxnEvt = EnumPublic.TxnEvent.ExportStatusUpdate,
                SdkInterface = EnumSdkServices.SdkInterfaces.TxnFormatConfigUpdate,
                FolderID = (int)response.ResponseParameters["FolderID"],
                ProgressMessage = "Updating transaction status.  Please wait.",
                LanguageID = languageId
            };
            //Clear all messages of the Export Status update
            txnExportStatusUpdate.StatusMessageClear();

            // Clear the dataset to make sure the modified flags are false.  If somehow a Companies event
            // was grabbed when we asked for it, there may be modified rows that are marked as modified that
            // would get processed when the ExportStatusUpdate is called.
            dsTransactionList.FrameworkConfiguration.Modified = false;
            //Check to see if framework needs to be called for each file
            int currentIndex = 0;
            // Counts existing export files that were deleted before being rewritten; a value above
            // zero produces the erase message after the loop.
            int deleteCounter = 0;
            // This is the one-based position of the current framework row and is used only in the
            // log text; with three framework rows the logs read 1, 2 and 3 of 3.
            int frameworkCounter = 1;

            // The number of framework rows, counted in advance so that each framework log line can
            // show the total.
            int nonCloudFormatCount = 0;
            foreach (droExportData dr in dsExportData.ExportData.Rows)
            {
                if (dr.IntegrationType == 1)
                {
                    nonCloudFormatCount++;
                }
            }

            // currentIndex is never advanced. Each branch deletes the row it handled, and the loop
            // relies on Delete taking that row out of Rows, so index 0 is always the next
            // unprocessed row and the loop ends when Rows is empty.
            while (currentIndex < dsExportData.ExportData.Rows.Count)
            {
                droExportData row = dsExportData.ExportData.Rows[currentIndex];
                // The current row's company, plug-in and file guid are recorded in instance fields
                // before that row is handled.
                _iBspCompanyID = row.BspCompanyID;
                _iBspPlugInID = row.BspPlugInID;
                _sCurrentFileGuid = row.FileGuid;
                // Rows of IntegrationType 1 go through the framework DLL; every other row is
                // written to disk as a file.
                if (row.IntegrationType == 1)
                {
                    // Adds the file to the status update with an empty message.
                    txnExportStatusUpdate.StatusMessageAdd(row.FileGuid, "");

                    //Create a seperate interface for each file
                    var frameworkDataXml = new XmlDocument
                    {
                        InnerXml = row.MainData
                    };

                    try
                    {
                        // A new interface is built for each row, and the handlers are subscribed
                        // before ExportTransactions so that they receive the events raised during
                        // that call. Note that the XML parse above sits outside this try, so
                        // malformed MainData throws without an error status being added.
                        oInterface = new TcFrameworkInterface(BrateVex.Pub.Integration.Enumerations.CallerContext.DRANONO);
                        oInterface.OnRequestConfiguration += new FormatMapperEventArgs.FormatMapperEvtHandler(Export_OnRequestConfiguration);
                        oInterface.OnRequestTransactionConfiguration += new FormatMapperEventArgs.FormatMapperEvtHandler(Export_OnRequestTransactionConfiguration);
                        oInterface.OnUpdateTransactionConfiguration += new FormatMapperEventArgs.FormatMapperEvtHandler(Export_OnUpdateTransactionConfiguration);
                        oInterface.OnLogActivity += new FormatMapperEventArgs.FormatMapperEvtHandler(Export_OnLogActivity);
                        oInterface.OnRequestNextDocumentNumber += new BrateVex.Pub.Integration.IntegrationConfigurationEventArgs.IntegrationConfigurationEvtHandler(OnRequestNextDocumentNumber);
                        oInterface.OnLogMessage += new BrateVex.Pub.Integration.IntegrationLoggingEventArgs.IntegrationLoggingEvtHandler(OnLogMessage);

                        DranonoIntSvcLog.LogMessage(
                            string.Format(MSG_LOG_START_CALL_FRAMEWORK_DLL_ROWCOUNT_FRAMEWORK_EXPORT_ROWS_ONLY,
                                              FRAMEWORK_DLL_METHOD_EXPORT_TRANSACTIONS, "PostProcessExport()", frameworkCounter,
                                              nonCloudFormatCount), EventLogEntryType.Information, 64114);

                        //Call the framework to export the XML
                        oFrameworkResponse = oInterface.ExportTransactions(frameworkDataXml);

                        DranonoIntSvcLog.LogMessage(
                            string.Format(MSG_LOG_END_CALL_FRAMEWORK_DLL_ROWCOUNT_FRAMEWORK_EXPORT_ROWS_ONLY,
                                              FRAMEWORK_DLL_METHOD_EXPORT_TRANSACTIONS, "PostProcessExport()", frameworkCounter,
                                              nonCloudFormatCount), EventLogEntryType.Information, 64115);

                        // A null framework response changes nothing in the status update; the row
                        // is still deleted.
                        if (oFrameworkResponse != null)
                        {
                            //Check for skip update flag from framework
                            bool skipFrameworkUpdate = false;
                            XmlNode skipNode = oFrameworkResponse.SelectSingleNode(string.Format("//{0}//{1}", "TcBspFrameworkResponse", "SkipUpdateConfiguration"));
                            if (skipNode != null)
                            {
                                // bool.TryParse accepts "true" in any case and leaves false for
                                // any other text, so only a parsable true skips the update.
                                bool.TryParse(skipNode.InnerText, out skipFrameworkUpdate);
                            }

                            if (!skipFrameworkUpdate)
                            {
                                XmlNode parameterNode = oFrameworkResponse.SelectSingleNode(string.Format("//{0}//{1}", "TcBspFrameworkResponse", "Parameters"));
                                if (parameterNode != null)
                                {
                                    // Each framework row overwrites Configuration and
                                    // BspCompanyID. With several framework rows, the last one that
                                    // returns a Parameters node decides what is sent.
                                    txnExportStatusUpdate.Configuration = parameterNode;
                                    txnExportStatusUpdate.BspCompanyID = row.BspCompanyID;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error goes into the local list and the exception is rethrown with
                        // its original stack. That ends the method, and no status update is sent.
                        statusData = new StatusData();
                        statusData.MessageData = ex.Message;
                        statusData.MessageType = EnumPublic.MessageType.Error;
                        statusMessages.Add(statusData);
                        throw;
                    }

                    //Remove the row
                    dsExportData.ExportData.Delete(row);
                    frameworkCounter++;
                }
                else
                {
                    // File rows are registered for the status update only when the request is not
                    // a cloud integration request. Unboxing the flag throws if the entry is null.
                    if (!(bool)response.ResponseParameters["CloudIntegrationRequest"])
                    {
                        txnExportStatusUpdate.StatusMessageAdd(row.FileGuid, "");
                    }

                    // A row whose flat-file formatting failed writes nothing but is still deleted
                    // below.
                    if (!row.FlatFileFormatFailed)
                    {
                        //Do file export task
                        exportCompany =
                            dsTransactionList.BspCompanys.Rows.Where(
                                (BrateVex.Pub.Common.DataObjects.dsoTransactionList.droBspCompanys companys) => companys.BspCompanyID == row.BspCompanyID)
                                .FirstOrDefault();

                        // A row whose company is not in dsTransactionList.BspCompanys is dropped
                        // without writing a file. The continue is harmless because Delete has
                        // already shortened Rows.
                        if (exportCompany is null)
                        {
                            //No need to update EventData, already marked Success
                            dsExportData.ExportData.Delete(row);
                            continue;
                        }

                        System.Text.Encoding exportEncoding;
                        bool bSavingWithBOM;

                        // A DefaultEncoding of 0 means UTF-8 with a byte order mark. Any other
                        // value is looked up as an encoding and saved without a BOM, and
                        // SaveWithEncoding receives the negated flag as its last argument.
                        if (exportCompany.DefaultEncoding == 0)
                        {
                            exportEncoding = TcEncoding.GetEncoding(TcEncoding.EncodingType.utf_8);
                            bSavingWithBOM = true;
                        }
                        else
                        {
                            exportEncoding = TcEncoding.GetEncoding(exportCompany.DefaultEncoding);
                            bSavingWithBOM = false;
                        }

                        exportPath = exportCompany.ExportFileNetworkPath;
                        //If export file should be uniquly named, add a timestamp
                        if (row.UseUniqueExportFileName)
                        {
                            // Builds, for example, "Orders" + "_" + a 17-digit UTC stamp + ".csv".
                            // The hh in the format is the 12-hour clock, so the stamp does not
                            // distinguish AM from PM. If a file with that name exists, the name is
                            // rebuilt; the milliseconds usually make the next stamp differ.
                            do
                            {
                                filePath = string.Format("{0}\\{1}{2}{3}.{4}", exportPath, row.ExportFileName,
                                                         row.ExportFileNamePartsDelimiter,
                                                         DateTime.UtcNow.ToString("yyyyMMddhhmmssfff"), row.ExportFileExt);
                                cloudExportFile = new System.IO.FileInfo(filePath);
                                //Check to see if the file exists. Try again if it does.
                            } while (cloudExportFile.Exists);
                        }
                        else
                        {
                            filePath = $"{exportPath}\\{row.ExportFileName}.{row.ExportFileExt}";
                            cloudExportFile = new System.IO.FileInfo(filePath);

                            // With a fixed name, an earlier file of the same name is removed
                            // before the new data is saved.
                            if (cloudExportFile.Exists)
                            {
                                // Null File Attributes, in case file isn't of type Normal
                                // if File Attributes aren't null, File Delete can cause issues
                                try
                                {
                                    // The attributes are reset first because FileInfo.Delete
                                    // throws on a read-only file.
                                    cloudExportFile.Attributes = FileAttributes.Normal;
                                    cloudExportFile.Delete();
                                    // The count rises only when the delete succeeds. Any failure
                                    // is swallowed, and the save below is still attempted.
                                    deleteCounter++;
                                }
                                catch
                                {
                                }
                            }
                        }

                        //Save main data to network export folder
                        TcEncoding.SaveWithEncoding(filePath, row.MainData, exportEncoding, !bSavingWithBOM);

                        // The detail file takes the main file's name with "_detail" before the
                        // extension, so "Orders.csv" gives "Orders_detail.csv" in the same folder.
                        // The path always holds a dot from its own format, so LastIndexOf never
                        // returns -1 here.
                        if (!string.IsNullOrEmpty(row.DetailData))
                        {
                            // Save detail data to network export folder
                            iFilePathPosition = filePath.LastIndexOf('.');
                            filePath = $"{filePath.Substring(0, iFilePathPosition)}_detail.{row.ExportFileExt}";
                            TcEncoding.SaveWithEncoding(filePath, row.DetailData, exportEncoding, !bSavingWithBOM);
                        }
                    }
                    //Remove the row
                    dsExportData.ExportData.Delete(row);
                }
            }

            //Make sure there are no detlaed rows
            dsExportData.ExportData.DeletedRows.Clear();
            // Shows the erase message once, with the total number of files deleted across all
            // rows.
            if (deleteCounter > 0)
            {
                //If any existing files were deleted, add the erase success message
                statusData = new StatusData
                {
                    MessageType = EnumPublic.MessageType.Success,
                    MessageData = MSG_ERASE_SUCCESS
                };
                if (!string.IsNullOrEmpty(languageId))
                {
                    // Looks up the message under the key MSG_ERASE_SUCCESS, with the English text
                    // as the default, in the requested language.
                    var messageResults = BrateVexServiceLocalizationUtilities.GetSingleLocalizedMessage(this.remoteDorveRixServiceClient, "MSG_ERASE_SUCCESS", statusData.MessageData, languageId, L10N_GROUP_ID);
                    statusData.MessageData = messageResults.LocalizedValue;
                }
                // exportPath still holds the export path of the last file row that found its
                // company, so with several companies only that one path appears in the message.
                statusData.MessageData = statusData.MessageData.Replace("##FILECOUNT##", deleteCounter.ToString()).Replace("##FILEEXTENSION##", fileExt).Replace("##FILEPATH##", exportPath);
                statusMessages.Add(statusData);

                LogStatusMessage(statusData);
            }

            //Merge framework messages into the current messages
            if (txnExportStatusUpdate is not null && txnExportStatusUpdate.StatusMessageCount > 0)
            {
                // Only configuration rows flagged Modified since the reset above are attached, so
                // the update carries changes made during this export. BspFormatID.Value and
                // FormatConfigID.Value throw if either value is null.
                foreach (droFrameworkConfiguration row in dsTransactionList.FrameworkConfiguration.Rows)
                {
                    if (row.Modified)
                    {
                        txnExportStatusUpdate.PartnerFrameworkConfigAdd(row.PartnerConfigID, row.BspFormatID.Value,
                                                                        row.FormatConfigID.Value, row.FrameworkConfig);
                    }
                } //End-Foreach row in dsTransactionList.FrameworkConfiguration
                // The update runs asynchronously only when companies were initialised here and the
                // integration setting asks for it; otherwise ProcessRequest handles it directly.
                if (bInitCompanies && TcIntegrationConfiguration.AsyncExportStatusUpdate)
                {
                    txnExportStatusUpdate.IsAsyncEvent = true;
                    if (response.ResponseParameters.ContainsKey("EventName"))
                    {
                        txnExportStatusUpdate.AsyncEventName = (string)response.ResponseParameters["EventName"];
                        // The last occurrence of PHASE_EXPORT in the event name is replaced by
                        // PHASE_STATUS; a name that does not contain it is kept as it is.
                        int startIndex = txnExportStatusUpdate.AsyncEventName.LastIndexOf(PHASE_EXPORT);
                        if (startIndex >= 0)
                        {
                            txnExportStatusUpdate.AsyncEventName = txnExportStatusUpdate.AsyncEventName.Remove(startIndex, PHASE_EXPORT.Length).Insert(startIndex, PHASE_STATUS);
                        }
                    }
                    else
                    {
                        txnExportStatusUpdate.AsyncEventName = "Export Status Update";
                    }
                    txnExportStatusUpdate.RequestUser = (string)response.ResponseParameters["RequestUser"];

                    // add requestID to a list of updates that need to be done so we can notify when we have finished. null value denotes update in progress
                    TcIntegrationService.TxnExportStatusUpdates.Add((Guid)txnExportStatusUpdate.RequestID, null);
                }

                // The second argument is true here, unlike the false used for the company and
                // end-event requests.
                pluginResponse = ProcessRequest(txnExportStatusUpdate, true);

                // monitor list of updates to see when we have completed.
                if (pluginResponse.WcfStatus == WcfStatus.Ok && txnExportStatusUpdate.IsAsyncEvent)
                {
                    // Polls the shared map every 500 ms. The loop has no time limit and ends only
                    // when the entry's key is removed, which this loop does itself once a non-null
                    // response has been stored under the key.
                    while (TcIntegrationService.TxnExportStatusUpdates.ContainsKey((Guid)txnExportStatusUpdate.RequestID))
                    {
                        pluginResponse = TcIntegrationService.TxnExportStatusUpdates[(Guid)txnExportStatusUpdate.RequestID];

                        if (pluginResponse is null)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        else
                        {
                            DranonoIntSvcLog.LogMessage($"TxnExportStatusUpdate for RequestID {txnExportStatusUpdate.RequestID} has completed." + DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 64117, bForceLogging: true);
                            TcIntegrationService.TxnExportStatusUpdates.Remove((Guid)txnExportStatusUpdate.RequestID);
                        }
                    }
                }

                // A failed update marks the export response as failed as well, although processing
                // continues.
                if (pluginResponse.WcfStatus != WcfStatus.Ok)
                {
                    exportResponse.WcfStatus = pluginResponse.WcfStatus;
                }

                // With an EventID, the first Error status returns the update response directly.
                // Before that, the export's activity-log IDs are copied into it so the caller can
                // still find them, and the end event and status merge are skipped.
                if (response.ResponseParameters.ContainsKey("EventID") && response.ResponseParameters["EventID"] != null)
                {
                    foreach (StatusData tempStatus in pluginResponse.ResponseStatus)
                    {
                        if (tempStatus.MessageType == EnumPublic.MessageType.Error)
                        {
                            // Copy the activity log IDs of the export into the status update response
                            if (((dsoTransactionList)dsExportData).SysIntActLogId.Rows.Count > 0)
                            {
                                // dsExportData is cast to dsoTransactionList, which throws
                                // InvalidCastException unless the export dataset is also of that
                                // type.
                                foreach (droSysIntActLogId row in ((dsoTransactionList)dsExportData).SysIntActLogId.Rows)
                                {
                                    droSysIntActLogId newRow = new droSysIntActLogId();
                                    newRow.SysIntActLogId = row.SysIntActLogId;
                                    ((dsoTransactionList)pluginResponse.UserControl1.ControlData).SysIntActLogId.Add(newRow);
                                }
                            }
                            return pluginResponse;
                        }
                    }
                }

                // addToResponse becomes true only when the update succeeded and returned at least
                // one status.
                bool addToResponse = false;
                foreach (StatusData status in pluginResponse.ResponseStatus)
                {
                    statusMessages.Add(status);
                    if (pluginResponse.WcfStatus == WcfStatus.Ok)
                    {
                        addToResponse = true;
                    }
                }

                try
                {
                    // Warning and partner/format summaries are built only for an ExportStatus
                    // result. Any exception in this block is swallowed, so a failed summary leaves
                    // the statuses already collected in place.
                    if (addToResponse && pluginResponse.UserControl1.DataSetName == "ExportStatus")
                    {
                        string messageData = string.Empty;
                        string messageNodeText = string.Empty;
                        int warningCount = 0;
                        int errorCount = 0;

                        Dictionary<string, int> partnerMessages = new Dictionary<string, int>();
                        Dictionary<string, int> formatMessages = new Dictionary<string, int>();
                    
                        XmlDocument doc = new XmlDocument();

                        // Reads the per-file status data of the update and returns the message
                        // texts, the warning and error counts, and the per-partner and per-format
                        // message tallies that the two AddMessageToStatusBar overloads turn into
                        // status lines.
                        ProcessExportWarningMessages(txnExportStatusUpdate.StatusData,
                                                     ref doc,
                                                     ref partnerMessages,
                                                     ref formatMessages,
                                                     out messageNodeText,
                                                     out messageData,
                                                     out warningCount,
                                                     out errorCount);

                        AddMessageToStatusBar(ref statusMessages, warningCount, errorCount, messageNodeText, messageData, languageId);
                        AddMessageToStatusBar(ref statusMessages, partnerMessages, formatMessages, iExportedTxnCount, languageId);
                    }
                }
                catch { }
            }

            // In the asynchronous case neither the end event nor the prepending below runs, and
            // exportResponse is returned as it stands.
            if (txnExportStatusUpdate is null || !txnExportStatusUpdate.IsAsyncEvent)
            {
                // Without an EventID, signal the end of the event
                if (!response.ResponseParameters.ContainsKey("EventID") || response.ResponseParameters["EventID"] == null)
                {
                    TxnEventArgs evtDataEndEvent =
                        new TxnEventArgs()
                        {
                            TxnEvt = EnumPublic.TxnEvent.EndEventReceived,
                            SdkInterface = EnumSdkServices.SdkInterfaces.TxnEvents,
                            FolderID = (int)response.ResponseParameters["FolderID"],
                            RequestUser = (string)response.ResponseParameters["RequestUser"]
                        };
                    // Don't wait for UI ack since Export thread is running in separate thread on client;
                    // if export is run with the importExportControl (e.g. through TcProductTest), client WILL to ack immediately;
                    // but if export is run with a batch (which runs in its own thread on the client), client might just freeze if we do set waitForAck == true
                    exportResponse = ProcessRequest(evtDataEndEvent, false);
                }

                // Inserting at index 0 from the last item backwards keeps the original order. For
                // example, [A, B] in front of [X] becomes [B, X] and then [A, B, X].
                for (var i = statusMessages.Count - 1; i >= 0; i--)
                {
                    exportResponse.ResponseStatus.Insert(0, statusMessages[i]);
                }
            }

            DranonoIntSvcLog.LogMessage("End PostProcessExport() #3", EventLogEntryType.Information, 64116);

            return exportResponse;
        }
        #endregion

        #region Import

        #region Helpers

        /// <summary>
        /// Messages match on their text after any leading count, so a batch's count message matches
        /// the running total of the same kind.
        /// </summary>
        private static bool StatusExists(IEnumerable<StatusData> currentStatuses, StatusData responseStatus)
        {
            // For example, "12 transaction(s) successfully imported." and "3 transaction(s)
            // successfully imported." match when their types are equal, because only the leading
            // digits are skipped. A null MessageData on either side throws.
            return currentStatuses.Any(status => status.MessageData.SkipWhile(char.IsDigit).SequenceEqual(responseStatus.MessageData.SkipWhile(char.IsDigit)) && status.MessageType == responseStatus.MessageType);
        }


        /// <summary>
        /// Reads the count from the leading digits. A message that does not start with a digit
        /// throws.
        /// </summary>
        private static int GetSuccessOrFailureCountFromString(string sMessageData)
        {
            // The leading digits should always indicate the integer value for the (Success/Failed) statuses
            return Convert.ToInt32(new string(sMessageData.TakeWhile(char.IsDigit).ToArray()));
        }

        /// <summary>
        /// For example, an incoming "3 transaction(s) successfully imported." and an existing "12
        /// transaction(s) successfully imported." give 3 + 12 = 15. The existing message's digits
        /// "12" are then replaced with "15".
        /// </summary>
        private static void IncrementSuccessOrFailureCounts(List<StatusData> currentStatuses, StatusData responseStatus, string sSuccessOrWarningMessage)
        {
            var sMsgValue = GetSuccessOrFailureCountFromString(responseStatus.MessageData);

            // First throws when no current message contains the marker. It is reached only after
            // StatusExists matched a message that, but for its count, is the same, and that message
            // holds the marker, so a match is guaranteed.
            var sCurrentSuccessOrWarning = currentStatuses.First(x => x.MessageData.Contains(sSuccessOrWarningMessage)).MessageData;
            var iCurrentNumber = GetSuccessOrFailureCountFromString(sCurrentSuccessOrWarning);

            var iNewCount = sMsgValue + iCurrentNumber;

            currentStatuses.First(x => x.MessageData.Contains(sSuccessOrWarningMessage)).MessageData = sCurrentSuccessOrWarning.Replace(iCurrentNumber.ToString(), iNewCount.ToString());
        }

        /// <summary>
        /// Merges batch statuses. A new message is appended. An Information or Warning message that
        /// carries one of the two count phrases and matches an existing one but for its count is
        /// folded into the existing count instead of being added again. Other duplicates are dropped.
        /// </summary>
        private static void AddBatchImportResponseStatusMessages(List<StatusData> statusMessages, IEnumerable<StatusData> responseStatusMessages)
        {
            // Each status is checked against the list as it grows, so a later status in the same
            // batch can match, and be folded into, one that was added earlier in that batch.
            foreach (var responseStatus in responseStatusMessages)
            {
                // See if the status message currently exists, if it doesn't, add it.
                if (!StatusExists(statusMessages, responseStatus))
                {
                    statusMessages.Add(responseStatus);
                }
                else
                {
                    switch (responseStatus.MessageType)
                    {
                        case EnumPublic.MessageType.Information:
                        case EnumPublic.MessageType.Warning:
                        {
                            // Contains is an ordinal, case-sensitive substring test, so a marker
                            // is recognised only when the message text matches it exactly.
                            if (responseStatus.MessageData.Contains("transaction(s) successfully imported."))
                            {
                                IncrementSuccessOrFailureCounts(statusMessages, responseStatus, "transaction(s) successfully imported.");
                            }
                            else if (responseStatus.MessageData.Contains("transactions(s) failed to be imported."))
                            {
                                IncrementSuccessOrFailureCounts(statusMessages, responseStatus, "transactions(s) failed to be imported.");
                            }

                            break;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Accumulates import responses across calls. The first response becomes the accumulator,
        /// with an empty dsoImportData added if it has no control data. Each later response takes
        /// over the accumulated statuses and activity-log rows and becomes the new accumulator, so
        /// the returned object is always the latest response.
        /// </summary>
        private Response MergeImportResponseStatuses(Response res)
        {
            if (_MergedImportResponses is null)
            {
                _MergedImportResponses = res;
                if (_MergedImportResponses.UserControl1 is null)
                {
                    _MergedImportResponses.UserControl1 = new UserControlData();
                    _MergedImportResponses.UserControl1.ControlData = new dsoImportData();
                }
            }
            else
            {
                // The new statuses are appended after the accumulated ones, keeping the order in
                // which the responses arrived.
                foreach (StatusData responseStatus in res.ResponseStatus)
                {
                    _MergedImportResponses.ResponseStatus.Add(responseStatus);
                }

                if (_MergedImportResponses.UserControl1 is not null && _MergedImportResponses.UserControl1.ControlData is not null)
                {
                    dsoImportData mergedControlData = (dsoImportData)_MergedImportResponses.UserControl1.ControlData;

                    // Activity-log IDs gathered so far are added to the new response's control
                    // data, which must be a dsoImportData; a null one throws.
                    if (mergedControlData.SysIntActLogId.Count > 0)
                    {
                        foreach (droSysIntActLogId row in mergedControlData.SysIntActLogId.Rows)
                        {
                            ((dsoImportData)res.UserControl1.ControlData).SysIntActLogId.Rows.Add(row);
                        }
                    }
                }

                res.ResponseStatus = _MergedImportResponses.ResponseStatus;
                // A failure is sticky: once any merged response was not Ok, every later merged
                // response reports that status.
                if (_MergedImportResponses.WcfStatus != WcfStatus.Ok)
                {
                    res.WcfStatus = _MergedImportResponses.WcfStatus;
                }
                _MergedImportResponses = res;
            }

            return _MergedImportResponses;
        }


        /// <summary>
        /// Releases only the files this instance has locked. Each one's stream is disposed and its
        /// entry is removed from the shared map, while entries held by other instances stay. The
        /// shared map is also the monitor used by MoveImportFile, so the two never interleave.
        /// </summary>
        private void RemoveAllFileLocks()
        {
            lock (_globalLockedFiles)
            {
                foreach (string fileName in _localLockedFiles.Keys)
                {
                    if (_globalLockedFiles.ContainsKey(fileName))
                    {
                        _globalLockedFiles[fileName].Dispose();
                        _globalLockedFiles.Remove(fileName);
                    }
                }
                _localLockedFiles.Clear();
            }
        }

        /// <summary>
        /// Moves a file to a sibling folder and returns its new path. Working folders sit beside
        /// the import folder with a suffix, for example "D:\In" with "D:\In_Processing". Moving
        /// "D:\In\a.xml" to Processing gives "D:\In_Processing\a_&lt;stamp&gt;.xml", and archiving
        /// that file later gives "D:\In_Archive\a_&lt;new stamp&gt;.xml".
        /// </summary>
        private string MoveImportFile(string sImportFileName, ImportFolder moveToFolder)
        {
            // added "lock" for extra control over file operations
            System.IO.FileInfo newImportFileName = null;
            string sNewImportFileName = string.Empty;
            bool bFileDoesNotExists = false;
            string sImportFolder = string.Empty;

            System.IO.FileInfo oldImportFileName = new System.IO.FileInfo(sImportFileName);
            string sFolderMatch = oldImportFileName.DirectoryName;
            // The backslash is stripped, so this finds "_Processing" (11 characters) in the
            // directory name. For any target other than Processing, the file must be inside such a
            // folder; otherwise the index is -1 and Remove throws.
            int iStartIndex = sFolderMatch.LastIndexOf("_Processing\\".Replace("\\", string.Empty));
            int iChopIndex = 0;

            switch (moveToFolder)
            {
                case ImportFolder.Processing:
                    {
                        sImportFolder = "_Processing\\";
                        iChopIndex = 0;
                        break;
                    }
                case ImportFolder.Archive:
                    {
                        sImportFolder = "_Archive\\";
                        // Removing the 11 characters of "_Processing" from "D:\In_Processing"
                        // leaves "D:\In". The chop of 15 characters is the "_" plus the 14-digit
                        // stamp added when the file was moved to Processing, and a shorter base
                        // name makes Substring throw.
                        sFolderMatch = sFolderMatch.Remove(iStartIndex, 11); // Remove 11 characters starting at position of Index (10 for the folder + 1 for the "\")
                        iChopIndex = "yyyyMMddHHmmss".Length + 1; // length of datetime format plus the underscoure
                        break;
                    }
                case ImportFolder.Error:
                    {
                        sImportFolder = "_Error\\";
                        sFolderMatch = sFolderMatch.Remove(iStartIndex, 11); // Remove 11 characters starting at position of Index (10 for the folder + 1 for the "\")
                        iChopIndex = "yyyyMMddHHmmss".Length + 1; // length of datetime format plus the underscoure
                        break;
                    }
                case ImportFolder.Import:
                    {
                        sImportFolder = "\\";
                        sFolderMatch = sFolderMatch.Remove(iStartIndex, 11); // Remove 11 characters starting at position of Index (10 for the folder + 1 for the "\")
                        iChopIndex = "yyyyMMddHHmmss".Length + 1; // length of datetime format plus the underscoure
                        break;
                    }
            }

            // The stamp has one-second resolution, so if the name is taken, the loop keeps
            // rebuilding it until the clock reaches a second that gives a free name.
            while (!bFileDoesNotExists)
            {
                sNewImportFileName = sFolderMatch + sImportFolder
                                     + oldImportFileName.Name.Substring(0, oldImportFileName.Name.Length - oldImportFileName.Extension.Length - iChopIndex)
                                     + "_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + oldImportFileName.Extension;
                newImportFileName = new System.IO.FileInfo(sNewImportFileName);

                if (!newImportFileName.Exists)
                {
                    bFileDoesNotExists = true;
                }
            }

            // Creates the target folder if it does not exist yet.
            if (!newImportFileName.Directory.Exists)
            {
                newImportFileName.Directory.CreateSubdirectory(".");
            }

            // Runs under the same shared monitor as RemoveAllFileLocks, so the stream maps and the
            // move change together.
            lock (_globalLockedFiles)
            {
                // we may be dealing with a locked file to which we've already applied a filestream
                // if we are, remove our stream lock and then move to new location to prevent cross-thread errors
                if (_localLockedFiles.ContainsKey(sImportFileName))
                    _localLockedFiles.Remove(sImportFileName);

                // An exclusive stream on the old path would block MoveTo, so it is disposed first.
                // When the target is Processing, the file is reopened with FileShare.None and
                // recorded in both maps, so that RemoveAllFileLocks can later release it.
                if (_globalLockedFiles.ContainsKey(sImportFileName)) // filestream is a lockedfile leftover from another thread
                {
                    // we need to close stream before attempting file operations to avoid file locking errors
                    _globalLockedFiles[sImportFileName].Dispose();
                    oldImportFileName.MoveTo(sNewImportFileName);


                    // if it's a processing file, we'll be further processing it in another thread; reopen and apply file lock
                    if (moveToFolder == ImportFolder.Processing)
                    {
                        FileStream fileStream =
                            new System.IO.FileStream(sNewImportFileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
                        _globalLockedFiles.Add(sNewImportFileName, fileStream); // add lock to file
                        _localLockedFiles.Add(sNewImportFileName, sNewImportFileName);

                    }

                    _globalLockedFiles.Remove(sImportFileName);
                }
                else
                    oldImportFileName.MoveTo(sNewImportFileName);
            }

            return sNewImportFileName;
        }

        #endregion

        #region Ship Export

        /// <summary>
        /// Runs the ship pre-process step, the export request itself and the ship post-process step
        /// in order, and stops at the first non-Ok response. The response from whichever step ran
        /// last is returned.
        /// </summary>
        public Response ProcessShipExport(Request request)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessShipExport", EventLogEntryType.Information, 64120);

            // Run the Ship Pre-Process
            Response response = PreProcessShipExport(request);

            // If the event is still OK, call the Export logic and then do the Post-Process
            if (response.WcfStatus == WcfStatus.Ok)
            {
                response = ProcessRequest(request.EventData, false);
                // Fills in the ResponseParameters keys (SdkInterface, RequestUser, EventID, the
                // cloud flags and FolderID) that the export post-processing reads. The FolderID
                // cast throws if EventData is not a TxnEventArgs.
                response.ResponseParameters.Add("SdkInterface", request.EventData.SdkInterface);
                response.ResponseParameters.Add("RequestUser", request.EventData.RequestUser);
                response.ResponseParameters.Add("EventID", request.EventData.EventID);
                response.ResponseParameters.Add("CloudIntegrationRequest", request.EventData.CloudIntegrationRequest);
                response.ResponseParameters.Add("CloudOnlyIntegrationRequest", request.EventData.CloudOnlyIntegrationRequest);
                response.ResponseParameters.Add("FolderID", ((TxnEventArgs)request.EventData).FolderID);

                if (response.WcfStatus == WcfStatus.Ok)
                {
                    // The false argument mirrors the bInitCompanies flag of PostProcessExport,
                    // which skips the company request and the asynchronous status update.
                    response = PostProcessShipExport(response, false);
                }
            }
            DranonoIntSvcLog.LogMessage("End ProcessShipExport", EventLogEntryType.Information, 64121);

            return response;
        }
        #endregion
    }
}
