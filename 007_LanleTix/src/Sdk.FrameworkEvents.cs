/*
 * Answers the callbacks that a format-mapping plug-in raises during import and export. Each answer
 * comes from datasets this class already holds, or from a request sent through ProcessRequest.
 * Transaction ids are looked up in _frameworkKeysDictionary, with key pages fetched on demand;
 * partner ids come from a partner dataset loaded once; configurations come from dsTransactionList,
 * and the export side can override and write back framework configuration. The
 * transaction-configuration handlers store the resolved partner and format ids in
 * _iPartnerConfigID and _iFormatConfigID, and OnRequestNextDocumentNumber reads whatever values
 * the latest of them stored. The private helpers sort export warning messages into
 * price-verification and other warnings, track distinct transaction keys for each, and turn the
 * counts into status bar entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml;
using System.IO;
using BrateVex.Platform.FormatMapper;
using BrateVex.Pub.Log;
using BrateVex.Pub.Utils;
using BrateVex.Pub.Integration;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.Events;
using EldeNix.Utils;
using System.ServiceModel;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Common.Wcf;
namespace LanleTix
{
    public partial class Sdk
    {
        #region SDK Events

        /// <summary>
        ///  This event fires when the plug-in needs a transaction id, 
        ///  which is normally a framework key. The EventArgs message given will
        ///  be a string representation of the transaction keys. 
        ///  For example, framework keys = "<Framework><Key>111</Key><Key>112</Key></Framework>".
        ///  The EventArgs response must be a value associated to the given transaction keys.
        ///  This value is returned back to the plug-in with the the OnRequestTransactionData 
        ///  and OnAcknowledgeTransaction events.
        /// </summary>
        private void TxnList_OnRequestTransactionId(object sender, FormatMapperEventArgs e)
        {
            // Answers a transaction-id request from _frameworkKeysDictionary, fetching more pages
            // of framework keys from the server only when needed. A request whose text starts with
            // the framework response root is the first page of keys itself. It restarts paging, is
            // forwarded to the server, and gets no Response from this method. Any other request is
            // looked up first and fetches pages only on a miss.
            DranonoIntSvcLog.LogMessage("Start TxnList_OnRequestTransactionId", EventLogEntryType.Information, 64330);
            // Example: text starting "<TcBspFrameworkResponse>" marks the first page, while
            // "<Framework><Key>111</Key></Framework>" is an ordinary key lookup.
            bool bFirstKeyPage = e.Request.StartsWith("<TcBspFrameworkResponse>");
            if (bFirstKeyPage) {
                // Paging restarts from zero on every first-page request, so a new run asks for
                // page 1 again.
                _iCurrentFrameworkKeyPage = 0;
            }

            // A hit answers at once without contacting the server. The first page is excluded
            // because its text is a key page, not a lookup key.
            if (!bFirstKeyPage && _frameworkKeysDictionary.TryGetValue(e.Request, out int iValue))
            {
                e.Response = iValue.ToString();                
            } else {
                // Once the counter reaches _iTotalFrameworkKeyPages no fetch happens, and a missed
                // lookup leaves Response unchanged.
                if (_iCurrentFrameworkKeyPage < _iTotalFrameworkKeyPages){
                    // The counter is zero-based and the page number sent is one-based: with
                    // _iCurrentFrameworkKeyPage 0, the server is asked for page 1 of
                    // FRAMEWORK_KEY_PAGE_SIZE keys.
                    var oTxnFrameworkEventArgs = new TxnFrameworkEventArgs
                    {
                        SdkInterface = EnumSdkServices.SdkInterfaces.EnterpriseFramework,
                        BspCompanyID = _iBspCompanyID,
                        ImportProcessingMode = _eProcessingMode,
                        PageNumber = _iCurrentFrameworkKeyPage + 1,
                        PageSize = FRAMEWORK_KEY_PAGE_SIZE,
                        ProgressMessage = "Retrieving transaction references.  Please wait."
                    };
                    if (bFirstKeyPage)
                    {
                        // On the first page, the request XML is attached as transaction data, so
                        // the server receives the keys the plug-in sent.
                        XmlDocument xdFirstPageKeys = new XmlDocument();
                        xdFirstPageKeys.InnerXml = e.Request;
                        oTxnFrameworkEventArgs.TxnDataAdd(xdFirstPageKeys);
                    }
                    bool bKeysFound = false;
                    // This method never advances _iCurrentFrameworkKeyPage and never fills
                    // _frameworkKeysDictionary. The loop ends when a lookup succeeds, after the
                    // single first-page round trip, or when the page limit is reached through what
                    // ProcessRequest changes.
                    while (_iCurrentFrameworkKeyPage < _iTotalFrameworkKeyPages && !bKeysFound)
                    {
                        // retrieve page from server.
                        var oRequestResponse = ProcessRequest(oTxnFrameworkEventArgs);
                        // handle request errors.
                        if (oRequestResponse.WcfStatus != WcfStatus.Success)
                        {
                            // A failed page stops the whole lookup: the server messages are
                            // joined, logged and thrown to the caller.
                            _bFirstFrameworkKeyRequest = false;
                            // This text is kept when ResponseStatus is empty. Otherwise the first
                            // message replaces it and later ones are appended, so messages "A" and
                            // "B" give "A, B".
                            string sResponseMessage = "No Error Messages Recieved.";
                            bool firstWord = true;
                            foreach (StatusData data in oRequestResponse.ResponseStatus)
                            {
                                sResponseMessage = firstWord ? data.MessageData : string.Format("{0}, {1}", sResponseMessage, data.MessageData);
                                firstWord = false;
                            }
                            // The page reported is the zero-based _iCurrentFrameworkKeyPage value,
                            // not the one-based PageNumber that was sent.
                            Exception oException = new Exception($"Failed to retrieve page {_iCurrentFrameworkKeyPage} of framework keys. Server Message(s): [{sResponseMessage}].");
                            DranonoIntSvcLog.LogException(oException, 64331);
                            throw oException;
                        }

                        // After each page, a normal request retries the lookup. On a miss, the
                        // next round asks for the page after the current counter.
                        if (!bFirstKeyPage) {
                            if (_frameworkKeysDictionary.TryGetValue(e.Request, out iValue)) {
                                bKeysFound = true;
                                e.Response = iValue.ToString();
                            } else {                                
                                oTxnFrameworkEventArgs.PageNumber = _iCurrentFrameworkKeyPage + 1;
                            }
                        } else {
                            // A first-page request needs only one round trip, so the loop stops
                            // here.
                            bKeysFound = true;
                        }
                    }
                }                
            }     
            _bFirstFrameworkKeyRequest = false;
            DranonoIntSvcLog.LogMessage("End TxnList_OnRequestTransactionId", EventLogEntryType.Information, 64332);
        }

        /// <summary>
        ///  This event fires when the plug-in needs a partner id. The EventArgs message 
        ///  given will be a string value of the partner name.The value of the EventArgs 
        ///  response must be a value associated to the given partner name. For example, 
        ///  if partner = "1000100" then the response should be ="11684". This value is 
        ///  returned back to the plug-in with the the OnRequestTransactionData and 
        ///  OnAcknowledgeTransaction events.
        /// </summary>
        private void TxnList_OnRequestPartnerId(object sender, FormatMapperEventArgs e)
        {
            // Looks up the partner name in dsFrameworkEdiPartners. That dataset is requested
            // through GetFrameworkEdiPartners only while it is null and _bFirstPartnerIDRequest is
            // still true.
            DranonoIntSvcLog.LogMessage("Start TxnList_OnRequestPartnerId", EventLogEntryType.Information, 64340);
            if (dsFrameworkEdiPartners == null && _bFirstPartnerIDRequest) {
                // The flag is cleared before the request is sent. If the request leaves
                // dsFrameworkEdiPartners null, later calls do not retry while the flag stays
                // false, and they leave Response unchanged.
                _bFirstPartnerIDRequest = false;
                TxnEventArgs oTxnArgs = new TxnEventArgs();
                oTxnArgs.SdkInterface = EnumSdkServices.SdkInterfaces.EdiPartner;
                oTxnArgs.TxnEvt = EnumPublic.TxnEvent.GetFrameworkEdiPartners;
                oTxnArgs.BspCompanyID = _iBspCompanyID;
                oTxnArgs.ProgressMessage = "Retrieving partner references.  Please wait.";
                ProcessRequest(oTxnArgs);
            }

            if (dsFrameworkEdiPartners != null)
            {
                // The name comparison is exact and case-sensitive, and only the first matching row
                // is used. With no match, Response is left unchanged. Example: request "1000100"
                // whose row has PartnerConfigID 11684 yields "11684".
                dsoFrameworkEdiPartners.droBspCompanyEdiPartners oEdiPartner = dsFrameworkEdiPartners.BspCompanyEdiPartners.Rows.Where(partners => partners.EDIPartnerName == e.Request).FirstOrDefault();
                if (oEdiPartner != null)
                {
                    e.Response = oEdiPartner.PartnerConfigID.ToString();
                }                
            }
            DranonoIntSvcLog.LogMessage("End TxnList_OnRequestPartnerId", EventLogEntryType.Information, 64341);
        }

        /// <summary>
        ///  This event fires when the plug-in needs the configuration information of the
        ///  given Bsp company id. This is when the import processing window opens.
        /// </summary>
        private void Import_OnRequestConfiguration(object sender, FormatMapperEventArgs e)
        {
            DranonoIntSvcLog.LogMessage("Start Import_OnRequestConfiguration", EventLogEntryType.Information, 64350);
            if (dsTransactionList != null)
            {
                // Picks the company row whose id equals _iBspCompanyID, registers its plug-in
                // header with the sender, and answers with its framework configuration. The sender
                // must be a Formats instance or the cast throws. With no dataset or no matching
                // row, Response is left as received.
                dsoTransactionList.droBspCompanys oBspCompany = dsTransactionList.BspCompanys.Rows.Where(companies => companies.BspCompanyID == _iBspCompanyID).FirstOrDefault();
                if (oBspCompany != null)
                {
                    ((Formats)sender).AddFormat(oBspCompany.PlugInHeader);
                    e.Response = oBspCompany.FrameworkConfig;
                }
            }
            DranonoIntSvcLog.LogMessage("End Import_OnRequestConfiguration", EventLogEntryType.Information, 64351);
        }

        /// <summary>
        ///  This event fires when the plug-in needs the transaction configuration information of the
        ///  given transaction.  This is when the import transaction window opens.
        /// </summary>
        private void Import_OnRequestTransactionConfiguration(object sender, FormatMapperEventArgs e)
        {
            // Resolves the partner config id from the request's account id, then finds the
            // framework configuration for that partner and format name. It answers with that
            // configuration's parameters element, carrying the format config id as an attribute. A
            // value of -1 in either id means nothing was found.
            string sAccountID = "";
            string sFormatName = "";
            string sConfiguration = "";
            int iPartnerConfigID = -1;
            int iFormatConfigID = -1;
            DranonoIntSvcLog.LogMessage("Start Import_OnRequestTransactionConfiguration", EventLogEntryType.Information, 64360);
            // Response starts empty, so every path that finds no partner answers with an empty
            // string.
            e.Response = "";
            if (dsTransactionList != null)
            {
                XmlDocument xdRequest = new XmlDocument();
                xdRequest.InnerXml = e.Request;
                // Missing elements give the empty default, and an empty account id skips the
                // partner search entirely.
                sAccountID = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.ACCOUNT_ID, "");
                sFormatName = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.FORMAT_NAME, "");
                if (sAccountID.Length > 0)
                {
                    XmlDocument xdAccountsXml = new XmlDocument();
                    // CompanyIDs holds account table elements as text. Wrapping it in one ACCOUNTS
                    // element gives the document a single root so it can be parsed. CompanysIDs
                    // must have at least one row.
                    xdAccountsXml.InnerXml = $"<{dsoImportFormItems.ACCOUNTS}>{dsTransactionList.CompanysIDs.Rows[0].CompanyIDs.ToString()}</{dsoImportFormItems.ACCOUNTS}>";
                    // Selects account entries by partner name and the current company id. Only the
                    // first match is read, because both branches break.
                    foreach (XmlNode xtn in xdAccountsXml.SelectNodes("//_x0040_AccountTable[@EDIPartnerName=" + TcXml.BuildXPathString(sAccountID) + "][@BspCompanyID=" + _iBspCompanyID + "]"))
                    {
                        if (Int32.TryParse(xtn.Attributes[dsoImportFormItems.PARTNER_CONFIG_ID].InnerText, out iPartnerConfigID)) {
                            break;
                        }
                        else
                        {
                            // A failed TryParse sets its out value to 0. Resetting to -1 keeps an
                            // unparsable id such as "abc" from being taken as partner 0.
                            iPartnerConfigID = -1;
                            break;
                        }
                    }
                }

                if (iPartnerConfigID != -1)
                {
                    // Both the partner id and the format name must match, and the first such row
                    // wins.
                    dsoTransactionList.droFrameworkConfiguration oFrameworkConfig = dsTransactionList.FrameworkConfiguration.Rows.Where(config => config.PartnerConfigID == iPartnerConfigID && config.FormatName == sFormatName).FirstOrDefault();                    
                   
                    if (oFrameworkConfig != null)
                    {
                        sConfiguration = oFrameworkConfig.FrameworkConfig;
                        // Without a FormatConfigID, the attribute written below gets -1.
                        if (oFrameworkConfig.FormatConfigID.HasValue)
                        {
                            iFormatConfigID = oFrameworkConfig.FormatConfigID.Value;
                        }
                    }

                    // No cofigurations for this partner.  Send an empty paramater node.
                    if (string.IsNullOrEmpty(sConfiguration))
                    {
                        // Builds an empty PARAMETERS element with no XML declaration, so when
                        // nothing is stored the response is just that one element.
                        var sb = new System.Text.StringBuilder();
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.OmitXmlDeclaration = true;
                        using (XmlWriter writer = XmlWriter.Create(sb, settings))
                        {
                            writer.WriteStartElement(Sessions.tmConfigParamKeyword.PARAMETERS);
                            writer.WriteEndElement();
                            writer.Flush();
                        }
                        sConfiguration = sb.ToString();
                    }

                    // append the formatconfigid to the parameters element as an attribute
                    xdRequest.InnerXml = sConfiguration;
                    // xdRequest has just been reloaded with the configuration, which replaces the
                    // request. Its root must be the PARAMETERS element; otherwise this indexer
                    // returns null.
                    XmlAttribute oConfigIdAttribute = xdRequest[Sessions.tmConfigParamKeyword.PARAMETERS].Attributes[Sessions.eFramework.FORMATCONFIGID];
                    if (oConfigIdAttribute == null)
                    {
                        oConfigIdAttribute = xdRequest.CreateAttribute(Sessions.eFramework.FORMATCONFIGID);
                        xdRequest[Sessions.tmConfigParamKeyword.PARAMETERS].Attributes.Append(oConfigIdAttribute);
                    }
                    // An existing attribute is overwritten rather than duplicated. Example: an
                    // empty stored configuration with FormatConfigID 7 answers with the bare
                    // PARAMETERS element carrying the format config id attribute "7".
                    oConfigIdAttribute.InnerText = iFormatConfigID.ToString();
                    e.Response = xdRequest.InnerXml;
                }              
                // Store format and partner for later use
                _iFormatConfigID = iFormatConfigID;
                // Both ids are stored even when they are -1, so OnRequestNextDocumentNumber uses
                // the result of the latest call. Nothing is stored when dsTransactionList is null.
                _iPartnerConfigID = iPartnerConfigID;
            }
            DranonoIntSvcLog.LogMessage("End Import_OnRequestTransactionConfiguration", EventLogEntryType.Information, 64361);
        }

        /// <summary>
        ///  This event fires when the plug-in needs the configuration information of the
        ///  given Bsp company id. This is when the export processing window opens.
        /// </summary>
        private void Export_OnRequestConfiguration(object sender, FormatMapperEventArgs e)
        {
            // Does the same company lookup as the import version. The difference is that an export
            // data row for the same company, when present, supplies the configuration instead.
            DranonoIntSvcLog.LogMessage("Start Export_OnRequestConfiguration", EventLogEntryType.Information, 64370);
            if (dsTransactionList != null)
            {
                dsoTransactionList.droBspCompanys oBspCompany = dsTransactionList.BspCompanys.Rows.Where(companies => companies.BspCompanyID == _iBspCompanyID).FirstOrDefault();
                if (oBspCompany != null)
                {                  
                    ((Formats)sender).AddFormat(oBspCompany.PlugInHeader);
                    if (dsExportData != null)
                    {
                        dsoExportData.droExportData droExportData = dsExportData.ExportData.Rows.Where(drLanguages => drLanguages.BspCompanyID == _iBspCompanyID).FirstOrDefault();
                        if (droExportData != null)
                        {
                            // The export configuration is written into the cached company row, so
                            // it stays in dsTransactionList for any later read of that row,
                            // including Import_OnRequestConfiguration.
                            oBspCompany.FrameworkConfig = droExportData.FrameworkConfig;
                        }
                    }
                    e.Response = oBspCompany.FrameworkConfig;
                }
            }
            DranonoIntSvcLog.LogMessage("End Export_OnRequestConfiguration", EventLogEntryType.Information, 64371);
        }

        /// <summary>
        ///  This event fires when the plug-in needs the transaction configuration information of the
        ///  given transaction.  This is when the export transaction window opens.
        /// </summary>
        private void Export_OnRequestTransactionConfiguration(object sender, FormatMapperEventArgs e)
        {
            // Repeats the steps of Import_OnRequestTransactionConfiguration: the same partner
            // search, the same response shape and the same two stored fields. The two must be kept
            // in step for import and export to answer alike.
            string sAccountID = "";
            string sFormatName = "";
            string sConfiguration = "";
            int iPartnerConfigID = -1;
            int iFormatConfigID = -1;
            DranonoIntSvcLog.LogMessage("Start Export_OnRequesTransactionConfiguration", EventLogEntryType.Information, 64380);
            e.Response = "";
            if (dsTransactionList != null)
            {
                XmlDocument xdRequest = new XmlDocument();
                xdRequest.InnerXml = e.Request;
                sAccountID = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.ACCOUNT_ID, "");
                sFormatName = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.FORMAT_NAME, "");
                if (sAccountID.Length > 0)
                {
                    XmlDocument xdAccountsXml = new XmlDocument();
                    xdAccountsXml.InnerXml = $"<{dsoImportFormItems.ACCOUNTS}>{dsTransactionList.CompanysIDs.Rows[0].CompanyIDs.ToString()}</{dsoImportFormItems.ACCOUNTS}>";
                    foreach (XmlNode xtn in xdAccountsXml.SelectNodes("//_x0040_AccountTable[@EDIPartnerName=" + TcXml.BuildXPathString(sAccountID) + "][@BspCompanyID=" + _iBspCompanyID + "]"))
                    {
                        if (Int32.TryParse(xtn.Attributes[dsoImportFormItems.PARTNER_CONFIG_ID].InnerText, out iPartnerConfigID)) {
                            break;
                        }
                        else
                        {
                            // A failed TryParse leaves 0, so the reset keeps a bad attribute from
                            // matching partner 0.
                            iPartnerConfigID = -1;
                            break;
                        }
                    }
                }

                if (iPartnerConfigID != -1)
                {                
                    dsoTransactionList.droFrameworkConfiguration oFrameworkConfig = dsTransactionList.FrameworkConfiguration.Rows.Where(config => config.PartnerConfigID == iPartnerConfigID && config.FormatName == sFormatName).FirstOrDefault();                    
                    if (oFrameworkConfig != null)
                    {
                        sConfiguration = oFrameworkConfig.FrameworkConfig;
                        if (oFrameworkConfig.FormatConfigID.HasValue)
                        {
                            iFormatConfigID = oFrameworkConfig.FormatConfigID.Value;
                        }
                    }

                    // No cofigurations for this partner.  Send an empty paramater node.
                    if (string.IsNullOrEmpty(sConfiguration))
                    {
                        var sb = new System.Text.StringBuilder();
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.OmitXmlDeclaration = true;
                        using (XmlWriter writer = XmlWriter.Create(sb, settings))
                        {
                            writer.WriteStartElement(Sessions.tmConfigParamKeyword.PARAMETERS);
                            writer.WriteEndElement();
                            writer.Flush();
                        }
                        sConfiguration = sb.ToString();
                    }

                    // append the formatconfigid to the parameters element as an attribute
                    xdRequest.InnerXml = sConfiguration;
                    // The stored configuration's root must be the PARAMETERS element, or this
                    // indexer returns null.
                    XmlAttribute oConfigIdAttribute = xdRequest[Sessions.tmConfigParamKeyword.PARAMETERS].Attributes[Sessions.eFramework.FORMATCONFIGID];
                    if (oConfigIdAttribute == null)
                    {
                        oConfigIdAttribute = xdRequest.CreateAttribute(Sessions.eFramework.FORMATCONFIGID);
                        xdRequest[Sessions.tmConfigParamKeyword.PARAMETERS].Attributes.Append(oConfigIdAttribute);
                    }
                    oConfigIdAttribute.InnerText = iFormatConfigID.ToString();
                    e.Response = xdRequest.InnerXml;
                }              
                // Store format and partner for later use
                _iFormatConfigID = iFormatConfigID;
                // As on the import side, -1 is stored when no partner or format id was found.
                _iPartnerConfigID = iPartnerConfigID;
            }
            DranonoIntSvcLog.LogMessage("End Export_OnRequesTransactionConfiguration", EventLogEntryType.Information, 64381);
        }

        /// <summary>
        ///  This event fires when the plug-in needs the next document number for processing.
        /// </summary>
        private void OnRequestNextDocumentNumber(object sender, IntegrationConfigurationEventArgs e)
        {
            DranonoIntSvcLog.LogMessage("Start OnRequestNextDocumentNumber", EventLogEntryType.Information, 64390);
            string sAccountID = "";
            string sFormatName = "";
            int iPartnerConfigID = -1;
            XmlDocument xdRequest;
            if (dsTransactionList != null)
            {
                // attempt to determine partner id
                xdRequest = new XmlDocument();
                sAccountID = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.ACCOUNT_ID, "");
                sFormatName = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.FORMAT_NAME, "");
                if (sAccountID.Length > 0)
                {
                    XmlDocument xdAccountsXml = new XmlDocument();
                    xdAccountsXml.InnerXml = $"<{dsoImportFormItems.ACCOUNTS}>{dsTransactionList.CompanysIDs.Rows[0].CompanyIDs.ToString()}</{dsoImportFormItems.ACCOUNTS}>";
                    foreach (XmlNode xtn in xdAccountsXml.SelectNodes("//_x0040_AccountTable[@EDIPartnerName=" + TcXml.BuildXPathString(sAccountID) + "][@BspCompanyID=" + _iBspCompanyID + "]"))
                    {
                        if (Int32.TryParse(xtn.Attributes[dsoImportFormItems.PARTNER_CONFIG_ID].InnerText, out iPartnerConfigID)){
                            break;
                        }            
                        else
                        {
                            iPartnerConfigID = -1;
                            break;
                        }
                    }
                }

                if (iPartnerConfigID != -1)
                {
                    dsoTransactionList.droFrameworkConfiguration oFrameworkConfig = dsTransactionList.FrameworkConfiguration.Rows.Where(config => config.PartnerConfigID == iPartnerConfigID && config.FormatName == sFormatName).FirstOrDefault();                    
                    if (oFrameworkConfig != null)
                    {
                        _ = oFrameworkConfig.FrameworkConfig;
                        if (oFrameworkConfig.FormatConfigID.HasValue)
                        {
                            _ = oFrameworkConfig.FormatConfigID;
                        }
                    }
                }                
            }
                    
            // Get next Document Control ID from Div
            var oTxnArgs = new TxnEventArgs();
            // Asks the partner-counter service for the next document control value.
            // PartnerConfigID and FormatConfigID come from the fields stored by the latest
            // transaction-configuration or update handler, not from the locals above.
            oTxnArgs.BspCompanyID = _iBspCompanyID;
            oTxnArgs.PlugInConfigID = _iBspPlugInID;
            // With partner-level settings the stored partner id is sent; otherwise -1 is sent in
            // its place.
            if (e.PartnerLevelSettings) {
                oTxnArgs.PartnerConfigID = _iPartnerConfigID;                
            } else {
                oTxnArgs.PartnerConfigID = -1;                
            }
            oTxnArgs.NextDocumentControl = e.NextDocumentControl;
            oTxnArgs.FormatConfigID = _iFormatConfigID;
            oTxnArgs.SdkInterface = EnumSdkServices.SdkInterfaces.PartnerCounters;
            oTxnArgs.TxnEvt = EnumPublic.TxnEvent.GetExportPartnerNextDocumentControl;
            ProcessRequest(oTxnArgs);
            // Reads the first counter row, so ProcessRequest must leave at least one row in
            // dsPartnerCountersData; an empty table throws.
            e.NextDocumentNumber = dsPartnerCountersData.PartnerCounters.Rows[0].CounterValue;                
        }
    
        /// <summary>
        ///  This event fires when the plug-in needs to update transaction configuration information.
        /// </summary>
        private void Export_OnUpdateTransactionConfiguration(object sender, FormatMapperEventArgs e)
        {
            // Stores the configuration sent by the plug-in into the framework configuration row
            // that matches the resolved partner and format name. The row is changed in memory
            // here, and Response always stays empty.
            string sAccountID = "";
            string sFormatName = "";
            string sConfiguration = "";
            int iPartnerConfigID = -1;
            DranonoIntSvcLog.LogMessage("Start Export_OnUpdateTransactionConfiguration", EventLogEntryType.Information, 64400);
            e.Response = "";
            if (dsTransactionList != null)
            {
                XmlDocument xdRequest = new XmlDocument();
                xdRequest.InnerXml = e.Request;
                sAccountID = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.ACCOUNT_ID, "");
                sFormatName = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.FORMAT_NAME, "");
                // The new configuration arrives as the text of the request's CONFIGURATION
                // element, or as an empty string when that element is absent.
                sConfiguration = (string)TcXml.GetValueFromXml(xdRequest, "//" + dsoImportFormItems.CONFIGURATION, "");

                if (sAccountID.Length > 0)
                {
                    XmlDocument xdAccountsXml = new XmlDocument();
                    xdAccountsXml.InnerXml = $"<{dsoImportFormItems.ACCOUNTS}>{dsTransactionList.CompanysIDs.Rows[0].CompanyIDs.ToString()}</{dsoImportFormItems.ACCOUNTS}>";
                    foreach (XmlNode xtn in xdAccountsXml.SelectNodes("//_x0040_AccountTable[@EDIPartnerName=" + TcXml.BuildXPathString(sAccountID) + "][@BspCompanyID=" + _iBspCompanyID + "]"))
                    {
                        if (Int32.TryParse(xtn.Attributes[dsoImportFormItems.PARTNER_CONFIG_ID].InnerText, out iPartnerConfigID))
                        {
                            break;
                        }
                        else
                        {
                            iPartnerConfigID = -1;
                            break;
                        }
                    }
                }

                if (iPartnerConfigID != -1)
                {
                    dsoTransactionList.droFrameworkConfiguration oFrameworkConfig = dsTransactionList.FrameworkConfiguration.Rows.Where(config => config.PartnerConfigID == iPartnerConfigID && config.FormatName == sFormatName).FirstOrDefault();                    
                    // With no matching row, the new configuration is discarded; no row is created.
                    if (oFrameworkConfig != null)
                    {
                        xdRequest.InnerXml = sConfiguration;
                        // Remove the attributes from the parameters node before storing the configuration
                        xdRequest[Sessions.tmConfigParamKeyword.PARAMETERS].Attributes.RemoveAll();
                        // The removed attributes include the format config id that the request
                        // handlers append, so that id is not saved into the row.
                        oFrameworkConfig.FrameworkConfig = xdRequest.InnerXml;
                    }
                }
            }
            // This is set outside the dataset check, so it becomes -1 when dsTransactionList is
            // null or no partner matched. _iFormatConfigID is not changed here.
            _iPartnerConfigID = iPartnerConfigID;
            DranonoIntSvcLog.LogMessage("End Export_OnUpdateTransactionConfiguration", EventLogEntryType.Information, 64401);
        }
                
        /// <summary>
        ///  This event fires when the plug-in needs to log summarized activity.
        /// </summary>
        private void Export_OnLogActivity(object sender, FormatMapperEventArgs e)
        {
            DranonoIntSvcLog.LogMessage("Start Export_OnLogActivity", EventLogEntryType.Information, 64410);
            // Files the plug-in's activity text as a status message under the current file's guid.
            txnExportStatusUpdate.StatusMessageAdd(_sCurrentFileGuid, e.Request);
            DranonoIntSvcLog.LogMessage("End Export_OnLogActivity", EventLogEntryType.Information, 64411);
        }

        /// <summary>
        /// Event to allow plug-in messages to show up in the platform log.
        /// </summary>
        private void OnLogMessage(object sender, IntegrationLoggingEventArgs e)
        {
            DranonoIntSvcLog.LogMessage("Start OnLogMessage", EventLogEntryType.Information, 64420);
            // When the first argument is an exception, it is logged alone and any further
            // arguments are dropped. Otherwise the whole argument array, even an empty one, goes
            // to LogMessage.
            if (e.args.Length > 0 && e.args[0] is Exception)
            {
                _logMgr.LogException((Exception)e.args[0]);
            }
            else
            {
                _logMgr.LogMessage(e.args);
            }
            DranonoIntSvcLog.LogMessage("End OnLogMessage", EventLogEntryType.Information, 64421);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Records a key in dic only once. A lookup that throws for an absent key adds the key with
        /// value 1, while an existing key is left unchanged. Entries added here therefore always
        /// hold 1 and are never incremented, so the dictionary acts as a set of distinct keys. Null
        /// or empty keys are ignored.
        /// </summary>
        private void AddExportTransactionKey(Dictionary<string, int> dic, string sExportTransactionKey)
        {
            if (string.IsNullOrEmpty(sExportTransactionKey))
                return;
            try
            {
                // The indexer throws for a new key, and the catch turns that into the add.
                int iValue = dic[sExportTransactionKey];
                
            }
            catch
            {                
                dic.Add(sExportTransactionKey, 1); 
            }
        }

        /// <summary>
        /// Sorts warning-severity status messages into price-verification warnings and other
        /// warnings. It counts the messages of each kind and collects their distinct framework
        /// keys. Counts include repeated messages for the same transaction, while each dictionary
        /// holds a key once. Neither dictionary is cleared here, so keys from earlier calls remain.
        /// </summary>
        private void ProcessExportWarningMessages(List<TxnEventStatusData> TxnStatusData, 
            ref XmlDocument doc,
            ref Dictionary<string, int> dicPriceWarningExport,
            ref Dictionary<string, int> dicOtherWarningExport,
            out string sPriceWarningMsg,
            out string sOtherWarningMsg,
            out int iPriceWarningCount,
            out int iOtherWarningCount
            )
        {
            // The outputs start empty and zero, so a list with no warnings yields counts of 0.
            sPriceWarningMsg = string.Empty;
            sOtherWarningMsg = string.Empty;
            iPriceWarningCount = 0;
            iOtherWarningCount = 0;

            String sFrameworkKey = string.Empty;
            string sMessage = string.Empty;
            
            // NOTE: There may be more then one message per transaction, so lets get
            // unique framework key collection to determine if we need to query generic data.

            foreach (TxnEventStatusData data in TxnStatusData)
            {
                // Messages with no text are skipped rather than parsed.
                if (string.IsNullOrEmpty(data.Message))
                    continue;
                

                // doc is reused for every message, so after the call the caller's document holds
                // the last message loaded.
                doc.LoadXml(data.Message);
                XmlNode oResponseNode = doc.DocumentElement; // assumes root node is associated to the tag providing the ramraod result.node
                // The root element must carry the severity attribute, and warning entries must
                // also carry the message attribute; a missing one throws. Other severities are
                // ignored.
                if (oResponseNode.Attributes[XML_FRAMEWORK_STATUS_SEVERITY_ATR].Value.ToString() == XML_FRAMEWORK_STATUS_SEVERITY_WARNING)
                {
                    sMessage = oResponseNode.Attributes[XML_FRAMEWORK_STATUS_MESSAGE_ATR].Value.ToString();
                    
                    try
                    {
                        // A missing key attribute is swallowed, and sFrameworkKey keeps the value
                        // from the previous message, which is empty for the first one.
                        sFrameworkKey = oResponseNode.Attributes[XML_RESPONSE_NODE_TXNKEY].Value.ToString();
                    }
                    catch { }

                    // Either price-verification prefix marks a price warning; everything else
                    // counts as other. Each out message keeps the last message of its kind.
                    // Example: price warnings for keys 111, 111 and 112 give count 3, keys 111 and
                    // 112 in the dictionary, and the third message as text.
                    if (sMessage.StartsWith(MSG_PRICEVERIFICATION_WARNING) || sMessage.StartsWith(MSG_PRICEVERIFICATION_DIFF_WARNING))
                    {
                        sPriceWarningMsg = sMessage;
                        iPriceWarningCount++;
                        AddExportTransactionKey(dicPriceWarningExport, sFrameworkKey);
                    }
                    else
                    {
                        sOtherWarningMsg = sMessage;
                        iOtherWarningCount++;
                        AddExportTransactionKey(dicOtherWarningExport, sFrameworkKey);
                    }                    
                }
            }
        }

        /// <summary>
        /// Adds at most one warning entry for price verification and one for other warnings, each
        /// chosen by its count. A count of 0 adds nothing, 1 adds the single message text as is,
        /// and more than 1 adds a general multi-warning text. Example: counts 1 and 4 add the price
        /// message verbatim, then the general other-warnings text.
        /// </summary>
        private void AddMessageToStatusBar(ref List<StatusData> StatusBarMessages, int iPriceWarningCount, int iOtherWarningCount, 
            string sPriceWarningMsg, string sOtherWarningMsg, string languageId = "")
        {
            StatusData oStatusRec = new StatusData();
            oStatusRec.MessageType = EnumPublic.MessageType.Warning;

            // Check for multiple warining and update common message to the one we have 
            if (iPriceWarningCount == 1)
            {
                oStatusRec.MessageData = sPriceWarningMsg;
                StatusBarMessages.Add(oStatusRec);

            }
            else if (iPriceWarningCount > 1)
            {
                oStatusRec.MessageData = MSG_TXNEXPORT_MULTIWARNING_PRICEVER;

				// The general text is localized only when a language id is given. The service call
				// receives the key name together with the constant's text, and its localized value
				// replaces the message.
				if(!string.IsNullOrEmpty(languageId))
				{
					LocalizeMessageResults localizedMessage = BrateVexServiceLocalizationUtilities.GetSingleLocalizedMessage(remoteDorveRixServiceClient, "MSG_TXNEXPORT_MULTIWARNING_PRICEVER",
						oStatusRec.MessageData, languageId, L10N_GROUP_ID);
					oStatusRec.MessageData = localizedMessage.LocalizedValue;
				}

				StatusBarMessages.Add(oStatusRec);
            }

            oStatusRec = new StatusData();
            oStatusRec.MessageType = EnumPublic.MessageType.Warning;

            // Check for multiple warining and update common message to the one we have 
            if (iOtherWarningCount == 1)
            {
                oStatusRec.MessageData = sOtherWarningMsg;
                StatusBarMessages.Add(oStatusRec);
            }
            else if (iOtherWarningCount > 1)
            {
                oStatusRec.MessageData = MSG_TXNEXPORT_MULTIWARNING;

				// The same localization applies to the general other-warnings text, under its own
				// key name.
				if(!string.IsNullOrEmpty(languageId))
				{
					LocalizeMessageResults localizedMessage = BrateVexServiceLocalizationUtilities.GetSingleLocalizedMessage(remoteDorveRixServiceClient, "MSG_TXNEXPORT_MULTIWARNING", 
						oStatusRec.MessageData, languageId, L10N_GROUP_ID);
                    oStatusRec.MessageData = localizedMessage.LocalizedValue;
				}

				StatusBarMessages.Add(oStatusRec);
            }       
        }


        #endregion
    }
}
