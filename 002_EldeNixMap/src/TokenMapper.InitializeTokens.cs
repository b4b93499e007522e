/*
 * Builds the mapper's token metadata from the loop tables and the TokenIDs XML of the active map,
 * then derives the ordering of segments, tokens and child loops. InitializeMapTokenTable creates
 * one entry per loop-table data column and fills each from its map node, turning qualifiers into
 * qualified segment paths, calculations, alias links and address groups.
 * InitializeMapOrderSegments uses those paths and the caller's visible-segment list to add missing
 * segments, move segment entries and assign each token its map index. InitializeMapOrderTokens
 * reads that map index and the segment indexes to write fixed-width keys into each loop's
 * TokenOrder, and InitializeMapOrderLoops adds child-loop keys of the same width. Each of these
 * four builders rethrows a TokenMapperException unchanged and wraps any other exception in one
 * that names the token or node being handled.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using EldeNix.Tokenizer;
using EldeNix.Utils;

namespace EldeNix.Map
{
    public partial class TokenMapper : ITokenMapper
    {
        #region METHODS

        #region INITIALIZE BUILDER FUNCTIONS
        /// <summary>
        /// Rebuilds the token table and its derived collections in two passes. The column pass
        /// creates one entry per data column of each loop table, plus a token 1134 for
        /// acknowledgment envelopes. The map pass walks the TokenIDs nodes in order and copies each
        /// node's attributes, qualifiers, calculations and links onto the matching entry. Tokens
        /// sharing a group are then scanned for address functionality to build AddressGroups.
        /// visibleSegments is changed in place: qualified segments of editable tokens are appended
        /// to it.
        /// </summary>
        private void InitializeMapTokenTable(List<string> visibleSegments)
        {
            TokenTableEntry oNewEntry = null;
            TokenTableEntry oPrevEntry = null;
            LoopTableEntry oLoop = null;
            DataColumn oColumn = null;
            // -1 means no token has been linked yet; it becomes 1134 when the pack-loop token is
            // created, so the first map token gets 1134 as its PrevId.
            int iPrevID = -1;

            XmlNode oTempNode, oNode;

            string szTemp;
            string alteredSegmentPath;

            try
            {
                // Everything is cleared first so a repeat call starts empty; tokenTable is a
                // Dictionary, and Add would throw on any Id left over from an earlier build.
                tokenTable.Clear();
                this.CalculationDependancies.Clear();
                this.ConditionalDependancies.Clear();
                lineItemTokens.Clear();
                functionTokens.Clear();
                Groups.Clear();
                AddressGroups.Clear();
                AddressTokens.Clear();
                aliasTokens.Clear();
                bHasCounters = false;
                bHasAddresses = false;

                foreach (LoopTableEntry oLoopTable in loopTables)
                {
                    foreach (DataColumn oLoopColumn in oLoopTable.Table.Columns)
                    {
                        // Kept for the error message: while set, a failure is reported with this
                        // column's name.
                        oColumn = oLoopColumn;

                        // Key columns ending in "_Id" and the loop's field-status column are not
                        // tokens; every other column becomes one.
                        if (!oLoopColumn.ColumnName.EndsWith("_Id") && oLoopColumn.Ordinal != oLoopTable.FieldStatusIndex)
                        {
                            oNewEntry = new TokenTableEntry(this);
                            oNewEntry.Table = oLoopTable.Table;
                            oNewEntry.Column = oLoopColumn;
                            oNewEntry.ColumnIndex = oLoopColumn.Ordinal;
                            oNewEntry.LoopTable = oLoopTable;

                            // The Id is the column name without its first character, e.g. "T42"
                            // gives 42. A non-numeric remainder throws FormatException, and two
                            // columns that yield the same Id make Dictionary.Add throw; both are
                            // reported with the column name.
                            oNewEntry.Id = Convert.ToInt32(oLoopColumn.ColumnName.Substring(1));

                            // The column default seeds PartnerDefault; a DefaultValue attribute in
                            // the map overwrites it later.
                            oNewEntry.PartnerDefault = oLoopColumn.DefaultValue.ToString();
                            tokenTable.Add(oNewEntry.Id, oNewEntry);
                        }
                    }

                    // Only the loop with Id 0 of an acknowledgment transaction gets the pack-loop
                    // token, and only when no column already supplied token 1134.
                    if (oLoopTable.Id == 0 && this.TransactionID == this.oEdiStandard.AcknowledgmentDocument)
                    {
                        // any sort of envelope can have an "ack" pack loop, the pack loop token lives in the envelope loop
                        if (!tokenTable.ContainsKey(1134))
                        {
                            DataColumn newColumn = new DataColumn("T1134");
                            oColumn = newColumn;
                            // The column is added to the loop's DataTable so this token has a
                            // storage column like the ones found in the column pass.
                            oLoopTable.Table.Columns.Add(newColumn);

                            oNewEntry = new TokenTableEntry(this);
                            oNewEntry.Table = oLoopTable.Table;
                            oNewEntry.Column = newColumn;
                            oNewEntry.ColumnIndex = newColumn.Ordinal;
                            oNewEntry.LoopTable = oLoopTable;
                            oNewEntry.Id = 1134;
                            oNewEntry.PartnerDefault = string.Empty;

                            // Segment is set here, so the map pass skips any TokenIDs node for
                            // 1134 and keeps this setup.
                            oNewEntry.Segment = this.InterchangeStartSegmentID;
                            oNewEntry.ElementPos = 0;
                            oNewEntry.SubElementPos = 0;
                            oNewEntry.DataType = DataFormat.NONE;
                            oNewEntry.SubType = SubFormat.NONE;
                            oNewEntry.EditorType = EditorType.None;
                            oNewEntry.PrintLocation = 0;
                            oNewEntry.Functionality = TokenFunctionality.Turnaround_PackLoop;
                            oNewEntry.Calculation = "101";
                            // Post-increment: this entry takes the loop's current calculation
                            // count as its index and the count grows by one, so later calculations
                            // in this loop get the following indexes.
                            oNewEntry.CalculationIndex = ((LoopTableEntry)oNewEntry.LoopTable).CalculationCount++;
                            tokenTable.Add(oNewEntry.Id, oNewEntry);
                            iPrevID = 1134;
                        }
                    }
                }

                // Cleared so failures in the map pass and the address-group pass are reported by
                // token Id, not by the last column visited.
                oColumn = null;
                // Map pass in document order; this order sets the order of each loop's Tokens
                // list, the PrevId/NextId chain, and which token is kept per functionality.
                foreach (XmlElement oElement in this.oActiveMapNode["TokenIDs"])
                {
                    oNewEntry = null;
                    bool IsSubElement = false;

                    // Find the token per the ID attribute of the node
                    try
                    {
                        // An ID that FindToken cannot resolve, whether it returns null or throws,
                        // ends in the catch below, and that node is skipped without an error.
                        oNewEntry = FindToken(oElement.Attributes["ID"].InnerText);

                        if (oNewEntry.Segment.Length > 0)
                        {
                            // A non-empty Segment means the entry is already set up (token 1134,
                            // or an ID repeated in TokenIDs), so the first setup is kept. The
                            // continue also skips the PrevId/NextId linking.
                            continue;
                        }

                        oNewEntry.MapNode = oElement;
                        oNewEntry.LoopTable.Tokens.Add(oNewEntry);
                    }
                    catch
                    {
                        oNewEntry = null;
                    }
                    if (oNewEntry != null)
                    {
                        // These attributes are required: a missing one gives a
                        // NullReferenceException that aborts the whole build, reported with this
                        // token's Id.
                        oNewEntry.DataType = (DataFormat)Convert.ToInt32(oNewEntry.MapNode.Attributes["DataType"].InnerText);
                        oNewEntry.SubType = (SubFormat)Convert.ToInt32(oNewEntry.MapNode.Attributes["SplitType"].InnerText);
                        oNewEntry.MinLength = Convert.ToInt32(oNewEntry.MapNode.Attributes["MinLen"].InnerText);
                        oNewEntry.MaxLength = Convert.ToInt32(oNewEntry.MapNode.Attributes["MaxLen"].InnerText);
                        oNewEntry.EditorType = (EditorType)Convert.ToInt32(oNewEntry.MapNode.Attributes["EditorType"].InnerText);
                        oNewEntry.Segment = oNewEntry.MapNode.Attributes["ElementSegment"].InnerText;
                        oNewEntry.ElementPos = Convert.ToInt32(oNewEntry.MapNode.Attributes["ElementPos"].InnerText);
                        // The presence of SubElementPos alone, even with value 0, sets
                        // IsSubElement, which decides whether the qualifier sort below also swaps
                        // SubElementPos.
                        if ((oTempNode = oNewEntry.MapNode.Attributes["SubElementPos"]) != null)
                        {
                            oNewEntry.SubElementPos = Convert.ToInt32(oTempNode.InnerText);
                            IsSubElement = true;
                        }

                        if ((oTempNode = oNewEntry.MapNode.Attributes["DefaultValue"]) != null)
                        {
                            oNewEntry.PartnerDefault = oTempNode.InnerText;
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["Caption"]) != null)
                        {
                            oNewEntry.Caption = oTempNode.InnerText;
                        }
                        // Only the presence of the attribute is checked; AlternatePos becomes the
                        // single alternate digit in the order key.
                        if (oNewEntry.MapNode.Attributes["AlternativeElementPos"] != null)
                        {
                            oNewEntry.AlternatePos = 1;
                        }

                        // Bubble sort the qualifiers to handle the element resolution algo's imposed order constraints
                        if (oNewEntry.ElementPos != 0 &&
                            oNewEntry.DataType != DataFormat.ALIAS &&
                            oNewEntry.MapNode["Qualifiers"] != null)
                        {
                            int a;

                            // Exchange sort over the "*" qualifiers by ElementSegment length: for
                            // each "*" slot a, every later "*" slot b with a shorter segment name
                            // swaps its contents into a, so after the inner loop slot a holds the
                            // shortest remaining one. Type attributes are not swapped, so other
                            // qualifier kinds keep their slots. The map XML itself is changed, so
                            // later reads of MapNode see the sorted order.
                            for (a = 0; a < oNewEntry.MapNode["Qualifiers"].ChildNodes.Count - 1; a++)
                            {
                                if (((oTempNode = oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["Type"])) != null &&
                                    ((oTempNode.InnerText == "*")))
                                {
                                    for (int b = a + 1; b < oNewEntry.MapNode["Qualifiers"].ChildNodes.Count; b++)
                                    {
                                        if (((oTempNode = oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["Type"])) != null &&
                                            ((oTempNode.InnerText == "*")) &&
                                            ((oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["ElementSegment"].InnerText.Length <
                                            oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["ElementSegment"].InnerText.Length)))
                                        {
                                            szTemp = oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["ElementSegment"].InnerText;
                                            oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["ElementSegment"].InnerText =
                                                oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["ElementSegment"].InnerText;
                                            oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["ElementSegment"].InnerText = szTemp;

                                            szTemp = oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["ElementPos"].InnerText;
                                            oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["ElementPos"].InnerText =
                                                oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["ElementPos"].InnerText;
                                            oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["ElementPos"].InnerText = szTemp;

                                            // IsSubElement comes from the token's own node, not
                                            // from the qualifiers, so when it is set each swapped
                                            // qualifier is expected to carry SubElementPos.
                                            if (IsSubElement)
                                            {
                                                szTemp = oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["SubElementPos"].InnerText;
                                                oNewEntry.MapNode["Qualifiers"].ChildNodes[b].Attributes["SubElementPos"].InnerText =
                                                    oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["SubElementPos"].InnerText;
                                                oNewEntry.MapNode["Qualifiers"].ChildNodes[a].Attributes["SubElementPos"].InnerText = szTemp;
                                            }

                                            // Swapping InnerText moves the qualifier's match value
                                            // along with its position attributes.
                                            szTemp = oNewEntry.MapNode["Qualifiers"].ChildNodes[b].InnerText;
                                            oNewEntry.MapNode["Qualifiers"].ChildNodes[b].InnerText =
                                                oNewEntry.MapNode["Qualifiers"].ChildNodes[a].InnerText;
                                            oNewEntry.MapNode["Qualifiers"].ChildNodes[a].InnerText = szTemp;
                                        }
                                    }
                                }
                            }

                            // Q, P and E count position setters, "*" segment qualifiers and plain
                            // element qualifiers; each is also the next free slot in its array.
                            int Q, P, E;
                            Q = 0;
                            P = 0;
                            E = 0;
                            alteredSegmentPath = "";
                            string currentPathSegment = "";
                            // Qualifier nodes with no Type attribute, or with a Type other than
                            // "*", "&" or empty, are ignored.
                            foreach (XmlNode oQualifierNode in oNewEntry.MapNode["Qualifiers"])
                            {
                                if ((oTempNode = oQualifierNode.Attributes["Type"]) != null)
                                {
                                    XmlNode subElementSegment = oQualifierNode.Attributes["SubElementPos"];
                                    string subElement = string.Empty;
                                    // A suffix is added only for a SubElementPos that parses to a
                                    // nonzero number, formatted to two digits: 3 gives ".03". "0"
                                    // or non-numeric text gives no suffix.
                                    if ((null != subElementSegment) && (int.TryParse(subElementSegment.InnerText, out int xSub)) && (0 != xSub))
                                    {
                                        subElement = ("." + xSub.ToString("D2"));
                                    }
                                    if (oTempNode.InnerText == "*")
                                    {
                                        // Example: ElementSegment "N1", ElementPos "1", value "ST"
                                        // gives "{*{N1}-1-ST}".
                                        oNewEntry.SegmentQualifiers[P] = "{" + oTempNode.InnerText + "{" +
                                            oQualifierNode.Attributes["ElementSegment"].InnerText + "}-" +
                                            oQualifierNode.Attributes["ElementPos"].InnerText +
                                            subElement + "-" +
                                            oQualifierNode.InnerText + "}";
                                        // Qualifiers on the same segment as the previous one are
                                        // run together, and a change of segment adds "-": two N1
                                        // qualifiers then one N4 give
                                        // "{*{N1}-1-ST}{*{N1}-2-X}-{*{N4}-1-Y}".
                                        if (alteredSegmentPath.Length > 0 &&
                                            oQualifierNode.Attributes["ElementSegment"].InnerText != currentPathSegment)
                                        {
                                            alteredSegmentPath = alteredSegmentPath + "-" + oNewEntry.SegmentQualifiers[P];
                                        }
                                        else
                                        {
                                            alteredSegmentPath += oNewEntry.SegmentQualifiers[P];
                                        }

                                        currentPathSegment = oQualifierNode.Attributes["ElementSegment"].InnerText;
                                        P++;
                                    }
                                    else if (oTempNode.InnerText == "&")
                                    {
                                        // Setters take the form "&{HL}-3-O" with no outer braces;
                                        // InitializeMapOrderSegments rebuilds "{*...}" paths from
                                        // them by dropping the leading '&'.
                                        oNewEntry.PositionSetters[Q++] = oTempNode.InnerText + "{" +
                                            oQualifierNode.Attributes["ElementSegment"].InnerText + "}-" +
                                            oQualifierNode.Attributes["ElementPos"].InnerText +
                                            subElement + "-" +
                                            oQualifierNode.InnerText;
                                    }
                                    else if (oTempNode.InnerText == "")
                                    {
                                        // Element qualifiers take the form "{N1}-1-ST", with no
                                        // type marker.
                                        oNewEntry.ElementQualifiers[E++] = "{" +
                                            oQualifierNode.Attributes["ElementSegment"].InnerText + "}-" +
                                            oQualifierNode.Attributes["ElementPos"].InnerText +
                                            subElement + "-" +
                                            oQualifierNode.InnerText;
                                    }
                                }
                            }
                            if (P > 0)
                            {
                                // Every occurrence of the last "*" qualifier's segment name in
                                // Segment is replaced by the whole path, e.g. "N1" becomes
                                // "{*{N1}-1-ST}". If that name does not occur in Segment, Segment
                                // is left unchanged.
                                oNewEntry.Segment = oNewEntry.Segment.Replace(currentPathSegment, alteredSegmentPath);
                                // Only editable tokens add their qualified segment to the caller's
                                // list, and each segment is added once.
                                if (oNewEntry.EditorType != EditorType.None &&
                                    !visibleSegments.Contains(oNewEntry.Segment))
                                {
                                    visibleSegments.Add(oNewEntry.Segment);
                                }
                            }
                            // Tokens that skip this block keep their earlier counts.
                            oNewEntry.ElementQualCount = E;
                            oNewEntry.SegmentQualCount = P;
                            oNewEntry.PosSetterCount = Q;
                        }

                        // From here on, optional attributes are parsed in their own try blocks, so
                        // a malformed value leaves the property as it was and the build continues.
                        // A PrintLocation of 255 is stored as 0.
                        if ((oTempNode = oNewEntry.MapNode.Attributes["PrintLocation"]) != null)
                        {
                            try
                            {
                                oNewEntry.PrintLocation = Convert.ToInt32(oTempNode.InnerText);
                                if (oNewEntry.PrintLocation == 255) oNewEntry.PrintLocation = 0;
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["NextGenType"]) != null)
                        {
                            try
                            {
                                // A cast from int to an enum accepts any number, so a value
                                // outside TokenFunctionality is stored as it is.
                                oNewEntry.Functionality = (TokenFunctionality)Convert.ToInt32(oTempNode.InnerText);
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }
                        if (oNewEntry.IsCounter == true)
                        {
                            // Counters are flagged both for the mapper and for the token's loop.
                            bHasCounters = true;
                            ((LoopTableEntry)oNewEntry.LoopTable).HasCounters = true;
                        }
                        if (oNewEntry.Functionality == TokenFunctionality.Shipping_GenerateContainerCode)
                        {
                            ((LoopTableEntry)oNewEntry.LoopTable).HasContainerCodes = true;
                        }
                        // FixedLength is read only under the X12 standard; elsewhere the attribute
                        // is ignored.
                        if (this.EDIStandard == "X12" && ((oTempNode = oNewEntry.MapNode.Attributes["FixedLength"]) != null))
                        {
                            try
                            {
                                oNewEntry.FixedLength = Convert.ToBoolean(oTempNode.InnerText);
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["ConsolidationType"]) != null)
                        {
                            try
                            {
                                // Any parsable ConsolidationType marks the whole loop for
                                // consolidation, just as TransformationType below marks it for
                                // transformation.
                                oNewEntry.ConsolidationType = (ConsolidationType)Convert.ToInt32(oTempNode.InnerText);
                                oNewEntry.LoopTable.Consolidate = true;
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["TransformationType"]) != null)
                        {
                            try
                            {
                                oNewEntry.TransformationType = (TransformationType)Convert.ToInt32(oTempNode.InnerText);
                                oNewEntry.LoopTable.Transform = true;
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["TransformationDest"]) != null)
                        {
                            try
                            {
                                // A destination of 0 means none. FindToken can resolve a
                                // destination whose node comes later in the map, because the
                                // column pass has already put every column token in tokenTable,
                                // but that token's map attributes may not be loaded yet.
                                oNewEntry.TransformationDestinationID = Convert.ToInt32(oTempNode.InnerText);
                                if (oNewEntry.TransformationDestinationID != 0)
                                {
                                    oNewEntry.TransformationDestinationToken = (TokenTableEntry)FindToken(oNewEntry.TransformationDestinationID);
                                }
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["Group"]) != null)
                        {
                            try
                            {
                                oNewEntry.Group = Convert.ToInt32(oTempNode.InnerText);
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }

                        // Every token handled in this pass goes into Groups, with or without a
                        // Group attribute; the address-group pass below reads them back through
                        // GroupIds.
                        this.Groups.Add(oNewEntry);

                        if ((oTempNode = oNewEntry.MapNode.Attributes["AliasOf"]) != null)
                        {
                            try
                            {
                                oNewEntry.AliasOf = Convert.ToInt32(oTempNode.InnerText);
                                ((LoopTableEntry)oNewEntry.LoopTable).HasAlias = true;
                                int xId;
                                // aliasTokens key: target Id times 1000 plus the first free slot,
                                // with the alias's own Id as the value. For AliasOf 42 the first
                                // alias gets 42000 and the second 42001. After 1000 aliases of one
                                // target, further aliases get no key.
                                for (int xLoop = 0; xLoop < 1000; xLoop++)
                                {
                                    xId = (oNewEntry.AliasOf * 1000) + xLoop;
                                    if (!aliasTokens.ContainsKey(xId))
                                    {
                                        aliasTokens.Add(xId, oNewEntry.Id);
                                        break;
                                    }
                                }

                                // The target is marked HasAlias and linked as AliasToken; if the
                                // lookup or cast fails, the error is swallowed and the alias keeps
                                // only its AliasOf number.
                                oPrevEntry = (TokenTableEntry)FindToken(oNewEntry.AliasOf);

                                if (oPrevEntry != null)
                                {
                                    oPrevEntry.HasAlias = true;
                                    oNewEntry.AliasToken = oPrevEntry;
                                }
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }
                        if (oNewEntry.DataType == DataFormat.SET_POSITION)
                        {
                            // For SET_POSITION tokens the first qualifier's text is the default
                            // value; it is stored and also applied through SetDefaultValue.
                            if ((oNode = oNewEntry.MapNode.SelectSingleNode("Qualifiers/Qualifier")) != null)
                            {
                                oNewEntry.PartnerDefault = oNode.InnerText;
                                this.SetDefaultValue(oNewEntry, oNode.InnerText);
                            }
                        }

                        // With no element position, or for aliases, the first qualifier holds a
                        // calculation expression rather than a segment match. Aliases skipped the
                        // qualifier parsing above, so their qualifiers are read only here.
                        if (oNewEntry.ElementPos == 0 || oNewEntry.DataType == DataFormat.ALIAS)
                        {
                            // Are Loop Calculations
                            if ((oNode = oNewEntry.MapNode.SelectSingleNode("Qualifiers/Qualifier")) != null)
                            {
                                oNewEntry.Calculation = oNode.InnerText;
                                // The index is the loop's counter before the increment; in an
                                // acknowledgment envelope loop, token 1134 may already hold index
                                // 0.
                                oNewEntry.CalculationIndex = ((LoopTableEntry)oNewEntry.LoopTable).CalculationCount++;
                                if (oNewEntry.DataType == DataFormat.MULTI_TOKEN_OUT && oNewEntry.Calculation.StartsWith("@"))
                                {
                                    // A leading '@' is removed from MULTI_TOKEN_OUT calculations:
                                    // "@abc" becomes "abc".
                                    oNewEntry.Calculation = oNewEntry.Calculation.Substring(1);
                                }
                                if (oNewEntry.DataType != DataFormat.ALIAS)
                                {
                                    // A leading '|' marks a loop calculation; aliases keep their
                                    // default setting.
                                    oNewEntry.IsLoopCalculation = oNewEntry.Calculation.StartsWith("|");
                                }
                            }
                        }

                        // Now set the lookup values if any
                        if (oNewEntry.MapNode["Items"] != null)
                        {
                            foreach (XmlElement oItemNode in oNewEntry.MapNode["Items"].ChildNodes)
                            {
                                // Each Items child adds one stored/display pair; a child missing
                                // either attribute throws and aborts the build.
                                oNewEntry.LookupValues.AddValue(
                                    oItemNode.Attributes["StoredValue"].InnerText,
                                    oItemNode.Attributes["DisplayValue"].InnerText);
                            }
                        }
                        // This flag and the two after it are set only by the exact lowercase text
                        // "true"; "True" has no effect.
                        if ((oTempNode = oNewEntry.MapNode.Attributes["Manditory"]) != null && oTempNode.InnerText == "true")
                        {
                            oNewEntry.PartnerManditory = true;
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["IgnoreOnTurnaround"]) != null && oTempNode.InnerText == "true")
                        {
                            oNewEntry.IgnoreOnTurnaround = true;
                        }
                        if ((oTempNode = oNewEntry.MapNode.Attributes["ItemTranslation"]) != null && oTempNode.InnerText == "true")
                        {
                            oNewEntry.ItemTranslation = true;
                            lineItemTokens.Add(oNewEntry.Id, oNewEntry);
                            if (string.Compare(FileVersion, "03.01.00.01") < 0)
                            {
                                oNewEntry.AutoPopulate = true;
                            }
                            else
                            {
                                if ((oTempNode = oNewEntry.MapNode.Attributes["AutoPopulate"]) != null &&
                                    oTempNode.InnerText == "true")
                                {
                                    oNewEntry.AutoPopulate = true;
                                }
                            }
                        }
                        // The first token in map order wins for each functionality; later tokens
                        // with the same functionality are not registered.
                        if (oNewEntry.Functionality != TokenFunctionality.NONE &&
                            !functionTokens.ContainsKey(oNewEntry.Functionality))
                        {
                            functionTokens.Add(oNewEntry.Functionality, oNewEntry);
                        }

                        // Links tokens into a doubly linked chain in map order through tokenTable;
                        // skipped nodes are left out of the chain.
                        if (iPrevID != -1)
                        {
                            oNewEntry.PrevId = iPrevID;
                            ((TokenTableEntry)tokenTable[iPrevID]).NextId = oNewEntry.Id;
                        }

                        iPrevID = oNewEntry.Id;
                    }
                }
                // A group becomes an address group only if it has a ship-to, store or
                // distribution-center code token; only then are the other address fields
                // collected. oLoop is reset for each group and ends at the deepest loop among the
                // fields found.
                foreach (int tokenId in Groups.GroupIds)
                {
                    oLoop = null;
                    TokenMapperAddressGroup addressGroup = new TokenMapperAddressGroup(tokenId);
                    InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_ShipToCode, ref addressGroup.AddressCodeToken, ref oLoop);
                    InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_StoreCode, ref addressGroup.StoreCodeToken, ref oLoop);
                    InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_DistributionCenterCode, ref addressGroup.DistributionCenterToken, ref oLoop);
                    if (addressGroup.AddressCodeToken != -1 || addressGroup.StoreCodeToken != -1 || addressGroup.DistributionCenterToken != -1)
                    {
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_Name, ref addressGroup.NameToken, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_AddressLine1, ref addressGroup.Address1Token, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_AddressLine2, ref addressGroup.Address2Token, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_AddressLine3, ref addressGroup.Address3Token, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_AddressLine4, ref addressGroup.Address4Token, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_City, ref addressGroup.CityToken, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_State, ref addressGroup.StateToken, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_ZipCode, ref addressGroup.ZipCodeToken, ref oLoop);
                        InitializeAddressGroupValue(Groups[tokenId], TokenFunctionality.Address_Country, ref addressGroup.CountryToken, ref oLoop);
                        addressGroup.LoopId = (oLoop == null ? 0 : oLoop.Id);
                        AddressGroups.Add(tokenId, addressGroup);
                        bHasAddresses = true;
                    }
                }
            }
            catch (TokenMapperException)
            {
                // Exceptions that are already wrapped pass through so their context is not wrapped
                // twice.
                throw;
            }
            catch (Exception ex)
            {
                // oColumn is non-null only during the column pass. Afterwards oNewEntry names the
                // last map token handled, including during the address-group pass, and "null" is
                // used when neither is set.
                if (oColumn != null)
                {
                    throw new TokenMapperException(string.Format("InitializeMapTokenTable: Token={0}", oColumn.ColumnName), ex);
                }
                if (oNewEntry != null)
                {
                    throw new TokenMapperException(string.Format("InitializeMapTokenTable: Token={0}", oNewEntry.Id), ex);
                }
                else
                {
                    throw new TokenMapperException(string.Format("InitializeMapTokenTable: Token={0}", "null"), ex);
                }
            }
        }

        /// <summary>
        /// Finds the first token in the group with the given functionality. If there is none,
        /// AddressToken and AddressLoop are left unchanged, which the caller reads as not found by
        /// comparing with -1. Otherwise the token is registered, and its loop replaces AddressLoop
        /// when none is set yet or when its Path begins with the current loop's Path, so the deeper
        /// of two nested loops is kept.
        /// </summary>
        private void InitializeAddressGroupValue(TokenList GroupTokens, TokenFunctionality AddressField, ref int AddressToken, ref LoopTableEntry AddressLoop)
        {
            TokenTableEntry function = (from TokenTableEntry token in GroupTokens.Tokens
                                        where token.Functionality == AddressField
                                        select token).FirstOrDefault();
            if (function != null)
            {
                AddressToken = function.Id;
                AddressTokens.Add(function.Id, function);
                if (AddressLoop == null || function.LoopTable.Path.StartsWith(AddressLoop.Path))
                {
                    AddressLoop = (LoopTableEntry)function.LoopTable;
                }
            }
        }

        /// <summary>
        /// Three passes over segments: give each mapped token its MapIndex and make sure its
        /// segment exists; move segment entries for qualified tokens that have defaults, from the
        /// last map node to the first; then move entries so that each token's segment follows the
        /// segment its position setters describe.
        /// </summary>
        private void InitializeMapOrderSegments(List<string> visibleSegments)
        {
            TokenTableEntry oToken = null;
            TokenTableEntry regToken;
            XmlNode tokenIDs;
            XmlNode oNode = null;
            try
            {
                tokenIDs = oActiveMapNode["TokenIDs"];
                int iSeg;
                int iID = 0;
                string szPath, szTemp;

                foreach (XmlNode oElement in tokenIDs)
                {
                    oNode = oElement;

                    // A non-numeric ID makes Convert.ToInt32 throw; the error is reported with
                    // this node's OuterXml.
                    regToken = (TokenTableEntry)FindToken(Convert.ToInt32(oElement.Attributes["ID"].InnerText));

                    if (regToken != null)
                    {
                        // MapIndex counts resolved tokens in TokenIDs order from 0 and is the last
                        // field of the order key. An ID repeated in the map is given the later
                        // index.
                        regToken.MapIndex = iID++;
                        // The segment check is skipped only for a non-editable token whose segment
                        // is already in visibleSegments.
                        if (regToken.EditorType != EditorType.None ||
                            !visibleSegments.Contains(regToken.Segment))
                        {
                            // just in case mismatching unit to token map.
                            if (GetSegmentIndex(regToken.Segment) == -1)
                            {
                                AddQualifiedSegment(regToken.Segment);
                            }
                        }
                    }
                }
                oNode = null;
                // Second pass, from the last TokenIDs node back to the first.
                iID = tokenIDs.ChildNodes.Count - 1;
                for (; iID >= 0; iID--)
                {
                    oNode = tokenIDs.ChildNodes[iID];
                    regToken = (TokenTableEntry)FindToken(Convert.ToInt32(tokenIDs.ChildNodes[iID].Attributes["ID"].InnerText));

                    // Only tokens with a default value whose Segment was rewritten into a
                    // qualified path beginning with '{' are handled.
                    if (regToken != null && regToken.PartnerDefault.Length > 0 && regToken.Segment[0] == '{')
                    {
                        iSeg = regToken.Segment.IndexOf('}');
                        // Reads the first qualifier's segment name: in "{*{N1}-1-ST}" the first
                        // '}' is at 5, so Substring(3, 2) gives "N1".
                        szPath = regToken.Segment.Substring(3, iSeg - 3);

                        // search lowest matching segment in map tree
                        iSeg = GetSegmentIndex(regToken.Segment);
                        int iSegOfsset = iSeg;

                        if (iSegOfsset != -1)
                        {
                            // Walks back to the nearest entry at or before iSeg whose SegPath
                            // starts with that name, and the offset ends one past it. With entries
                            // 5 "N1", 6 "N3", 7 the qualified path, the walk stops at 5 and calls
                            // MoveSegmentEntriesUp(6, 7). If no entry matches, the walk ends at -1
                            // and the offset becomes 0.
                            while (iSegOfsset >= 0 && (!segmentTable[iSegOfsset].SegPath.StartsWith(szPath)))
                            {
                                iSegOfsset--;
                            }
                            iSegOfsset++;

                            MoveSegmentEntriesUp(iSegOfsset, iSeg);
                        }
                    }
                }
                oNode = null;

                Dictionary<int, ITokenTableEntry>.ValueCollection oColItr = tokenTable.Values;
                foreach (TokenTableEntry oMetaData in oColItr)
                {
                    oToken = oMetaData;

                    // The third pass applies only to tokens that have at least one segment
                    // qualifier and one position setter.
                    if (oMetaData.SegmentQualifiers[0].Length > 0 && oMetaData.PositionSetters[0].Length > 0)
                    {
                        // Holds the chain of nested position setters that leads to the current
                        // one.
                        List<string> setters = new List<string>();
                        string pathToken = oMetaData.Segment;
                        iID = 0;
                        for (; iID < oMetaData.PositionSetters.Length; iID++)
                        {
                            if (oMetaData.PositionSetters[iID].Length > 0)
                            {
                                // Searching from the top of the stack, a setter whose segment
                                // starts with the current setter's segment cuts the stack from
                                // that point. A new setter thus replaces an earlier one on the
                                // same segment and everything stacked after it: [HL, N1] followed
                                // by a new N1 becomes [HL] before the push.
                                int iIsUsed = setters.Count - 1;
                                for (; iIsUsed >= 0; iIsUsed--)
                                {
                                    if (UnqualifiedPositionSetter(setters[iIsUsed]).StartsWith(UnqualifiedPositionSetter(oMetaData.PositionSetters[iID])))
                                    {
                                        setters.RemoveRange(iIsUsed, setters.Count - iIsUsed);
                                    }
                                }
                                setters.Add(oMetaData.PositionSetters[iID]);

                                // A path is built when this is the last setter, when the next one
                                // is on the same segment, or when the next one is not nested under
                                // this one. An empty next slot unqualifies to "", which fails
                                // StartsWith and also triggers a build. Short-circuiting keeps iID
                                // + 1 inside the array.
                                if (iID >= oMetaData.PositionSetters.Length - 1 ||
                                    UnqualifiedPositionSetter(oMetaData.PositionSetters[iID + 1]) == UnqualifiedPositionSetter(oMetaData.PositionSetters[iID]) ||
                                    !UnqualifiedPositionSetter(oMetaData.PositionSetters[iID + 1]).StartsWith(UnqualifiedPositionSetter(oMetaData.PositionSetters[iID])))
                                {
                                    szTemp = string.Empty;
                                    iIsUsed = 0;
                                    for (; iIsUsed < setters.Count; iIsUsed++)
                                    {
                                        if (iIsUsed > 0)
                                        {
                                            szTemp += "-";
                                        }
                                        // Each setter loses its '&' and is wrapped as "{*...}",
                                        // then the setters are joined with "-": "&{HL}-3-O" and
                                        // "&{N1}-1-ST" give "{*{HL}-3-O}-{*{N1}-1-ST}", the same
                                        // shape as a qualified segment path.
                                        szTemp = szTemp + "{*" + setters[iIsUsed].Substring(1) + "}";
                                    }
                                    // Entries move only when the setter path exists as a segment
                                    // and the token's own segment comes after it; if the token's
                                    // segment is not found, -1 is never greater and nothing moves.
                                    int iDownSeg = GetSegmentIndex(szTemp);
                                    if (iDownSeg >= 0)
                                    {
                                        iIsUsed = GetSegmentIndex(pathToken);
                                        if (iIsUsed > iDownSeg)
                                        {
                                            MoveSegmentEntriesDown(iDownSeg, iIsUsed);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // oToken is set only in the third pass; failures in the first two passes are
                // reported with the node's XML, and "null" is used when neither is set.
                if (oToken != null)
                {
                    throw new TokenMapperException(string.Format("InitializeMapOrderSegments: Token=\"{0}\"", oToken.Id), ex);
                }
                else if (oNode != null)
                {
                    throw new TokenMapperException(string.Format("InitializeMapOrderSegments: Token=\"{0}\"", oNode.OuterXml), ex);
                }
                else
                {
                    throw new TokenMapperException(string.Format("InitializeMapOrderSegments: Token=\"{0}\"", "null"), ex);
                }
            }
        }

        /// <summary>
        /// Returns the text between the first '{' and the next '}': "&amp;{N1}-1-ST" gives "N1".
        /// With no '{', the search for '}' starts at 0, so the text before the first '}' is
        /// returned, or the whole string if there is no '}' ("" stays "").
        /// </summary>
        private string UnqualifiedPositionSetter(string positionSetter)
        {
            int start = positionSetter.IndexOf('{');
            int end = positionSetter.IndexOf('}', start + 1);
            if (end > start)
            {
                return positionSetter.Substring(start + 1, end - start - 1);
            }
            else
            {
                return positionSetter;
            }
        }

        /// <summary>
        /// Builds each token's order key from five fixed-width fields: segment index, element
        /// position, sub-element position, alternate digit and map index, which is 21 characters.
        /// Segment 12, element 3, sub-element 0, alternate 0 and map index 7 give "00012" "00003"
        /// "00000" "0" "00007". A segment index of -1 formats as "-00001". The key maps to "T" plus
        /// the Id, the same column naming read in the column pass.
        /// </summary>
        private void InitializeMapOrderTokens()
        {
            TokenTableEntry oToken = null;
            try
            {
                Dictionary<int, ITokenTableEntry>.ValueCollection colItr = tokenTable.Values;
                foreach (TokenTableEntry oMetaData in colItr)
                {
                    oToken = oMetaData;
                    if (segmentTable.Count > 0)
                    {
                        oMetaData.OrderKey =
                            GetSegmentIndex(oMetaData.Segment).ToString("00000") +
                            oMetaData.ElementPos.ToString("00000") +
                            oMetaData.SubElementPos.ToString("00000") +
                            oMetaData.AlternatePos.ToString("0") +
                            oMetaData.MapIndex.ToString("00000");
                    }
                    else
                    {
                        // With no segment table the prefix is fixed at "00000", so keys differ
                        // only by element positions, alternate digit and map index.
                        oMetaData.OrderKey =
                            "00000" +
                            oMetaData.ElementPos.ToString("00000") +
                            oMetaData.SubElementPos.ToString("00000") +
                            oMetaData.AlternatePos.ToString("0") +
                            oMetaData.MapIndex.ToString("00000");
                    }
                    ((LoopTableEntry)oMetaData.LoopTable).TokenOrder.Add(oMetaData.OrderKey, "T" + oMetaData.Id.ToString());
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException(string.Format("InitializeMapOrderTokens: Token={0}", oToken == null ? "null" : oToken.Id.ToString()), ex);
            }
        }

        /// <summary>
        /// For each loop, adds a TokenOrder key for every direct child loop, built in the same
        /// 21-character layout as the token keys.
        /// </summary>
        private void InitializeMapOrderLoops()
        {
            try
            {
                string sOrderKey;
                foreach (LoopTableEntry oTableParent in loopTables)
                {
                    foreach (LoopTableEntry oTableChild in loopTables)
                    {
                        if (oTableChild.ParentTable == oTableParent)
                        {
                            if (segmentTable.Count > 0)
                            {
                                for (int iLoop = 0; iLoop < segmentTable.Count; iLoop++)
                                {
                                    // A segment entry belongs to the child when its LoopID names
                                    // the child's table, when the child is the transaction node
                                    // and the entry is the transaction start segment, or when the
                                    // entry's path is the hierarchical segment id plus "+" plus
                                    // the child's HL.
                                    if (oTableChild.Name == string.Format("Loop_{0}", segmentTable[iLoop].LoopID) ||
                                        (oTableChild.Name == XML_DATA_TXN_NODE && segmentTable[iLoop].SegPath == this.TransactionStartSegmentID) ||
                                        oEdiStandard.HierarchicalSegmentID + "+" + oTableChild.HL == segmentTable[iLoop].SegPath)
                                    {
                                        // Segment index 12 and LoopID 3 give "00012" +
                                        // "00000000000" + "L" + "0003". The eleven zeros fill the
                                        // element, sub-element and alternate slots of a token key,
                                        // and 'L' stands where a token key starts its map index.
                                        sOrderKey = iLoop.ToString("00000") + "00000000000L" + segmentTable[iLoop].LoopID.ToString("0000");
                                        oTableParent.TokenOrder.Add(sOrderKey, oTableChild.Name);
                                    }
                                }
                            }
                            else
                            {
                                // Without segments the prefix 99999 is used and the child's own Id
                                // fills the last four digits: child 7 gives
                                // "9999900000000000L0007".
                                sOrderKey = "9999900000000000L" + oTableChild.Id.ToString("0000");
                                oTableParent.TokenOrder.Add(sOrderKey, oTableChild.Name);
                            }
                        }
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Only the method name is given as context, since no single token is being
                // handled.
                throw new TokenMapperException("InitializeMapOrderLoops", ex);
            }
        }
        #endregion INITIALIZE BUILDER FUNCTIONS

        #endregion METHODS
    }
}
