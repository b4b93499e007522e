/*
 * Builds and reshapes the tables TokenMapper reads from the active map's XML node: the ordered
 * segment table, the loop tables bound to DataTables of the client DataSet, the DataSet schema
 * with a byte-array FieldStatus column on each table, the consolidation and transformation flags,
 * and the EDI standard with its delimiters. Segment entries form blocks, meaning an entry plus the
 * following entries whose SegPath starts with its path, and the helpers copy such blocks for
 * qualified segments or move whole blocks up or down. The schema must be loaded with FieldStatus
 * before the loop tables are built, since each loop reads that column's ordinal. Other exceptions
 * are wrapped in a TokenMapperException naming the method, while TokenMapperExceptions pass
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Xml;
using EldeNix.Map;
using EldeNix.Tokenizer;
using EldeNix.Utils;

namespace EldeNix.Map
{
    public partial class TokenMapper : ITokenMapper
    {

        #region Utilities
        /// <summary>
        /// Gives each level of a qualified segment path its own block in segmentTable. For every
        /// prefix of the path that has no entry yet, it finds the block of the matching unqualified
        /// path, meaning the entry equal to it plus the following entries that start with it and a
        /// dash. It then inserts a copy of that block whose SegPaths have the unqualified path
        /// replaced by the qualified one. If the unqualified path is not in the table, nothing is
        /// added for that level.
        /// </summary>
        private void AddQualifiedSegment(string QualifiedSegment)
        {
            int iIndex;
            int i;
            int iMatch;
            int iLast;
            int j;
            int iQualifiers;
            //
            SegmentTableEntry newEntry = null;
            List<string> oSegments = new List<string>();
            string sSegmentPart = "";
            string sGroupingPart = "";
            string sSegmentID = "";
            //
            try
            {
                //  Breakup the string at top-level
                iQualifiers = 0;
                sSegmentPart = "";
                // Dashes are split only at brace depth zero, so "AB-{*{CD}x}" gives "AB" and
                // "{*{CD}x}". The last part is added after the loop, so an empty input yields a
                // single empty part.
                foreach (char c in QualifiedSegment)
                {
                    if ((iQualifiers == 0) && (c == '-'))
                    {
                        oSegments.Add(sSegmentPart);
                        sSegmentPart = "";
                    }
                    else
                    {
                        if (c == '{') iQualifiers++;
                        else if (c == '}') iQualifiers--;
                        sSegmentPart += c.ToString();
                    }
                }
                oSegments.Add(sSegmentPart);
                //
                sGroupingPart = "";
                sSegmentID = "";
                sSegmentPart = "";
                foreach (string sSegment in oSegments)
                {
                    // A qualified part holds its segment ID between its first three characters and
                    // its first closing brace, so "{*{CD}x}" yields "CD". A part without braces is
                    // its own ID.
                    iIndex = sSegment.IndexOf('}');
                    if (iIndex < 0)
                    {
                        sSegmentID = sSegment;
                    }
                    else
                    {
                        sSegmentID = sSegment.Substring(3, iIndex - 3);
                    }
                    //
                    if (sGroupingPart.Length > 0) sGroupingPart += "-";
                    // An ID inside braces may repeat the path already walked, and that prefix and
                    // its dash are stripped, so "AB-{*{AB-CD}x}" and "AB-{*{CD}x}" both give "CD".
                    // Afterwards sSegmentPart holds the unqualified path so far, sSegmentID the
                    // qualified prefix plus the new ID ("AB-CD"), and sGroupingPart the full
                    // qualified path ("AB-{*{CD}x}").
                    if (sSegmentID.StartsWith(sSegmentPart))
                    {
                        sSegmentID = sSegmentID.Substring(sSegmentPart.Length);
                        if (sSegmentID.StartsWith("-")) sSegmentID = sSegmentID.Substring(1);
                    }
                    if (sSegmentPart.Length > 0) sSegmentPart += "-";
                    sSegmentPart += sSegmentID;
                    sSegmentID = sGroupingPart + sSegmentID;
                    sGroupingPart += sSegment;
                    //
                    for (i = 0; i < this.segmentTable.Count; i++)
                    {
                        // If this qualified path already has an entry, the level is left alone, so
                        // calling again with the same string adds no second copy.
                        if (this.segmentTable[i].SegPath == sGroupingPart) break;
                    }
                    if (i >= this.segmentTable.Count)
                    {
                        // iLast marks the first entry equal to sSegmentID, and iMatch extends over
                        // the entries right after it that start with sSegmentID plus a dash. The
                        // scan stops at the first entry outside that block.
                        iLast = -1;
                        iMatch = -1;
                        for (i = 0; i < this.segmentTable.Count; i++)
                        {
                            if (iLast == -1)
                            {
                                if (this.segmentTable[i].SegPath == sSegmentID)
                                {
                                    iLast = i;
                                    iMatch = i;
                                }
                            }
                            else
                            {
                                if (!this.segmentTable[i].SegPath.StartsWith(sSegmentID + "-")) break;
                                iMatch = i;
                            }
                        }
                        if (iLast >= 0)
                        {
                            // j lands after any existing qualified copies of this segment, meaning
                            // entries starting with "{*{" plus the ID and "}". The new copy
                            // therefore follows them.
                            for (j = iMatch + 1; j < this.segmentTable.Count; j++)
                            {
                                if (!this.segmentTable[j].SegPath.StartsWith("{*{" + sSegmentID + "}")) break;
                            }
                            // Copying from iMatch back to iLast while always inserting at j keeps
                            // the copy in table order, because each insert pushes the
                            // earlier-inserted entries forward. For "{*{AB}x}" with entries "AB"
                            // and "AB-CD", the copies "{*{AB}x}" and "{*{AB}x}-CD" end up in that
                            // order.
                            for (i = iMatch; i >= iLast; i--)
                            {
                                newEntry = new SegmentTableEntry();
                                newEntry.LoopLevel = this.segmentTable[i].LoopLevel;
                                // The copy of the loop's own head entry loses its loop flag and
                                // gets LoopID 0. Every other copied entry keeps the source's flag
                                // and ID.
                                if ((this.segmentTable[i].LoopFlag) && (this.segmentTable[i].UnqualifiedSegPath == sSegmentID))
                                {
                                    newEntry.LoopFlag = false;
                                    newEntry.LoopID = 0;
                                }
                                else
                                {
                                    newEntry.LoopFlag = this.segmentTable[i].LoopFlag;
                                    newEntry.LoopID = this.segmentTable[i].LoopID;
                                }
                                newEntry.SegPath = this.segmentTable[i].SegPath.Replace(sSegmentID, sGroupingPart);
                                //
                                this.segmentTable.Insert(j, newEntry);
                            }
                        }
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception Ex)
            {
                throw new TokenMapperException("AddQualifiedSegment", Ex);
            }
        }
        //
        private void MoveSegmentEntriesUp(int iIndex1, int iIndex2)
        {
            // Moves the block at iIndex2 so that it begins at iIndex1, keeping its order. This
            // expects iIndex1 <= iIndex2: each removal plus earlier insert leaves the next block
            // entry at iIndex2 + i again. For example, [A, B, B-1] with (0, 1) becomes [B, B-1,
            // A].
            SegmentTableEntry entry;
            //
            try
            {
                int i;
                string sPrefix = this.segmentTable[iIndex2].SegPath;
                for (i = 0; (i + iIndex2) < this.segmentTable.Count; i++)
                {
                    entry = this.segmentTable[iIndex2 + i];
                    if (!entry.SegPath.StartsWith(sPrefix)) break;
                    this.segmentTable.Remove(entry);
                    this.segmentTable.Insert(iIndex1 + i, entry);
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception Ex)
            {
                throw new TokenMapperException("MoveSegmentEntriesUp", Ex);
            }
        }
        //
        private void MoveSegmentEntriesDown(int iIndex1, int iIndex2)
        {
            // Moves the block starting at iIndex1 so that it sits directly after the block
            // starting at iIndex2. This expects iIndex1 < iIndex2, with the two blocks not
            // overlapping.
            int i;
            int iCount1;
            int iCount2;
            SegmentTableEntry entry;
            string sPrefix;
            //
            iCount1 = 0;
            iCount2 = 0;
            try
            {
                sPrefix = segmentTable[iIndex2].SegPath;
                for (iCount2 = 0; (iIndex2 + iCount2) < segmentTable.Count; iCount2++)
                {
                    if (!segmentTable[iIndex2 + iCount2].SegPath.StartsWith(sPrefix)) break;
                }
                // iIndex2 now points at the last entry of its block.
                iIndex2 = iIndex2 + iCount2 - 1;
                //
                sPrefix = segmentTable[iIndex1].SegPath;
                for (iCount1 = 0; (iIndex1 + iCount1) < segmentTable.Count; iCount1++)
                {
                    if (!this.segmentTable[iIndex1 + iCount1].SegPath.StartsWith(sPrefix)) break;
                }
                //
                sPrefix = this.segmentTable[iIndex1].SegPath;
                // Each pass takes the current head of the first block at iIndex1 and inserts it at
                // iIndex2. The removal shifts the second block one place left, so the moved
                // entries land after it in their original order. For example, [A, A-1, B, B-1,
                // B-2] with (0, 2) sets iIndex2 to 4 and iCount1 to 2, giving [B, B-1, B-2, A,
                // A-1].
                for (i = 0; i < iCount1; i++)
                {
                    if (!this.segmentTable[iIndex1].SegPath.StartsWith(sPrefix)) break;
                    entry = this.segmentTable[iIndex1];
                    this.segmentTable.RemoveAt(iIndex1);
                    this.segmentTable.Insert(iIndex2, entry);
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception Ex)
            {
                throw new TokenMapperException("MoveSegmentEntriesDown", Ex);
            }
        }
        //
        private void TestDependencies(TokenTableEntry token, ref bool TopLevel, ref bool Display, ref bool Report)
        {
            // Walks the calculated tokens that depend on token, both directly and through their
            // own dependents, and only ever clears the flags the caller passes in. TopLevel turns
            // false for a constant or when any calculated token depends on it. Display and Report
            // turn false when such a dependent has editor or print output. A dependent that token
            // itself depends on is not recursed into, so a direct two-way pair does not loop.
            bool FoundLoop;
            try
            {
                if (token.DataType == DataFormat.Constant)
                {
                    TopLevel = false;
                }
                else
                {
                    foreach (TokenDependency Possible in this.CalculationDependancies)
                    {
                        if (Possible.DependsOn == token.Id)
                        {
                            // Only a dependent that FindToken returns and whose Calculation is
                            // non-empty counts.
                            TokenTableEntry lookout = (TokenTableEntry)this.FindToken(Possible.TokenId);
                            if ((lookout != null) && (lookout.Calculation.Length > 0))
                            {
                                TopLevel = false;
                                if ((lookout.EditorType != EditorStyle.NoOutput) && (Display == true)) Display = false;
                                if ((lookout.PrintLocation != FieldPlacement.NoOutput) && (Report == true)) Report = false;
                                FoundLoop = false;
                                foreach (TokenDependency Possible2 in this.CalculationDependancies)
                                {
                                    if ((Possible2.TokenId == token.Id) && (Possible2.DependsOn == Possible.TokenId))
                                    {
                                        FoundLoop = true;
                                        break;
                                    }
                                }
                                if (!FoundLoop)
                                {
                                    this.TestDependencies(lookout, ref TopLevel, ref Display, ref Report);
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
            catch (Exception Ex)
            {
                throw new TokenMapperException("TestDependencies", Ex);
            }
        }
        //
        private void InitializeStandard(string EDIStandard)
        {
            // The standard is looked up by name with IdentifyStandard.x12Std as the second
            // argument. All delimiter and decimal-mark fields are reset to null so that none carry
            // over from an earlier initialization.
            this.oEdiStandard = IdentifyStandard.GetStandardByName(EDIStandard, IdentifyStandard.x12Std);
            this.sSegmentDelimiter = null;
            this.sElementDelimiter = null;
            this.sSubElementDelimiter = null;
            this.sRepetitionSeparator = null;
            this.sReleaseCharacter = null;
            this.sDecimalMark = null;
        }
        //
        private void InitializeMapConsolidation()
        {
            XmlNode node;
            XmlElement element;
            //
            try
            {
                // this is hacky, but we need some way to capture the Consolidation and Transformation settings
                // for older maps.  either the 2.03 or the 2.04 version transformation setting should work for all older maps
                if (string.Compare(this.FileVersion, "03.01.00.02") < 0)
                {
                    this.eConsolidationExecution = Map.ConsolidationExecution.Get;
                    this.eTransformationExecution = Map.TransformationExecution.Get;
                }
                else
                {
                    this.eConsolidationExecution = Map.ConsolidationExecution.Never;
                    this.eTransformationExecution = Map.TransformationExecution.Never;
                    //
                    element = this.oActiveMapNode["ConsolidateOnGet"];
                    node = element;
                    if ((element != null) && (node.InnerText == "true"))
                        this.eConsolidationExecution |= Map.ConsolidationExecution.Get;
                    //
                    element = this.oActiveMapNode["ConsolidateOnTurnaround"];
                    node = element;
                    if ((element != null) && (node.InnerText == "true"))
                        this.eConsolidationExecution |= Map.ConsolidationExecution.Turnaround;
                    //
                    element = this.oActiveMapNode["ConsolidateOnImport"];
                    node = element;
                    if ((element != null) && (node.InnerText == "true"))
                        this.eConsolidationExecution |= Map.ConsolidationExecution.Import;
                    //
                    element = this.oActiveMapNode["TransformOnGet"];
                    node = element;
                    if ((element != null) && (node.InnerText == "true"))
                        this.eTransformationExecution |= Map.TransformationExecution.Get;
                    //
                    element = this.oActiveMapNode["TransformOnTurnaround"];
                    node = element;
                    if ((element != null) && (node.InnerText == "true"))
                        this.eTransformationExecution |= Map.TransformationExecution.Turnaround;
                    //
                    element = this.oActiveMapNode["TransformOnImport"];
                    node = element;
                    if ((element != null) && (node.InnerText == "true"))
                        this.eTransformationExecution |= Map.TransformationExecution.Import;
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception Ex)
            {
                throw new TokenMapperException("InitializeMapConsolidation", Ex);
            }
        }
        //
        private void InitializeMapFieldStatus()
        {
            foreach (DataTable table in this.oClientDataSet.Tables)
            {
                // DataColumnCollection.Add throws if a table already has a FieldStatus column, so
                // this can run only once per loaded schema. The loop tables later read this
                // column's ordinal.
                table.Columns.Add("FieldStatus", System.Type.GetType("System.Byte[]")).ColumnMapping = System.Data.MappingType.Attribute;
            }
        }
        //
        private void InitializeMapSchema()
        {
            try
            {
                // Without a DataSetSchema element, the schema is requested through RequestSchema
                // and no FieldStatus columns are added here. Otherwise the schema is read from
                // that element and FieldStatus is then added to each table.
                if (this.oActiveMapNode["DataSetSchema"] == null)
                {
                    TokenMapperEventArgs e = new TokenMapperEventArgs(this.BuildRequest("Schema", ""));
                    RequestSchema(e);
                }
                else
                {
                    this.oClientDataSet.ReadXmlSchema(new XmlNodeReader(this.oActiveMapNode["DataSetSchema"]));
                    this.InitializeMapFieldStatus();
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception Ex)
            {
                throw new TokenMapperException("InitializeMapSchema", Ex);
            }
        }
        //
        private void InitializeMapSegmentTable()
        {
            SegmentTableEntry segEntry;
            XmlNode node = null;
            //
            try
            {
                this.segmentTable.Clear();
                // The inner catch swallows any failure while reading and leaves the table empty
                // instead of throwing. Such failures include a missing Segments element, a child
                // that is not an element, a missing attribute, or a non-numeric LoopID or
                // LoopLevel.
                try
                {
                    foreach (System.Xml.XmlElement segNode in this.oActiveMapNode["Segments"].ChildNodes)
                    {
                        node = segNode;
                        segEntry = new SegmentTableEntry();
                        segEntry.LoopID = Convert.ToInt32(segNode.Attributes["LoopID"].InnerText);
                        segEntry.LoopLevel = Convert.ToInt32(segNode.Attributes["LoopLevel"].InnerText);
                        // LoopFlag is true only for the exact text "True".
                        segEntry.LoopFlag = (segNode.Attributes["LoopFlag"].InnerText == "True");
                        segEntry.SegPath = segNode.Attributes["SegPath"].InnerText;

                        this.segmentTable.Add(segEntry);
                    }
                }
                catch { this.segmentTable.Clear(); }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception Ex)
            {
                throw new TokenMapperException(string.Format("InitializeMapSegmentTable: segment=\"{0}\"", ((node == null) ? "null" : node.OuterXml)), Ex);
            }
        }
        //
        private void InitializeMapLoopTables()
        {
            // Rebuilds loopTables from the map's Loops/Loop elements and empties loopStack. Each
            // entry is appended before it is filled, so loopTables[i] is the entry for list
            // position i. It is bound to the DataSet table named by its Node attribute, whose
            // FieldStatus column must already exist. The Id, Node, Name and Path attributes are
            // required, while HL, Required, TurnaroundCopies and TurnaroundBlankRows are optional.
            XmlNodeList oLoopList;
            XmlNode node = null;
            XmlNode tmpNode;
            int i;
            int iTemp = 0;
            int itemLoopId = -1;
            //
            try
            {
                // From Map definition
                oLoopList = this.oActiveMapNode.SelectNodes("Loops/Loop");
                this.loopTables.Clear();
                this.loopStack.Clear();
                //
                for (i = 0; i < oLoopList.Count; i++)
                {
                    node = oLoopList[i];
                    LoopTableEntry entry = new LoopTableEntry(this);
                    this.loopTables.Add(entry);

                    entry.Id = Convert.ToInt32(oLoopList[i].Attributes["Id"].InnerText);
                    entry.Name = oLoopList[i].Attributes["Node"].InnerText;
                    // Title is the upper-cased Name attribute. The entry's Name holds the Node
                    // attribute and names both the DataTable and the identity field; for example,
                    // Node "X" gives "X_Id".
                    entry.Title = oLoopList[i].Attributes["Name"].InnerText.ToUpper();
                    entry.Path = oLoopList[i].Attributes["Path"].InnerText;
                    tmpNode = oLoopList[i].Attributes["HL"];
                    if (tmpNode != null) entry.HL = tmpNode.InnerText;
                    tmpNode = oLoopList[i].Attributes["Required"];
                    if (tmpNode != null) entry.Required = Convert.ToBoolean(tmpNode.InnerText);
                    tmpNode = oLoopList[i].Attributes["TurnaroundCopies"];
                    if (tmpNode != null) entry.TurnaroundCopies = Convert.ToInt32(tmpNode.InnerText);
                    tmpNode = oLoopList[i].Attributes["TurnaroundBlankRows"];
                    if (tmpNode != null) entry.TurnaroundBlankRows = Convert.ToInt32(tmpNode.InnerText);
                    entry.ThisIndex = i;
                    entry.ParentTable = null;
                    entry.Table = this.oClientDataSet.Tables[this.loopTables[i].Name];
                    entry.IdentityField = string.Format("{0}_Id", this.loopTables[i].Name);
                    entry.FieldStatusIndex = entry.Table.Columns["FieldStatus"].Ordinal;
                    if (entry.Title == "ITEM") itemLoopId = this.loopTables[i].Id;
                    // Loops with Id 0, other than the XML_DATA_TXN_NODE one, get -1, -2 and so on
                    // in list order, so their Ids differ from one another.
                    if ((entry.Id == 0) && (entry.Name != XML_DATA_TXN_NODE)) entry.Id = --iTemp;
                    if (oLoopList[i].Attributes["Path"].InnerText != "")
                    {
                        // The parent is the loop whose Path plus "/" plus this loop's Node equals
                        // this loop's Path; for example, Path "X/Y" with Node "Y" finds the loop
                        // with Path "X". loopTables[j] exists only for j up to i, so a parent must
                        // come before its children in the list. With several matches, the last one
                        // wins.
                        for (int j = 0; j < oLoopList.Count; j++)
                        {
                            if ((string.Format("{0}/{1}", oLoopList[j].Attributes["Path"].InnerText, oLoopList[i].Attributes["Node"].InnerText)) == oLoopList[i].Attributes["Path"].InnerText)
                                entry.ParentTable = this.loopTables[j];
                        }
                    }
                }
                // When no loop is titled ITEM, any loop with Id 100 and an empty title is given
                // that title.
                if (itemLoopId == -1)
                {
                    foreach (LoopTableEntry loop in this.loopTables)
                    {
                        if ((loop.Id == 100) && (loop.Title.Length == 0)) loop.Title = "ITEM";
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception Ex)
            {
                // The wrapped error names the loop element being read, or "null" if the failure
                // came before the first element.
                throw new TokenMapperException(string.Format("InitializeMapLoopTables: loop=\"{0}\"", ((node == null) ? "null" : node.OuterXml)), Ex);
            }
        }
        #endregion
    }
}
