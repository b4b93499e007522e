/*
 * Runs a shipping flat-file export in two stages: a preparation stage fetches company data,
 * narrows it for scheduled runs, makes sure each company's export directory exists and clears old
 * export files, and only then is the export request itself processed. ProcessAsyncShipExport calls
 * PreProcessShipExport and passes the original event data on to ProcessRequest only when that
 * preparation reports success. PreProcessShipExport makes up to two ProcessRequest calls of its
 * own, one for company information and, for scheduled events, one for scheduler data. It then
 * reads and edits the BspCompanys and IntegrationFormats tables of the class's dsTransactionList.
 * It also stores the request's session data, control dates and serialized event data on the
 * instance. A missing export directory or a declined erase prompt turns its result into a failure
 * that carries the collected status messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Linq;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects.dsoScheduler;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Utils;
using LanleTix.DorveRixServices;

namespace LanleTix
{
    public partial class Sdk
    {
        #region Public methods

        #region ProcessAsyncShipExport
        /// <summary>
        /// Entry point for a ship export. The preparation step and the export share the same
        /// request, so the instance fields set during preparation are in place when the export
        /// runs.
        /// </summary>
        public Response ProcessAsyncShipExport(Request request)
        {
            Response pluginResponse;

            DranonoIntSvcLog.LogMessage("Start ProcessAsyncShipExport", EventLogEntryType.Information, 64130);
            // Any non-success result from preparation is returned as is. A missing directory or a
            // cancelled prompt arrives here as Failure, so no export is attempted.
            pluginResponse = PreProcessShipExport(request);
            if (pluginResponse.WcfStatus == WcfStatus.Success)
            {
                // The original event data goes through ProcessRequest unchanged. The temporary
                // event objects built during preparation are not reused here.
                pluginResponse = ProcessRequest(request.EventData, false);
            }
            DranonoIntSvcLog.LogMessage("End ProcessAsyncShipExport", EventLogEntryType.Information, 64131);
            return pluginResponse;
        } // ProcessAsyncShipExport
        #endregion

        #region PreProcessShipExport
        /// <summary>
        /// Returns the RetrieveCompanyInfo response when every check passes. On the first failed
        /// service call it returns that call's failure instead. When any company is missing its
        /// directory or the user declines an erase, it returns a Failure whose status list holds
        /// the collected messages.
        /// </summary>
        public Response PreProcessShipExport(Request request)
        {
            TxnEventArgs evt;
            Response pluginResponse;
            DranonoIntSvcLog.LogMessage("Start PreProcessShipExport", EventLogEntryType.Information, 64140);
            // Company IDs already checked for a missing export path; the first row seen for each
            // company is always checked.
            List<int> bspCompanysProcessed = new List<int>();
            // Keys of the form "companyID~path" so that each directory of a company is created and
            // cleared once, even when several company rows share it.
            List<string> ExportDirProcessed = new List<string>();
            // Messages gathered across all companies; they become the response status only if
            // statusDataUpdated ends up true.
            List<StatusData> lstResponseStatus = new List<StatusData>();
            droBspCompanys bspCompanyDTO = null;
            StatusData statusData;
            DirectoryInfo diExportDirectory;
            String whse = string.Empty;
            string strFileExt = string.Empty;
            // Number of files matched for the current extension. It is reset for each extension,
            // and at 0 it marks the point where the erase prompt may be shown.
            int promptCount;
            // Set by a missing-directory error or a declined prompt, and never by a successful
            // erase; it decides whether the method reports failure.
            bool statusDataUpdated = false;
            #region Convert dsoScheduler to TxnEvArgs & RetrieveCompanyInfo
            // Later steps read evt.EventID, evt.BspFormatID and evt.ExportCompanyIDs, so the
            // incoming event data has to be a TxnEventArgs.
            evt = request.EventData as TxnEventArgs;
            // These three fields are instance state, so they keep the values of the most recent
            // request passed to this method.
            this._sessionData = request.SessionData;
            this._controlDates = request.ControlDates;
            this.oFrameworkRequest = request.EventData.ToXml();
            TxnEventArgs txnEventArgs = new TxnEventArgs();
            // A separate event object asks for company information with the same EventID and user
            // as the incoming request. The request's own event data is left untouched for the
            // export call made later.
            txnEventArgs.TxnEvt = EnumPublic.TxnEvent.RetrieveCompanyInfo;
            txnEventArgs.SdkInterface = EnumSdkServices.SdkInterfaces.TransactionList;
            txnEventArgs.FormatType = 1;
            txnEventArgs.EventID = evt.EventID;
            txnEventArgs.RequestUser = request.EventData.RequestUser;
            txnEventArgs.ProgressMessage = "Retrieving company information.  Please wait.";
            // This response is the one finally returned, either unchanged on success or rewritten
            // as a failure at the end of the method.
            pluginResponse = ProcessRequest(txnEventArgs, false);
            if (pluginResponse.WcfStatus != WcfStatus.Success)
            {
                DranonoIntSvcLog.LogMessage("End PreProcessShipExport #1", EventLogEntryType.Information, 64141);
                return pluginResponse;
            }
            #endregion Convert dsoScheduler to TxnEvArgs & RetrieveCompanyInfo

            #region Retrieve BspCompany from DataSet
            // A non-null EventID marks a scheduled run. Only then is the company list narrowed and
            // the erase prompt turned off.
            if (evt.EventID != null)
            {
                List<int?> IntColComposite = null;
                dsoScheduler dsData = null;
                // Asks the scheduler interface for its data set. It holds scheduled events,
                // trading partners and their transactions.
                SchedulerEventArgs selectedEvents = new SchedulerEventArgs();
                selectedEvents.SdkInterface = EnumSdkServices.SdkInterfaces.Scheduler;
                txnEventArgs.ProgressMessage = "Retrieving schedule information.  Please wait.";
                txnEventArgs.RequestUser = request.EventData.RequestUser;
                // A failed scheduler call ends preparation with that call's response, not with the
                // company-info response.
                Response pluginResponse1 = ProcessRequest(selectedEvents, false);
                if (pluginResponse1.WcfStatus != WcfStatus.Success)
                {
                    DranonoIntSvcLog.LogMessage("End PreProcessShipExport #2", EventLogEntryType.Information, 64142);
                    return pluginResponse1;
                }
                // The scheduler data set may come back in either user control, so the second is
                // tried when the first does not hold a dsoScheduler.
                dsData = (pluginResponse1.UserControl1.ControlData as dsoScheduler);
                if (dsData == null)
                {
                    dsData = (pluginResponse1.UserControl2.ControlData as dsoScheduler);
                }

                //Get selected schedule event.
                XDocument xDocSelectedSchedule = XDocument.Parse(dsData.ScheduledEvents.Rows.Where(n => n.ScheduledOrPendingEventID == evt.EventID).FirstOrDefault().EventSettings);
                // Reads the format ID from the selected event's settings XML. For example, a root
                // element ShipExportSettings with BspFormatID="4" sets evt.BspFormatID to 4.
                evt.BspFormatID = Convert.ToInt32(xDocSelectedSchedule.Element("ShipExportSettings")
                                                                        .Attribute("BspFormatID").Value);

                // Companies that have at least one trading-partner transaction with an integration
                // format assigned (IntegrationFormatID above 0).
                var bspCompanyIdFromTradingPartners = dsData.TradingPartners.Rows.Join(dsData.TradingPartnerTransactions.Rows, TradingPartners => TradingPartners.TradingPartnerID, TradingPartnerTransactions => TradingPartnerTransactions.TradingPartnerID, (TradingPartners, TradingPartnerTransactions) => new { TradingPartners, TradingPartnerTransactions }).Where(s => s.TradingPartnerTransactions.IntegrationFormatID > 0).Select(v => v.TradingPartners.BspCompanyID).Distinct();
                // Companies that have at least one trading-partner transaction flagged ToExport.
                var bspCompanyIdFromTransactions = dsData.TradingPartners.Rows.Join(dsData.TradingPartnerTransactions.Rows, TradingPartners => TradingPartners.TradingPartnerID, TradingPartnerTransactions => TradingPartnerTransactions.TradingPartnerID, (TradingPartners, TradingPartnerTransactions) => new { TradingPartners, TradingPartnerTransactions }).Where(s => s.TradingPartnerTransactions.ToExport == true).Select(v => v.TradingPartners.BspCompanyID).Distinct();
                // Union of both sets. For example, company 5 qualifying by format and company 7 by
                // ToExport gives {5, 7}, so a BspCompanys row for company 9 is deleted below.
                IntColComposite = bspCompanyIdFromTradingPartners.Union(bspCompanyIdFromTransactions).Distinct().ToList();
                // Walks from the last index down, so that deleting row i cannot shift any row that
                // has not been visited yet.
                for (int i = dsTransactionList.BspCompanys.Count - 1; i >= 0; i--)
                {
                    // The list holds nullable ints, and each row's BspCompanyID is compared
                    // against it after conversion.
                    if (!IntColComposite.Contains(dsTransactionList.BspCompanys[i].BspCompanyID))
                    {
                        dsTransactionList.BspCompanys.Delete(dsTransactionList.BspCompanys[i]);
                    }
                    else
                    {
                        // The ShippingPromptOnExportDirClear flag must be False for Scheduled Exports 
                        dsTransactionList.BspCompanys[i].ShippingPromptOnExportDirClear = false;
                    }
                }
            }
            #endregion 

            #region Iterate Export Companies & Delete existing files if required
            foreach (int exportCompanyID in evt.ExportCompanyIDs)
            {
                // Within one company ID, the rows with the prompt flag set come first. The first
                // row for a company is always checked for a missing export path, and later rows
                // are checked too when their path is empty. When both kinds of row exist, that
                // means a row that can prompt is the one checked first.
                foreach (droBspCompanys bspCompany in dsTransactionList.BspCompanys.Rows
                                                                .Where(b => b.BspCompanyID == exportCompanyID)
                                                                .OrderByDescending(df => df.ShippingPromptOnExportDirClear == true))
                {
                    // Several rows can share one company ID, and each row is handled on its own
                    // with its own path and flags.
                    bspCompanyDTO = bspCompany;

                    //Only companies where FlatFileFormats != 0 get processed
                    if (bspCompanyDTO != null && bspCompanyDTO.FlatFileFormats != 0)
                    {
                        // The first row seen for a company, and any later row with an empty path,
                        // is checked for a missing export directory before the directory handling
                        // below.
                        if (!bspCompanysProcessed.Contains(bspCompanyDTO.BspCompanyID) || String.IsNullOrEmpty(bspCompanyDTO.ShippingExportNetworkPath))
                        {
                            // The ID is added on every pass through this branch, so it can appear
                            // more than once; Contains is the only way the list is read.
                            bspCompanysProcessed.Add(bspCompanyDTO.BspCompanyID);
                            // Verify that BspCompany records have an Export Directory defined.
                            if (String.IsNullOrEmpty(bspCompanyDTO.ShippingExportNetworkPath))
                            {
                                // A company row with no export path produces an error message. The
                                // row is then skipped, and statusDataUpdated turns the whole
                                // result into a failure.
                                statusData = new StatusData();
                                statusData.MessageType = EnumPublic.MessageType.Error;
                                statusData.MessageData = MSG_NO_EXPORT_DIR;
                                //Get Localized Message
                                if (!String.IsNullOrEmpty(_sessionData.LanguageID))
                                {
                                    LocalizeMessageResults localizedResults = BrateVexServiceLocalizationUtilities
                                                                                .GetSingleLocalizedMessage(remoteDorveRixServiceClient,
                                                                                                            "MSG_NO_EXPORT_DIR",
                                                                                                            statusData.MessageData,
                                                                                                            _sessionData.LanguageID,
                                                                                                            L10N_GROUP_ID);
                                    statusData.MessageData = localizedResults.LocalizedValue;
                                }
                                // The placeholders are filled after localization, so the localized
                                // text has to keep the ##COMPANYNAME## and ##BSPNAME## tokens.
                                statusData.MessageData = statusData.MessageData.Replace("##COMPANYNAME##", bspCompanyDTO.CompanyName)
                                                                                .Replace("##BSPNAME##", bspCompanyDTO.BSPName);
                                lstResponseStatus.Add(statusData);
                                LogStatusMessage(statusData);
                                statusDataUpdated = true;
                                // Skips directory creation and file clearing for this row only.
                                // Other rows and companies are still processed.
                                continue;
                            }
                        }
                        // The ShippingPromptOnExportDirClear flag must be FALSE for Scheduled Exports
                        if (evt.EventID != null)
                            bspCompanyDTO.ShippingPromptOnExportDirClear = false;
                        // The network path serves as both the directory to create and the place to
                        // search for old files.
                        whse = bspCompanyDTO.ShippingExportNetworkPath;
                        // A second row for the same company and path skips all directory work,
                        // including the prompt and the deletes.
                        if (!ExportDirProcessed.Contains($"{bspCompanyDTO.BspCompanyID}~{whse}"))
                        {
                            ExportDirProcessed.Add($"{bspCompanyDTO.BspCompanyID}~{whse}");
                            try
                            {
                                // Creates the directory when it is missing. Any exception from
                                // creating it or listing its files is rethrown out of this method,
                                // which stops preparation.
                                diExportDirectory = new System.IO.DirectoryInfo(whse);
                                if (!diExportDirectory.Exists)
                                {
                                    System.IO.Directory.CreateDirectory(diExportDirectory.FullName);
                                }
                                // Each distinct extension of the flat-file integration formats is
                                // cleared separately. For example, formats with "txt" and "csv"
                                // lead to two searches, "*.txt" and "*.csv".
                                foreach (string flatFileExtension in dsTransactionList.IntegrationFormats.Rows
                                                                                                    .Where(x => x.FlatFile == true)
                                                                                                    .Select(a => a.NameExtension)
                                                                                                    .Distinct())
                                {
                                    strFileExt = flatFileExtension;
                                    // Restarting at 0 means the prompt can be shown once for each
                                    // extension that has matching files.
                                    promptCount = 0;
                                    // The search pattern matches only files with this extension in
                                    // the top directory. An extension with no files produces no
                                    // prompt and no message.
                                    foreach (FileInfo fleOldFile in diExportDirectory.GetFiles($"*.{strFileExt}"))
                                    {
                                        // Shown only before the first file of an extension.
                                        // Scheduled runs never reach it, because the flag was
                                        // cleared for them.
                                        if (promptCount == 0 && bspCompanyDTO.ShippingPromptOnExportDirClear)
                                        {
                                            // Looks up an owner window for the dialog from the
                                            // client type; a null result is handled below.
                                            IWin32Window winParent = FindParentWindow(request.EventData.ClientType);

                                            DialogResult dlgResult;
                                            // The unlocalized prompt fills the company name, BSP
                                            // name, extension and path into MSG_ERASE_PROMPT. It
                                            // is replaced when a language is set.
                                            string erasePrompt = string.Format(MSG_ERASE_PROMPT, bspCompanyDTO.CompanyName, bspCompanyDTO.BSPName, strFileExt, whse);
                                            if (!String.IsNullOrEmpty(_sessionData.LanguageID))
                                            {
                                                List<LocalizeMessageParameters> localizeMessageParameterList = new List<LocalizeMessageParameters>()
                                                {
                                                    new LocalizeMessageParameters
                                                    {
                                                        LanguageID     = _sessionData.LanguageID,
                                                        Key            = "MSG_ERASE_PROMPT_EXPORTDATA",
                                                        GroupID        = L10N_GROUP_ID,
                                                        DefaultValue   = MSG_ERASE_PROMPT_EXPORTDATA,
                                                    },
                                                    new LocalizeMessageParameters
                                                    {
                                                        LanguageID     = _sessionData.LanguageID,
                                                        Key            = "MSG_ERASE_PROMPT_FILELOCATION_EXIST",
                                                        GroupID        = L10N_GROUP_ID,
                                                        DefaultValue   = MSG_ERASE_PROMPT_FILELOCATION_EXIST,
                                                    },
                                                    new LocalizeMessageParameters
                                                    {
                                                        LanguageID     = _sessionData.LanguageID,
                                                        Key            = "MSG_ERASE_PROMPT_FILEREMOVED",
                                                        GroupID        = L10N_GROUP_ID,
                                                        DefaultValue   = MSG_ERASE_PROMPT_FILEREMOVED,
                                                    },
                                                    new LocalizeMessageParameters
                                                    {
                                                        LanguageID     = _sessionData.LanguageID,
                                                        Key            = "MSG_ERASE_PROMPT_CONTINUE",
                                                        GroupID        = L10N_GROUP_ID,
                                                        DefaultValue   = MSG_ERASE_PROMPT_CONTINUE,
                                                    }
                                                };
                                                // Fetches all four prompt parts in one call. Each
                                                // part is then found by its key and has its
                                                // placeholders filled.
                                                localizeMessageParameterList = BrateVexServiceLocalizationUtilities
                                                                                .GetMultipleLocalizedMessages(remoteDorveRixServiceClient,
                                                                                                                localizeMessageParameterList,
                                                                                                                "PreProcessShipExport",
                                                                                                                this._sessionData.CustProfileId,
                                                                                                                L10N_CALLING_APP);

                                                string msgExportDataFormat = localizeMessageParameterList
                                                                            .Find(s => s.Key == "MSG_ERASE_PROMPT_EXPORTDATA")
                                                                            .LocalizedValue
                                                                            .Replace("##COMPANYNAME##", bspCompanyDTO.CompanyName)
                                                                            .Replace("##BSPNAME##", bspCompanyDTO.BSPName);

                                                string msgFileLocationExistFormat = localizeMessageParameterList
                                                                                    .Find(s => s.Key == "MSG_ERASE_PROMPT_FILELOCATION_EXIST")
                                                                                    .LocalizedValue
                                                                                    .Replace("##FILEEXTENSION##", strFileExt)
                                                                                    .Replace("##FILEPATH##", whse);
                                                string msgFileRemovedFormat = localizeMessageParameterList
                                                                            .Find(s => s.Key == "MSG_ERASE_PROMPT_FILEREMOVED")
                                                                            .LocalizedValue;
                                                string msgContinueFormat = localizeMessageParameterList
                                                                            .Find(s => s.Key == "MSG_ERASE_PROMPT_CONTINUE")
                                                                            .LocalizedValue;

                                                // The localized prompt is rebuilt from the four
                                                // parts, in the order: export data, file location,
                                                // files removed, continue.
                                                erasePrompt = string.Format(MSG_ERASE_PROMPT_TEMPLATE, msgExportDataFormat, msgFileLocationExistFormat, msgFileRemovedFormat, msgContinueFormat);
                                            }

                                            // With an owner window the dialog is tied to it.
                                            // Otherwise ServiceNotification lets the box show on
                                            // the active desktop without an owner.
                                            if (winParent != null)
                                            {
                                                // Button2 makes "No" the default, so pressing Enter
                                                // does not erase the files.
                                                dlgResult = MessageBox.Show(winParent, erasePrompt, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                                            }
                                            else
                                            {
                                                dlgResult = MessageBox.Show(erasePrompt, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.ServiceNotification);
                                            }
                                            // Any answer other than Yes counts as a cancel. The
                                            // cancel is recorded as an Information message, but it
                                            // still marks the result as a failure.
                                            if (dlgResult != DialogResult.Yes)
                                            {
                                                statusData = new StatusData();
                                                statusData.MessageData = MSG_SHP_EXPORT_CANCELED;
                                                statusData.MessageType = EnumPublic.MessageType.Information;
                                                //Get Localized Message
                                                if (!String.IsNullOrEmpty(_sessionData.LanguageID))
                                                {
                                                    LocalizeMessageResults localizedResults = BrateVexServiceLocalizationUtilities
                                                                                                .GetSingleLocalizedMessage(remoteDorveRixServiceClient,
                                                                                                                            "MSG_SHP_EXPORT_CANCELED",
                                                                                                                            statusData.MessageData,
                                                                                                                            _sessionData.LanguageID,
                                                                                                                            L10N_GROUP_ID);
                                                    statusData.MessageData = localizedResults.LocalizedValue;
                                                }
                                                lstResponseStatus.Add(statusData);
                                                LogStatusMessage(statusData);
                                                statusDataUpdated = true;
                                                // Leaves only this extension's file loop, before any
                                                // file is deleted. The next extension restarts its
                                                // count and can prompt again, and other companies
                                                // continue.
                                                break;
                                            }
                                        }
                                        // When unique export file names are used, old files are
                                        // kept, but they are still counted and can still trigger
                                        // the prompt.
                                        if (!bspCompanyDTO.ShippingUseUniqueExportFileName)
                                        {
                                            try
                                            {
                                                // Clear any special file attributes.
                                                fleOldFile.Attributes = System.IO.FileAttributes.Normal;
                                                // A file that cannot be deleted is ignored, and the
                                                // next file is tried.
                                                fleOldFile.Delete();
                                            }
                                            catch
                                            {
                                                // Do nothing
                                            }
                                        }
                                        // Counts every matched file, whether its delete succeeded
                                        // or not. This count is the ##FILECOUNT## in the success
                                        // message.
                                        promptCount++;
                                    }
                                    // A success message is added only when files were found and
                                    // deletion applies. For example, three "*.txt" files report 3.
                                    // It does not set statusDataUpdated.
                                    if (!bspCompanyDTO.ShippingUseUniqueExportFileName && (promptCount > 0))
                                    {
                                        statusData = new StatusData();
                                        statusData.MessageType = EnumPublic.MessageType.Information;
                                        statusData.MessageData = MSG_ERASE_SUCCESS;
                                        //Get Localized Message
                                        if (!String.IsNullOrEmpty(_sessionData.LanguageID))
                                        {
                                            LocalizeMessageResults localizedResults = BrateVexServiceLocalizationUtilities
                                                                                        .GetSingleLocalizedMessage(remoteDorveRixServiceClient,
                                                                                                                    "MSG_ERASE_SUCCESS",
                                                                                                                    statusData.MessageData,
                                                                                                                    _sessionData.LanguageID,
                                                                                                                    L10N_GROUP_ID);
                                            statusData.MessageData = localizedResults.LocalizedValue;
                                        }
                                        statusData.MessageData = statusData.MessageData.Replace("##FILECOUNT##", promptCount.ToString())
                                                                                        .Replace("##FILEEXTENSION##", strFileExt)
                                                                                        .Replace("##FILEPATH##", whse);
                                        lstResponseStatus.Add(statusData);
                                        LogStatusMessage(statusData);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Exceptions from the directory or file work end preparation for
                                // all companies.
                                throw e;
                            }
                        }
                    }
                }
            }
            #endregion

            // A failure replaces all status entries from the company-info response with the
            // collected list, including any erase-success messages gathered before it.
            if (statusDataUpdated)
            {
                pluginResponse.ResponseStatus.Clear();
                foreach (StatusData statusDataResp in lstResponseStatus)
                {
                    pluginResponse.ResponseStatus.Add(statusDataResp);
                }
                // Failure makes ProcessAsyncShipExport skip the export.
                pluginResponse.WcfStatus = WcfStatus.Failure;
                // Both user controls are emptied so that no company data goes back with a failed
                // result.
                pluginResponse.UserControl1.ControlData = null;
                pluginResponse.UserControl1.ControlName = string.Empty;
                pluginResponse.UserControl1.DataSetName = string.Empty;
                pluginResponse.UserControl2.ControlData = null;
                pluginResponse.UserControl2.ControlName = string.Empty;
                pluginResponse.UserControl2.DataSetName = string.Empty;
                DranonoIntSvcLog.LogMessage("End PreProcessShipExport #3", EventLogEntryType.Information, 64143);
                return pluginResponse;
            }
            DranonoIntSvcLog.LogMessage("End PreProcessShipExport #4", EventLogEntryType.Information, 64144);
            // With no error or cancel, the company-info response is returned as received, and any
            // erase-success messages in lstResponseStatus are not added to it.
            return pluginResponse;
        } // PreProcessShipExport
        #endregion
        #endregion Public methods
    } // class Sdk
} // namespace LanleTix
