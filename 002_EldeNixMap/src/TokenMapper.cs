/*
 * Exposes the envelope settings, delimiters, loop IDs and address fields of the active EDI
 * transaction map as properties, most of which read or write a token value found through
 * FindTokenByFunction. Builds XML request strings and XPath queries from map, partner or header
 * values, and uses them to select the transaction node in oMapData. When no node matches, it
 * raises a request event and queries once more, so that a handler can add the missing map first.
 * oActiveMapNode is the shared state: the delimiter getters, the map-based request builders and
 * both FindTransactionMap overloads read it. A transaction map must therefore be selected before
 * any member that dereferences it is used.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using EldeNix.Med;
using EldeNix.Tokenizer;
using EldeNix.Utils;
using EldeNix.Map;
using System.Linq;

namespace EldeNix.Map
{
    /// <summary>
    /// TokenMapper is a declarative partner-transaction map.  TokenMapper use an EDİ transaction XML MapData to parse the needed information from the transaction.
    /// </summary>
    public partial class TokenMapper : ITokenMapper
    {
        #region //Public Methods, Properties, etc	... define the standard Mapper API.

        #region //Mapper Properties:

        /// <summary>
        /// Reads the envelope token tagged as the version ID and returns its value as it is stored.
        /// </summary>
        public string Version => GetValue(FindTokenByFunction(TokenFunctionality.Envelope_VersionID));

        public bool DontCombineOnSend
        {
            get
            {
                // A NoCombineOnSend element on the transaction node wins over one on its partner
                // node, and its text is read as an integer where any nonzero value means true, so
                // "1" gives true and "0" gives false. An acknowledgment transaction, where
                // TransactionID matches the standard's AcknowledgmentDocument, never combines,
                // whatever the flag says.
                return Convert.ToBoolean(Conversions.StrToInt((oActiveMapNode["NoCombineOnSend"] ?? oActiveMapNode.ParentNode["NoCombineOnSend"]).InnerText)) || oActiveMapNode["TransactionID"].InnerText == oEdiStandard.AcknowledgmentDocument;
            }
        }

        /// <summary>
        /// The partner's FullName is held on the parent of the transaction node, so a map must
        /// already be active.
        /// </summary>
        public string PartnerName => oActiveMapNode.ParentNode["FullName"].InnerText;

        public bool TestMode
        {
            get
            {
                int t, i;
                // An index of -1 means the map defines no test-indicator token, and the code
                // treats that as an error instead of assuming production.
                i = FindTokenByFunction(TokenFunctionality.Envelope_TestIndicator);
                if (i == -1) throw (new Exception("Could not determine test mode"));
                // Allows at most two reads: the first read of an empty value raises
                // RequestTestMode so that a handler can fill the token, and the second read then
                // decides.
                for (t = 0; t < 2; t++)
                {
                    switch (GetValue(i))
                    {
                        // The match is exact and case-sensitive, so only the stored text "Test"
                        // means test mode.
                        case "Test":
                            return true;

                        // An empty value on the second pass still means nobody supplied the mode,
                        // so the code throws instead of guessing.
                        case "":
                            if (t == 0)
                                RequestTestMode(new TokenMapperEventArgs(BuildRequest("TestMode", "")));
                            else
                                throw (new Exception("Could not determine test mode"));
                            break;

                        // Any other non-empty value counts as production, for example "Production"
                        // or "P".
                        default:
                            return false;
                    }
                }
                throw (new Exception("Could not determine test mode"));
            }
            // Writes back the same words the getter checks for, so a value that was set reads back
            // the same way.
            set
            {
                int i;
                i = FindTokenByFunction(TokenFunctionality.Envelope_TestIndicator);
                if (i == -1)
                    throw (new Exception("Could not determine test mode"));
                if (value)
                //true is 'Test'
                {
                    SetValue(i, "Test");
                }
                else
                //false is 'Production'
                {
                    SetValue(i, "Production");
                }
            }
        }

        /// <summary>
        /// The comparison with "Yes" is case-sensitive here, while FauxAcknowledge below ignores
        /// case.
        /// </summary>
        public bool Acknowledge => GetValue(FindTokenByFunction(TokenFunctionality.Envelope_AckRequested)) == "Yes";

        public bool FauxAcknowledge => GetValue(FindTokenByFunction(TokenFunctionality.Envelope_FauxAckRequested)).Equals("Yes", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the token ID most recently made active by the mapper; TokenLoopId and
        /// TokenLoopIndex look up this ID.
        /// </summary>
        public int TokenId => iActiveTokenId;

        public int TokenLoopId
        {
            get
            {
                // The looked-up entry is cast to TokenTableEntry, and a missing token gives 0
                // instead of an exception.
                TokenTableEntry token = (TokenTableEntry)FindToken(TokenId);
                if (token != null)
                {
                    return token.LoopTable.Id;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int TokenLoopIndex
        {
            get
            {
                TokenTableEntry token = (TokenTableEntry)FindToken(TokenId);
                if (token != null)
                {
                    // RowIndex is the current row of the loop that owns the active token, so its
                    // value depends on where the loop tables are positioned at the time of the
                    // call.
                    return ((LoopTableEntry)token.LoopTable).RowIndex;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The value is computed lazily and cached in sSegmentDelimiter. The map's SegmentDelimiter
        /// element holds a character code, not the character itself, so "126" becomes "~". If the
        /// map lacks it, the code falls back to the EDI standard's delimiter, then to a fixed
        /// control character. The map is read only while the cache is empty.
        /// </summary>
        public string SegmentDelimiter
        {
            get
            {
                if (string.IsNullOrEmpty(sSegmentDelimiter))
                {
                    if (oActiveMapNode != null && oActiveMapNode["SegmentDelimiter"] != null)
                    {
                        sSegmentDelimiter = ((char)Convert.ToInt32(oActiveMapNode["SegmentDelimiter"].InnerText)).ToString();
                    }
                    else if (oEdiStandard != null)
                    {
                        sSegmentDelimiter = oEdiStandard.SegmentDelimiter;
                    }
                    else
                    {
                        sSegmentDelimiter = '\u001C'.ToString();
                    }
                }
                return sSegmentDelimiter;
            }
            // Keeps only the first character, so "~\r\n" is stored as "~". An empty string throws
            // from Substring.
            set { sSegmentDelimiter = value.Substring(0, 1); }
        }

        /// <summary>
        /// The standard's own segment-code delimiter wins; otherwise segment codes are split with
        /// the element delimiter, and that value is resolved lazily in turn.
        /// </summary>
        public string SegmentCodeDelimiter
        {
            get
            {
                if (oEdiStandard != null && oEdiStandard.SegmentCodeDelimiter != null)
                {
                    return oEdiStandard.SegmentCodeDelimiter;
                }
                else
                {
                    return ElementDelimiter;
                }
            }
            set
            {

            }
        }

        /// <summary>
        /// Works in the same order as SegmentDelimiter: a numeric character code in the map, then
        /// the standard's value, then a fixed control character. The result is cached after the
        /// first resolution.
        /// </summary>
        public string ElementDelimiter
        {
            get
            {
                if (string.IsNullOrEmpty(sElementDelimiter))
                {
                    if (oActiveMapNode != null && oActiveMapNode["ElementDelimiter"] != null)
                    {
                        sElementDelimiter = ((char)Convert.ToInt32(oActiveMapNode["ElementDelimiter"].InnerText)).ToString();
                    }
                    else if (oEdiStandard != null)
                    {
                        sElementDelimiter = oEdiStandard.ElementDelimiter;
                    }
                    else
                    {
                        sElementDelimiter = '\u001D'.ToString();
                    }
                }
                return sElementDelimiter;
            }
            // Stores only the first character of the value; an empty value throws from Substring.
            set { sElementDelimiter = value.Substring(0, 1); }
        }

        /// <summary>
        /// Resolved and cached in the same way as the other delimiters, from the
        /// SubElementDelimiter character code in the map, then the standard, then a fixed fallback.
        /// </summary>
        public string SubElementDelimiter
        {
            get
            {
                if (string.IsNullOrEmpty(sSubElementDelimiter))
                {
                    if (oActiveMapNode != null && oActiveMapNode["SubElementDelimiter"] != null)
                    {
                        sSubElementDelimiter = ((char)Convert.ToInt32(oActiveMapNode["SubElementDelimiter"].InnerText)).ToString();
                    }
                    else if (oEdiStandard != null)
                    {
                        sSubElementDelimiter = oEdiStandard.SubElementDelimiter;
                    }
                    else
                    {
                        sSubElementDelimiter = '\u001E'.ToString();
                    }
                }
                return sSubElementDelimiter;
            }
            set { sSubElementDelimiter = value.Substring(0, 1); }
        }

        /// <summary>
        /// For X12 the separator is read again from the envelope token on every call and overwrites
        /// the cache. Any failure there is swallowed, so a missing token falls through to the map
        /// and standard lookups. For other standards the first resolved value stays cached.
        /// </summary>
        public string RepetitionSeparator
        {
            get
            {
                try
                {
                    if (EDIStandard == "X12")
                    {
                        sRepetitionSeparator = GetValue(FindTokenByFunction(TokenFunctionality.Envelope_ControlStandardsID));
                    }
                }
                catch { }
                if (string.IsNullOrEmpty(sRepetitionSeparator))
                {
                    // The element name is spelled RepetitionSeperator, as it appears in the map
                    // XML; a lookup with any other spelling finds nothing.
                    if (oActiveMapNode != null && oActiveMapNode["RepetitionSeperator"] != null)
                    {
                        sRepetitionSeparator = ((char)Convert.ToInt32(oActiveMapNode["RepetitionSeperator"].InnerText)).ToString();
                    }
                    else if (oEdiStandard != null)
                    {
                        sRepetitionSeparator = oEdiStandard.RepetitionSeparator;
                    }
                    else
                    {
                        // The last-resort separator is the literal "U", used only when no map node
                        // or standard is available.
                        sRepetitionSeparator = "U";
                    }
                }
                return sRepetitionSeparator;
            }
        }

        /// <summary>
        /// Resolved in the same order as the delimiters, except that with no map node and no
        /// standard the result stays null. The cache stays empty in that case, so each later call
        /// tries the lookups again.
        /// </summary>
        public string ReleaseCharacter
        {
            get
            {
                if (string.IsNullOrEmpty(sReleaseCharacter))
                {
                    if (oActiveMapNode != null && oActiveMapNode["ReleaseCharacter"] != null)
                    {
                        sReleaseCharacter = ((char)Convert.ToInt32(oActiveMapNode["ReleaseCharacter"].InnerText)).ToString();
                    }
                    else if (oEdiStandard != null)
                    {
                        sReleaseCharacter = oEdiStandard.ReleaseCharacter;
                    }
                    else
                    {
                        sReleaseCharacter = null;
                    }
                }
                return sReleaseCharacter;
            }
            set { sReleaseCharacter = value.Substring(0, 1); }
        }

        /// <summary>
        /// Same lazy pattern as the delimiters: a character code from the map's DecimalMark, then
        /// the standard's value, then ".".
        /// </summary>
        public string DecimalMark
        {
            get
            {
                if (string.IsNullOrEmpty(sDecimalMark))
                {
                    if (oActiveMapNode != null && oActiveMapNode["DecimalMark"] != null)
                    {
                        sDecimalMark = ((char)Convert.ToInt32(oActiveMapNode["DecimalMark"].InnerText)).ToString();
                    }
                    else if (oEdiStandard != null)
                    {
                        sDecimalMark = oEdiStandard.DecimalMark;
                    }
                    else
                    {
                        sDecimalMark = ".";
                    }
                }
                return sDecimalMark;
            }
            // Stores only the first character; an empty value throws from Substring.
            set { sDecimalMark = value.Substring(0, 1); }
        }

        /// <summary>
        /// Counts the rows of the ITEM loop without disturbing the caller's loop position.
        /// </summary>
        public int LineItemCount
        {
            get
            {
                try
                {
                    int iCurrentCount;
                    // Saves the loop-table positions first, because tracing to the ITEM loop moves
                    // them and the restore below puts them back.
                    LoopTableSave();
                    // When the ITEM loop cannot be traced the count is 0, and LoopTraceFinish is
                    // called only after a trace that succeeded.
                    if (LoopTraceSet("ITEM"))
                    {
                        iCurrentCount = GetLoopCount("ITEM");
                        LoopTraceFinish();
                    }
                    else
                    {
                        iCurrentCount = 0;
                    }
                    LoopTableRestore();
                    return iCurrentCount;
                }
                catch (TokenMapperException)
                {
                    // A TokenMapperException is rethrown as it is, so that errors from deeper
                    // calls are not wrapped twice; other exceptions are wrapped with the member
                    // name.
                    throw;
                }
                catch (Exception ex)
                {
                    throw (new TokenMapperException("LineItemCount_get", ex));
                }
            }
        }

        /// <summary>
        /// A non-empty labeling token names the loop ID explicitly, and that value is used as an
        /// integer. Otherwise the ID is looked up from the loop named ORDER. The Tare, Pack and
        /// Item properties below use the same override-then-name pattern.
        /// </summary>
        public int LabelingOrderLoopID
        {
            get
            {
                string sOrderLoopID = GetValue(FindTokenByFunction(TokenFunctionality.Labeling_OrderLoop));
                if (sOrderLoopID.Length > 0)
                {
                    return Conversions.StrToInt(sOrderLoopID);
                }
                else
                {
                    return GetLoopId("ORDER");
                }
            }
            // Stores the ID as decimal text, so the getter's non-empty branch reads it back
            // through StrToInt.
            set { SetValue(FindTokenByFunction(TokenFunctionality.Labeling_OrderLoop), value.ToString()); }
        }

        public int LabelingTareLoopID
        {
            get
            {
                string sTareLoopID = GetValue(FindTokenByFunction(TokenFunctionality.Labeling_TareLoop));
                if (sTareLoopID.Length > 0)
                {
                    return Conversions.StrToInt(sTareLoopID);
                }
                else
                {
                    return GetLoopId("TARE");
                }
            }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Labeling_TareLoop), value.ToString()); }
        }

        public int LabelingPackLoopID
        {
            get
            {
                string sPackLoopID = GetValue(FindTokenByFunction(TokenFunctionality.Labeling_PackLoop));
                if (sPackLoopID.Length > 0)
                {
                    return Conversions.StrToInt(sPackLoopID);
                }
                else
                {
                    return GetLoopId("PACK");
                }
            }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Labeling_PackLoop), value.ToString()); }
        }

        public int LabelingItemLoopID
        {
            get
            {
                string sItemLoopID = GetValue(FindTokenByFunction(TokenFunctionality.Labeling_ItemLoop));
                if (sItemLoopID.Length > 0)
                {
                    return Conversions.StrToInt(sItemLoopID);
                }
                else
                {
                    return GetLoopId("ITEM");
                }
            }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Labeling_ItemLoop), value.ToString()); }
        }

        /// <summary>
        /// Unlike the properties above, there is no loop-name fallback here: the token text is
        /// converted directly, even when it is empty.
        /// </summary>
        public int LabelingNestedUCCLoopID
        {
            get { return Conversions.StrToInt(GetValue(FindTokenByFunction(TokenFunctionality.Labeling_NestedUCCLoop))); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Labeling_NestedUCCLoop), value.ToString()); }
        }

        /// <summary>
        /// Reads and writes the token tagged Turnaround_MainLoop, even though the property is named
        /// for labeling.
        /// </summary>
        public int LabelingAsnMainLoopID
        {
            get { return Conversions.StrToInt(GetValue(FindTokenByFunction(TokenFunctionality.Turnaround_MainLoop))); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Turnaround_MainLoop), value.ToString()); }
        }

        /// <summary>
        /// Same as LabelingOrderLoopID, but the override comes from the turnaround token; with no
        /// value set, both resolve to the same ORDER loop.
        /// </summary>
        public int TurnaroundOrderLoopID
        {
            get
            {
                string sOrderLoopID = GetValue(FindTokenByFunction(TokenFunctionality.Turnaround_OrderLoop));
                if (sOrderLoopID.Length > 0)
                {
                    return Conversions.StrToInt(sOrderLoopID);
                }
                else
                {
                    return GetLoopId("ORDER");
                }
            }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Turnaround_OrderLoop), value.ToString()); }
        }

        public int TurnaroundPackLoopID
        {
            get
            {
                string sPackLoopID = GetValue(FindTokenByFunction(TokenFunctionality.Turnaround_PackLoop));
                if (sPackLoopID.Length > 0)
                {
                    return Conversions.StrToInt(sPackLoopID);
                }
                else
                {
                    return GetLoopId("PACK");
                }
            }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Turnaround_PackLoop), value.ToString()); }
        }

        public int TurnaroundItemLoopID
        {
            get
            {
                string sItem = GetValue(FindTokenByFunction(TokenFunctionality.Turnaround_ItemLoop));
                if (sItem.Length > 0)
                {
                    return Conversions.StrToInt(sItem);
                }
                else
                {
                    return GetLoopId("ITEM");
                }
            }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Turnaround_ItemLoop), value.ToString()); }
        }

        //UCC-128: ErrorLoop is no longer defined, hardcoded value 101
        public int AcknowledgmentErrorLoopID => 101;

        #endregion

        #region Shared Data Source Properties

        /// <summary>
        /// Each address property maps one-to-one onto the token tagged with the matching Address_
        /// functionality. Getting reads the current value and setting writes it, with no conversion
        /// or validation.
        /// </summary>
        public string AddressName
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_Name)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_Name), value); }
        }

        public string AddressLine1
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_AddressLine1)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_AddressLine1), value); }
        }

        public string AddressLine2
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_AddressLine2)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_AddressLine2), value); }
        }

        public string AddressCity
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_City)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_City), value); }
        }

        public string AddressState
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_State)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_State), value); }
        }

        public string AddressZipCode
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_ZipCode)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_ZipCode), value); }
        }

        public string AddressCountry
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_Country)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_Country), value); }
        }

        public string AddressPhoneNumber
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_PhoneNum)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_PhoneNum), value); }
        }

        public string AddressCodeID
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_CodeID)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_CodeID), value); }
        }

        public string AddressStoreCode
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_StoreCode)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_StoreCode), value); }
        }

        public string AddressShipToCode
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_ShipToCode)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_ShipToCode), value); }
        }

        public string AddressDistributionCenterCode
        {
            get { return GetValue(FindTokenByFunction(TokenFunctionality.Address_DistributionCenterCode)); }
            set { SetValue(FindTokenByFunction(TokenFunctionality.Address_DistributionCenterCode), value); }
        }

        #endregion

        #region //Mapper Exceptions:

        /// <summary>
        /// Plain accessors over the execution mode fields; nothing in this part of the class reads
        /// them.
        /// </summary>
        public ConsolidationExecution ConsolidationExecution
        {
            get => eConsolidationExecution;
            set => eConsolidationExecution = value;
        }

        public TransformationExecution TransformationExecution
        {
            get => eTransformationExecution;
            set => eTransformationExecution = value;
        }
        #endregion

        #endregion
        #region //Protected Methods, Properties, etc	... define additional API methods.

        #region //Build Hashtable query functions:

        #region //Build a byte array query from map parameters:
        /// <summary>
        /// Builds the request document sent to event handlers. The root is Request plus the type,
        /// so "Map" gives RequestMap, and one child element holds each map field. Params is
        /// appended as ready-made child XML just before the closing tag.
        /// </summary>
        private string BuildRequest(string RequestType, string Params, string PartnerName, string EDFPrefix, string EdiStandard, string EdiVersion, string TxnNumber, string TxnName, string TxnGroup, string EDFSuffix, string PrjVersion)
        {
            try
            {
                var sb = new StringBuilder();
                
                // Field values are placed into element text as they are given, so an empty value
                // produces an empty element such as <FullName></FullName>.
                sb.AppendFormat("<Request{0}>", RequestType);
                sb.AppendFormat("<{0}>{1}</{0}>", "FullName", PartnerName);
                sb.AppendFormat("<{0}>{1}</{0}>", "EDFPrefix", EDFPrefix);
                sb.AppendFormat("<{0}>{1}</{0}>", "EdiStandard", EdiStandard);
                sb.AppendFormat("<{0}>{1}</{0}>", "EdiVersion", EdiVersion);
                sb.AppendFormat("<{0}>{1}</{0}>", "TxnNumber", TxnNumber);
                sb.AppendFormat("<{0}>{1}</{0}>", "TransactionName", TxnName);
                sb.AppendFormat("<{0}>{1}</{0}>", "TransactionGroup", TxnGroup);
                sb.AppendFormat("<{0}>{1}</{0}>", "EDFSuffix", EDFSuffix);
                sb.AppendFormat("<{0}>{1}</{0}>", "PrjVersion", PrjVersion);
                sb.Append(Params);
                sb.AppendFormat("</Request{0}>", RequestType);

                return sb.ToString();
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildRequest", ex));
            }
        }

        /// <summary>
        /// A variant for transactions identified by message type, version and revision instead of
        /// prefix, standard and transaction number; the same root and Params rules apply.
        /// </summary>
        private string BuildRequest(string RequestType, string Params, string PartnerName, string MessageType, string MessageVersion, string MessageRevision)
        {
            try
            {
               var sb = new StringBuilder();
                
				sb.AppendFormat("<Request{0}>", RequestType);
                sb.AppendFormat("<{0}>{1}</{0}>", "FullName", PartnerName);
                sb.AppendFormat("<{0}>{1}</{0}>", "MessageType", MessageType);
                sb.AppendFormat("<{0}>{1}</{0}>", "MessageVersion", MessageVersion);
                sb.AppendFormat("<{0}>{1}</{0}>", "MessageRevision", MessageRevision);
                sb.Append(Params);
                sb.AppendFormat("</Request{0}>", RequestType);

                return sb.ToString();
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildRequest", ex));
            }
        }

        /// <summary>
        /// Takes its fields from the active map. Prefix and PrjVersion come from the partner node,
        /// while Standard, X12Version, TransactionID and EDFSuffix come from the transaction node.
        /// Partner name, transaction name and group are sent empty. Without an active node, or with
        /// any of these elements missing, the call fails and the error is wrapped.
        /// </summary>
        private string BuildRequest(string RequestType, string Params)
        {
            try
            {
                return BuildRequest(RequestType, Params, "", oActiveMapNode.ParentNode["EDFPrefix"].InnerText, oActiveMapNode["Standard"].InnerText, oActiveMapNode["X12Version"].InnerText, oActiveMapNode["TransactionID"].InnerText, "", "", oActiveMapNode["EDFSuffix"].InnerText, oActiveMapNode.ParentNode["PrjVersion"].InnerText);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildRequest(RequestType, Params)", ex));
            }
        }

        private string BuildRequest(string RequestType, string Params, XmlNode node)
        {
            try
            {
                // Takes its fields from the attributes of the query element under the given node.
                // A missing element or attribute raises an exception, which is reported as a
                // TokenMapperException.
                var queryElement = (XmlElement)node.SelectSingleNode(XML_DATA_EDI_QUERY);
                return BuildRequest(RequestType, Params, "", queryElement.Attributes["EDFPrefix"].InnerText, queryElement.Attributes["EdiStandard"].InnerText, queryElement.Attributes["EdiVersion"].InnerText, queryElement.Attributes["TxnNumber"].InnerText, // UCC-128 4/18/2011: Attribute is now TxnNumber instead of X12TransactionID
                "", "", queryElement.Attributes["EDFSuffix"].InnerText, queryElement.Attributes["PrjVersion"].InnerText);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildRequest(RequestType, Params, node)", ex));
            }
        }

        /// <summary>
        /// Extracts the same six header fields from the raw data string with ParseHeaderAttribute,
        /// so this overload needs no parsed XML document.
        /// </summary>
        private string BuildRequest(string RequestType, string Params, string Data)
        {
            try
            {
                return BuildRequest(RequestType, Params, "", ParseHeaderAttribute(Data, "EDFPrefix"), ParseHeaderAttribute(Data, "EdiStandard"), ParseHeaderAttribute(Data, "EdiVersion"), ParseHeaderAttribute(Data, "TxnNumber"), "", "", ParseHeaderAttribute(Data, "EDFSuffix"), ParseHeaderAttribute(Data, "PrjVersion"));
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildRequest(RequestType, Params, string Data)", ex));
            }
        }
        #endregion

        #region //Build a byte array query for UserDefaults from TokenTableEntry fields:

        /// <summary>
        /// Describes one token and its loop row as XML and wraps it in a RequestTokenValue request
        /// for the active map. With token 12 in loop 3 "ITEM" at row 0, the body starts
        /// &lt;TokenId&gt;12&lt;/TokenId&gt;&lt;LoopId&gt;3&lt;/LoopId&gt;&lt;LoopName&gt;ITEM&lt;/LoopName&gt;.
        /// </summary>
        private string BuildRequest(TokenTableEntry tokenInfo)
        {
            var sb = new StringBuilder();

            try
            {
                // The loop is cast to LoopTableEntry because RowIndex and LookupValue exist only
                // on that type.
                var tloop = (LoopTableEntry)tokenInfo.LoopTable;

                sb.AppendFormat("<{0}>{1}</{0}>", "TokenId", tokenInfo.Id);
                sb.AppendFormat("<{0}>{1}</{0}>", "LoopId", tloop.Id);
                sb.AppendFormat("<{0}>{1}</{0}>", "LoopName", tloop.Name);
                sb.AppendFormat("<{0}>{1}</{0}>", "LoopIndex", tloop.RowIndex);
                sb.AppendFormat("<{0}>{1}</{0}>", "Identity", tloop.LookupValue);

                return BuildRequest("TokenValue", sb.ToString());
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildRequest(tokenInfo)", ex));
            }
        }
        #endregion

        #endregion

        #region //Build XPath Query Functions:

        #region //Build an XPath query from Partner and Cover Methods:
        /// <summary>
        /// Builds an XPath query that selects a Transaction under an EPP partner node, with one
        /// predicate for each non-empty argument. Every argument must be non-null, since its Length
        /// is read.
        /// </summary>
        private string BuildMapQuery(string PartnerName, string EDFPrefix, string EdiStandard, string EdiVersion, string TxnNumber, string TxnName, string TxnGroup, string EDFSuffix, string PrjVersion)
        {
            var Query = "EPP";
            try
            {
                //method tags:
                if (PartnerName.Length > 0) Query += "[FullName={8}]";
                //partner tags:
                if (EDFPrefix.Length > 0) Query += "[EDFPrefix={0}]";
                if (PrjVersion.Length > 0) Query += "[PrjVersion={5}]";
                // Partner predicates must come before this step and transaction predicates after
                // it, because each set filters a different level of the path.
                Query += "/Transaction"; // node path
                //cover tags:
                if (EdiStandard.Length > 0) Query += "[Standard={1}]";
                if (EdiVersion.Length > 0) Query += "[X12Version={2}]";
                if (TxnNumber.Length > 0) Query += "[TransactionID={3}]";
                if (EDFSuffix.Length > 0) Query += "[EDFSuffix={4}]";
                if (TxnName.Length > 0) Query += "[TransactionName={6}]";
                if (TxnGroup.Length > 0) Query += "[TransactionGroup={7}]";
                // The placeholder numbers are fixed per field rather than sequential. Placeholders
                // left out of the template are simply ignored by string.Format. With only
                // EDFPrefix, Standard and TxnNumber set, the template is
                // EPP[EDFPrefix={0}]/Transaction[Standard={1}][TransactionID={3}].
                Query = string.Format(Query, // UCC-128 4/26/2011: TxnNumber was mistakenly X12TransactionID
                            TcXml.BuildXPathString(EDFPrefix),
                            TcXml.BuildXPathString(EdiStandard),
                            TcXml.BuildXPathString(EdiVersion),
                            TcXml.BuildXPathString(TxnNumber),
                            TcXml.BuildXPathString(EDFSuffix),
                            TcXml.BuildXPathString(PrjVersion),
                            TcXml.BuildXPathString(TxnName),
                            TcXml.BuildXPathString(TxnGroup),
                            TcXml.BuildXPathString(PartnerName));
                return Query;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildMapQuery", ex));
            }
        }
        #endregion

        #region //Build an XPath query from Partner and NextGen transaction set information:

        /// <summary>
        /// The partner name is always part of the query here, even when it is empty, because it is
        /// not checked the way the other fields are.
        /// </summary>
        private string BuildMapQuery(string PartnerName, string MessageType, string MessageVersion, string MessageRevision, string EDFSuffix)
        {
            var Query = "EPP";
            try
            {
                // NGE 4/9/2012: Build NextGen query
                Query = "EPP[FullName={0}]/Transaction";
                
                if (EDFSuffix.Length > 0) Query += "[EDFSuffix={1}]";
                
                // Filters Transaction nodes by their TokenIDs child: a token of the first next-gen
                // type must carry the message type as a qualifier or as its default value.
                Query += "/TokenIDs[Token/@NextGenType={2} and (Token/Qualifiers/Qualifier={3} or Token/@DefaultValue={3})";
                
                if (MessageVersion.Length > 0) Query += " and Token/@NextGenType={4} and (Token/Qualifiers/Qualifier={5} or Token/@DefaultValue={5})";
                
                if (MessageRevision.Length > 0) Query += " and Token/@NextGenType={6} and (Token/Qualifiers/Qualifier={7} or Token/@DefaultValue={7})";
                
                // The closing "/.." steps back up from the matched TokenIDs element, so the query
                // returns its Transaction node.
                Query += "]/..";
                
                Query = string.Format(Query,
                    TcXml.BuildXPathString(PartnerName),
                    TcXml.BuildXPathString(EDFSuffix),
                    (int)TokenNextGenType.MessageType1, //146
                    TcXml.BuildXPathString(MessageType),
                    (int)TokenNextGenType.MessageType2, //147
                    TcXml.BuildXPathString(MessageVersion),
                    (int)TokenNextGenType.MessageType3, //148
                    TcXml.BuildXPathString(MessageRevision));
                
                return Query;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildMapQuery", ex));
            }
        }
        #endregion

        #region //Build an XPath query from partner information in an XML MapData:
        /// <summary>
        /// Reads the header attributes from the query element of an already parsed document.
        /// Partner name, transaction name and group are passed empty, which leaves them out of the
        /// query.
        /// </summary>
        private string BuildMapQuery(XmlDocument Data)
        {
            try
            {
                var queryElement = (XmlElement)Data.SelectSingleNode(XML_DATA_EDI_QUERY);
                return BuildMapQuery("", queryElement.Attributes["EDFPrefix"].InnerText, queryElement.Attributes["EdiStandard"].InnerText, queryElement.Attributes["EdiVersion"].InnerText, queryElement.Attributes["TxnNumber"].InnerText, // UCC-128 4/18/2011: Attribute is now TxnNumber instead of X12TransactionID
                "", "", queryElement.Attributes["EDFSuffix"].InnerText, queryElement.Attributes["PrjVersion"].InnerText);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildMapQuery(Data)", ex));
            }
        }
        #endregion

        #region //Build an XPath query from partner information in byte array Data containing an XML MapData:
        /// <summary>
        /// Same query as the XmlDocument overload, but the fields are extracted from raw header
        /// text with ParseHeaderAttribute.
        /// </summary>
        private string BuildMapQuery(string Data)
        {
            try
            {
                return BuildMapQuery("", ParseHeaderAttribute(Data, "EDFPrefix"), ParseHeaderAttribute(Data, "EdiStandard"), ParseHeaderAttribute(Data, "EdiVersion"), ParseHeaderAttribute(Data, "TxnNumber"), "", "", ParseHeaderAttribute(Data, "EDFSuffix"), ParseHeaderAttribute(Data, "PrjVersion"));
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("BuildMapQuery(Data)", ex));
            }
        }
        #endregion

        #endregion

        #region //Mapper methods that deal with finding IEdiParsAtters based on various input parameters:

        #region //Find XML MapData Transaction with an XPath query from information in an XML MapData:
        /// <summary>
        /// Selects the transaction map that the data's header describes and makes it the active
        /// node. When the map is missing, the loaded map data is extended through the request
        /// event.
        /// </summary>
        private void FindTransactionMap(XmlDocument Data)
        {
            string QueryString;
            XmlElement oXmlTransactionMap;

            try
            {
                // build XPath query
                QueryString = BuildMapQuery(Data);
                // The query runs against oMapData, the map document held by the mapper, and not
                // against the incoming data.
                oXmlTransactionMap = (XmlElement)oMapData.SelectSingleNode(QueryString);
                // not found, get new data
                if (oXmlTransactionMap == null)
                {
                    // Raises RequestMap with a RequestMap document built from the data's header.
                    // The handler must add the matching map to oMapData before the event returns,
                    // or the second query below also fails.
                    RequestMap(new TokenMapperEventArgs(BuildRequest("Map", "", Data)));
                    oXmlTransactionMap = (XmlElement)oMapData.SelectSingleNode(QueryString);
                    if (oXmlTransactionMap == null)
                    {
                        throw (new Exception("Could not locate required map"));
                    }
                    else
                    {
                        // A map that was loaded just now always needs initializing, even when it
                        // is reached through the same path.
                        bResetMap = true;
                    }
                }
                // found - check if new map
                if ((oActiveMapNode == null) || (!ReferenceEquals(oActiveMapNode, oXmlTransactionMap)))
                {
                    // Node identity, not content, decides whether the map changed, so a different
                    // node with identical values still forces a reset.
                    oActiveMapNode = oXmlTransactionMap;
                    bResetMap = true;
                }
                // check flag and reset
                if (bResetMap)
                {
                    // InitializeMap runs only on a change of map or a freshly loaded map; a repeat
                    // call for the same node keeps the current state.
                    InitializeMap();
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("FindTransactionMap", ex));
            }
        }
        #endregion

        #region //Find XML MapData Transaction with an XPath query from information in byte array Data containing an XML MapData:
        /// <summary>
        /// Same lookup as the XmlDocument overload, plus a shortcut when the header matches the
        /// active map. On that reuse path the per-transaction data is cleared and the defaults are
        /// refilled instead of reinitializing the whole map.
        /// </summary>
        private void FindTransactionMap(string Data)
        {
            string QueryString;
            XmlElement oXmlTransactionMap=null;

            try
            {
                //Check to see if we already know the data...
                if (oActiveMapNode != null)
                {
                    try
                    {
                        // All six header fields must equal the active map's values before the node
                        // is reused. Any missing element throws inside this try and is silently
                        // treated as no match.
                        if (oActiveMapNode.ParentNode["EDFPrefix"].InnerText == ParseHeaderAttribute(Data, "EDFPrefix") &&
                            oActiveMapNode.ParentNode["PrjVersion"].InnerText == ParseHeaderAttribute(Data, "PrjVersion") &&
                            oActiveMapNode["Standard"].InnerText == ParseHeaderAttribute(Data, "EdiStandard") &&
                            oActiveMapNode["X12Version"].InnerText == ParseHeaderAttribute(Data, "EdiVersion") &&
                            oActiveMapNode["TransactionID"].InnerText == ParseHeaderAttribute(Data, "TxnNumber") && // UCC-128 4/26/2011: TxnNumber was mistakenly X12TransactionID
                            oActiveMapNode["EDFSuffix"].InnerText == ParseHeaderAttribute(Data, "EDFSuffix"))
                        {
                            oXmlTransactionMap = oActiveMapNode;
                        }
                    }
                    catch { }
                }
                // Runs the full XPath lookup only when the shortcut did not match.
                if (oXmlTransactionMap == null)
                {
                    // build XPath query
                    QueryString = BuildMapQuery(Data);
                    oXmlTransactionMap = (XmlElement)oMapData.SelectSingleNode(QueryString);
                    // not found, get new data
                    if (oXmlTransactionMap == null)
                    {
                        // The handler must add the map to oMapData during this event; if the same
                        // query still finds nothing after it returns, the call fails.
                        RequestMap(new TokenMapperEventArgs(BuildRequest("Map", "", Data)));
                        oXmlTransactionMap = (XmlElement)oMapData.SelectSingleNode(QueryString);
                        if (oXmlTransactionMap == null)
                        {
                            throw (new Exception("Could not locate required map"));
                        }
                        else
                        {
                            bResetMap = true;
                        }
                    }
                }
                // found - check if new map
                if ((oActiveMapNode == null) || (!ReferenceEquals(oActiveMapNode, oXmlTransactionMap)))
                {
                    oActiveMapNode = oXmlTransactionMap;
                    bResetMap = true;
                }
                // check flag and reset
                if (bResetMap)
                {
                    // A changed or newly loaded map is fully initialized, which skips the lighter
                    // reset in the else branch.
                    InitializeMap();
                }
                else
                {
                    // Reusing the same map still starts each transaction from empty client data,
                    // so values from the previous transaction do not carry over.
                    oClientDataSet.Clear();
                    var Req = new TokenMapperEventArgs(BuildRequest("UserDefaults", ""));
                    // Each loop table is rebound to the emptied table of the same name before user
                    // defaults are requested, so loop state matches the cleared data set.
                    foreach(LoopTableEntry loop in loopTables)
                    {
                        loop.Reset(oClientDataSet.Tables[loop.Name]);
                    }
                    // Token defaults are applied only after the user-defaults request has been
                    // raised and has returned.
                    RequestUserDefaults(Req);
                    foreach (TokenTableEntry token in tokenTable.Values)
                    {
                        SetDefaultValue(token, token.Default);
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("FindTransactionMap", ex));
            }
        }
        #endregion

        #region //Find the active Token and position it in the Token table based on the overridden local Qualifier in byte array Data conatining the native format transaction:

        /// <summary>
        /// Finds the token whose first segment qualifier is the given local qualifier wrapped as
        /// {*...}, and returns null when no token matches.
        /// </summary>
        private TokenTableEntry FindTokenByQualifier(string Qualifier)
        {
            try
            {
                // A leading "&" is dropped before wrapping, so "&ABC" and "ABC" both look for
                // "{*ABC}".
                if (Qualifier.StartsWith("&"))
                {
                    Qualifier = Qualifier.Substring(1);
                }
                Qualifier = "{*" + Qualifier + "}";
                // Only the first qualifier of each token is compared. If two tokens share it, the
                // one returned depends on the enumeration order of tokenTable.
                foreach (TokenTableEntry token in tokenTable.Values)
                {
                    if (token.SegmentQualifiers[0] == Qualifier)
                    {
                        return token;
                    }
                }
                return null;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("FindTokenByQualifier", ex));
            }
        }

        #endregion

        #region //Get the relative segment position given an input segment name and map hierarchy level:

        /// <summary>
        /// Scans the segment table in order and returns the first position whose SegPath equals the
        /// given path exactly, or -1 when none does.
        /// </summary>
        private int GetSegmentIndex(string Segment)
        {
            try
            {
                for (int x = 0; x < segmentTable.Count; x++)
                {
                    if (segmentTable[x].SegPath == Segment)
                    {
                        return x;
                    }
                }
                // -1 is the not-found result, so callers must check for it before using the value
                // as an index.
                return -1;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw (new TokenMapperException("GetSegmentIndex", ex));
            }
        }

        #endregion

        #endregion
        #endregion

    }
}
