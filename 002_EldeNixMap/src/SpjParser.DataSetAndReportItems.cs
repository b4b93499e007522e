/*
 * Turns a parsed project transaction into an XML DataSet schema and a seeded data document, and
 * reads report layout items from the same delimited stream format. CreateDatasetSchema first
 * builds an element skeleton from the sSegments table. It then reads group and token sections from
 * the stream, placing each token element under the loop path that its segment or loop id resolves
 * to, and records grid entries in _HlEntryList and token-to-loop pairs in TokenLoopList. The
 * DataSet then infers tables from that skeleton, token columns get lengths and defaults from their
 * token nodes, and each table gets an auto-increment _Id key; the result can be injected into
 * xmlCurrentTxn, saved as an .xsd, or passed to CreateDataSet for a document with one row per
 * table. SPJReadReportCol and SPJReadReportItem walk the nested row and column layout, with each
 * item taking unset styling from its parent.
 */
using System;
using System.IO;
using EldeNix.Map.Load;
using EldeNix.Maps.Common;
using System.Data;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
#pragma warning disable 612, 618
#pragma warning disable CS0168  // variable declared but not used

namespace EldeNix.Map
{
  public partial class SpjParser
  {
    #region Public Methods
    public XmlDataDocument CreateDataSet(XmlNode nodeTxn, XmlNode xmlDataSetSchema)
    {
      try
      {
        XmlDataDocument dataSet = new XmlDataDocument();
        // Only the schema is loaded here, so every table starts empty.
        dataSet.DataSet.ReadXmlSchema(new XmlNodeReader(xmlDataSetSchema));
			
        XmlNode node;
        string[] partnerIDs;
        string[] currIDQuals;
        string currIDQual;
        int i;

        foreach (DataTable dtTable in dataSet.DataSet.Tables)
        {
          // Each table gets a single row, and the relation loop copies the parent row's _Id into
          // this child row so the two rows are linked; this needs the parent's row to exist
          // already, that is, parent tables must be enumerated before their children, or Rows[0]
          // on the parent throws and the error is wrapped below.
          dtTable.Rows.Add(dtTable.NewRow());
          foreach (DataRelation dataRelation in dataSet.DataSet.Relations)
          {
            if (dataRelation.ChildTable.TableName == dtTable.TableName)
              dataRelation.ChildTable.Rows[0][dataRelation.ParentTable.TableName + "_Id"] =
                dataRelation.ParentTable.Rows[0][dataRelation.ParentTable.TableName + "_Id"];
          }
			
        }

        // The XPath //sHeaderNode finds the element for the header row added above; SetNamedItem
        // replaces an attribute of the same name rather than adding a second one.
        node = dataSet.CreateAttribute("EDFPrefix");
        // EDFPrefix and PrjVersion come from the transaction's parent node and the others from the
        // transaction itself; an absent child element throws, and the error is wrapped below.
        node.InnerText = nodeTxn.ParentNode["EDFPrefix"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("EdiStandard");
        node.InnerText = nodeTxn["Standard"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("EdiVersion");
        node.InnerText = nodeTxn["X12Version"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("TxnNumber");
        node.InnerText = nodeTxn["TransNum"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("EDFSuffix");
        node.InnerText = nodeTxn["EDFSuffix"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("PrjVersion");
        node.InnerText = nodeTxn.ParentNode["PrjVersion"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("TransDesc");
        node.InnerText = nodeTxn["TransDesc"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("Direction");
        node.InnerText = nodeTxn["Direction"].InnerText;
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("SegmentDelimiter");
        // probably ok to set to 126, since this is the default;
        // but, just to be safe in initializing speration characters.
        node.InnerText = "126";
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        // The element and sub-element delimiters are likewise fixed values and are not read from
        // the transaction.
        node = dataSet.CreateAttribute("ElementDelimiter");
        node.InnerText = "42";
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        node = dataSet.CreateAttribute("SubElementDelimiter");
        node.InnerText = "62";
        dataSet.SelectSingleNode(string.Format("//{0}", sHeaderNode)).Attributes.SetNamedItem(node);

        // Only this file version seeds tokens; for any other version the rows keep their column
        // defaults.
        if (nodeTxn["FileVersion"].InnerText == "03.00.00.01")
        {
          // TestIDs and TestIDQuals are split on the literal six-character text "#13#10", not on
          // line-break characters, and only the first entry of each is used.
          partnerIDs = nodeTxn.ParentNode["TestIDs"].InnerText.Split(new string[] { "#13#10" }, StringSplitOptions.None);
          currIDQuals = nodeTxn.ParentNode["TestIDQuals"].InnerText.Split(new string[] { "#13#10" }, StringSplitOptions.None);
          currIDQual = "ZZ";
          // sIDQuals is read as pairs: each odd slot is compared with the first test qualifier and
          // the slot before it supplies the code. For {"A","B","C","D"} and qualifier "D", i
          // reaches 3 and currIDQual becomes "C"; with no match it stays "ZZ".
          for (i = 1; i < sIDQuals.Length; i += 2)
          {
            if (sIDQuals[i] == currIDQuals[0])
            {
              currIDQual = sIDQuals[i - 1];
              break;
            }
          }

          SetTokenValue(dataSet.DataSet, "T1000", "00");
          SetTokenValue(dataSet.DataSet, "T1001", "0000000000");
          SetTokenValue(dataSet.DataSet, "T1002", "00");
          SetTokenValue(dataSet.DataSet, "T1003", "0000000000");
          // Direction picks the side that carries the partner: incoming puts the partner in
          // T1006/T1007 and T1017, outgoing in T1004/T1005 and T1016, and the fixed DEMO2 id with
          // the ZZ qualifier fills the other side.
          if (nodeTxn["Direction"].InnerText == "Incoming")
          {
            SetTokenValue(dataSet.DataSet, "T1004", "ZZ");
            SetTokenValue(dataSet.DataSet, "T1005", "DEMO2");
            SetTokenValue(dataSet.DataSet, "T1006", currIDQual);
            SetTokenValue(dataSet.DataSet, "T1007", partnerIDs[0]);
            SetTokenValue(dataSet.DataSet, "T1016", "DEMO2");
            SetTokenValue(dataSet.DataSet, "T1017", partnerIDs[0]);
          }
          else
          {
            SetTokenValue(dataSet.DataSet, "T1004", currIDQual);
            SetTokenValue(dataSet.DataSet, "T1005", partnerIDs[0]);
            SetTokenValue(dataSet.DataSet, "T1006", "ZZ");
            SetTokenValue(dataSet.DataSet, "T1007", "DEMO2");
            SetTokenValue(dataSet.DataSet, "T1016", partnerIDs[0]);
            SetTokenValue(dataSet.DataSet, "T1017", "DEMO2");
          }
          // Each value reads the local clock at its own call; "hhmm" uses the 12-hour hour, so
          // 14:05 gives "0205".
          SetTokenValue(dataSet.DataSet, "T1008", DateTime.Now.ToString("yyMMdd"));
          SetTokenValue(dataSet.DataSet, "T1009", DateTime.Now.ToString("hhmm"));
          SetTokenValue(dataSet.DataSet, "T1010", ":");
          // Substring(0, 5) needs StandardVersion to be at least five characters long; shorter
          // text throws and the error is wrapped below.
          SetTokenValue(dataSet.DataSet, "T1011", nodeTxn["StandardVersion"].InnerText.Substring(0, 5));
          SetTokenValue(dataSet.DataSet, "T1012", "000010000");
          SetTokenValue(dataSet.DataSet, "T1013", "0");
          SetTokenValue(dataSet.DataSet, "T1014", "T");
          SetTokenValue(dataSet.DataSet, "T1015", nodeTxn["InterchangeID"].InnerText);
          SetTokenValue(dataSet.DataSet, "T1018", DateTime.Now.ToString("yyyyMMdd"));
          SetTokenValue(dataSet.DataSet, "T1019", DateTime.Now.ToString("hhmm"));
          SetTokenValue(dataSet.DataSet, "T1020", "10100");
          SetTokenValue(dataSet.DataSet, "T1021", "X");
          SetTokenValue(dataSet.DataSet, "T1022", nodeTxn["StandardVersion"].InnerText);
          SetTokenValue(dataSet.DataSet, "T1027", "1");
          SetTokenValue(dataSet.DataSet, "T1028", "10100");
          SetTokenValue(dataSet.DataSet, "T1029", "1");
          SetTokenValue(dataSet.DataSet, "T1030", "000010000");
          SetTokenValue(dataSet.DataSet, "T1023", nodeTxn["TransactionID"].InnerText);
          SetTokenValue(dataSet.DataSet, "T1024", "10101");
          SetTokenValue(dataSet.DataSet, "T1025", "99");
          SetTokenValue(dataSet.DataSet, "T1026", "10101");
          // Ticks modulo 100000000 keeps at most the last eight digits, without padding, so a
          // remainder of 4521 yields "4521".
          SetTokenValue(dataSet.DataSet, "T1054", string.Format("{0}", DateTime.Now.Ticks % 100000000));
          SetTokenValue(dataSet.DataSet, "T1056", DateTime.Now.ToString("yyMMdd"));
        }
        return dataSet;
      }
      catch (Exception exc)
      {
        // Only the assembled message is kept; the caught exception is not attached as the inner
        // exception.
        throw new Exception(AssembleErrorMessage(exc, "CreateDataSet", ""));
      }
    }

    // new routine to amke a name that is not duplicate, and is SOAP (and xml) compliant
    string GetValidControlName(string CtrlType, string CtrlTitle)
    {
      // Suffix counts attempts from 1, and suffix stays empty on the first try, so the bare name
      // is preferred and numbering starts at 2.
      string nodeName;
      string suffix = "";
      int Suffix = 1;

      // The CtrlType prefix is used as given; only the title is filtered.
      nodeName = CtrlType;

      // loop through the name replacing invalid chars
      int i = 0;
      for (i = 0; i < CtrlTitle.Length; i++)
      {
        char chrName = CtrlTitle[i];
        // ASCII letters, digits and underscore are kept; space, colon, comma and period become
        // underscores; every other character, including non-ASCII letters, is dropped. For prefix
        // "grd" and title "Ship To: A.B" the result is "grdShip_To__A_B".
        if ((chrName >= '0' && chrName <= '9') ||
          (chrName >= 'A' && chrName <= 'Z') ||
          (chrName >= 'a' && chrName <= 'z') ||
          chrName == '_')
        {
          nodeName += chrName.ToString();
        }
        else
        {
          switch (chrName)
          {
            case ' ':
            case ':':
            case ',':
            case '.':
              nodeName += "_";
              break;
          }
        }
      }

      // add a suffix if the name isn't unique
      while (true)
      {
        if (Suffix > 1)
        {
          suffix = Suffix.ToString();
        }

        // A name counts as taken only when an _HlEntryList entry already has it as ControlTitle;
        // CreateDatasetSchema adds those entries per token, so a group with no qualifying tokens
        // does not reserve its name.
        for (i = 0; i < _HlEntryList.Count; i++)
        {
          if (((HlEntry)_HlEntryList[i]).ControlTitle == nodeName + suffix)
            break;
        }

        // i equals Count only when the scan found no match; otherwise the next number is tried, so
        // a taken "grdX" gives "grdX2", then "grdX3".
        if (i == _HlEntryList.Count)
          break;
        Suffix++;
      }

      return nodeName + suffix;
    }

    /// <summary>
    /// Reads the transaction's token layout from the stream and builds the dataset schema in three
    /// passes: loop skeleton, token placement, then typing and output. A null stream returns before
    /// any shared state is touched.
    /// </summary>
    private void CreateDatasetSchema(Stream stream)
    {
      XmlDataDocument dataSet = new XmlDataDocument();
      XmlNode xmlLoopNode = null;
      XmlNode xmlLoopSegmentNode = null;
      XmlNode xmlNode = null;
      XmlNode xmlTokenNode = null;
      XmlNode nodeAttr = null;
      MemoryStream msSchemaStream = new MemoryStream();
      string szManifest;
      string section = "";
      string[] fields;
      // loopIds[d] holds the loop id in effect at group depth d, with the root at index 0, so more
      // than 31 nested groups run past the array and the error is wrapped.
      string[] loopIds = new string[32];
      int iLoopDepth = -1;
      int iCurrentLoopId;
      int k;
      int tokenEditorType, tokenPrintLocation;
      string currentGroup = "";
      // The top of this stack supplies the path, title and loop id for the grid entries that
      // tokens create.
      Stack<HlEntry> stHLStack = new Stack<HlEntry>();
      
      if (stream == null) return;

      try
      {
        // This document serves as the element skeleton from which the DataSet later infers its
        // tables; it is replaced by the final schema only under CreateMemoryDataSchema.
        xmlCurrentDataSetSchema = new XmlDocument();
        stream.Position = 0;

        // Add 'Loops' to 'Transaction'.
        xmlLoopNode = xmlCurrentTxn.OwnerDocument.CreateElement("Loops");
        // A new Loops element is appended to the transaction on each call, and the Loop
        // descriptors built below go under it.
        xmlCurrentTxn.AppendChild(xmlLoopNode);

        // Add the loops from the table 'sSegments[]'.
        for (iLoopDepth = 0; (iLoopDepth < sSegments.GetLength(0)) && (sSegments[iLoopDepth].Segment != ""); iLoopDepth++)
        {
          // The first character of each Segment is removed in place. The HL check and the token
          // lookup below compare against the shortened value, and the shared table keeps that form
          // after this method returns.
          sSegments[iLoopDepth].Segment = sSegments[iLoopDepth].Segment.Substring(1);
          // A path already in the skeleton is skipped, so entries that share a path produce only
          // one Loop descriptor.
          if (xmlCurrentDataSetSchema.SelectSingleNode(sSegments[iLoopDepth].Path) == null)
          {
            // Walks the slash-separated path from the document root and creates each absent
            // element. Every element created on the way gets a descriptor with this entry's id,
            // name and flags, so for "A/B" on an empty skeleton both A and B are described with
            // this entry's attributes.
            string[] sSepr = sSegments[iLoopDepth].Path.Split('/');
            xmlNode = xmlCurrentDataSetSchema;
            foreach (string element in sSepr)
            {
              if (xmlNode[element] == null)
              {
                xmlLoopSegmentNode = xmlCurrentTxn.OwnerDocument.CreateElement("Loop");
                xmlCurrentTxn["Loops"].AppendChild(xmlLoopSegmentNode);

                nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("Id");
                nodeAttr.InnerText = sSegments[iLoopDepth].LoopId;
                xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);

                nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("Node");
                nodeAttr.InnerText = element;
                xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);

                nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("Name");
                nodeAttr.InnerText = sSegments[iLoopDepth].Name;
                xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);

                nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("Required");
                nodeAttr.InnerText = sSegments[iLoopDepth].Required;
                xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);

                // Turnaround attributes are written only when they are non-empty.
                if (sSegments[iLoopDepth].TurnaroundCopies.Length > 0)
                {
                  nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("TurnaroundCopies");
                  nodeAttr.InnerText = sSegments[iLoopDepth].TurnaroundCopies;
                  xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);
                }

                if (sSegments[iLoopDepth].TurnaroundBlanks.Length > 0)
                {
                  nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("TurnaroundBlankRows");
                  nodeAttr.InnerText = sSegments[iLoopDepth].TurnaroundBlanks;
                  xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);
                }

                // If a segment is HL with a qualifier, store the part after "HL+".
                if (sSegments[iLoopDepth].Segment.Length > 2 && sSegments[iLoopDepth].Segment.Substring(0, 3) == "HL+")
                {
                  nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("HL");
                  nodeAttr.InnerText = sSegments[iLoopDepth].Segment.Substring(3);
                  xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);
                }

                nodeAttr = xmlCurrentTxn.OwnerDocument.CreateAttribute("Path");
                nodeAttr.InnerText = sSegments[iLoopDepth].Path;
                xmlLoopSegmentNode.Attributes.SetNamedItem(nodeAttr);

                // The descriptor lives in the transaction's document, while the skeleton element
                // is created in xmlCurrentDataSetSchema; xmlNode moves down to it so the next path
                // part nests inside it.
                xmlLoopSegmentNode = xmlCurrentDataSetSchema.CreateElement(element);
                xmlNode.AppendChild(xmlLoopSegmentNode);
                
                xmlNode = xmlLoopSegmentNode;
              }
              else xmlNode = xmlNode[element];
            }
          }
        }

        #region [S E G M E N T   P A R S I N G]
        // Take care of ordering out the loops and ids.
        iLoopDepth = 0;
        // Depth 0 always carries loop id "0", meaning no enclosing loop.
        loopIds[0] = "0";
        
        // Read segment node and add loops token entries..
        while ((section = LegacyIO.SPJReadDelimString(stream)) != "")
        {
          // In a section, fields[0] is the record kind or the token number, fields[1] an encoded
          // title, fields[2] a type code, and fields[5] a loop id on group records.
          fields = section.Split(',');

          // end of a group..
          if (fields[0] == "-")
          {
            // "-" closes the current group: the depth drops by one but not below zero, and one HL
            // context is popped if there is one, whatever kind of group is being closed.
            if (iLoopDepth > 0)
              iLoopDepth--;
            if (stHLStack.Count > 0)
              stHLStack.Pop();
            continue;
          }

          // start of a group..
          if (fields[0] == "*")
          {
            // Incomplete section found, continue...
            while (fields.Length < 7 && stream.Position < stream.Length)
            {
              // A group record needs at least seven fields; shorter ones are extended with the
              // following sections, joined by CRLF, until seven fields exist or the stream ends.
              section += "\r\n" + LegacyIO.SPJReadDelimString(stream);
              fields = section.Split(',');
            }

            // Only these group types carry their own loop id.
            if (fields[2] != "15" && fields[2] != "19" && fields[2] != "23")
              fields[5] = "0";

            // Keep track of the indenting
            if (fields[5] == "0")
              loopIds[iLoopDepth + 1] = loopIds[iLoopDepth];
            else
              loopIds[iLoopDepth + 1] = fields[5];

            // Group types other than 15, 19 and 23 have their loop id forced to "0" and so inherit
            // the enclosing id. With loopIds[1]="4", a type 22 group sets loopIds[2]="4", and a
            // type 23 group with fields[5]="9" sets "9".
            iLoopDepth++;

            // A grid group starts a new naming scope: currentGroup gets an "hlv" name and the
            // stack is emptied, so tokens directly under it add no entries until an HL loop is
            // pushed.
            if (fields[2] == "22")  // GRIDS
            {
              currentGroup = GetValidControlName("hlv", LegacyIO.SPJDecodeString(fields[1]));
              stHLStack.Clear();
            }

            if (fields[2] == "15")  // DISPLAYONLY
            {
              // A display-only group gets a "grd" name, resets the stack and pushes a root context
              // whose NodePath is "Loop_" plus its loop id.
              currentGroup = GetValidControlName("grd", LegacyIO.SPJDecodeString(fields[1]));
              stHLStack.Clear();

              var hlEntry = new HlEntry
              {
                ControlTitle = currentGroup,
                LoopId = loopIds[iLoopDepth],
                NodePath = string.Format("Loop_{0}", loopIds[iLoopDepth]),
                NodeTitle = LegacyIO.SPJDecodeString(fields[1]),
                ColumnTitle = "",
                Token = null
              };
              stHLStack.Push(hlEntry);
            }

            if (fields[2] == "23")  // HLLOOP
            {
              // An HL loop keeps the current group name and nests under the stack top when there
              // is one: top LoopId "5" and own id "7" give "Loop_5_Loop_7", and an empty stack
              // gives "Loop_7". Only the top's LoopId is used, so deeper nesting still yields a
              // two-part path.
              var hlEntry = new HlEntry {
                ControlTitle = currentGroup,
                LoopId = loopIds[iLoopDepth]};
              if (stHLStack.Count > 0)
                hlEntry.NodePath = string.Format("Loop_{0}_Loop_{1}", stHLStack.Peek().LoopId, hlEntry.LoopId);
              else
                hlEntry.NodePath = string.Format("Loop_{0}", hlEntry.LoopId);
              hlEntry.NodeTitle = LegacyIO.SPJDecodeString(fields[1]);
              hlEntry.ColumnTitle = "";
              hlEntry.Token = null;
              stHLStack.Push(hlEntry);
            }
            // Group records add no schema element.
            continue;
          }

          #region [3000 - 3999]
          // The ability to return structured tokens
          if (_bNextGenTokens == true)
          {
            // Convert.ToInt32 throws on a non-numeric fields[0], which ends the parse through the
            // outer catch.
            if (Convert.ToInt32(fields[0]) >= 3000 && Convert.ToInt32(fields[0]) < 4000)
              continue;
          }
          else
          {
            // For now don't create loops of the structured tokens
            if (Convert.ToInt32(fields[0]) >= 150 && Convert.ToInt32(fields[0]) < 300)
              continue;
          }
          #endregion

          // Add a loop element for the token.
          xmlLoopNode = xmlCurrentDataSetSchema.CreateElement("T" + fields[0]);
          // The token node must carry ElementSegment and ElementPos attributes, because placement
          // below depends on them.
          xmlTokenNode = FindTokenNode("T" + fields[0]);
          // Inside a grid context, a token with type code "0" is left out of _HlEntryList; every
          // other token becomes a column entry titled by the decoded fields[1] and bound to the
          // stack top's path and loop id.
          if (stHLStack.Count > 0 && fields[2] != "0")
          {
            var hlEntry = new HlEntry {
              ControlTitle = currentGroup,
              Token = xmlTokenNode,
              NodePath = stHLStack.Peek().NodePath,
              NodeTitle = stHLStack.Peek().NodeTitle,
              LoopId = stHLStack.Peek().LoopId,
              ColumnTitle = LegacyIO.SPJDecodeString(fields[1]) };

            _HlEntryList.Add( hlEntry);
          }
                    
          var sElementSegment = xmlTokenNode.Attributes["ElementSegment"].InnerText;
          var sElementPos = xmlTokenNode.Attributes["ElementPos"].InnerText;

          xmlNode = null;

          if (sElementSegment == "ISA" && sElementPos == "0")
          {
            tokenEditorType = Convert.ToInt32(xmlTokenNode.Attributes["EditorType"].InnerText);
            tokenPrintLocation = Convert.ToInt32(xmlTokenNode.Attributes["PrintLocation"].InnerText);

            // A token at ISA position 0 goes under header/transaction when the current loop is "0"
            // or when both EditorType is outside 1–23 and PrintLocation is outside 1–7; otherwise
            // it is placed by loop id. Tokens placed under the header are not recorded in
            // TokenLoopList.
            if (loopIds[iLoopDepth] == "0" ||
              ((tokenEditorType < 1 || tokenEditorType > 23) &&
                (tokenPrintLocation < 1 || tokenPrintLocation > 7)))
            {
              xmlNode = xmlCurrentDataSetSchema.SelectSingleNode(string.Format("{0}/{1}", sHeaderNode, sTransactionNode));
              xmlNode.AppendChild(xmlLoopNode);
            }
            else
            {
              xmlNode = null;
              // Searches outward from the current depth for the nearest loop id that has an
              // sSegments entry. With loopIds {"0","4","9"} at depth 2 and entries only for "4",
              // the token goes under the path for "4"; if no depth matches, xmlNode stays null and
              // the exception below is raised.
              for (k = iLoopDepth; k >= 0; k--)
              {
                for (iCurrentLoopId = 0; (iCurrentLoopId < sSegments.GetLength(0)) && (sSegments[iCurrentLoopId].Segment != ""); iCurrentLoopId++)
                {
                  if (loopIds[k] == sSegments[iCurrentLoopId].LoopId)
                  {
                    xmlNode = xmlCurrentDataSetSchema.SelectSingleNode(sSegments[iCurrentLoopId].Path);
                    xmlNode.AppendChild(xmlLoopNode);
                    TokenLoopList.Add("T" + fields[0], sSegments[iCurrentLoopId].LoopId);
                    break;
                  }
                }

                if (xmlNode != null)
                  break;
              }
            }
            if (xmlNode == null)
              throw new Exception("Unable to find parent segment for Loop Id " + loopIds[iLoopDepth]);
          }
          else
          {
            // this is the base case..
            for (iCurrentLoopId = 0; (iCurrentLoopId < sSegments.GetLength(0)) && (sSegments[iCurrentLoopId].Segment != ""); iCurrentLoopId++)
            {
              if (sElementSegment == sSegments[iCurrentLoopId].Segment)
              {
                xmlNode = xmlCurrentDataSetSchema.SelectSingleNode(sSegments[iCurrentLoopId].Path);
                xmlNode.AppendChild(xmlLoopNode);
                TokenLoopList.Add("T" + fields[0], sSegments[iCurrentLoopId].LoopId);
                
                break;
              }
            }

            if (xmlNode == null)
              throw new Exception(string.Format("Token {0} references a segment that is not in the segment table", fields[0]));

          }
        }
        #endregion

        #region + D A T A   T Y P I N G  (strings, char, bool, int, etc...) +
        // ReadXml infers the schema from the skeleton: elements with child elements become tables,
        // and empty token elements become columns.
        dataSet.DataSet.ReadXml(new XmlNodeReader(xmlCurrentDataSetSchema));
        foreach (DataTable dtTable in dataSet.DataSet.Tables)
        {
          foreach (DataColumn dtColumn in dtTable.Columns)
          {
            // Only columns named T followed by a digit are token columns; the others, such as the
            // _Id keys, are skipped.
            if (dtColumn.Caption[0] == 'T' && dtColumn.Caption[1] >= '0' && dtColumn.Caption[1] <= '9')
            {
              xmlTokenNode = FindTokenNode(dtColumn.Caption);
              if (xmlTokenNode != null)
              {
                nodeAttr = xmlTokenNode.Attributes["MaxLen"];
                // MaxLen is applied only when it is positive.
                if (nodeAttr != null && Convert.ToInt32(nodeAttr.InnerText) > 0)
                {
                  dtColumn.MaxLength = Convert.ToInt32(nodeAttr.InnerText);
                                    
                  if (dtColumn.MaxLength > 0 && dtColumn.MaxLength < dtColumn.DefaultValue.ToString().Length)
                    throw new Exception(string.Format("Default value for token {0} exceeds maximum length of {1}",
                      dtColumn.Caption.Substring(1), dtColumn.MaxLength));
                }
              }

              if(xmlTokenNode != null)
              {                
                nodeAttr = xmlTokenNode.Attributes["DefaultValue"];
                if (nodeAttr != null && nodeAttr.InnerText != "")
                {
                  // On an attribute, XPath ".." means the owner element, so this looks for an
                  // Items/Item under the token node whose DisplayValue equals the default. If it
                  // is found, its StoredValue becomes the column default, otherwise the display
                  // text does; "Yes" with StoredValue="Y" yields "Y".
                  XmlNode nodeItem = nodeAttr.SelectSingleNode("../Items/Item[@DisplayValue='" + nodeAttr.InnerText + "']");
					
                  if (nodeItem != null)
                    dtColumn.DefaultValue = nodeItem.Attributes["StoredValue"].InnerText;
                  else
                    dtColumn.DefaultValue =  nodeAttr.InnerText;

                  // For caption T1234 with MaxLen 2 and default "ABC", this throws "Default value
                  // for token 1234 exceeds maximum length of 2"; Substring(1) drops the T.
                  if(dtColumn.MaxLength > 0 && dtColumn.MaxLength < dtColumn.DefaultValue.ToString().Length)
                    throw new Exception( string.Format("Default value for token {0} exceeds maximum length of {1}",
                      dtColumn.Caption.Substring(1), dtColumn.MaxLength));
                }
              }
            }
          }
        }
        #endregion

        #region [O P T I O N S :]
        szManifest = sDestinationFileName;
        fields = szManifest.Split('\\');
        // Keeps the destination path up to and including its last backslash and appends
        // TransPlugInName, so "out\proj.spj" with plug-in "P" gives "out\P"; a path without a
        // backslash leaves only the plug-in name.
        szManifest = szManifest.Substring(0, szManifest.Length - fields[fields.Length - 1].Length);
				szManifest += xmlCurrentTxn["TransPlugInName"].InnerText;
        string version= xmlCurrentTxn.ParentNode["PrjVersion"].InnerText;
        
        // Passing the schema through an XSD yields a DataSet with the inferred tables, lengths and
        // defaults but without the skeleton rows that ReadXml loaded.
        dataSet.DataSet.WriteXmlSchema(msSchemaStream);
        msSchemaStream.Position = 0;

        dataSet = null;
        dataSet = new XmlDataDocument();
        dataSet.DataSet.ReadXmlSchema(msSchemaStream);

        foreach (DataTable dtTable in dataSet.DataSet.Tables)
        {
          // A table without a Name_Id column gets a non-null, unique, auto-increment Int32 one;
          // CreateDataSet reads Rows[0][Name_Id] from parent tables and depends on this column.
          if (dtTable.Columns[dtTable.TableName + "_Id"] == null)
          {
            DataColumn dtColumn = new DataColumn(dtTable.TableName + "_Id");
            dtColumn.DataType = Type.GetType("System.Int32");
            dtColumn.AllowDBNull = false;
            dtColumn.AutoIncrement = true;
            dtColumn.Unique = true;
            dtTable.Columns.Add(dtColumn);
          }
        }
				
        msSchemaStream = null;
        msSchemaStream = new MemoryStream();
        // The schema is written again so that it includes the added key columns; the
        // CreateMemoryDataSchema branch below reads this stream.
        dataSet.DataSet.WriteXmlSchema(msSchemaStream);
        msSchemaStream.Position = 0;
        // is there an option to generate the memory schema?
        if ((Options & SpjParserOptions.CreateMemoryDataSchema)!=0)
        {
          xmlCurrentDataSetSchema = null;
          xmlCurrentDataSetSchema = new XmlDocument();
          // The final schema replaces the skeleton in xmlCurrentDataSetSchema and is appended to
          // the transaction as a DataSetSchema element.
          xmlCurrentDataSetSchema.Load(msSchemaStream);
          
          // inject the schema in the .spj.xml.
          xmlLoopNode = xmlCurrentTxn.OwnerDocument.CreateElement("DataSetSchema");

          // When the serialized schema begins with an XML declaration, only the node after it is
          // copied, so the declaration does not end up inside the element.
          if (xmlCurrentDataSetSchema.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
            xmlLoopNode.InnerXml = xmlCurrentDataSetSchema.ChildNodes[1].OuterXml;
          else
            xmlLoopNode.InnerXml = xmlCurrentDataSetSchema.InnerXml;

          xmlCurrentTxn.AppendChild(xmlLoopNode);
        }

        if ((Options & SpjParserOptions.SaveMemoryDataSchema) != 0)
        {
          // With szManifest "out\P" and version "2" the file is "out\P.2.xsd".
          dataSet.DataSet.WriteXmlSchema(szManifest + "." + version + ".xsd");
        }

        if ((Options & SpjParserOptions.CreateMemoryDataDocument)!=0)
        {
          dataSet = null;
          // CreateDataSet receives xmlCurrentDataSetSchema, which holds the final schema only when
          // CreateMemoryDataSchema also ran; otherwise it is still the skeleton built above. The
          // document is saved as szManifest plus ".xml".
          dataSet = CreateDataSet(xmlCurrentTxn, xmlCurrentDataSetSchema);
          dataSet.Save(szManifest + ".xml");
        }
        #endregion

      }
      catch (Exception exc)
      {
        // The stream is left at whatever position parsing reached, and only the message of the
        // caught exception is carried forward.
        throw new Exception(AssembleErrorMessage(exc, "CreateDatasetSchema", ""));
      }
    }
    #endregion

    #region # S P J   P A R S I N G   M E T H O D S #
    /// <summary>
    /// Reads one layout section into a ReportItem and returns null at the end of the data or on any
    /// failure; callers treat both cases as a stop.
    /// </summary>
    private ReportItem SPJReadReportItem(Stream stream, ReportItem parentItem)
    {
      string section;
      string[] fields;
      string s;
      ReportItem curItem = null;
      int i;
      bool fontStyleSet = false;

      try
      {
        // Get the section containing preview info for a column/row
        section = LegacyIO.SPJReadDelimString(stream).Trim();
        // A blank section after trimming means there is nothing left to read.
        if (section.Length == 0) return null;

        // Remove trailing semi-colon
        if (section.EndsWith(";")) section = section.Substring(0, section.Length - 1);

        // Separate the fields
        fields = section.Split(',');

        curItem = new ReportItem();
        curItem.ParentItem = parentItem;

        // Read fields to handle
        for (i = 0; i < fields.Length; i++)
        {
          // Each field is parsed in its own try block, so a malformed value, such as a non-numeric
          // width or a field too short for its Substring, is ignored and the property keeps its
          // starting value.
          try
          {
            s = fields[i];
            // A quoted value that the comma split broke apart is rebuilt by appending the
            // following fields until one ends with a quote; the commas are not put back, so
            // Text="a,b" becomes Text="ab".
            if (s.Contains("=\""))
            {
              while (!s.EndsWith("\"") && i + 1 < fields.Length)
              {
                s += fields[i + 1];
                i++;
              }
            }

            // This test stands outside the else-if chain; a row is marked IsRow and takes width
            // 100 unless a Width field follows, so it never inherits its parent's width. Offset 9
            // skips "ROW:Cols=".
            if (s.StartsWith("ROW:Cols"))
            {
              curItem.Cols = Convert.ToInt32(s.Substring(9));
              curItem.Width = 100;
              curItem.IsRow = true;
            }

            // Each offset skips the key and "="; for quoted keys it also skips the opening quote,
            // and the shorter length drops the closing one, so Text="Total" (12 chars) gives
            // Substring(6, 5) = "Total". "DataType" is tested before "Data" because "Data" would
            // also match it.
            if (s.StartsWith("COL:Rows"))
            {
              curItem.Rows = Convert.ToInt32(s.Substring(9));
              curItem.IsColumn = true;
            }
            else if (s.StartsWith("CellType"))
              curItem.CellType = s.Substring(9);
            else if (s.StartsWith("DataType"))
              curItem.DataType = s.Substring(9);
            else if (s.StartsWith("Data"))
              curItem.Data = s.Substring(5);
            else if (s.StartsWith("Text"))
              curItem.Text = s.Substring(6, s.Length - 7);
            else if (s.StartsWith("Alignment"))
              curItem.Alignment = s.Substring(10);
            else if (s.StartsWith("Breakable"))
              curItem.Breakable = s.Substring(10) == "True";
            else if (s.StartsWith("FontName"))
              curItem.FontName = s.Substring(10, s.Length - 11);
            else if (s.StartsWith("FontSize"))
              curItem.FontSize = Convert.ToInt32(s.Substring(9));
            else if (s.StartsWith("FontColor"))
            {
              // Only three colour codes are recognised; any other value leaves FontColor as it
              // was, and the parent fallback below treats -1 as unset.
              switch (s.Substring(10))
              {
                case "0x00000000":
                  curItem.FontColor = 0x00000000;
                  break;
                case "0x00FFFFFF":
                  curItem.FontColor = 0x00FFFFFF;
                  break;
                case "0x00D8D8D8":
                  curItem.FontColor = 0x00D8D8D8;
                  break;
              }
            }
            else if (s.StartsWith("FontStyle"))
            {
              // "None" stores an explicitly empty style and raises fontStyleSet so the parent's
              // style is not inherited; "Bold" stores a FontWeight 700 fragment; other names are
              // ignored.
              switch (s.Substring(11, s.Length - 12))
              {
                case "None":
                  curItem.FontStyle = "";
                  fontStyleSet = true;
                  break;
                case "Bold":
                  curItem.FontStyle = "<FontWeight>700</FontWeight>";
                  fontStyleSet = true;
                  break;
              }
            }
            else if (s.StartsWith("BGColor"))
            {
              // The same three codes map to named colours; any other value leaves BackgroundColor
              // unchanged.
              switch (s.Substring(8))
              {
                case "0x00000000":
                  curItem.BackgroundColor = "Black";
                  break;
                case "0x00FFFFFF":
                  curItem.BackgroundColor = "White";
                  break;
                case "0x00D8D8D8":
                  curItem.BackgroundColor = "LightGrey";
                  break;
              }
            }
            else if (s.StartsWith("Borders"))
            {
              // Because commas inside the quotes were dropped above, Borders="Left,Top" arrives as
              // "LeftTop" and becomes "LeftTop,Right", so Left, Right and Top are Solid and Bottom
              // is None; a left border always brings a right one.
              curItem.Borders = s.Substring(9, s.Length - 10);

              if (curItem.Borders.Contains("Left") && !curItem.Borders.Contains("Right"))
                curItem.Borders += ",Right";

              curItem.BorderLeft = curItem.Borders.Contains("Left") ? "Solid" : "None";
              curItem.BorderRight = curItem.Borders.Contains("Right") ? "Solid" : "None";
              curItem.BorderTop = curItem.Borders.Contains("Top") ? "Solid" : "None";
              curItem.BorderBottom = curItem.Borders.Contains("Bottom") ? "Solid" : "None";
            }
            else if (s.StartsWith("BorderWidth"))
              curItem.BorderWidth = Convert.ToInt32(s.Substring(12));
            else if (s.StartsWith("Width"))
              curItem.Width = Convert.ToInt32(s.Substring(6));
            else if (s.StartsWith("Height"))
              curItem.Height = Convert.ToInt32(s.Substring(7));
            else if (s.StartsWith("Dependable"))
              curItem.Dependable = Convert.ToInt32(s.Substring(11));
            else if (s.StartsWith("LoopID"))
              curItem.LoopID = Convert.ToInt32(s.Substring(7));
            else if (s.StartsWith("Decimals"))
              curItem.DecimalPlaces = Convert.ToInt32(s.Substring(9));
          }
          catch { }
        }

        // Any property still at its unset marker ("" or -1) is taken from parentItem; since a
        // column's item is passed as the parent of its rows, settings flow down the tree. A
        // top-level item with no width gets 100.
        if (parentItem != null)
        {
          if (curItem.FontName == "")
            curItem.FontName = parentItem.FontName;
          // FontStyle is inherited only when it is empty and was not explicitly set to None.
          if (curItem.FontStyle == "" & !fontStyleSet)
            curItem.FontStyle = parentItem.FontStyle;
          if (curItem.FontColor == -1)
            curItem.FontColor = parentItem.FontColor;
          if (curItem.FontSize == -1)
            curItem.FontSize = parentItem.FontSize;
          if (curItem.Alignment == "")
            curItem.Alignment = parentItem.Alignment;
          if (curItem.BackgroundColor == "")
            curItem.BackgroundColor = parentItem.BackgroundColor;
          // Borders is inherited as text while each side is inherited on its own, so a child that
          // set Borders keeps its own sides whatever the parent had.
          if (curItem.Borders == "")
            curItem.Borders = parentItem.Borders;
          if (curItem.BorderLeft == "")
            curItem.BorderLeft = parentItem.BorderLeft;
          if (curItem.BorderRight == "")
            curItem.BorderRight = parentItem.BorderRight;
          if (curItem.BorderTop == "")
            curItem.BorderTop = parentItem.BorderTop;
          if (curItem.BorderBottom == "")
            curItem.BorderBottom = parentItem.BorderBottom;
          if (curItem.Width == -1)
            curItem.Width = parentItem.Width;
        }
        else if (curItem.Width == -1)
          curItem.Width = 100;

        return curItem;
      }
      catch
      {
        // Any failure outside the per-field blocks also returns null, the same as the end of the
        // data.
        return null;
      }
    }

    // This function recurses through columns until it finds one with no rows.
    private bool SPJReadReportCol(Stream stream, XmlTextWriter writer,
      ReportItem parentItem, ref double XPos, ref double YPos, SortedList<double, double> Columns, bool BuildTable, bool DrawTableCell)
    {
      try
      {
        int i;
        ReportItem curItem;

        // The caller's positions are updated from these working copies only after the cell or all
        // of the rows succeed; an early false leaves them unchanged.
        double XPosT = XPos;
        double YPosT = YPos;

        // Start read item
        curItem = SPJReadReportItem(stream, parentItem);
        if (curItem == null) return false;

        // An item with no rows is a leaf cell drawn at the current position; otherwise each of its
        // rows is read in turn, with this item as their parent.
        if (curItem.Rows == 0)
        {
          // In table mode the cell is wrapped in TableCell and ReportItems elements, and both are
          // closed after drawing.
          if (DrawTableCell)
          {
            writer.WriteStartElement("TableCell");
            writer.WriteStartElement("ReportItems");
          }

          // The positions that CreatePrintPreviewCell leaves in XPosT and YPosT become the
          // caller's.
          CreatePrintPreviewCell(curItem, writer, ref XPosT, ref YPosT, Columns, DrawTableCell);

          if (DrawTableCell)
          {
            writer.WriteEndElement();
            writer.WriteEndElement();
          }

          XPos = XPosT;
          YPos = YPosT;
        }
        else
        {
          // This goes through all the rows
          for (i = 0; i < curItem.Rows; i++)
          {
            // Assume the next row should be drawn to the right
            XPosT = XPos;

            // Cancel if the next row cannot be read
            if (SPJReadReportRow(stream, writer, curItem, ref XPosT, ref YPosT, Columns, BuildTable) == false)
              return false;

            // Only the first row receives the caller's BuildTable flag, and later rows get false.
            // YPosT is not reset between rows, so each row starts at the Y position where the
            // previous one ended.
            BuildTable = false;
          }

          // The final X is where the last row ended, and Y has accumulated across all of the rows.
          XPos = XPosT;
          YPos = YPosT;
        }

        return true;
      }
      catch
      {
        // Any exception, including one from the writer, becomes false, which stops reading just as
        // the end of the data does.
        return false;
      }
    }
    #endregion
  }
}
