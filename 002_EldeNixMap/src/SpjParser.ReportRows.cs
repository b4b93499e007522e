/*
 * Converts parsed report items into report-definition XML (Rectangle, List, Table and Textbox
 * elements placed in inches) through an XmlTextWriter. SPJReadReportRow reads one row item from
 * the stream and emits one of three things: a single cell through CreatePrintPreviewCell, a List
 * bound to a loop grouping, or its columns through SPJReadReportCol, optionally inside a Table and
 * optionally wrapped in a bordered Rectangle. ConvertToken turns numeric token ids into field or
 * aggregate expressions, recursing for composite qualifiers, and AddVisibilityNode wraps such
 * expressions in Hidden rules. Shared state includes the element counters, _iLoopLevel,
 * _bCloseHeader, the ReportTokens and ReportParameters collections that gather referenced names,
 * and two stacks (_osReportListStack and _osReportIdStack) that each List pushes onto and pops
 * back before returning. Positions passed by ref advance as elements are written.
 */
using System.Collections.Generic;
using System.Xml;

namespace EldeNix.Map
{
	public partial class SpjParser
	{
        /// <summary>
        /// Reads one item as a row and writes its XML, advancing XPos/YPos past what it wrote.
        /// Returns false when no item is read or when any exception occurs. BuildTable makes column
        /// cells go into a Table written after the columns are read.
        /// </summary>
        private bool SPJReadReportRow(System.IO.Stream stream, XmlTextWriter writer, SpjParser.ReportItem parentItem, ref double XPos, ref double YPos, SortedList<double, double> Columns, bool BuildTable)
		{
			SpjParser.ReportItem reportItem;
			int lCount;
			double Xpos;
			double Ypos;
			double maxY;
			double lastLoopHeight = 0.0;
			double TableHeight = 0.0;
			double lastLoopWidthPos;
			string loopPath;
			SortedList<double, double> ColumnList;
			bool RectangleOpen = false;
			double sYPos = 0.0;
			double sXPos = 0.0;
			string visibilityExpression;
            bool bHasSubRows = false;
            try
			{
				if ((reportItem = SPJReadReportItem(stream, parentItem)) == null)
				{
					return false;
				}
				// A solid top or bottom border triggers a look-ahead of up to two items. When the
				// second item has LoopID 0 the row is treated as having sub rows. The stream
				// position is then restored, so those items are read again by the code below.
				if (reportItem.BorderTop == "Solid" || reportItem.BorderBottom == "Solid")
				{
					long lPosition = stream.Position;
					SpjParser.ReportItem nextItem;
					SpjParser.ReportItem reportItem2 = reportItem;
					if ((nextItem = SPJReadReportItem(stream, reportItem2)) != null)
					{
						reportItem2 = nextItem;
						nextItem = SPJReadReportItem(stream, reportItem2);
						if (nextItem != null && nextItem.LoopID == 0)
						{
							bHasSubRows = true;
						}
					}
                    stream.Position = lPosition;
                    // A Rectangle wrapper is written only when there are no sub rows and the list
                    // stack holds at most one entry.
                    if (!bHasSubRows && this._osReportListStack.Count <= 1)
                    {
                        RectangleOpen = true;
                        writer.WriteStartElement("Rectangle");
                        writer.WriteAttributeString("Name", string.Format("Rectangle{0}", this._iRectangleCount++));
                        writer.WriteElementString("Top", string.Format("{0}in", YPos));
                        writer.WriteElementString("Left", string.Format("{0}in", XPos));
                        writer.WriteElementString("Width", string.Format("{0}in", CalculateCellWidth(reportItem)));
                        writer.WriteStartElement("Style");
                        if (reportItem.BackgroundColor != "White")
                        {
                            writer.WriteElementString("BackgroundColor", reportItem.BackgroundColor);
                        }
                        writer.WriteStartElement("BorderWidth");
                        writer.WriteElementString("Default", ".5pt");
                        writer.WriteEndElement();
                        writer.WriteStartElement("BorderStyle");
                        writer.WriteElementString("Top", reportItem.BorderTop);
                        writer.WriteElementString("Bottom", reportItem.BorderBottom);
                        writer.WriteElementString("Left", reportItem.BorderLeft);
                        writer.WriteElementString("Right", reportItem.BorderRight);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        if (reportItem.Dependable > 0)
                        {
                            // Under _bCloseHeader, Fields! references become Parameters! and each
                            // distinct expression is recorded once, with an "=" prefix, in
                            // ReportParameters.
                            visibilityExpression = ConvertToken(reportItem.Dependable.ToString(), false);
                            if (this._bCloseHeader)
                            {
                                visibilityExpression = visibilityExpression.Replace("Fields!", "Parameters!");
                                if (!this.ReportParameters.Contains("=" + visibilityExpression))
                                {
                                    this.ReportParameters.Add("=" + visibilityExpression);
                                }
                            }
                            this.AddVisibilityNode(writer, visibilityExpression, true);
                        }
                        writer.WriteStartElement("ReportItems");
                        // Saves the outer origin and resets to zero so children are placed
                        // relative to the rectangle. The saved values are added back when the
                        // rectangle is closed.
                        sYPos = YPos;
                        sXPos = XPos;
                        YPos = 0.0;
                        XPos = 0.0;
                    }
                }
				Xpos = XPos;
				Ypos = YPos;
				maxY = YPos;
				// Cols 0 writes a single textbox, Cols 1 with a LoopID writes a List, and any
				// other combination is read column by column.
				if (reportItem.Cols == 0)
				{
					this.CreatePrintPreviewCell(reportItem, writer, ref Xpos, ref Ypos, Columns, false);
					XPos = Xpos;
					YPos = Ypos;
				}
				else if (reportItem.Cols == 1 && reportItem.LoopID != 0)
				{
					// Scans sSegments until the end or the first empty Segment, looking for the
					// LoopID. The parent path is the matching Path cut at its last '/', so "A/B/C"
					// gives "A/B". A Path without '/' makes Substring throw, and the catch returns
					// false.
					loopPath = "";
					int i = 0;
					while (i < this.sSegments.GetLength(0) && this.sSegments[i].Segment.Length > 0)
					{
						if (this.sSegments[i].Segment == reportItem.LoopID.ToString())
						{
							loopPath = this.sSegments[i].Path.Substring(0, this.sSegments[i].Path.LastIndexOf('/'));
							break;
						}
						i++;
					}
					if (loopPath.Length > 0)
					{
						// Walks back from the match to find a segment whose Path equals the parent
						// path. If none matches, loopPath keeps the value already cut from the
						// matching Path.
						while (i >= 0)
						{
							if (this.sSegments[i].Path == loopPath)
							{
								loopPath = this.sSegments[i].Path.ToString();
								break;
							}
							i--;
						}
					}
					// An empty or "0" parent path falls back to grouping under TokenEDI_Id.
					if (loopPath.Length == 0 || loopPath == "0")
					{
						loopPath = "TokenEDI";
					}
					lastLoopHeight = 0.0;
					lastLoopWidthPos = 0.0;
					double lastLoopWidth = CalculateCellWidth(reportItem);
					// While _iLoopLevel is above zero, ConvertToken emits row-level Fields!
					// references instead of First(...) aggregates for cells inside this list.
					_iLoopLevel++;
					writer.WriteStartElement("List");
					writer.WriteAttributeString("Name", string.Format("list{0}", this._iListCount));
					writer.WriteElementString("Left", string.Format("{0}in", Xpos));
					writer.WriteElementString("Top", string.Format("{0}in", Ypos));
					writer.WriteElementString("Width", string.Format("{0}in", lastLoopWidth));
					writer.WriteElementString("DataSetName", "TokenData");
					writer.WriteStartElement("Style");
					writer.WriteStartElement("BorderWidth");
					writer.WriteElementString("Default", ".5pt");
					writer.WriteEndElement();
					writer.WriteStartElement("BorderStyle");
					writer.WriteElementString("Default", "Solid");
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteStartElement("Grouping");
					writer.WriteAttributeString("Name", string.Format("list{0}_Details_Group", this._iListCount));
					writer.WriteElementString("Parent", string.Format("=Fields!{0}_Id.Value", loopPath));
					writer.WriteStartElement("GroupExpressions");
					writer.WriteElementString("GroupExpression", string.Format("=Fields!Loop_{0}_Id.Value", reportItem.LoopID));
					writer.WriteEndElement();
					writer.WriteEndElement();
					// Counts the id names this call pushes, so that exactly those are popped after
					// the list body. The ReportTokens check keeps each id field registered only
					// once.
					int iIdPushCount = 0;
					if (ReportTokens.IndexOf(string.Format("{0}_Id", loopPath)) == -1)
					{
						ReportTokens.Add(string.Format("{0}_Id", loopPath));
						_osReportIdStack.Push(loopPath);
						iIdPushCount++;
					}
					if (ReportTokens.IndexOf(string.Format("Loop_{0}_Id", reportItem.LoopID)) == -1)
					{
						ReportTokens.Add(string.Format("Loop_{0}_Id", reportItem.LoopID));
						_osReportIdStack.Push(string.Format("Loop_{0}_Id", reportItem.LoopID));
						iIdPushCount++;
					}
					writer.WriteStartElement("Visibility");
					// The list is hidden whenever its loop id field trims to an empty string.
					writer.WriteElementString("Hidden", string.Format("=Iif(Trim(Fields!Loop_{0}_Id.Value) <> \"\", false, true)", reportItem.LoopID));
					writer.WriteEndElement();
					writer.WriteStartElement("ReportItems");
					// ConvertToken uses the top entry as the scope argument of Count. For example,
					// list 3 yields Count(Fields!Loop_7_Id.Value, "list3").
					_osReportListStack.Push(string.Format(", \"list{0}\"", this._iListCount));
					this._iListCount++;
					ColumnList = new SortedList<double, double>();
					// The list body is read with a fresh column list and coordinates starting at
					// zero, so lastLoopHeight ends as the list's own height.
					if (!SPJReadReportCol(stream, writer, reportItem, ref lastLoopWidthPos, ref lastLoopHeight, ColumnList, true, false))
					{
						return false;
					}
					writer.WriteEndElement();
					writer.WriteElementString("Height", string.Format("{0}in", lastLoopHeight));
					writer.WriteEndElement();
					this._osReportListStack.Pop();
					while (iIdPushCount-- > 0)
					{
						_osReportIdStack.Pop();
					}
					_iLoopLevel--;
					// Only the vertical position advances past the list; XPos is left where the
					// list started.
					YPos = YPos + lastLoopHeight;
				}
				else
				{
					// In table-building mode the sub-row path is switched off, so the Table is
					// written after the columns rather than opened before them.
					if (BuildTable)
					{
						bHasSubRows = false;
					}
					double sTablePosX = Xpos;
					double sTablePosY = YPos;
					if (!BuildTable)
					{
						// With sub rows, the Table header is opened before the columns.
						// TableHeight temporarily holds the outer YPos, YPos restarts at 0 so
						// cells are table-relative, and a new Columns list collects the widths.
						if (bHasSubRows)
						{
							writer.WriteStartElement("Table");
							writer.WriteAttributeString("Name", string.Format("Table{0}", this._iTableCount++));
							writer.WriteElementString("Left", string.Format("{0}in", sTablePosX));
							writer.WriteElementString("Top", string.Format("{0}in", sTablePosY));
							writer.WriteElementString("Width", string.Format("{0}in", CalculateCellWidth(reportItem)));
                            if (reportItem.Dependable > 0)
                            {
                                string varDependable = ConvertToken(reportItem.Dependable.ToString(), false);
                                if (this._bCloseHeader)
                                {
                                    varDependable = varDependable.Replace("Fields!", "Parameters!");
                                    if (!this.ReportParameters.Contains("=" + varDependable))
                                    {
                                        this.ReportParameters.Add("=" + varDependable);
                                    }
                                }
                                this.AddVisibilityNode(writer, varDependable, true);
                            }
                            writer.WriteStartElement("Header");
							writer.WriteStartElement("TableRows");
							writer.WriteStartElement("TableRow");
							writer.WriteStartElement("TableCells");
							Columns = new SortedList<double, double>();
							TableHeight = YPos;
							YPos = 0.0;
							maxY = 0.0;
						}
					}
					// Every column starts at the same YPos while Xpos accumulates across columns.
					// maxY keeps the tallest result, so columns ending at 0.3 and 0.5 leave YPos
					// at 0.5.
					for (lCount = 0; lCount < reportItem.Cols; lCount++)
					{
						Ypos = YPos;
						if (!SPJReadReportCol(stream, writer, reportItem, ref Xpos, ref Ypos, Columns, false, bHasSubRows))
						{
							return false;
						}
						maxY = System.Math.Max(Ypos, maxY);
					}
					XPos = Xpos;
					YPos = maxY;
					if (!BuildTable)
					{
						if (bHasSubRows)
						{
							// Adds the saved outer YPos back, making the position absolute again.
							YPos += TableHeight;
							maxY = YPos;
						}
					}
					if (BuildTable)
					{
						// Writes the table after its columns, with one empty TableCell per column.
						writer.WriteStartElement("Table");
						writer.WriteAttributeString("Name", string.Format("Table{0}", this._iTableCount++));
						writer.WriteElementString("Left", string.Format("{0}in", sTablePosX));
						writer.WriteElementString("Top", string.Format("{0}in", sTablePosY));
						writer.WriteElementString("Width", string.Format("{0}in", CalculateCellWidth(reportItem)));
						writer.WriteStartElement("Header");
						writer.WriteStartElement("TableRows");
						writer.WriteStartElement("TableRow");
						writer.WriteStartElement("TableCells");
						for (lCount = 0; lCount < reportItem.Cols; lCount++)
						{
							writer.WriteStartElement("TableCell");
							writer.WriteStartElement("ReportItems");
							writer.WriteEndElement();
							writer.WriteEndElement();
						}
					}
					if (BuildTable || bHasSubRows)
					{
						// In the sub-row case sTablePosY is the outer YPos, so the difference is
						// the content height. For example, starting at 1.0 with content reaching
						// 0.4 gives YPos 1.4 and a height of 0.4.
						TableHeight = YPos - sTablePosY;
						TableHeight = System.Math.Round(TableHeight, 3);
						// Closes TableCells, writes the row height, then closes TableRow,
						// TableRows and Header in that order.
						writer.WriteEndElement();
						writer.WriteElementString("Height", string.Format("{0}in", TableHeight));
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteStartElement("TableColumns");
						for (lCount = 0; lCount < reportItem.Cols; lCount++)
						{
							writer.WriteStartElement("TableColumn");
							// Widths come out ordered by each cell's right-edge X key. Fewer
							// collected entries than Cols makes the index throw, and the method
							// returns false.
							writer.WriteElementString("Width", string.Format("{0}in", Columns.Values[lCount]));
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
						writer.WriteElementString("Height", string.Format("{0}in", TableHeight));
						writer.WriteStartElement("Style");
						writer.WriteElementString("LineHeight", string.Format("{0}in", TableHeight));
						writer.WriteStartElement("BorderWidth");
						writer.WriteElementString("Default", ".5pt");
						writer.WriteEndElement();
						writer.WriteStartElement("BorderStyle");
						writer.WriteElementString("Left", reportItem.BorderLeft);
						writer.WriteElementString("Right", reportItem.BorderRight);
						writer.WriteElementString("Top", reportItem.BorderTop);
						writer.WriteElementString("Bottom", reportItem.BorderBottom);
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteEndElement();
						if (reportItem.BorderTop == "Solid" || reportItem.BorderBottom == "Solid")
						{
							// Adds the same constant as CalculateCellHeight and rounds, so 1.4
							// becomes 1.407.
							YPos = System.Math.Round(YPos + 0.006944444444444444, 3);
						}
					}
				}
				if (RectangleOpen)
				{
					// Closes ReportItems and sets the Rectangle height to the content height. It
					// then shifts back by the saved origin, so an origin of 2.0 with content 0.5
					// yields YPos 2.5.
					writer.WriteEndElement();
					writer.WriteElementString("Height", string.Format("{0}in", YPos));
					writer.WriteEndElement();
					RectangleOpen = false;
					YPos = sYPos + YPos;
					XPos = sXPos + XPos;
				}
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Builds an expression string for a token id. Outside any list and header, it uses
		/// First(...) aggregates; inside a list or under _bCloseHeader, it uses plain row fields.
		/// Any failure yields the "***parsing error***" marker, which CreatePrintPreviewCell
		/// recognises by its leading '*'.
		/// </summary>
		private string ConvertToken(string TokenID, bool LoopMode)
		{
			bool StringMode;
			string StringLoop;
			string visibilityExpression;
			string convExpression;
			int cIndex;
			string Single;
			string Double;
			string DoubleDayMonth;
			string LoopIdData;
			if (_iLoopLevel == 0 && !_bCloseHeader)
			{
				Single = "First(Fields!T{0}.Value)";
				Double = "Iif(First(Fields!T{0}.Value) <> \"\", Format(CDate(Iif(First(Fields!T{0}.Value) = \"\", \"01/01/01\", First(Fields!T{0}.Value))), \"Short Date\"), \"\")";
				DoubleDayMonth = "Iif(First(Fields!T{0}.Value) <> \"\", Format(CDate(Iif(First(Fields!T{0}.Value) = \"\", \"01:01:01\", First(Fields!T{0}.Value))), \"Medium Time\"), \"\")";
				LoopIdData = "CStr(First(Fields!Loop_{0}_Id.Value))";
			}
			else
			{
				Single = "Fields!T{0}.Value";
				Double = "Iif(Fields!T{0}.Value <> \"\", Format(CDate(Iif(Fields!T{0}.Value = \"\", \"01/01/01\", Fields!T{0}.Value)), \"Short Date\"), \"\")";
				DoubleDayMonth = "Iif(Fields!T{0}.Value <> \"\", Format(CDate(Iif(Fields!T{0}.Value = \"\", \"01:01:01\", Fields!T{0}.Value)), \"Medium Time\"), \"\")";
				LoopIdData = "CStr(Fields!Loop_{0}_Id.Value)";
			}

			try
			{
				// A non-numeric id throws here and falls through to the error marker.
				int iTokenID = System.Convert.ToInt32(TokenID);
				XmlNode xmlNode = this.FindTokenNode("T" + TokenID);
				if (LoopMode && xmlNode != null)
				{
					// The loop id is the qualifier's first child text with its first character
					// dropped.
					int iID = System.Convert.ToInt32(xmlNode["Qualifiers"].FirstChild.InnerText.Substring(1));
					// When that loop is not an enclosing list grouping, a Count test scoped by the
					// top list-stack entry is used. The row template has no {1} placeholder, so
					// the scope is ignored when the loop is enclosing. An empty list stack makes
					// Peek throw, which yields the error marker.
					if (!_osReportIdStack.Contains(string.Format("Loop_{0}_Id", iID)))
					{
						if (string.IsNullOrEmpty(this._osReportListStack.Peek()))
						{
							LoopIdData = "Iif(Count(Fields!Loop_{0}_Id.Value{1}) > 0, \"1\", \"\")";
						}
						else
						{
							LoopIdData = "Iif(Count(Fields!Loop_{0}_Id.Value{1}) > 0 and IsNothing(Fields!Loop_{0}_Id.Value) = 0, \"1\", \"\")";
						}
					}
					return string.Format(LoopIdData, iID, this._osReportListStack.Peek());
				}

				bool isFormula;
				if (this._bNextGenTokens)
				{
					// Formula ids are 3000–3999 for next-gen tokens and 150–299 otherwise. All
					// other ids are treated as plain fields.
					isFormula = iTokenID >= 3000 && iTokenID <= 3999;
				}
				else
				{
					isFormula = iTokenID >= 150 && iTokenID <= 299;
				}

				if (!isFormula)
				{
					if (this.ReportTokens.IndexOf("T" + TokenID) == -1)
					{
						this.ReportTokens.Add("T" + TokenID);
					}
					if (xmlNode != null)
					{
						// Date and DateTime tokens are wrapped as Short Date text, and Time tokens
						// as Medium Time text. An empty value stays empty, because the inner Iif
						// feeds CDate a fixed default only to keep it from failing.
						switch ((DataFormat)System.Convert.ToInt32(xmlNode.Attributes["DataType"].InnerText))
						{
						case DataFormat.Date:
						case DataFormat.DateTime:
							return string.Format(Double, TokenID);
						case DataFormat.Time:
							return string.Format(DoubleDayMonth, TokenID);
						}
					}
					return string.Format(Single, TokenID);
				}

				if (xmlNode != null)
				{
					StringLoop = xmlNode["Qualifiers"].FirstChild.InnerText;
					if (StringLoop.Length > 0)
					{
						switch (StringLoop[0])
						{
						// Concatenation form. Runs of digits after '@' become recursive token
						// expressions, and other characters become quoted literals. For example,
						// "@12 x@34" produces E12 + " x" + E34.
						case '@':
							StringMode = true;
							TokenID = "";
							convExpression = "";
							for (cIndex = 1; cIndex < StringLoop.Length; cIndex++)
							{
								if (StringMode)
								{
									if (StringLoop[cIndex] >= '0' && StringLoop[cIndex] <= '9')
									{
										TokenID += StringLoop[cIndex];
									}
									else
									{
										StringMode = false;
										convExpression += this.ConvertToken(TokenID, LoopMode);
										TokenID = "";
										if (StringLoop[cIndex] == '@')
										{
											StringMode = true;
										}
										else
										{
											convExpression += " + \"";
										}
									}
								}
								if (!StringMode)
								{
									if (StringLoop[cIndex] == '"')
									{
										convExpression += "+\"";
									}
									else if (StringLoop[cIndex] == '@')
									{
										convExpression += "\" + ";
										StringMode = true;
									}
									else
									{
										convExpression += StringLoop[cIndex];
									}
								}
							}
							// A trailing token is appended directly. A trailing literal gets its
							// closing quote, and an empty literal tail ( + "") is trimmed off.
							if (StringMode)
							{
								convExpression += this.ConvertToken(TokenID, LoopMode);
							}
							else
							{
								convExpression += "\"";
								if (convExpression.EndsWith(" + \"\""))
								{
									convExpression = convExpression.Substring(0, convExpression.Length - 5);
								}
							}
							return convExpression;
						case '[':
							// Bracket form: the outer characters are dropped. A "SHOW|" entry
							// takes the text from one character after the first '|' up to the next
							// '|' and converts it in loop mode.
							StringLoop = StringLoop.Substring(1, StringLoop.Length - 2);
							if (StringLoop.StartsWith("SHOW|"))
							{
								StringLoop = StringLoop.Substring(StringLoop.IndexOf('|') + 2);
								StringLoop = StringLoop.Substring(0, StringLoop.IndexOf('|'));
								StringLoop = this.ConvertToken(StringLoop, true);
								return string.Format(StringLoop, new object[0]);
							}
							// The condition token is the text starting two characters after the
							// last '|'. The text before that '|' is a template of literals and
							// @tokens, with any double quote doubled. For example, "[A@5|T7]"
							// gives Iif(E7 <> "", "A" + E5, "").
							visibilityExpression = this.ConvertToken(StringLoop.Substring(StringLoop.LastIndexOf('|') + 2), LoopMode);
							StringLoop = StringLoop.Substring(0, StringLoop.LastIndexOf('|'));
							StringMode = false;
							TokenID = "";
							convExpression = "\"";
							for (cIndex = 0; cIndex < StringLoop.Length; cIndex++)
							{
								if (StringMode)
								{
									if (StringLoop[cIndex] >= '0' && StringLoop[cIndex] <= '9')
									{
										TokenID += StringLoop[cIndex];
									}
									else
									{
										StringMode = false;
										convExpression += this.ConvertToken(TokenID, LoopMode);
										TokenID = "";
										if (StringLoop[cIndex] == '@')
										{
											StringMode = true;
										}
										else
										{
											convExpression += " + \"";
										}
									}
								}
								if (!StringMode)
								{
									if (StringLoop[cIndex] == '"')
									{
										convExpression += "\"\"";
									}
									else if (StringLoop[cIndex] == '@')
									{
										convExpression += "\" + ";
										StringMode = true;
									}
									else
									{
										convExpression += StringLoop[cIndex];
									}
								}
							}
							if (StringMode)
							{
								convExpression += this.ConvertToken(TokenID, LoopMode);
							}
							else
							{
								convExpression += "\"";
								if (convExpression.EndsWith(" + \"\""))
								{
									convExpression = convExpression.Substring(0, convExpression.Length - 5);
								}
							}
							// When the template starts with a token, the leading empty literal (""
							// + ) is removed.
							if (convExpression.StartsWith("\"\" + "))
							{
								convExpression = convExpression.Substring(5);
							}
							return string.Format("Iif({0} <> \"\", {1}, \"\")", visibilityExpression, convExpression);
						}
					}
				}
			}
			catch
			{

			}

			// Reached when the token node is missing, the qualifier is empty or starts with
			// another character, or any step throws.
			return "***parsing error***";
		}
		/// <summary>
		/// Adds a fixed margin to a height and rounds to three places, so 0.2 becomes 0.207.
		/// </summary>
		private double CalculateCellHeight(double Height)
		{
			Height += 0.006944444444444444;
			Height = System.Math.Round(Height, 3);
			return Height;
		}
		/// <summary>
		/// Starts from 7.5 inches and applies each item's Width as a percentage, from the root down
		/// to this item, rounding after each step. A root at 100 and a child at 50 give 7.5 and
		/// then 3.75. Any exception returns 0.
		/// </summary>
		private double CalculateCellWidth(SpjParser.ReportItem reportItem)
		{
			Stack<SpjParser.ReportItem> reportStack = new Stack<SpjParser.ReportItem>();
			SpjParser.ReportItem currentItem;
			double Width = 7.5;
			try
			{
				currentItem = reportItem;
				reportStack.Push(currentItem);
				while (currentItem.ParentItem != null)
				{
					currentItem = currentItem.ParentItem;
					reportStack.Push(currentItem);
				}
				while (reportStack.Count != 0)
				{
					currentItem = reportStack.Pop();
					Width *= currentItem.Width / 100.0;
					Width = System.Math.Round(Width, 3);
				}
				return Width;
			}
			catch
			{
				return 0.0;
			}
		}
		private void CreatePrintPreviewCell(SpjParser.ReportItem reportItem, System.Xml.XmlTextWriter writer, ref double XPos, ref double YPos, SortedList<double, double> Columns, bool DrawTableCell)
		{
			double cellWidth;
			double cellHeight;
			string cellValue = "";
			try
			{
				cellWidth = CalculateCellWidth(reportItem);
				// The height is derived from the font size in points: a 10pt font gives (11 + 2) /
				// 72, about 0.181 inch.
				cellHeight = (reportItem.FontSize * 1.1 + 2.0) / 72.0;
				if (reportItem.DataType == "Text")
				{
					cellValue = reportItem.Text;
				}
				else
				{
					if (reportItem.DataType == "Special")
					{
						string data = reportItem.Data;
						switch (data)
						{
						case "Special:PageNumber":
							cellValue = "=\"Page \" + CStr(Globals!PageNumber) + \" of \" + CStr(Globals!TotalPages)";
							break;
						case "Special:CurrentDateTxt":
							cellValue = "=Format(Now, \"dd-MMM-yyyy\")";
							break;
						case "Special:CurrentDateNum":
							cellValue = "=Format(Now, \"Short Date\")";
							break;
						case "Special:CurrentTime":
							cellValue = "=Format(Now, \"Medium Time\")";
							break;
						case "Special:CurrentDateTime":
							cellValue = "=Format(Now, \"Short Date\") + \" \" + Format(Now, \"Medium Time\")";
							break;
						case "Special:DiscountTerms":
							// An unknown Special value, like DiscountTerms, leaves the cell value
							// empty.
							cellValue = "";
							break;
						}
					}
					else
					{
						// Any data type other than Text, Special or Token writes no textbox. It
						// only advances by the width and by Height/72, rounded.
						if (!(reportItem.DataType == "Token"))
						{
							if (cellHeight > 0.0)
							{
								cellHeight = reportItem.Height / 72.0;
								cellHeight = System.Math.Round(cellHeight, 3);
							}
							XPos += cellWidth;
							YPos += cellHeight;
							return;
						}
						cellValue = ConvertToken(reportItem.Data, false);
						// The error marker starts with '*', so it is left without "=" and shows as
						// literal text.
						if (!cellValue.StartsWith("*"))
						{
							cellValue = "=" + cellValue;
						}
						if (this._bCloseHeader)
						{
							cellValue = cellValue.Replace("Fields!", "Parameters!");
							if (!this.ReportParameters.Contains(cellValue))
							{
								this.ReportParameters.Add(cellValue);
							}
						}
					}
				}
				cellWidth = System.Math.Round(cellWidth, 3);
				cellHeight = System.Math.Round(cellHeight, 3);
				writer.WriteStartElement("Textbox");
				writer.WriteAttributeString("Name", string.Format("textbox{0}", this._iTextBoxCount++));
				writer.WriteElementString("Left", string.Format("{0}in", XPos));
				writer.WriteElementString("Top", string.Format("{0}in", YPos));
				writer.WriteElementString("Width", string.Format("{0}in", cellWidth));
				writer.WriteElementString("Height", string.Format("{0}in", cellHeight));
				writer.WriteElementString("Value", cellValue);
				writer.WriteElementString("CanGrow", "true");
				// Cells with a solid left or right border are not allowed to shrink.
				if (reportItem.BorderLeft == "Solid" || reportItem.BorderRight == "Solid")
				{
					writer.WriteElementString("CanShrink", "false");
				}
				else
				{
					writer.WriteElementString("CanShrink", "true");
				}
				writer.WriteStartElement("Style");
				if (reportItem.BackgroundColor != "White")
				{
					writer.WriteElementString("BackgroundColor", reportItem.BackgroundColor);
				}
				writer.WriteElementString("Color", "Black");
				writer.WriteElementString("VerticalAlign", "Top");
				writer.WriteStartElement("BorderColor");
				writer.WriteElementString("Default", "Black");
				writer.WriteEndElement();
				writer.WriteStartElement("BorderWidth");
				writer.WriteElementString("Default", ".5pt");
				writer.WriteEndElement();
				writer.WriteStartElement("BorderStyle");
				writer.WriteElementString("Left", reportItem.BorderLeft);
				writer.WriteElementString("Right", reportItem.BorderRight);
				writer.WriteElementString("Top", reportItem.BorderTop);
				writer.WriteElementString("Bottom", reportItem.BorderBottom);
				writer.WriteEndElement();
				if (reportItem.Alignment.Length > 0)
				{
					writer.WriteElementString("TextAlign", reportItem.Alignment);
				}
				writer.WriteElementString("PaddingLeft", ".5pt");
				writer.WriteElementString("PaddingRight", ".5pt");
				writer.WriteElementString("PaddingTop", ".5pt");
				writer.WriteElementString("PaddingBottom", ".5pt");
				writer.WriteElementString("FontFamily", reportItem.FontName);
				writer.WriteElementString("FontSize", string.Format("{0}pt", reportItem.FontSize));
				if (reportItem.FontStyle.Length > 0)
				{
					// FontStyle is written unescaped, so it must already be well-formed XML
					// element markup.
					writer.WriteRaw(reportItem.FontStyle);
				}
				writer.WriteEndElement();
				if (reportItem.Dependable > 0)
				{
					cellValue = this.ConvertToken(reportItem.Dependable.ToString(), false);
					if (this._bCloseHeader)
					{
						cellValue = cellValue.Replace("Fields!", "Parameters!");
						if (!this.ReportParameters.Contains("=" + cellValue))
						{
							this.ReportParameters.Add("=" + cellValue);
						}
					}
					this.AddVisibilityNode(writer, cellValue, true);
				}
				writer.WriteEndElement();
				XPos += cellWidth;
				// The vertical advance includes the CalculateCellHeight margin, while the textbox
				// itself uses the unpadded height.
				YPos += CalculateCellHeight(cellHeight);
				if (Columns != null)
				{
					// Records the cell's right edge as the key and its width as the value. For
					// example, a cell at X 0 with width 2.5 adds 2.5→2.5. LightGrey cells are
					// skipped unless DrawTableCell is set, and an existing key is kept.
					if (reportItem.BackgroundColor != "LightGrey" || DrawTableCell)
					{
						if (!Columns.ContainsKey(XPos))
						{
							Columns.Add(XPos, cellWidth);
						}
					}
				}
			}
			catch
			{
				// Any failure flushes the writer and closes its underlying stream.
				writer.Flush();
				writer.BaseStream.Flush();
				writer.BaseStream.Close();
			}
		}

		private void AddVisibilityNode(XmlTextWriter writer, string sCellValue, bool bDoAlways)
		{
			int iIndex;
			int iEndDelim;
			writer.WriteStartElement("Visibility");
			// Count expressions from ConvertToken's loop mode are hidden unless the count is above
			// zero.
			if (sCellValue.StartsWith("Count("))
			{
				writer.WriteElementString("Hidden", string.Format("=Iif({0} > 0, false, true)", sCellValue));
			}
			else
			{
				if (bDoAlways || sCellValue.Contains("CDate"))
				{
					// Strips the date formatting that ConvertToken adds, leaving the raw field.
					// The 17 removed characters are "Format(CDate(Iif(". The second removal runs
					// from the end of the field reference through the ") that follows the format
					// name. For example, Iif(Fields!T5.Value <> "", Format(CDate(...)), "Short
					// Date"), "") becomes Iif(Fields!T5.Value <> "", Fields!T5.Value, "").
					while ((iIndex = sCellValue.IndexOf("CDate")) >= 0)
					{
						sCellValue = sCellValue.Remove(iIndex - 7, 17);
						if (this._iLoopLevel == 0 && !this._bCloseHeader)
						{
							// In aggregate form the field reference ends at the closing
							// parenthesis of First(...); in row form it ends just before the next
							// space.
							iIndex = sCellValue.IndexOf(")", iIndex - 7);
						}
						else
						{
							iIndex = sCellValue.IndexOf(" ", iIndex - 7) - 1;
						}
						iEndDelim = sCellValue.IndexOf("\")", iIndex);
						sCellValue = sCellValue.Remove(iIndex + 1, iEndDelim + 1 - iIndex);
					}
				}
				writer.WriteElementString("Hidden", string.Format("=Iif(Trim({0}) <> \"\", false, true)", sCellValue));
			}
			writer.WriteEndElement();
		}



		/// <summary>
		/// Drops the last two characters (a unit suffix such as "in"), parses the rest with the
		/// current culture and rounds to three places, so "1.25in" gives 1.25. Any failure gives 0.
		/// </summary>
		private double InchStrToDouble(string value)
		{
			try
			{
				var dValue = System.Math.Round(System.Convert.ToDouble(value.Substring(0, value.Length - 2)), 3);
				return dValue;
			}
			catch
			{
				return 0.0;
			}
		}
		/// <summary>
		/// Looks for the first node below groupNode whose style FontWeight is "700", skipping nodes
		/// that have no parent. That node is returned only if its Top is not below rectangleNode's
		/// Top. The search stops at the first bold candidate, and rectangleNode is returned
		/// otherwise.
		/// </summary>
		private XmlNode FindNextGroup(XmlNodeList nodeList, XmlNode groupNode, XmlNode rectangleNode)
		{
			foreach (XmlNode currentNode in nodeList)
			{
				if (currentNode.ParentNode != null && InchStrToDouble(currentNode["Top"].InnerText) > InchStrToDouble(groupNode["Top"].InnerText))
				{
					if (currentNode["Style"] != null && currentNode["Style"]["FontWeight"] != null && currentNode["Style"]["FontWeight"].InnerText == "700")
					{
						if (InchStrToDouble(currentNode["Top"].InnerText) <= InchStrToDouble(rectangleNode["Top"].InnerText))
						{
							return currentNode;
						}
						break;
					}
				}
			}
			return rectangleNode;
		}

		/// <summary>
		/// Returns the largest Top value among all preceding siblings, or 0 when there are none. A
		/// sibling without a Top child throws.
		/// </summary>
		private double FindPreviousGroupEnd(XmlNode currentControl)
		{
			double maxBottom = 0.0;
			while (currentControl.PreviousSibling != null)
			{
				currentControl = currentControl.PreviousSibling;
				maxBottom = System.Math.Max(maxBottom, this.InchStrToDouble(currentControl["Top"].InnerText));
			}
			return maxBottom;
		}
	}
}
