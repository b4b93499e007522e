/*
 * Builds XML under the current transaction node from the sections of a legacy SPJ map: the header,
 * the segment table, token definitions with their defaults and list values, map-tree settings,
 * element conditions and global calculations. Each parser rewinds its stream, reads delimited
 * entries through LegacyIO.SPJReadDelimString until an empty string or a section end marker, and
 * splits them on commas. Lookups go by "T" plus the token ID, the key under which
 * CreateTokenProperties fills TokenNodeList, so the token definitions must be parsed before
 * map-tree settings and element conditions can attach to them. ParseSPJSegTable resets and fills
 * the shared sSegments array, whose loop entries ParseSPJMapTree later marks as required. Parsing
 * errors are rethrown as a new exception whose message names the method and the entry being read;
 * CreateTokenAliases is the exception and shows its errors in a message box.
 */
namespace EldeNix.Map
{

    using System;
    using System.IO;
    using System.Data;
    using System.Xml;
    using System.Collections.Generic;

    public partial class SpjParser
    {
        #region Spj File Handler methods
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Recursively parsing the map tree, this fills in the data required for the map tree nodes in the resulting document
        /// </summary>
        /// <param name="streamSpj">The stream to read the data from</param>
        private void ParseSPJMapTree(Stream streamSpj)
        {
            XmlNode xmlCurrentToken = null;
            XmlNode xmlAttrib = null;
            int iCurSegment;
            // Declared outside the try block so the catch handler can report the entry that was
            // being read when the failure happened.
            string sReading = "";

            // A null stream means the section is absent, and the document is left unchanged.
            if ( streamSpj == null )
                    return;
            try
            {
                // Rewinds the stream so the section is always read from its start, whatever an
                // earlier parser left the position at.
                streamSpj.Position = 0;
                // Reading stops at the first empty string the reader returns.
                while( ( sReading = LegacyIO.SPJReadDelimString( streamSpj ) ) != "" )
                {
                    // Fields are split on plain commas with no quoting, so only fields passed
                    // through SPJDecodeString can carry encoded text.
                    string[] sDataArray = sReading.Split( new char[] {','});

                    // The first field selects the record kind: "-" is skipped, "*" carries a
                    // loop's required flag, and any other value is treated as a token ID.
                    switch (sDataArray[0])
                    {
                        case "-":
                            break;
                        case "*":
                            // Find the loop this token belongs to (yuck!)
                            if (sDataArray[6] == "True" )
                            {
                                // Only a field 6 of exactly "True" is applied, so a "False" record
                                // never clears a flag and the "False" default set by
                                // ParseSPJSegTable stays. The scan stops at the first slot whose
                                // Segment is empty, which marks the end of the slots that
                                // ParseSPJSegTable filled. Every filled slot whose LoopId equals
                                // field 5 is updated, not just the first one.
                                for( iCurSegment = 0;
                                iCurSegment < sSegments.GetLength( 0 ) && sSegments[iCurSegment].Segment != "";
                                iCurSegment ++ )
                                {
                                    if( sDataArray[5] == sSegments[iCurSegment].LoopId )
                                    {
                                        sSegments[iCurSegment].Required = sDataArray[6];
                                    }
                                }
                            }
                            break;

                        default:
                        {
                            // Unknown token IDs return no node, and the record is skipped without
                            // an error.
                            xmlCurrentToken = FindTokenNode( "T"+sDataArray[0] );
                            if( xmlCurrentToken != null )
                            {
                                // Field 1 is decoded and stored only when it is non-empty. Each
                                // field index also indexes sMapTreeProperties for its attribute
                                // name.
                                if( sDataArray[1].Length != 0 )
                                {
                                    xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute( sMapTreeProperties[1] );
                                    xmlAttrib.InnerText = LegacyIO.SPJDecodeString( sDataArray[1] );
                                    xmlCurrentToken.Attributes.SetNamedItem( xmlAttrib );
                                }
                                // Fields 2 and 3 are always stored as raw text, even when they are
                                // empty.
                                xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute( sMapTreeProperties[2] );
                                xmlAttrib.InnerText = sDataArray[2];
                                xmlCurrentToken.Attributes.SetNamedItem( xmlAttrib );
                                xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute( sMapTreeProperties[3] );
                                xmlAttrib.InnerText = sDataArray[3];
                                xmlCurrentToken.Attributes.SetNamedItem( xmlAttrib );
                                // The comparison ignores case. The attribute is added only for
                                // "true", so a missing attribute means false.
                                if( sDataArray[4].ToLower() == "true" )
                                {
                                    xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute( sMapTreeProperties[4] );
                                    xmlAttrib.InnerText = "true";
                                    xmlCurrentToken.Attributes.SetNamedItem( xmlAttrib );
                                }

                                // Next Gen Export Stuff

                                if (sDataArray.Length > 7)
                                {
                                    // Any record with more than seven fields switches the whole
                                    // parser into the next-gen format. The flag is never cleared
                                    // here. For field 7, the value "0" counts as unset and writes
                                    // no attribute.
                                    _bNextGenFormat = true;
                                    if (sDataArray[7] != "0")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[7]);
                                        xmlAttrib.InnerText = sDataArray[7];
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                                // Fields 8, 9, 11 and 12 are optional flags handled like field 4:
                                // an attribute is added only when the value is "true", ignoring
                                // case.
                                if (sDataArray.Length > 8)
                                {
                                    if (sDataArray[8].ToLower() == "true")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[8]);
                                        xmlAttrib.InnerText = "true";
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                                if (sDataArray.Length > 9)
                                {
                                    if (sDataArray[9].ToLower() == "true")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[9]);
                                        xmlAttrib.InnerText = "true";
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                                // Field 10 is copied as text unless it is "0".
                                if (sDataArray.Length > 10)
                                {
                                    if (sDataArray[10] != "0")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[10]);
                                        xmlAttrib.InnerText = sDataArray[10];
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                                if (sDataArray.Length > 11)
                                {
                                    if (sDataArray[11].ToLower() == "true")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[11]);
                                        xmlAttrib.InnerText = "true";
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                                if (sDataArray.Length > 12)
                                {
                                    if (sDataArray[12].ToLower() == "true")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[12]);
                                        xmlAttrib.InnerText = "true";
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                                // Fields 13 and 14 are written as a pair and gated by field 13, so
                                // the record needs more than 14 fields. A record with exactly 14
                                // fields (indices 0 to 13) therefore skips field 13 entirely.
                                if (sDataArray.Length > 14)
                                {
                                    if (sDataArray[13] != "0")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[13]);
                                        xmlAttrib.InnerText = sDataArray[13];
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[14]);
                                        xmlAttrib.InnerText = sDataArray[14];
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                                // Field 15 is copied unless it is "0". Fields 5 and 6 are never
                                // stored on tokens.
                                if (sDataArray.Length > 15)
                                {
                                    if (sDataArray[15] != "0")
                                    {
                                        xmlAttrib = xmlCurrentToken.OwnerDocument.CreateAttribute(sMapTreeProperties[15]);
                                        xmlAttrib.InnerText = sDataArray[15];
                                        xmlCurrentToken.Attributes.SetNamedItem(xmlAttrib);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            } catch (Exception ex )
            {
                // Any failure, including an index error from a record with too few fields, is
                // replaced by a new exception built from the method name and the raw entry.
                throw new Exception( AssembleErrorMessage(ex, "ParseSPJMapTree", "Entry="+sReading ));
            }
        }

        //--------------------------------------------------------------------------------

        /// <summary>
        /// Parse the SPJ map header.  This fills in the top level map data for FunctionalGroup and Transaction Control elements
        /// </summary>
        /// <param name="SPJMapHeader">The origional source file for the map</param>
        private void ParseSPJMapHeader(Stream SPJMapHeader)
        {
            // Header values are positional: the nth value read becomes an element named by
            // sMapHeaderProperties[n].
            int iCurHeader;
            string sReading = "";
            XmlNode xmlNode = null;

            if( SPJMapHeader == null )
                return;
            try
            {
                // Rewinds the stream so the header is read from its start.
                SPJMapHeader.Position = 0;
                for( iCurHeader = 0; iCurHeader < sMapHeaderProperties.Length; iCurHeader++ )
                {
                    // Checked before each read, so a short header yields fewer elements instead of
                    // a read past the end.
                    if( SPJMapHeader.Position >= SPJMapHeader.Length )
                        break;

                    sReading = LegacyIO.SPJReadDelimString( SPJMapHeader );
                    // An element is created for every index, but it is appended only in the
                    // branches below. A flag at indices 18 to 23 that is not "1" is dropped.
                    xmlNode = xmlCurrentTxn.OwnerDocument.CreateElement( sMapHeaderProperties[iCurHeader] );
                    // Index 13 is the direction: "1" maps to Outgoing, "2" to Incoming, and
                    // anything else to Static.
                    if( iCurHeader == 13 )
                    {
                        switch( sReading )
                        {
                            case "1":
                                xmlNode.InnerText = "Outgoing";
                                break;
                            case "2":
                                xmlNode.InnerText = "Incoming";
                                break;
                            default:
                                xmlNode.InnerText = "Static";
                                break;
                        }
                        xmlCurrentTxn.AppendChild( xmlNode );
                        // Values up to and including "ENDFLAGS" are consumed and ignored, so the
                        // next header index lines up with the value after that marker. The loop
                        // also ends when the stream runs out.
                        while( sReading != "ENDFLAGS" )
                        {
                            sReading = LegacyIO.SPJReadDelimString( SPJMapHeader );
                            if( SPJMapHeader.Position >= SPJMapHeader.Length )
                                break;
                        }
                    }
                    else if( iCurHeader >= 18 && iCurHeader <= 23 )
                    {
                        // Flags at indices 18 to 23 produce an element with "true" only when the
                        // value is "1", so a missing element means false.
                        if( sReading == "1" )
                        {
                            xmlNode.InnerText = "true";
                            xmlCurrentTxn.AppendChild( xmlNode );
                        }
                    }
                    else
                    {
                        xmlNode.InnerText = sReading;
                        xmlCurrentTxn.AppendChild( xmlNode );
                    }
                }
                // The Name attribute copies the TransDesc element. If TransDesc is missing,
                // SelectSingleNode returns null, and the resulting exception is wrapped below.
                xmlNode = xmlCurrentTxn.OwnerDocument.CreateAttribute("Name");
                xmlNode.InnerText = xmlCurrentTxn.SelectSingleNode("TransDesc").InnerText;
                xmlCurrentTxn.Attributes.SetNamedItem( xmlNode );

                // The plug-in name joins EDFPrefix from the parent node with Standard, X12Version
                // and TransNum, separated by underscores. With prefix "ABC", standard "X", version
                // "4010", number "850" and an empty suffix, the result is "ABC_X_4010_850". If any
                // of these elements is missing, the indexer returns null and the failure is
                // wrapped below.
                xmlNode = xmlCurrentTxn.OwnerDocument.CreateElement("TransPlugInName");
                xmlNode.InnerText = xmlCurrentTxn.ParentNode["EDFPrefix"].InnerText+"_"+xmlCurrentTxn["Standard"].InnerText+"_"+xmlCurrentTxn["X12Version"].InnerText+"_"+xmlCurrentTxn["TransNum"].InnerText;
                // The suffix is appended only when it is non-empty, which avoids a trailing
                // underscore.
                if (xmlCurrentTxn["EDFSuffix"].InnerText != "")
                    xmlNode.InnerText += "_" + xmlCurrentTxn["EDFSuffix"].InnerText;
                xmlCurrentTxn.AppendChild(xmlNode);

            } catch (Exception ex )
            {
                // Reports the last header value read together with the method name.
                throw new Exception( AssembleErrorMessage(ex, "ParseSPJMapHeader", "HeaderData="+sReading ));
            }

        }

        //--------------------------------------------------------------------------------

        /// <summary>
        /// This method parses the Element Conditions from the Map Defaults (Header) section of the legacy map.
        /// </summary>
        /// 
        /// <remarks>
        /// Element conditions are only handled currently for conditions 0 and 64. Condition 0 is for required elements, and 64 is for
        /// element qualifiers.
        /// </remarks>
        /// 
        /// <param name="streamSpj">The map file to parse</param>
        private void ParseSPJEleConds(Stream streamSpj)
        {
            // Kept outside the try block so the catch handler can include the failing entry.
            string sFullEntry = "";

            if( streamSpj == null )
                return;
            try
            {
                streamSpj.Position = 0;
                string[] sEntry;
                int i;
                XmlNode xmlCondition;
                XmlNode xmlAttribute;
                XmlNode xmlParent;

                // All new nodes come from the transaction's owner document so they can be appended
                // under it.
                XmlDocument xmlDoc = xmlCurrentTxn.OwnerDocument;

                // The Conditions container is appended even when the section yields no conditions,
                // but not when the stream is null.
                xmlParent = xmlDoc.CreateElement( "Conditions" );
                xmlCurrentTxn.AppendChild( xmlParent );
                // Reads entries until the reader returns an empty string.
                while( ( sFullEntry = LegacyIO.SPJReadDelimString( streamSpj ) ) != "" )
                {
                    // Some smarts just for dealing with EDI Records which don't have a 
                    // qualifier like "EDI Record Name to use" etc.
                    if (sFullEntry == "{ISA}")
                        continue;

                    // Field 1 holds the condition code, and only codes "0" and "64" produce
                    // output. Other codes, such as calculations, are skipped.
                    sEntry = sFullEntry.Split(new char[] { ',' });
                    switch (sEntry[1])
                    {
                        case "0":       // Required
                            // The token is looked up by field 3 with the "T" prefix added, as
                            // used for the token index.
                            xmlCondition = FindTokenNode("T" + sEntry[3]);
                            // The attribute is spelled "Manditory", so anything reading it must
                            // use the same spelling. Tokens that cannot be found are skipped.
                            if (xmlCondition != null)
                            {
                                xmlAttribute = xmlDoc.CreateAttribute("Manditory");
                                xmlAttribute.InnerText = "true";
                                xmlCondition.Attributes.SetNamedItem(xmlAttribute);
                            }
                            // The entry is finished, so the loop moves on to the next one.
                            continue;

                        case "64":     // Condition
                            // The condition text joins field 2 through the second-to-last field
                            // with commas, and the last field is dropped. For the entry
                            // "x,64,A,B,C,D", the text becomes "A,B,C".
                            xmlCondition = xmlDoc.CreateElement("Condition");
                            xmlCondition.InnerText = sEntry[2];
                            i = 3;
                            while (i < sEntry.Length-1)
                            {
                                xmlCondition.InnerText = xmlCondition.InnerText + "," + sEntry[i];
                                ++i;
                            }
                            // Conditions are appended in the order they are read.
                            xmlParent.AppendChild( xmlCondition );
                            continue;

                        default:
                            continue;
                    }
                }
            } catch (Exception ex )
            {
                throw new Exception( AssembleErrorMessage(ex, "ParseSPJEleConds", "Entry="+sFullEntry ));
            }
        }

        /// <summary>
        /// Global Conditions parser. Same as the Element Conditions parser except these are different and apply on every EDI transaction.
        /// </summary>
        /// 
        /// <remarks>
        /// This section to parse is $$MAP GLOBAL CONDITIONS(S) $$MAP GLOB CON(S)$$
        /// This ONLY handles the Element Qualifier. Other things aren't currently parsed like Calculations and math stuff. This section is for the header section only usually
        /// EDI Messages.
        /// </remarks>
        /// <param name="streamSpj">File handle for the .spj map file to parse. Note that this is the main file and not one of the legacy break outs.</param>
        private void ParseSPJGlobalConds(Stream streamSpj)
        {
            // Kept outside the try block so the catch handler can report the failing entry.
            string reading = "";

            if( streamSpj == null )
                return;

            try
            {
                streamSpj.Position = 0;
                string[] entry;
                XmlNode xmlCondition;
                XmlNode xmlParent;

                XmlDocument xmlDoc = xmlCurrentTxn.OwnerDocument;

                // A single Calculations container is appended for each call, even if the section
                // is empty.
                xmlParent = xmlDoc.CreateElement( "Calculations" );
                xmlCurrentTxn.AppendChild( xmlParent );
                while( ( reading = LegacyIO.SPJReadDelimString( streamSpj ) ) != "" )
                {
                    // Each entry becomes one Calculation of the form "field0=field1", and any
                    // further fields are ignored. For example, "TOTAL,5" becomes "TOTAL=5". An
                    // entry with no comma fails on entry[1] and is wrapped below.
                    entry = reading.Split(new char[]{','});
                    xmlCondition = xmlDoc.CreateElement( "Calculation" );
                    xmlCondition.InnerText = entry[0]+"="+entry[1];
                    xmlParent.AppendChild( xmlCondition );
                }
            } catch (Exception ex )
            {
                throw new Exception( AssembleErrorMessage(ex, "ParseSPJGlobalConds", "Entry="+reading ));
            }
        }

        //--------------------------------------------------------------------------------

        private bool IsAllaDexSegment(string SegName)
        {
            // Returns false for every name, so ParseSPJSegTable always creates a Segment element
            // and writes all of its attributes.
            return false;
        }

        /// <summary>
        /// Parse the SPJ segment Table, which was optionally used in the legacy converter for local automatic overriding loops
        /// </summary>
        /// <param name="streamSpj"></param>
        private void ParseSPJSegTable(Stream streamSpj)
        {
            // iSegLevel holds the previous record's nesting level, iSegMax holds the current
            // record's level, and sHDot holds the dash-joined path of open loop-start segments,
            // such as "-N1".
            int iCurSegment;
            int iCurPrior;
            int iCurSegParent;
            int iAt;
            string sHDot;
            int iSegLevel;
            int iSegMax;
            string sReading = "";
            string[] sDataArray;
            XmlNode xmlSegmentsCreateNode = null;
            XmlNode xmlSegments = null;
            XmlNode xmlSegment = null;

            XmlAttribute xmlAttrib = null;

            if( streamSpj == null )
                return;

            // Every slot of sSegments is reset, and missing slots are created. An empty Segment
            // marks a slot as unused, which is where ParseSPJMapTree stops its scan. Required
            // starts as "False" until a map-tree record sets it.
            for(  iCurSegment = 0; iCurSegment < sSegments.GetLength( 0 ); iCurSegment++ )
            {
                if( sSegments[iCurSegment] == null )
                    sSegments[iCurSegment] = new SegmentData();

                sSegments[iCurSegment].Segment = "";
                sSegments[iCurSegment].LoopId = "";
                sSegments[iCurSegment].Path = "";
                sSegments[iCurSegment].Name = "";
                sSegments[iCurSegment].Required = "False";
                sSegments[iCurSegment].TurnaroundCopies = "";
                sSegments[iCurSegment].TurnaroundBlanks = "";
            }
            // Position and loop state restart for every table parse.
            iCurSegment = 0;
            iAt = 0;
            sHDot = "";
            iSegLevel = 0;
            try
            {
                streamSpj.Position = 0;

                XmlDocument xmlDoc = xmlCurrentTxn.OwnerDocument;

                // xmlSegmentsCreateNode and xmlSegments refer to the same element: one carries the
                // attribute and the other receives the children.
                xmlSegmentsCreateNode = xmlDoc.CreateElement( "Segments" );
                xmlCurrentTxn.AppendChild( xmlSegmentsCreateNode );
                xmlSegments = xmlSegmentsCreateNode;
                // The first entry is consumed as the lock record before the loop, so it is never
                // parsed as a segment.
                sReading = LegacyIO.SPJReadDelimString( streamSpj );    // Old TableLock.

                // Add a property "AutoGenerate" to the segments element to describe if the segments element should be overwritten
                // when using the map generator

                xmlAttrib = xmlDoc.CreateAttribute( "AutoGenerate" );
                // Only exactly "TableLock=0" gives "True". Any other first entry gives "False",
                // and that entry is still not parsed as a segment.
                if( sReading == "TableLock=0" )
                    xmlAttrib.InnerText = "True";
                else
                    xmlAttrib.InnerText = "False";
                xmlSegmentsCreateNode.Attributes.SetNamedItem( xmlAttrib );

                // Each later entry describes one segment in table order and fills the sSegments
                // slot with the same index.
                while( ( sReading = LegacyIO.SPJReadDelimString( streamSpj ) ) != "" )
                {
                    sDataArray = sReading.Split(new char[] {','});
                    // Field 1 is the segment's nesting level. A non-numeric value throws, and the
                    // failure is wrapped below.
                    iSegMax = Convert.ToInt32(sDataArray[1]);

                    // Add the node to the tree
                    if( !IsAllaDexSegment(sDataArray[0]) )
                    {
                        // The element is appended before its attributes are set, so the attribute
                        // loop below writes to this node.
                        xmlSegment = xmlDoc.CreateElement( "Segment" );
                        xmlSegments.AppendChild( xmlSegment );
                    }

                    // Process the data for the segment for a path and loop id and segment data array.
                    sSegments[iCurSegment].LoopId = "0";
                    // The envelope segments ISA, GS, GE and IEA sit directly under the header
                    // path. All other segments sit under the header and transaction path until a
                    // loop below replaces the path.
                    if (sDataArray[0] == "ISA" || sDataArray[0] == "GS" || sDataArray[0] == "GE" || sDataArray[0] == "IEA")
                    {
                        sSegments[iCurSegment].Path = sHeaderNode;
                    }
                    else 
                    {
                        sSegments[iCurSegment].Path = string.Format("{0}/{1}", sHeaderNode, sTransactionNode);
                    }

                    // Field 2 "T" marks a loop-start segment. A loop start that does not go deeper
                    // than the current level first raises the level by one, so the previous loop
                    // at that level is closed below.
                    if (sDataArray[2] == "T" && sDataArray[0] != "ISA" && iSegMax <= iSegLevel)
                    {
                        iSegLevel++;
                    }

                    // The difference between the levels is the number of open loops to close, and
                    // each one strips the last "-name" from sHDot. With sHDot "-N1" and level 1, a
                    // new N1 loop start at level 1 raises the level to 2, closes one loop and
                    // leaves sHDot empty.
                    iCurPrior = iSegLevel - iSegMax;
                    for (iCurSegParent = 0; iCurSegParent < iCurPrior; iCurSegParent++)
                    {
                        iAt = sHDot.LastIndexOf("-");
                        sHDot = sHDot.Substring(0, iAt);
                    }

                    // Searches backwards for the nearest earlier slot whose Segment equals sHDot,
                    // the start of the open loop, and inherits its LoopId and Path. For an "HL+"
                    // record, the search instead matches an earlier slot whose Segment minus its
                    // leading dash equals the name up to its last "+". For example, "HL+20+22"
                    // inherits from "HL+20". If nothing matches, LoopId stays "0" and the path is
                    // the default.
                    for (iCurPrior = iCurSegment - 1; iCurPrior >= 0; iCurPrior--)
                    {
                        if (sDataArray[0].Length > 2 && sDataArray[0].Substring(0, 3) == "HL+")
                        {
                            // HL segments are actually a little bit easier to handle as the map documentation specifies the second element 
                            // as the identifier for the loop.
                            if (sSegments[iCurPrior].Segment.Substring(1) == sDataArray[0].Substring(0, sDataArray[0].LastIndexOf("+")))
                            {
                                sSegments[iCurSegment].LoopId = sSegments[iCurPrior].LoopId;
                                sSegments[iCurSegment].Path = sSegments[iCurPrior].Path;
                                break;
                            }
                        } else if (sSegments[iCurPrior].Segment == sHDot)
                        {
                            sSegments[iCurSegment].LoopId = sSegments[iCurPrior].LoopId;
                            sSegments[iCurSegment].Path = sSegments[iCurPrior].Path;
                            break;
                        }
                    }

                    // In the legacy map, the HL=+<hl ID> has always been used to set the loop id. We don't want to, so we need to
                    // do this mambo-jambo again so as to not break anything.
                    for (iCurPrior = iCurSegment - 1; iCurPrior >= 0; iCurPrior--)
                    {
                        if (sDataArray[0].Length > 2 && sDataArray[0].Substring(0, 3) == "HL+")
                        {
                            if (sSegments[iCurPrior].Segment.Substring(1) == sDataArray[0].Substring(0, sDataArray[0].LastIndexOf("+")))
                            {
                                sSegments[iCurSegment].LoopId = sSegments[iCurPrior].LoopId;
                                sSegments[iCurSegment].Path = sSegments[iCurPrior].Path;
                                break;
                            }
                        }
                        else if (sSegments[iCurPrior].Segment == sHDot)
                        {
                            sSegments[iCurSegment].LoopId = sSegments[iCurPrior].LoopId;
                            sSegments[iCurSegment].Path = sSegments[iCurPrior].Path;
                            break;
                        }
                    }

                    // A non-zero field 3 is an explicit loop ID: the path gains "/Loop_<id>", and
                    // field 6 supplies the name. Field 7 is kept only when it is not "1" and field
                    // 8 only when it is not "0", so their default values leave the fields empty.
                    if (sDataArray[3] != "0")
                    {
                        sSegments[iCurSegment].LoopId = sDataArray[3];
                        sSegments[iCurSegment].Path += "/Loop_" + sDataArray[3];
                        if (sDataArray.Length > 6)
                            sSegments[iCurSegment].Name = sDataArray[6];
                        if (sDataArray.Length > 7 && sDataArray[7] != "1")
                            sSegments[iCurSegment].TurnaroundCopies = sDataArray[7];
                        if (sDataArray.Length > 8 && sDataArray[8] != "0")
                            sSegments[iCurSegment].TurnaroundBlanks = sDataArray[8];
                    }
                    else if (sDataArray[0].Length > 2 && sDataArray[0].Substring(0, 3) == "HL+")
                    {
                        // This is kind of a hack, this sets up the loop information for mappings that used to be keyed by HL+X in the legacy converter.
                        // Note that the loop id was never put in the segment table at all, so we create a loop name now.
                        // this also means that we can't currently do proper loop table stuff with this.
                        sSegments[iCurSegment].LoopId = sDataArray[3];
                        // An HL loop with no loop ID is named from its key with "+" changed to
                        // "_", so "HL+20+22" adds "/Loop_20_22". LoopId stays "0" because field 3
                        // is "0".
                        sSegments[iCurSegment].Path += "/Loop_" + sDataArray[0].Substring(3).Replace('+', '_');
                        if (sDataArray.Length > 6)
                            sSegments[iCurSegment].Name = sDataArray[6];
                        if (sDataArray.Length > 7 && sDataArray[7] != "1")
                            sSegments[iCurSegment].TurnaroundCopies = sDataArray[7];
                        if (sDataArray.Length > 8 && sDataArray[8] != "0")
                            sSegments[iCurSegment].TurnaroundBlanks = sDataArray[8];
                    }

                    // The Segment key is the open-loop path plus this name, such as "-N1-N3". A
                    // loop start other than ISA becomes the new open loop for the records that
                    // follow.
                    sSegments[iCurSegment].Segment = sHDot + "-" + sDataArray[0];

                    if (sDataArray[2] == "T" && sDataArray[0] != "ISA")
                        sHDot = sSegments[iCurSegment].Segment;

                    // Attributes are written for fields up to whichever is shorter, the field
                    // count or sSegTableProperties. LoopFlag is normalised to "True" or "False".
                    // An empty LoopName writes no attribute, and a non-empty one is decoded and
                    // uppercased. These edits change sDataArray in place after the slot fields
                    // above were taken from the raw values.
                    for (iAt = 0; iAt < sDataArray.Length && iAt < sSegTableProperties.Length; iAt++)
                    {
                        if (sSegTableProperties[iAt] == "LoopFlag")
                        {
                            if (sDataArray[iAt] == "T")
                                sDataArray[iAt] = "True";
                            else
                                sDataArray[iAt] = "False";
                        }
                        else if (sSegTableProperties[iAt] == "LoopName")
                        {
                            if (sDataArray[iAt] == "")
                                continue;
                            sDataArray[iAt] = LegacyIO.SPJDecodeString(sDataArray[iAt]).ToUpper();
                        }
                        if (!IsAllaDexSegment(sDataArray[0]))
                        {
                            xmlAttrib = xmlDoc.CreateAttribute(sSegTableProperties[iAt]);
                            xmlAttrib.InnerText = sDataArray[iAt];
                            xmlSegment.Attributes.SetNamedItem(xmlAttrib);
                        }
                    }
                    if (!IsAllaDexSegment(sDataArray[0]))
                    {
                        // SegID is the zero-based record index, which is the same index as the
                        // record's sSegments slot.
                        xmlAttrib = xmlDoc.CreateAttribute("SegID");
                        xmlAttrib.InnerText = string.Format("{0}", iCurSegment);
                        xmlSegment.Attributes.SetNamedItem(xmlAttrib);
                    }
                    if (!IsAllaDexSegment(sDataArray[0]))
                    {
                        // SegPath is the Segment key without its leading dash, such as "N1-N3".
                        xmlAttrib = xmlDoc.CreateAttribute("SegPath");
                        xmlAttrib.InnerText = string.Format("{0}", sSegments[iCurSegment].Segment.Substring(1));
                        xmlSegment.Attributes.SetNamedItem(xmlAttrib);
                    }
                    // This record's level becomes the reference level for the next record's open
                    // and close logic.
                    iSegLevel = iSegMax;
                    // If there are more records than sSegments slots, the next access throws, and
                    // the failure is wrapped below.
                    iCurSegment++;
                }
            } 
            catch (Exception ex)
            {
                // Reports the raw segment entry along with the method name.
                throw new Exception(AssembleErrorMessage(ex, "ParseSPJSegTable", "Entry=" + sReading));
            }
        }
        #endregion
        #region io methods
        /// <summary>
        /// Convert from the target format to the convert format
        /// until the map has gone through both it can't function
        /// </summary>
        /// <param name="value">string value to convert</param>
        /// <returns>converted data</returns>
        string ConvertQualifier(string value)
        {
            // legacy format must have all of these qualifiers encoded
            // comma is encoded as @7.
            value = value.Replace(",", "@7");
            // After each '@', any run of digits is skipped, and if another '@' follows
            // immediately, a "+" is inserted before it. For example, ",@" first becomes "@7@" and
            // then "@7+@", and "@@" becomes "@+@". A '@' followed by non-digit text, as in "@7B",
            // is left unchanged.
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '@')
                {
                    // Is it an internal token? If it is in slot 0 this will be hit,
                    // If there is a @ in the data it will not be in an @$@ style
                    ++i;
                    // If it is in position 4 and is a number this will not be hit - this is an encoded value
                    while (i < value.Length && value[i] >= '0' && value[i] <= '9')
                        ++i;
                    if (i < value.Length && value[i] == '@')
                        value = value.Insert(i, "+");
                }
            }
        // Returns the encoded string. The caller's string is not changed.
        return value;
        }
        /// <summary>
        /// Reads the token definitions, their defaults and list values from the map
        /// </summary>
        /// <param name="streamSpj"></param>
        private void CreateTokenProperties(Stream streamSpj)
        {
            int i, j, iPos, iCount, iAt;
            string sReading = "";
            string sNewPos, sBase, sFixError;
            string[] sDataArray, sQualifiers;
            string sDefault, sElement;
            XmlNode xmlElement;
            XmlNode xmlNode;
            XmlNode xmlIDs;
            XmlAttribute xmlAttrib;

            // Holds the latest qualifier element, and later the first clone made for a token with
            // alternative positions.
            XmlNode xmlReturn = null;

            // The lookup lists are cleared before the null check, so a null stream still leaves
            // them empty.
            _HlEntryList.Clear();

            TokenNodeList.Clear();
            TokenLoopList.Clear();

            if (null == streamSpj)
                return;

            try
            {
                // Rewinds the stream. The three sections that follow are read in sequence from
                // this single pass.
                streamSpj.Position = 0;

                XmlDocument xmlDoc = xmlCurrentTxn.OwnerDocument;

                // Every token definition becomes a Token child of this element, in file order.
                xmlIDs = xmlDoc.CreateElement("TokenIDs");
                xmlCurrentTxn.AppendChild(xmlIDs);

                // The first section holds token definitions and ends at the "[[MAP DATA END]]"
                // marker or an empty read.
                while ((sReading = LegacyIO.SPJReadDelimString(streamSpj)) != "")
                {
                    if (sReading == "[[MAP DATA END]]")
                    {
                        break;
                    }

                    // Anything from a tab-tab-"//" sequence onward is cut off before parsing.
                    if ((iAt = sReading.IndexOf("\t\t//")) != -1)
                        sReading = sReading.Substring(0, iAt);

                    // The character 'ÿ' separates the comma-separated token fields from the
                    // qualifier entries that follow.
                    sQualifiers = sReading.Split(new char[] { 'ÿ' });
                    sDataArray = sQualifiers[0].Split(new char[] { ',' });

                    xmlNode = xmlDoc.CreateElement("Token");
                    xmlIDs.AppendChild(xmlNode);

                    // Each field index selects its attribute name from sMapDataProperties. Index 6
                    // holds the segment and position, and index 7 triggers the qualifier parse.
                    for (i = 0; i < sDataArray.Length; i++)
                    {
                        switch (i)
                        {
                            // The first character and the character after '}' are dropped. For
                            // example, "{N1}-02" gives ElementSegment "N1" and the value "02"
                            // under the index-6 property name.
                            case 6: // Qualified Version
                                {
                                    string[] split;
                                    split = sDataArray[i].Substring(1).Split(new char[] { '}' });
                                    xmlAttrib = xmlDoc.CreateAttribute("ElementSegment");
                                    xmlAttrib.InnerText = split[0];
                                    xmlNode.Attributes.SetNamedItem(xmlAttrib);
                                    xmlAttrib = xmlDoc.CreateAttribute(sMapDataProperties[i]);
                                    xmlAttrib.InnerText = split[1].Substring(1);
                                    xmlNode.Attributes.SetNamedItem(xmlAttrib);
                                    break;
                                }

                            // Qualifiers are parsed only when the token has at least eight fields
                            // and at least one part after 'ÿ'.
                            case 7: // Qualifiers
                                if (sQualifiers.Length <= 1)
                                    break;
                                xmlElement = xmlDoc.CreateElement("Qualifiers");
                                xmlNode.AppendChild(xmlElement);
                                for (j = 1; j < sQualifiers.Length; j++)
                                {
                                    // A blank qualifier is skipped. When NotifyOnEmptyQualifier is
                                    // set, the warning count is raised and a notice names the
                                    // token.
                                    if (sQualifiers[j].Length == 0)     // Blank qualifier
                                    {
                                        if ((Options & SpjParser.SpjParserOptions.NotifyOnEmptyQualifier) != 0)
                                        {
                                            ++_iWarnings;
                                            OnNotify(new SpjParserEventArgs("\rToken/Variable " + xmlNode.Attributes["ID"].InnerText + " contains a blank qualifier" + "\rThis qualifier will be ignored"));
                                        }
                                        continue;
                                    }

                                    // The element is appended before its type is known, so the
                                    // literal branch can fill it and continue.
                                    xmlReturn = xmlDoc.CreateElement(sMapDataProperties[i]);
                                    xmlElement.AppendChild(xmlReturn);
                                    // The first character selects the form. '&' or '*' is kept as
                                    // Type and two characters are dropped. '{' gives an empty Type
                                    // and one character is dropped. Any other character means a
                                    // literal value.
                                    switch (sQualifiers[j][0])
                                    {
                                        case '&':
                                        case '*':
                                            sElement = sQualifiers[j].Substring(0, 1);
                                            sQualifiers[j] = sQualifiers[j].Substring(2);
                                            break;
                                        case '{': // Default
                                            sElement = "";
                                            sQualifiers[j] = sQualifiers[j].Substring(1);
                                            break;
                                        // A literal starting with '[' is joined with the following
                                        // qualifier by a comma, so "[A" followed by "B]" becomes
                                        // "[A,B]".
                                        default: // Specific Value (Value)
                                            {
                                                xmlReturn.InnerText = ConvertQualifier(sQualifiers[j]);
                                                if (sQualifiers[j][0] == '[' && j + 1 < sQualifiers.Length)
                                                {
                                                    ++j;
                                                    xmlReturn.InnerText = xmlReturn.InnerText + "," + ConvertQualifier(sQualifiers[j]);
                                                }
                                                continue;
                                            }
                                    }

                                    // The remaining text has the form SEG}?POS-VALUE. For example,
                                    // "*{N1}-01-ST" gives ElementSegment "N1", ElementPos "01",
                                    // value "ST" and Type "*". Text without '}' or '-' makes
                                    // Substring throw, and the failure is wrapped below.
                                    iPos = sQualifiers[j].IndexOf("}");
                                    xmlAttrib = xmlDoc.CreateAttribute("ElementSegment");
                                    xmlAttrib.InnerText = sQualifiers[j].Substring(0, iPos);
                                    xmlReturn.Attributes.SetNamedItem(xmlAttrib);
                                    sQualifiers[j] = sQualifiers[j].Substring(iPos + 2);
                                    iPos = sQualifiers[j].IndexOf("-");
                                    xmlAttrib = xmlDoc.CreateAttribute("ElementPos");
                                    xmlAttrib.InnerText = sQualifiers[j].Substring(0, iPos);
                                    xmlReturn.Attributes.SetNamedItem(xmlAttrib);
                                    xmlReturn.InnerText = sQualifiers[j].Substring(iPos + 1);
                                    xmlAttrib = xmlDoc.CreateAttribute("Type");
                                    xmlAttrib.InnerText = sElement;
                                    xmlReturn.Attributes.SetNamedItem(xmlAttrib);
                                }
                                break;

                            default:
                                xmlAttrib = xmlDoc.CreateAttribute(sMapDataProperties[i]);
                                xmlAttrib.InnerText = sDataArray[i];
                                xmlNode.Attributes.SetNamedItem(xmlAttrib);
                                break;
                        }
                    }

                    // ISA Data element lengths are fixed
                    if (xmlNode.Attributes["ElementSegment"].InnerText == "ISA" && xmlNode.Attributes["ElementPos"].InnerText != "0")
                    {
                        // ISA elements other than position 0 are marked fixed length.
                        xmlAttrib = xmlDoc.CreateAttribute("FixedLength");
                        xmlAttrib.InnerText = "true";
                        xmlNode.Attributes.SetNamedItem(xmlAttrib);
                    }

                    // Make token accesible by id
                    TokenNodeList.Add("T" + xmlNode.Attributes["ID"].InnerText, xmlNode);

                    // For fixed-length tokens, a zero MinLen or MaxLen is replaced on both with
                    // the length from iISALengths at the ElementPos index, and a notice is raised.
                    // This runs whether or not SpjRepairMaps is set.
                    if (xmlNode.Attributes["FixedLength"] != null)
                    {
                        if (xmlNode.Attributes["MinLen"].InnerText == "0" || xmlNode.Attributes["MaxLen"].InnerText == "0")
                        {
                            sFixError = string.Format("Token {0} can not have a Min Size or Max Size of 0", xmlNode.Attributes["ID"].InnerText);
                            xmlNode.Attributes["MinLen"].InnerText = iISALengths[Convert.ToInt32(xmlNode.Attributes["ElementPos"].InnerText)].ToString();
                            xmlNode.Attributes["MaxLen"].InnerText = xmlNode.Attributes["MinLen"].InnerText;
                            OnNotify(new SpjParserEventArgs("\r" + sFixError));
                        }
                    }

                    // Token 1018's date format depends on the X12Version element, so the header
                    // must already have been parsed. For version 4010 or later, DataType must be
                    // 3, or 2 with SplitType 2.
                    if (xmlNode.Attributes["ID"].InnerText == "1018")
                    {
                        if (Convert.ToInt32(xmlCurrentTxn["X12Version"].InnerText) >= 4010)
                        {
                            if (xmlNode.Attributes["DataType"].InnerText != "3"
                                && (xmlNode.Attributes["DataType"].InnerText != "2" || xmlNode.Attributes["SplitType"].InnerText != "2"))
                            {
                                sFixError = "Token 1018 should be set to Main Type of 'Date (CCMMDDYY)'";
                                // With SpjRepairMaps set, the type is corrected and a notice is
                                // raised. Without it, parsing stops with the error.
                                if ((Options & SpjParser.SpjParserOptions.SpjRepairMaps) != 0)
                                {
                                    xmlNode.Attributes["DataType"].InnerText = "3";
                                    OnNotify(new SpjParserEventArgs("\r" + sFixError));
                                }
                                else
                                    throw new Exception(sFixError);
                            }
                        }
                        else if (xmlNode.Attributes["DataType"].InnerText != "2" || xmlNode.Attributes["SplitType"].InnerText != "0")
                        {
                            // Before version 4010, token 1018 must have DataType 2 and SplitType
                            // 0, and both are corrected under repair.
                            sFixError = "Token 1018 should be set to Main Type of 'Date', Sub Type of 'YYMMDD'";
                            if ((Options & SpjParser.SpjParserOptions.SpjRepairMaps) != 0)
                            {
                                xmlNode.Attributes["DataType"].InnerText = "2";
                                xmlNode.Attributes["SplitType"].InnerText = "0";
                                OnNotify(new SpjParserEventArgs("\r" + sFixError));
                            }
                            else
                                throw new Exception(sFixError);
                        }
                    }
                }
                // The second section holds defaults and ends at "[[MAP DEFAULTS END]]". Each entry
                // is split only at its first comma, so "1018,A,B" gives the default "A,B". An
                // entry with no comma throws.
                while ((sReading = LegacyIO.SPJReadDelimString(streamSpj)) != "")
                {
                    if (sReading == "[[MAP DEFAULTS END]]")
                    {
                        break;
                    }
                    iAt = sReading.IndexOf(',');
                    sElement = sReading.Substring(0, iAt);
                    sDefault = sReading.Substring(iAt + 1);
                    xmlNode = FindTokenNode("T" + sElement);
                    if (xmlNode != null)
                    {
                        xmlAttrib = xmlDoc.CreateAttribute("DefaultValue");
                        xmlAttrib.InnerText = sDefault;
                        xmlNode.Attributes.SetNamedItem(xmlAttrib);
                    }
                }

                // The third section holds list values as "ID,count,display,stored,…", with item i
                // at fields 2+2i and 3+2i. It ends at "[[MAP LIST INFO END]]".
                while ((sReading = LegacyIO.SPJReadDelimString(streamSpj)) != "")
                {
                    if (sReading == "[[MAP LIST INFO END]]")
                    {
                        break;
                    }
                    sDataArray = sReading.Split(new char[] { ',' });
                    xmlNode = FindTokenNode("T" + sDataArray[0]);
                    if (xmlNode != null)
                    {
                        string defaultValue = "";
                        var xmlAttr = xmlNode.Attributes["DefaultValue"];
                        if (xmlAttr != null)
                        {
                            defaultValue = xmlAttr.InnerText;
                        }

                        // b starts as true when there is no default. Otherwise it becomes true
                        // once an item's decoded DisplayValue equals the default; StoredValue is
                        // not compared.
                        bool b = (defaultValue == "");
                        xmlElement = xmlDoc.CreateElement("Items");
                        xmlNode.AppendChild(xmlElement);
                        for (i = 0; i < Convert.ToInt32(sDataArray[1]); i++)
                        {
                            // A pair in which both values are empty creates no item, but it still
                            // counts toward the declared count.
                            if (sDataArray[i * 2 + 2] != "" || sDataArray[i * 2 + 3] != "")
                            {
                                xmlReturn = xmlDoc.CreateElement("Item");
                                xmlElement.AppendChild(xmlReturn);

                                xmlAttr = xmlDoc.CreateAttribute("DisplayValue");
                                xmlAttr.InnerText = LegacyIO.SPJDecodeString(sDataArray[i * 2 + 2]);
                                xmlReturn.Attributes.SetNamedItem(xmlAttr);
                                if (!b)
                                    b = (defaultValue == xmlAttr.InnerText);

                                xmlAttr = xmlDoc.CreateAttribute("StoredValue");
                                xmlAttr.InnerText = LegacyIO.SPJDecodeString(sDataArray[i * 2 + 3]);
                                xmlReturn.Attributes.SetNamedItem(xmlAttr);
                            }
                        }
                        // A default that matches no listed display value is removed under repair.
                        // Otherwise it aborts the parse.
                        if (!b)
                        {
                            sFixError = string.Format("Default Value for token {0} does not exist in List Values", xmlNode.Attributes["ID"].InnerText);
                            if ((Options & SpjParser.SpjParserOptions.SpjRepairMaps) != 0)
                            {
                                xmlNode.Attributes.Remove(xmlNode.Attributes["DefaultValue"]);
                                OnNotify(new SpjParserEventArgs("\r" + sFixError));
                            }
                            else
                                throw new Exception(sFixError);
                        }
                    }
                }
                // A token whose ElementPos contains "[a+b]" is replaced by one deep clone per
                // alternative, each placed before the original. Each clone lists the other
                // alternatives, joined by "-", in AlternativeElementPos. For example, "[02+03]"
                // gives clones at "02" (alternative "03") and "03" (alternative "02").
                for (i = 0; i < xmlIDs.ChildNodes.Count; i++)
                {
                    xmlNode = xmlIDs.ChildNodes[i];
                    iPos = xmlNode.Attributes["ElementPos"].InnerText.IndexOf("[");
                    if (iPos >= 0)
                    {
                        iAt = xmlNode.Attributes["ElementPos"].InnerText.IndexOf("]");
                        sDataArray = xmlNode.Attributes["ElementPos"].InnerText.Substring(iPos + 1, iAt - iPos - 1).Split(new char[] { '+' });
                        for (j = 0; j < sDataArray.Length; j++)
                        {
                            sNewPos = xmlNode.Attributes["ElementPos"].InnerText.Substring(0, iPos) + sDataArray[j] + xmlNode.Attributes["ElementPos"].InnerText.Substring(iAt + 1);
                            xmlElement = xmlNode.Clone();
                            xmlElement.Attributes["ElementPos"].InnerText = sNewPos;
                            if (j == 0)
                                xmlReturn = xmlElement;
                            xmlIDs.InsertBefore(xmlElement, xmlNode);
                            // Each inserted clone shifts the original one place later, so i
                            // follows it. The i-- after the removal makes the loop resume at the
                            // node after the last clone.
                            i++;
                            sBase = "";
                            for (iCount = 0; iCount < sDataArray.Length; iCount++)
                                if (iCount != j)
                                    sBase += (sBase != "" ? "-" : "") + sDataArray[iCount];
                            xmlAttrib = xmlDoc.CreateAttribute("AlternativeElementPos");
                            xmlAttrib.InnerText = sBase;
                            xmlElement.Attributes.SetNamedItem(xmlAttrib);
                        }
                        // The token ID now resolves to the first clone, because the original node
                        // is removed.
                        TokenNodeList.Remove("T" + xmlNode.Attributes["ID"].InnerText);
                        TokenNodeList.Add("T" + xmlReturn.Attributes["ID"].InnerText, xmlReturn);
                        xmlIDs.RemoveChild(xmlNode);
                        i--;
                    }
                }

                // A literal qualifier has neither ElementSegment nor ElementPos, so it takes the
                // token's segment and the token's position minus one. For example, position "03"
                // gives "2". Tokens of DataType "16" and the ISA position-0 token are skipped.
                for (i = 0; i < xmlIDs.ChildNodes.Count; i++)
                {
                    xmlNode = xmlIDs.ChildNodes[i];
                    if (xmlNode.Attributes["DataType"].InnerText != "16" && xmlNode["Qualifiers"] != null)
                    {
                        if (xmlNode.Attributes["ElementSegment"].InnerText != "ISA" || xmlNode.Attributes["ElementPos"].InnerText != "0")
                        {
                            foreach (XmlNode q in xmlNode["Qualifiers"].ChildNodes)
                            {
                                if (q.Attributes["ElementSegment"] == null & q.Attributes["ElementPos"] == null)
                                {
                                    xmlAttrib = xmlDoc.CreateAttribute("ElementSegment");
                                    xmlAttrib.InnerText = xmlNode.Attributes["ElementSegment"].InnerText;
                                    q.Attributes.SetNamedItem(xmlAttrib);
                                    xmlAttrib = xmlDoc.CreateAttribute("ElementPos");
                                    // The position must be numeric. Any bracketed alternatives
                                    // were already expanded above.
                                    xmlAttrib.InnerText = string.Format("{0}", Convert.ToInt32(xmlNode.Attributes["ElementPos"].InnerText) - 1);
                                    q.Attributes.SetNamedItem(xmlAttrib);
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex )
            {
                // Reports the last entry read in whichever section was being parsed.
                throw new Exception( AssembleErrorMessage(ex, "CreateTokenProperties", "Entry="+sReading ));
            }



	  }
      /// <summary>
      /// Sets the value of the first column captioned with the token in the first row of its table
      /// </summary>
      /// <param name="dataSet"></param>
      /// <param name="token"></param>
      /// <param name="value"></param>
		public void SetTokenValue( DataSet dataSet, string token, string value )
		{
			// Tables and columns are scanned in order, and only the first column whose Caption
			// equals the token is written, in row 0. The write indexes by column name, so that
			// column must also be named as the token. If nothing matches, nothing changes. If the
			// table has no rows, the write throws.
			foreach ( DataTable dataTable in dataSet.Tables )
			{
				foreach ( DataColumn dc in dataTable.Columns )
				{
					if ( dc.Caption.ToString() == token )
					{
						dataTable.Rows[0][token] = value;
						return;
					}
				}
			}
		}


      /// <summary>
      /// Marks tokens that share segment, position and qualifiers with an earlier token as its alias
      /// </summary>
      private void CreateTokenAliases()
      {
          try
          {
              string seg;
              string pos;
              string qualXml;
              string thisQualXml;
              XmlAttribute xmlAttrib;
              // Token nodes are visited in document order, so the first token in each matching
              // group becomes the base and later tokens point to it. Tokens at position "0" are
              // neither aliased nor used as a base.
              foreach (XmlNode token in xmlCurrentTxn.SelectNodes("TokenIDs/Token[@ElementPos!='0']"))
              {
                  // Tokens already marked as aliases are skipped. For example, with tokens 10, 11
                  // and 12 all at N1 "02" and none having qualifiers, 11 and 12 get AliasOf "10",
                  // and 11 is then skipped.
                  if (token.Attributes["AliasOf"] == null)
                  {
                      seg = token.Attributes["ElementSegment"].InnerText;
                      pos = token.Attributes["ElementPos"].InnerText;

                      if (token["Qualifiers"] != null)
                          qualXml = token["Qualifiers"].InnerXml;
                      else
                          qualXml = "";

                      // The XPath query narrows the candidates to the same position and segment.
                      // The test below repeats that check on the attributes themselves.
                      foreach (XmlNode compToken in xmlCurrentTxn.SelectNodes(string.Format("TokenIDs/Token[@ElementPos='{0}' and @ElementSegment='{1}']", pos, seg)))
                      {
                          if (!(object.ReferenceEquals(compToken, token))
                              && compToken.Attributes["AliasOf"] == null
                              && compToken.Attributes["ElementSegment"].InnerText == seg
                              && compToken.Attributes["ElementPos"].InnerText == pos)
                          {
                              if (compToken["Qualifiers"] != null)
                                  thisQualXml = compToken["Qualifiers"].InnerXml;
                              else
                                  thisQualXml = "";

                              // Qualifiers are compared as raw inner XML, so the same qualifiers
                              // in a different order or with a different attribute order do not
                              // match. Two tokens that both lack qualifiers do match.
                              if (thisQualXml == qualXml)
                              {
                                  xmlAttrib = xmlCurrentTxn.OwnerDocument.CreateAttribute("AliasOf");
                                  xmlAttrib.InnerText = token.Attributes["ID"].InnerText;
                                  compToken.Attributes.SetNamedItem(xmlAttrib);
                              }
                          }
                      }
                  }
              }
          }
          catch (Exception ex)
          {
              // Errors are shown in a message box and not rethrown. Aliases set before the failure
              // remain in the document.
              System.Windows.Forms.MessageBox.Show(ex.Message);
          }
      }
#endregion
    }
}
