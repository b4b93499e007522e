/*
 * Converts a form described by MyXaml markup, together with an XML map loaded through TokenMapper,
 * into one indented JSON document. Convert first normalizes the markup text and loads both
 * documents. It then writes a "plugInFormJson" object holding header, token, loop, segment, lookup
 * and grid metadata, followed by a "plugInForm" object whose "tcTxnDetail" array is the
 * recursively translated control tree. Much of the metadata comes from plain string searches over
 * the text of the panel's Code element, such as InitializeGridBand, InitializeGridColumn and
 * BindToGrid calls, split by ParseFields. Control layout relies on two stacks, row positions and
 * used columns, which ProcessControl pushes and pops as it nests, and ProcessLookups must run
 * before ProcessGrids because it fills converterNames.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace EldeNix.Map
{
    /// <summary>
    /// Holds the state of one conversion: the normalized markup and map text, their parsed
    /// documents, the Code text that later searches scan, and the layout stacks. Convert reassigns
    /// the text, documents, sMapName and hlViewCount on each call.
    /// </summary>
    public class MyXaml2Json
    {
        private string sMyXaml;                                 //Text of the MyXaml
        private string sMyMap;                                  //Text of the MyMap
        private XmlDocument myXaml;                             //XmlDocument of the MyXaml
        private XmlDocument myMap;                              //XmlDocument of the MyMap
        private XmlElement tcDynamicPanel;                      //MyXaml - TcDynamicPanel node
        /// <summary>
        /// Names of the form T&lt;id&gt; for every token that has lookup values. ProcessLookups
        /// adds them, and ProcessGrids checks a column's field against them to pick its
        /// "&lt;name&gt;Values" data source, falling back to "Blank".
        /// </summary>
        private List<string> converterNames = new List<string>();
        private XmlElement mapTokens;                           //TokenIds portion of the MyMap
        private XmlElement mapLoops;                            //Loops portion of the MyMap
        private string sCode = string.Empty;                    //MyXaml Code segment
        private List<string> hlControls = new List<string>();
        /// <summary>
        /// When true, every TextBox is written by ProcessRichTextViewer, which ignores the token's
        /// data type, instead of ProcessTextBox.
        /// </summary>
        private bool bUseRichTextViewer;
        /// <summary>
        /// Parses the map text and supplies the token, loop, segment and header tables that the
        /// Process methods read. It is created once per instance, so its two event handlers stay
        /// attached for every conversion.
        /// </summary>
        private TokenMapper mapper;
        /// <summary>
        /// Reset to zero by Convert and raised by one for each HL view that ProcessHLView writes.
        /// </summary>
        private int hlViewCount;
        /// <summary>
        /// Identifier-safe name built in Convert; it becomes the property name of the metadata
        /// object inside plugInFormJson.
        /// </summary>
        private string sMapName = string.Empty;
        /// <summary>
        /// One entry per Controls element being processed, holding the Y position of the row
        /// currently open at that level. It starts at -1, so the first positioned child always
        /// differs and starts a row.
        /// </summary>
        private Stack<int> iCurrentVerticalPos = new Stack<int>();
        /// <summary>
        /// One entry per open field-table row, counting how many of the four grid columns its cells
        /// already use. GetColumnSpan peeks at and updates the top entry, so a cell may only be
        /// written while a row, or the temporary scope pushed for a grid caption, is on the stack.
        /// </summary>
        private Stack<int> iCurrentColumnCount = new Stack<int>();
        /// <summary>
        /// Control kinds laid out as cells in a field-table row. A Label sibling directly after one
        /// of them becomes the cell title and is then skipped.
        /// </summary>
        private List<string> controlsWithLabels = new List<string> { "TextBox", "TcComboBox", "TcCalendarCombo", "UltraCalendarCombo", "Label" };

        /// <summary>
        /// Creates the mapper and routes its two data requests to this object's properties. The
        /// handlers read the properties when the events fire, so values set any time before then
        /// are used.
        /// </summary>
        public MyXaml2Json()
        {
            mapper = new TokenMapper();
            mapper.OnRequestUserDefaults += new TokenMapperEventArgs.TokenMapperEvtHandler(mapper_OnRequestUserDefaults);
            mapper.OnRequestItemCatalog += new TokenMapperEventArgs.TokenMapperItemCatalogEvtHandler(mapper_OnRequestItemCatalog);
        }

        public bool UseRichTextViewer
        {
            get { return bUseRichTextViewer; }
            set { bUseRichTextViewer = value; }
        }

        public string MapName
        {
            get { return sMapName; }
            set { sMapName = value; }
        }

        /// <summary>
        /// TPRequiredColor and UDRequiredColor go into the header as hex strings through
        /// getColorHexFromUint; only the integers listed there map to something other than #000000.
        /// </summary>
        public int TPRequiredColor { get; set; }
        public int UDRequiredColor { get; set; }
        public string UserRequiredFields { get; set; }
        public string UserDefaultValues { get; set; }
        public string ItemCatalogXML { get; set; }

        /// <summary>
        /// Answers the mapper's user-default request with UserDefaultValues followed directly by
        /// UserRequiredFields, with no separator. A null property contributes nothing to the
        /// concatenation.
        /// </summary>
        private void mapper_OnRequestUserDefaults(object sender, TokenMapperEventArgs e)
        {
            e.Response = this.UserDefaultValues + this.UserRequiredFields;
        }

        /// <summary>
        /// Returns ItemCatalogXML exactly as set, which may be null.
        /// </summary>
        private string mapper_OnRequestItemCatalog()
        {
            return this.ItemCatalogXML;
        }

        /// <summary>
        /// File-based wrapper: reads both inputs as whole text, converts with test mode off and
        /// overwrites JsonFileName with the result. A read or parse failure propagates as an
        /// exception before the output file is written.
        /// </summary>
        public void ConvertFile(string MyXamlFileName, string MyMapFileName, string JsonFileName)
        {
            sMyXaml = System.IO.File.ReadAllText(MyXamlFileName);
            sMyMap = System.IO.File.ReadAllText(MyMapFileName);
            string Json;

            Convert(sMyXaml, sMyMap, out Json);
            File.WriteAllText(JsonFileName, Json);
        }
        /// <summary>
        /// Runs the whole conversion. The map is handed to the mapper and initialized first because
        /// the map name and every table come from it; after that the markup is normalized and
        /// parsed, and the JSON is written in one pass. bTestMode reaches the mapper as TxnTestMode
        /// before initialization.
        /// </summary>
        public void Convert(string MyXaml, string MyMap, out string Json, bool bTestMode = false)
        {
            sMyXaml = MyXaml;
            sMyMap = MyMap;
            mapper.TxnTestMode = bTestMode;

            mapper.MapData = sMyMap;
            mapper.InitializeMap();
            hlViewCount = 0;
            // Joins six mapper values with underscores and removes the dots from the version. For
            // example, the parts A, X, 4010, 850, S and 1.2 give A_X_4010_850_S_12.
            sMapName = $"{mapper.EDFPrefix}_{mapper.EDIStandard}_{mapper.EDIVersion}_{mapper.TransactionID}_{mapper.EDFSufix}_{mapper.EPPVersion.Replace(".", "")}";
            // A name that starts with anything but a letter or underscore gets a leading
            // underscore, so 5_X becomes _5_X. FirstOrDefault returns the null character for an
            // empty string, which also takes this branch.
            if (!(char.IsLetter(sMapName.FirstOrDefault()) || sMapName.FirstOrDefault() == '_'))
            {
                sMapName = "_" + sMapName;
            }

            // Every remaining character that is not a letter, digit or underscore becomes an
            // underscore, so A-B.C ends up as A_B_C.
            var chars = sMapName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (!(char.IsLetterOrDigit(chars[i]) || chars[i] == '_'))
                    chars[i] = '_';
            }
            sMapName = new string(chars);

            // Namespace declarations and prefixes are removed as plain text. This lets the markup
            // parse without namespace bindings, and lets elements be found by bare names such as
            // Code, TcComboBox or UltraGrid in the element lookups and XPath queries below. The
            // replacement is literal, so the same substrings anywhere else in the text, including
            // attribute values and the Code text, change too.
            sMyXaml = sMyXaml.Replace("xmlns=\"\"", "");
            sMyXaml = sMyXaml.Replace("xmlns:tiuwcc=\"tiuwcc\"", "");
            sMyXaml = sMyXaml.Replace("xmlns:iwuwg=\"iwuwg\"", "");
            sMyXaml = sMyXaml.Replace("xmlns:iwuws=\"iwuws\"", "");
            sMyXaml = sMyXaml.Replace("def:Name=", "Name=");
            sMyXaml = sMyXaml.Replace("<def:Code", "<Code");
            sMyXaml = sMyXaml.Replace("</def:Code", "</Code");
            sMyXaml = sMyXaml.Replace("tiuwcc:TcDynamicPanel", "TcDynamicPanel");
            sMyXaml = sMyXaml.Replace("tiuwcc:TcComboBox", "TcComboBox");
            sMyXaml = sMyXaml.Replace("iwuwg:UltraGrid", "UltraGrid");
            sMyXaml = sMyXaml.Replace("iwuws:UltraCalendarCombo", "UltraCalendarCombo");
            // Drops the attributes of the root start tag. The text is assumed to begin with the
            // seven characters <MyXaml, and the first quote followed by > is assumed to close that
            // tag. For <MyXaml a="1"><x/> the result is <MyXaml><x/>, because iClose points at the
            // quote and the kept tail starts at the >.
            int iClose = sMyXaml.IndexOf("\">");
            sMyXaml = sMyXaml.Substring(0, 7) + sMyXaml.Substring(iClose + 1);

            // Setting InnerXml parses the text and throws XmlException on malformed markup, before
            // any JSON is written.
            myXaml = new XmlDocument();
            myXaml.InnerXml = sMyXaml;

            myMap = new XmlDocument();
            myMap.InnerXml = sMyMap;

            mapTokens = myMap["EPP"]["Transaction"]["TokenIDs"];
            mapLoops = myMap["EPP"]["Transaction"]["Loops"];

            // The panel is the first child node of the MyXaml root, so a comment node placed
            // before it fails the cast. Its Code element's text becomes sCode, the source of every
            // later string search.
            tcDynamicPanel = (XmlElement)myXaml["MyXaml"].FirstChild;
            sCode = tcDynamicPanel["Code"].InnerText;
            // The JSON is built into sb through a StringWriter. The result is read after Flush and
            // before the using block disposes the writer.
            StringBuilder sb = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb)))
            {
                writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                // The top object receives plugInFormJson, which holds one property named sMapName
                // containing everything written between ProcessStartOfObject and
                // ProcessEndOfObject. After it comes plugInForm.
                writer.WriteStartObject();
                ProcessStartOfObject(writer);
                ProcessHeader(writer);

                // This order fixes the order of properties in the output. ProcessLookups must also
                // come before ProcessGrids, which reads converterNames.
                ProcessTokens(writer);
                ProcessGlobalConditions(writer);
                ProcessGlobalCalculations(writer);
                ProcessSegments(writer);
                ProcessLoops(writer);
                ProcessLookups(writer);
                ProcessGrids(writer);
                ProcessTabControls(writer);
                ProcessHlControls(writer);
                ProcessHlViewData(writer);

                ProcessEndOfObject(writer);

                // plugInForm is a sibling of plugInFormJson in the top object. Its tcTxnDetail
                // array receives the elements produced from the panel's Controls element.
                writer.WritePropertyName("plugInForm");
                writer.WriteStartObject();
                writer.WritePropertyName("tcTxnDetail");
                writer.WriteStartArray();

                // A panel without a Controls element yields an empty array, because ProcessControl
                // returns at once on null.
                this.ProcessControl(tcDynamicPanel["Controls"], writer);

                writer.WriteEndArray();
                writer.WriteEndObject();
                writer.WriteEndObject();
                writer.Flush();
                Json = sb.ToString();
            }
        }


        /// <summary>
        /// Adds backslash escapes to text before it is written as a string value. Backslashes are
        /// doubled first, so the backslashes added for quotes are not doubled again; then each
        /// quote gets a backslash and each CRLF pair becomes backslash-CR backslash-LF. For
        /// example, a"b\c becomes a\"b\\c. Null is returned unchanged.
        /// </summary>
        private string EscapeText(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace(@"\", @"\\").Replace("\"", "\\\"").Replace("\r\n", "\\\r\\\n");
        }

        private string UnEscapeText(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\\r\\\n", "\r\n").Replace("\\\"", "\"").Replace(@"\\", @"\");
        }

        private string PadCaption(string value)
        {
            return (value == null || value.Trim().Length == 0) ? "attributes: { 'style': 'padding-top: 19px;' }, " : "attributes: { 'style': 'display: inline-block;' }, ";
        }

        // Intended to get all parameters of a function call
        // CAUTION: It makes certain assumptions that may not be appropriate with other function calls
        private string[] ParseFields(string Parameters)
        {
            // Splits an argument list on commas that lie outside double quotes. Quote characters
            // are dropped, and text between quotes is kept verbatim, commas included. Characters
            // outside quotes, spaces included, are kept. Inside a string, a quote preceded by a
            // backslash does not end the string and is kept after that backslash. For "a", "b,c"
            // the result is a and " b,c" (with a leading space). An empty input gives one empty
            // field, and a trailing comma gives a trailing empty field.
            List<string> updated = new List<string>();
            string current = string.Empty;
            bool inString = false;
            for (int c = 0; c < Parameters.Length; c++)
            {
                // Inside a string c is at least 1, because an opening quote came earlier, so
                // reading Parameters[c - 1] stays in range.
                if (inString)
                {
                    if ((Parameters[c] == '"') && (Parameters[c - 1] != '\\'))
                    {
                        inString = false;
                    }
                    else
                        current += Parameters[c];
                }
                else
                {
                    if (Parameters[c] == ',')
                    {
                        updated.Add(current);
                        current = string.Empty;
                    }
                    else if (Parameters[c] == '"')
                    {
                        inString = true;
                    }
                    else
                        current += Parameters[c];
                }
            }
            // The last field has no comma after it, so it is added here; this is also why the
            // result always holds at least one element.
            updated.Add(current);
            string[] fields = new string[updated.Count];
            for (int u = 0; u < updated.Count; u++)
            {
                fields[u] = updated[u];
            }
            return fields;
        }

        /// <summary>
        /// Reads the width from a Size attribute of the form "width, height" after removing spaces,
        /// so "160, 20" gives 160. A width of 0 is reported as 1, which keeps any span computed
        /// from it at one or more. The Size attribute must exist.
        /// </summary>
        private string GetControlWidth(XmlElement controlNode)
        {
            string[] fields = ParseFields(controlNode.Attributes["Size"].InnerText.Replace(" ", ""));
            return fields[0] == "0" ? "1" : fields[0];
        }

        /// <summary>
        /// Works out how many of a row's four columns a cell takes, at 160 width units per column.
        /// A control anchored to the right fills whatever the row has left. Any other control uses
        /// its own width or, if larger, that of a Label directly after it, rounded up to whole
        /// columns and cut back so the row never exceeds four. A span of zero or less throws
        /// TokenMapperException. With bUpdateCount the span is added to the top count. Both paths
        /// Peek iCurrentColumnCount, so a row must be open.
        /// </summary>
        private int GetColumnSpan(XmlElement controlNode, bool bUpdateCount = true)
        {
            int width = 0;
            int colspan;
            if (controlNode.Attributes["Anchor"] != null
                && controlNode.Attributes["Anchor"].InnerText.EndsWith(", Right"))
            {
                // With 1 column already used, a right-anchored control gets 3. With 4 used it gets
                // 0, and the check below throws.
                colspan = Math.Max(4 - iCurrentColumnCount.Peek(), 0);
            }
            else
            {
                width = int.Parse(GetControlWidth(controlNode));
                if (controlNode.NextSibling != null
                    && controlNode.NextSibling.LocalName == "Label"
                    && int.Parse(GetControlWidth((XmlElement)controlNode.NextSibling)) > width)
                {
                    width = int.Parse(GetControlWidth((XmlElement)controlNode.NextSibling));
                }
                // Ceiling division: 320 gives 2, 330 gives 2 + 1 = 3, and 1 gives 1.
                colspan = (width / 160) + (((width % 160) > 0) ? 1 : 0);

                // With 2 columns already used, a span of 3 is cut to 2. With 4 used it becomes 0
                // and is rejected below.
                if ((colspan + iCurrentColumnCount.Peek()) > 4)
                {
                    colspan = 4 - iCurrentColumnCount.Peek();
                }
            }
            if (colspan <= 0)
            {
                // The message names the control's binding token, which is empty when the Code text
                // has no binding for the control.
                throw new TokenMapperException($"Invalid column span calculated for {GetBindingToken(controlNode.Attributes["Name"].InnerText)}");
            }
            if (bUpdateCount)
            {
                // Pop then push replaces the top count in place: 1 used plus a span of 2 leaves 3.
                iCurrentColumnCount.Push(iCurrentColumnCount.Pop() + colspan);
            }
            return colspan;
        }

        /// <summary>
        /// Finds the first spot in the Code text where the control name is a quoted argument
        /// followed by a second quoted argument, that is, the text ("Name", ". It then takes the
        /// text from the first dot after that spot up to the next quote and returns its last
        /// dot-separated part. For ("txtA", "Data.Tokens.T12") the result is T12. It returns an
        /// empty string when the name never appears in that form.
        /// </summary>
        private string GetBindingToken(string ControlName)
        {
            // Look for a binding instance to the control name
            string sBindExpression = String.Format("(\"{0}\", \"", ControlName);
            int iBinding = sCode.IndexOf(sBindExpression);

            if (iBinding < 0)
            {
                return "";
            }
            iBinding = sCode.IndexOf(".", iBinding + sBindExpression.Length);
            int iEndBinding = sCode.IndexOf("\"", iBinding);

            string[] sParts = sCode.Substring(iBinding + 1, iEndBinding - iBinding - 1).Split('.');
            return sParts[sParts.Length - 1];
        }

        private string GetControlBinding(string ControlName, string Parameter = "", string Mode = "TwoWay", string Converter = "")
        {
            string sBindingToken = GetBindingToken(ControlName);

            if (!string.IsNullOrEmpty(Parameter) && !Parameter.StartsWith("."))
                Parameter = "." + Parameter;

            if (!string.IsNullOrEmpty(Converter))
                Converter = string.Format(Converter, sBindingToken);

            if (sBindingToken.Length > 0)
                return string.Format("{{Binding Tokens[{0}]{1}, Mode={2}{3}}}", sBindingToken, Parameter, Mode, Converter);
            else
                return "";
        }

        /// <summary>
        /// Opens two nested objects and leaves them open: plugInFormJson and, inside it, the object
        /// named sMapName. ProcessEndOfObject closes both, so every metadata property written
        /// between the two calls lands in the sMapName object.
        /// </summary>
        private void ProcessStartOfObject(JsonWriter writer)
        {
            writer.WritePropertyName("plugInFormJson");
            writer.WriteStartObject();

            writer.WritePropertyName(sMapName);
            writer.WriteStartObject();
        }

        /// <summary>
        /// Closes the two objects opened by ProcessStartOfObject, innermost first.
        /// </summary>
        private void ProcessEndOfObject(JsonWriter writer)
        {
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes one array of Value/Display pairs, named T&lt;id&gt;Values, for each token that
        /// has lookup values. A BlankValues array holding only one empty pair comes first and
        /// serves as the fallback data source in ProcessGrids. Each T&lt;id&gt; name is recorded in
        /// converterNames.
        /// </summary>
        private void ProcessLookups(JsonWriter writer)
        {
            string name = "Blank";
            writer.WritePropertyName($"{name}Values");
            writer.WriteStartArray();
            writer.WriteStartObject();

            writer.WritePropertyName("Value");
            writer.WriteValue("");
            writer.WritePropertyName("Display");
            writer.WriteValue("");
            writer.WriteEndObject();
            writer.WriteEndArray();

            foreach (int id in this.mapper.tokenTable.Keys)
            {
                TokenMapper.TokenTableEntry tokenInfo = this.mapper.tokenTable[id];
                // Tokens with an empty lookup list get no array and are not recorded, so grid
                // columns for them fall back to BlankValues.
                if (tokenInfo.LookupValues.Count > 0)
                {
                    name = "T" + tokenInfo.Id.ToString();
                    this.converterNames.Add(name);

                    writer.WritePropertyName($"{name}Values");
                    writer.WriteStartArray();
                    // hasBlank records whether some entry already has both an empty value and an
                    // empty display, checked on the unescaped text. If none does, one empty pair
                    // is appended after the listed entries, so every list written here offers at
                    // least one empty choice.
                    bool hasBlank = false;
                    for (int i = 0; i < tokenInfo.LookupValues.Count; i++)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("Value");
                        writer.WriteValue(EscapeText(tokenInfo.LookupValues.LookupValues[i]));
                        writer.WritePropertyName("Display");
                        writer.WriteValue(EscapeText(tokenInfo.LookupValues.DisplayValues[i]));
                        writer.WriteEndObject();
                        if (tokenInfo.LookupValues.LookupValues[i].Length == 0 && tokenInfo.LookupValues.DisplayValues[i].Length == 0)
                        {
                            hasBlank = true;
                        }
                    }
                    if (!hasBlank)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("Value");
                        writer.WriteValue("");
                        writer.WritePropertyName("Display");
                        writer.WriteValue("");
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                }
            }
        }

        /// <summary>
        /// Writes a &lt;band&gt;Columns array for each InitializeGridBand call in the Code text, in
        /// text order. Each array describes the InitializeGridColumn calls that follow that band
        /// and come before the next one. A column's editor settings come from its token's data
        /// type; a column whose token is not found gets only field, title, sortable and filterable.
        /// </summary>
        private void ProcessGrids(JsonWriter writer)
        {
            int iGridBand = -1;
            int iEndCode = -1;
            int iNextSegBand = -1;
            string[] sFields;
            string sGrid = "dynamicPanel.InitializeGridBand(";
            string sGridColumn = "dynamicPanel.InitializeGridColumn(";

            while ((iGridBand = sCode.IndexOf(sGrid, iGridBand + 1)) >= 0)
            {
                // iEndCode is the first ); after the call, so argument text must not contain that
                // sequence. iNextSegBand marks where this band's columns end.
                iEndCode = sCode.IndexOf(");", iGridBand);
                iNextSegBand = sCode.IndexOf(sGrid, iEndCode + 1);
                // Argument 1 is the band name. A name containing _Loop is cut to start at Loop, so
                // Parent_Loop_2100 becomes Loop_2100.
                sFields = ParseFields(sCode.Substring(iGridBand + sGrid.Length, iEndCode - iGridBand - sGrid.Length));
                {
                    int sN = sFields[1].IndexOf("_Loop");
                    if (sN >= 0)
                    {
                        sFields[1] = sFields[1].Substring(sN + 1);
                    }
                }
                writer.WritePropertyName($"{sFields[1]}Columns");
                writer.WriteStartArray();
                string sTitle = ((TokenMapper.LoopTableEntry)this.mapper.loopTables.Where(l => l.Name == sFields[1]).First()).Title;

                iGridBand = iEndCode;

                // Column calls are taken from just after this band's call up to the next band. A
                // call found at or past the next band ends the inner loop without being written.
                while ((iGridBand = sCode.IndexOf(sGridColumn, iGridBand + 1)) >= 0 && (iNextSegBand == -1 || iGridBand < iNextSegBand))
                {
                    iEndCode = sCode.IndexOf(");", iGridBand);
                    // Column arguments: index 2 is the field (token) name and index 4 is the
                    // title, so each InitializeGridColumn call needs at least five arguments.
                    sFields = ParseFields(sCode.Substring(iGridBand + sGridColumn.Length, iEndCode - iGridBand - sGridColumn.Length));
                    TokenMapper.TokenTableEntry tokenInfo = mapper.FindToken(sFields[2]);
                    // The field name serves as the dropdown data source only if ProcessLookups
                    // recorded it, meaning it is the T<id> name of a token with lookup values;
                    // otherwise BlankValues is used.
                    string name = converterNames.Contains(sFields[2]) ? sFields[2] : "Blank";

                    writer.WriteStartObject();
                    if (tokenInfo != null)
                    {

                        // A data type with no case here adds no editor properties, and the column
                        // keeps only the common properties written after the switch.
                        switch (tokenInfo.DataType)
                        {
                            case DataFormat.Combo:
                            case DataFormat.Selection:
                            case DataFormat.Numeric_Alpha:
                            case DataFormat.Aa_Numeric:
                                writer.WritePropertyName($"TcEditor");
                                writer.WriteValue("TcDropDownEditor");

                                writer.WritePropertyName($"convertFn");
                                writer.WriteValue("TcConvertValue");

                                writer.WritePropertyName($"data");
                                writer.WriteValue($"{name}Values");

                                writer.WritePropertyName($"token");
                                writer.WriteValue(sFields[2]);

                                writer.WritePropertyName($"tokenId");
                                writer.WriteValue(tokenInfo.Id);
                                break;

                            case DataFormat.Numeric:
                            case DataFormat.Decimal:
                            case DataFormat.Currency:
                            case DataFormat.Credit:
                            case DataFormat.Numeric_Signed:
                            case DataFormat.Percent_6:
                            case DataFormat.Percent_2:
                            case DataFormat.Percent_4:
                                writer.WritePropertyName($"TcEditor");
                                writer.WriteValue("TcNumericTextEditor");

                                writer.WritePropertyName($"align");
                                writer.WriteValue("right");

                                writer.WritePropertyName($"convertFn");
                                writer.WriteValue("TcConvertNumericValue");

                                writer.WritePropertyName($"token");
                                writer.WriteValue(sFields[2]);

                                writer.WritePropertyName($"tokenId");
                                writer.WriteValue(tokenInfo.Id);

                                // Numeric columns also carry the data type and subtype enums as
                                // integers, together with the token's length limits.
                                writer.WritePropertyName($"dataType");
                                writer.WriteValue((int)tokenInfo.DataType);
                                writer.WritePropertyName($"subType");
                                writer.WriteValue((int)tokenInfo.SubType);
                                writer.WritePropertyName($"maxLength");
                                writer.WriteValue(tokenInfo.MaxLength);
                                writer.WritePropertyName($"fixedLength");
                                writer.WriteValue(tokenInfo.FixedLength);
                                break;
                            case DataFormat.DateYYYYMMDD:
                            case DataFormat.Jul_YYYYDDD:
                                writer.WritePropertyName($"TcEditor");
                                writer.WriteValue("TcDateEditor");

                                writer.WritePropertyName($"format");
                                writer.WriteValue("{0:MM/dd/yyyy}");
                                break;
                            case DataFormat.Alpha:
                                if (tokenInfo.EditorType == EditorType.Memo)
                                {
                                    writer.WritePropertyName($"TcEditor");
                                    writer.WriteValue("TcMultiLineTextEditor");
                                }
                                else
                                {
                                    writer.WritePropertyName($"TcEditor");
                                    writer.WriteValue("TcTextEditor");
                                }
                                break;
                        }

                    }
                    writer.WritePropertyName($"field");
                    writer.WriteValue(sFields[2]);
                    writer.WritePropertyName($"title");
                    // An empty title is written as value.
                    writer.WriteValue(EscapeText((String.IsNullOrEmpty(sFields[4])) ? "value" : sFields[4]));

                    writer.WritePropertyName($"sortable");
                    writer.WriteValue(true);
                    writer.WritePropertyName($"filterable");
                    writer.WriteValue(true);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();

                if (iGridBand == -1)
                    break;
                // Jumps to just before the next band, so the outer IndexOf, which starts one
                // character later, lands on it. When this band is the last one, the inner loop
                // only ends once no column call remains, so iGridBand is -1 and the break above
                // runs before this line.
                iGridBand = iNextSegBand - 1;
            }
        }

        /// <summary>
        /// Writes three groups of output from the mapper's loop tables: the Loops array of loop
        /// metadata, one &lt;name&gt;Schema object per loop describing its row fields, and one
        /// &lt;name&gt;Row template per loop. Before that, it copies titles from the
        /// InitializeGridBand calls onto loop tables with a matching name, which changes Title on
        /// the mapper's own entries.
        /// </summary>
        private void ProcessLoops(JsonWriter writer)
        {
            int iGridBand = -1;
            string sGrid = "dynamicPanel.InitializeGridBand(";
            string[] sFields;
            string sLoopName;
            Dictionary<string, string> loopTitles = new Dictionary<string, string>();
            while ((iGridBand = sCode.IndexOf(sGrid, iGridBand + 1)) >= 0)
            {
                int iEndCode = sCode.IndexOf(");", iGridBand);

                sFields = ParseFields(sCode.Substring(iGridBand + sGrid.Length, iEndCode - iGridBand - sGrid.Length));

                // The loop name is the last two underscore-separated parts when the next-to-last
                // part starts with Loop, and the last part otherwise. So grdX_Loop_2000A gives
                // Loop_2000A, and Parent_Items gives Items.
                string[] sLoopParts = sFields[1].Split('_');
                if (sLoopParts.Length >= 2 && sLoopParts[sLoopParts.Length - 2].StartsWith("Loop"))
                {
                    sLoopName = $"{sLoopParts[sLoopParts.Length - 2]}_{sLoopParts[sLoopParts.Length - 1]}";
                }
                else
                    sLoopName = sLoopParts[sLoopParts.Length - 1];

                // When several bands resolve to the same loop name, the title (argument 2) of the
                // first band in the text is kept.
                if (!loopTitles.ContainsKey(sLoopName))
                {
                    loopTitles.Add(sLoopName, sFields[2]);
                }
            }
            foreach (TokenMapper.LoopTableEntry loop in mapper.loopTables)
            {
                if (loopTitles.ContainsKey(loop.Name))
                    loop.Title = loopTitles[loop.Name];
            }
            writer.WritePropertyName("Loops");
            writer.WriteStartArray();
            foreach (TokenMapper.LoopTableEntry loop in mapper.loopTables)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("LoopId");
                writer.WriteValue(loop.Id);
                writer.WritePropertyName("LoopName");
                writer.WriteValue(loop.Name);
                writer.WritePropertyName("Title");
                writer.WriteValue(EscapeText(loop.Title));
                writer.WritePropertyName("Path");
                writer.WriteValue(loop.Path);
                writer.WritePropertyName("ParentId");
                // ParentId is the parent's ThisIndex rather than its Id, and null for a loop with
                // no parent.
                if (loop.ParentTable != null)
                    writer.WriteValue(((TokenMapper.LoopTableEntry)loop.ParentTable).ThisIndex);
                else
                    writer.WriteNull();

                // ParentLoop, LoopRowId, IsLoopTraceTable and the ChildLoops, Tokens and Rows
                // arrays are written as fixed null, zero, false or empty values rather than read
                // from the loop table.
                writer.WritePropertyName("ParentLoop");
                writer.WriteNull();
                writer.WritePropertyName("HL");
                writer.WriteValue(loop.HL);
                writer.WritePropertyName("HasCalc");
                writer.WriteValue(loop.HasCalc);
                writer.WritePropertyName("HasAlias");
                writer.WriteValue(loop.HasAlias);
                writer.WritePropertyName("Required");
                writer.WriteValue(loop.Required);
                writer.WritePropertyName("IdentityField");
                writer.WriteValue(loop.IdentityField);
                writer.WritePropertyName("ThisIndex");
                writer.WriteValue(loop.ThisIndex);
                writer.WritePropertyName("LoopRowId");
                writer.WriteValue(0);
                writer.WritePropertyName("IsLoopTraceTable");
                writer.WriteValue(false);
                writer.WritePropertyName("ChildLoops");

                writer.WriteStartArray();
                writer.WriteEndArray();

                writer.WritePropertyName("Tokens");
                writer.WriteStartArray();
                writer.WriteEndArray();

                writer.WritePropertyName("Rows");
                writer.WriteStartArray();
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            // Each schema names its row array Rows, its count RowCount and its id field RowId, and
            // lists one field per token of the loop, named T<id>.
            foreach (TokenMapper.LoopTableEntry loop in mapper.loopTables)
            {
                writer.WritePropertyName($"{loop.Name}Schema");

                writer.WriteStartObject();

                writer.WritePropertyName("data");
                writer.WriteValue("Rows");
                writer.WritePropertyName("total");
                writer.WriteValue("RowCount");
                writer.WritePropertyName("model");

                writer.WriteStartObject();
                writer.WritePropertyName("id");
                writer.WriteValue("RowId");
                writer.WritePropertyName("fields");

                writer.WriteStartObject();

                foreach (TokenMapper.TokenTableEntry tokenInfo in loop.Tokens)
                {

                    // Only the two date formats become date fields, with format yyyy/MM/dd, and
                    // only Currency, Credit and Percent_6 become number fields. Every other type,
                    // including numeric ones such as Decimal and Numeric, is typed as string.
                    switch (tokenInfo.DataType)
                    {
                        case DataFormat.Jul_YYYYDDD:
                        case DataFormat.DateYYYYMMDD:

                            writer.WritePropertyName($"T{tokenInfo.Id}");
                            writer.WriteStartObject();
                            writer.WritePropertyName("type");
                            writer.WriteValue("date");
                            writer.WritePropertyName("editable");
                            writer.WriteValue(true);
                            writer.WritePropertyName("format");
                            writer.WriteValue("yyyy/MM/dd");
                            writer.WriteEndObject();

                            break;

                        case DataFormat.Currency:
                        case DataFormat.Credit:
                        case DataFormat.Percent_6:

                            writer.WritePropertyName($"T{tokenInfo.Id}");
                            writer.WriteStartObject();
                            writer.WritePropertyName("type");
                            writer.WriteValue("number");
                            writer.WritePropertyName("editable");
                            writer.WriteValue(true);
                            writer.WriteEndObject();

                            break;
                        default:
                            writer.WritePropertyName($"T{tokenInfo.Id}");
                            writer.WriteStartObject();
                            writer.WritePropertyName("type");
                            writer.WriteValue("string");
                            writer.WritePropertyName("editable");
                            writer.WriteValue(true);
                            writer.WriteEndObject();
                            break;

                    }
                }

                writer.WriteEndObject();

                writer.WriteEndObject();

                writer.WriteEndObject();
            }

            // Row templates start with ParentId and RowId of -1 and an empty string for every
            // token of the loop.
            foreach (TokenMapper.LoopTableEntry loop in mapper.loopTables)
            {
                writer.WritePropertyName($"{loop.Name}Row");
                writer.WriteStartObject();
                writer.WritePropertyName("ParentId");
                writer.WriteValue(-1);
                writer.WritePropertyName("RowId");
                writer.WriteValue(-1);

                writer.WritePropertyName("Children");
                writer.WriteStartObject();

                // Children gets one empty array for each loop whose ParentTable is this very loop
                // object. Comparison is by reference, so only direct children appear, and every
                // loop is checked against all loops.
                foreach (TokenMapper.LoopTableEntry childLoop in mapper.loopTables)
                {
                    if ((object)childLoop.ParentTable == (object)loop)
                    {
                        writer.WritePropertyName($"{childLoop.Name}");
                        writer.WriteStartArray();
                        writer.WriteEndArray();
                    }
                }
                writer.WriteEndObject();

                foreach (TokenMapper.TokenTableEntry tokenInfo in loop.Tokens)
                {
                    writer.WritePropertyName($"T{tokenInfo.Id}");
                    writer.WriteValue(string.Empty);
                }

                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Writes the Tokens array with one object per token-table entry, then the conditional and
        /// calculation dependency lists as TokenId/DependsOn pairs. Enum members are written as
        /// their integer values, free text goes through EscapeText, and each token is named
        /// T&lt;id&gt;.
        /// </summary>
        private void ProcessTokens(JsonWriter writer)
        {
            writer.WritePropertyName("Tokens");
            writer.WriteStartArray();
            foreach (TokenMapper.TokenTableEntry tokenInfo in this.mapper.tokenTable.Values)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("TokenId");
                writer.WriteValue(tokenInfo.Id);
                writer.WritePropertyName("TokenName");
                writer.WriteValue($"T{tokenInfo.Id}");
                writer.WritePropertyName("LoopId");
                // Each token must belong to a loop table, whose Id is read without a null check.
                // LoopTable and AliasToken are always written as null.
                writer.WriteValue(tokenInfo.LoopTable.Id);
                writer.WritePropertyName("LoopTable");
                writer.WriteNull();
                writer.WritePropertyName("AliasOf");
                writer.WriteValue(tokenInfo.AliasOf);
                writer.WritePropertyName("AliasToken");
                writer.WriteNull();
                writer.WritePropertyName("Segment");
                writer.WriteValue(tokenInfo.Segment);
                writer.WritePropertyName("ElementPos");
                writer.WriteValue(tokenInfo.ElementPos);
                writer.WritePropertyName("AlternatePos");
                writer.WriteValue(tokenInfo.AlternatePos);
                writer.WritePropertyName("HasAlias");
                writer.WriteValue(tokenInfo.HasAlias);
                writer.WritePropertyName("DataType");
                writer.WriteValue((int)tokenInfo.DataType);
                writer.WritePropertyName("SubType");
                writer.WriteValue((int)tokenInfo.SubType);
                writer.WritePropertyName("Functionality");
                writer.WriteValue((int)tokenInfo.Functionality);
                writer.WritePropertyName("EditorType");
                writer.WriteValue((int)tokenInfo.EditorType);
                writer.WritePropertyName("PrintLocation");
                writer.WriteValue(tokenInfo.PrintLocation);
                writer.WritePropertyName("Caption");
                // A null or empty caption is written as value.
                writer.WriteValue(EscapeText((String.IsNullOrEmpty(tokenInfo.Caption)) ? "value" : tokenInfo.Caption));
                writer.WritePropertyName("Group");
                writer.WriteValue(tokenInfo.Group);
                writer.WritePropertyName("Calculation");
                writer.WriteValue(EscapeText(tokenInfo.Calculation));
                writer.WritePropertyName("CalculationIndex");
                writer.WriteValue(tokenInfo.CalculationIndex);
                writer.WritePropertyName("FixedLength");
                writer.WriteValue(tokenInfo.FixedLength);
                writer.WritePropertyName("MaxLength");
                writer.WriteValue(tokenInfo.MaxLength);
                writer.WritePropertyName("MinLength");
                writer.WriteValue(tokenInfo.MinLength);
                writer.WritePropertyName("IsVariable");
                writer.WriteValue(tokenInfo.IsVariable);
                writer.WritePropertyName("IsParentCalculation");
                writer.WriteValue(tokenInfo.IsParentCalculation);
                writer.WritePropertyName("IsLoopCalculationDependency");
                writer.WriteValue(tokenInfo.IsLoopCalculationDependency);
                writer.WritePropertyName("IsLoopCalculation");
                writer.WriteValue(tokenInfo.IsLoopCalculation);
                writer.WritePropertyName("IsGlobalCalculation");
                writer.WriteValue(tokenInfo.IsGlobalCalculation);
                writer.WritePropertyName("IsFormParentCalc");
                writer.WriteValue(tokenInfo.IsFormParentCalc);
                writer.WritePropertyName("IsReportParentCalculation");
                writer.WriteValue(tokenInfo.IsReportParentCalculation);
                writer.WritePropertyName("IsDependency");
                writer.WriteValue(tokenInfo.IsDependency);
                writer.WritePropertyName("IsCounter");
                writer.WriteValue(tokenInfo.IsCounter);
                writer.WritePropertyName("IsConditional");
                writer.WriteValue(tokenInfo.IsConditional);
                writer.WritePropertyName("ItemTranslation");
                writer.WriteValue(tokenInfo.ItemTranslation);
                writer.WritePropertyName("AutoPopulate");
                writer.WriteValue(tokenInfo.AutoPopulate);
                writer.WritePropertyName("PartnerDefault");
                // A null default is written as JSON null. Any other value, including an empty
                // string, is escaped and written as text; the same holds for UserDefault below.
                if (tokenInfo.PartnerDefault == null)
                {
                    writer.WriteNull();
                }
                else
                {
                    writer.WriteValue(EscapeText(tokenInfo.PartnerDefault));
                }
                writer.WritePropertyName("PartnerManditory");
                writer.WriteValue(tokenInfo.PartnerManditory);
                writer.WritePropertyName("UserDefault");
                if (tokenInfo.UserDefault == null)
                {
                    writer.WriteNull();
                }
                else
                {
                    writer.WriteValue(EscapeText(tokenInfo.UserDefault));
                }
                writer.WritePropertyName("UserManditory");
                writer.WriteValue(tokenInfo.UserManditory);

                writer.WritePropertyName("DependantTokens");
                writer.WriteStartArray();
                // Only the Ids of the dependent tokens are written.
                foreach (TokenMapper.TokenTableEntry dependentToken in tokenInfo.DependantTokens)
                {

                    writer.WriteValue(dependentToken.Id);
                }
                writer.WriteEndArray();

                writer.WritePropertyName("SegmentQualCount");
                writer.WriteValue(tokenInfo.SegmentQualCount);
                writer.WritePropertyName("SegmentQualifiers");
                writer.WriteStartArray();
                // Both qualifier arrays are written from index 0 up to the stored count, so each
                // count must not exceed the length of its list.
                for (int i = 0; i < tokenInfo.SegmentQualCount; i++)
                {
                    writer.WriteValue(EscapeText(tokenInfo.SegmentQualifiers[i]));
                }
                writer.WriteEndArray();
                writer.WritePropertyName("ElementQualCount");
                writer.WriteValue(tokenInfo.ElementQualCount);
                writer.WritePropertyName("ElementQualifiers");
                writer.WriteStartArray();
                for (int i = 0; i < tokenInfo.ElementQualCount; i++)
                {
                    writer.WriteValue(EscapeText(tokenInfo.ElementQualifiers[i]));
                }
                writer.WriteEndArray();

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WritePropertyName("ConditionalDependancies");
            writer.WriteStartArray();

            foreach (TokenMapper.TokenDependency d in this.mapper.ConditionalDependancies)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("TokenId");
                writer.WriteValue(d.TokenId);
                writer.WritePropertyName("DependsOn");
                writer.WriteValue(d.DependsOn);

                writer.WriteEndObject();
            }

            writer.WriteEndArray();

            writer.WritePropertyName("CalculationDependancies");
            writer.WriteStartArray();

            foreach (TokenMapper.TokenDependency d in this.mapper.CalculationDependancies)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("TokenId");
                writer.WriteValue(d.TokenId);
                writer.WritePropertyName("DependsOn");
                writer.WriteValue(d.DependsOn);

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Writes one TokenId/Condition pair per global condition, in the mapper's order.
        /// </summary>
        private void ProcessGlobalConditions(JsonWriter writer)
        {
            writer.WritePropertyName("GlobalConditions");
            writer.WriteStartArray();
            foreach (TokenMapper.GlobalCondition gc in this.mapper.globalConditions)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("TokenId");
                writer.WriteValue(gc.TokenId);
                writer.WritePropertyName("Condition");
                writer.WriteValue(gc.Condition);

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Writes one entry per global calculation: its token, its loop and its escaped calculation
        /// text.
        /// </summary>
        private void ProcessGlobalCalculations(JsonWriter writer)
        {
            writer.WritePropertyName("GlobalCalculations");
            writer.WriteStartArray();
            foreach (TokenMapper.GlobalCalculation gc in this.mapper.globalCalculations)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("TokenId");
                writer.WriteValue(gc.TokenId);
                writer.WritePropertyName("LoopId");
                writer.WriteValue(gc.Loop);
                writer.WritePropertyName("Calculation");
                writer.WriteValue(EscapeText(gc.Calculation));

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Writes the segment table: loop id, level and flag for each entry, plus three escaped
        /// forms of its segment path.
        /// </summary>
        private void ProcessSegments(JsonWriter writer)
        {
            writer.WritePropertyName("SegmentTable");
            writer.WriteStartArray();
            foreach (TokenMapper.SegmentTableEntry S in this.mapper.segmentTable)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("LoopId");
                writer.WriteValue(S.LoopID);
                writer.WritePropertyName("LoopLevel");
                writer.WriteValue(S.LoopLevel);
                writer.WritePropertyName("LoopFlag");
                writer.WriteValue(S.LoopFlag);
                writer.WritePropertyName("SegPath");
                writer.WriteValue(EscapeText(S.SegPath));
                writer.WritePropertyName("OriginalSegPath");
                writer.WriteValue(EscapeText(S.OriginalSegPath));
                writer.WritePropertyName("UnqualifiedSegPath");
                writer.WriteValue(EscapeText(S.UnqualifiedSegPath));

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Lists the Name of every TabControl element anywhere in the markup, in document order.
        /// The bare element name matches only because Convert removed the namespace prefixes. Each
        /// TabControl must have a Name attribute.
        /// </summary>
        private void ProcessTabControls(JsonWriter writer)
        {
            writer.WritePropertyName("TabControls");
            writer.WriteStartArray();
            XmlNodeList controls = this.myXaml.SelectNodes("//TabControl");
            if (controls != null)
            {
                foreach (XmlElement control in controls)
                {
                    writer.WriteValue(control.Attributes["Name"].InnerText);
                }
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Lists the names of UltraGrid elements whose Name starts with hlv; TcGrid elements are
        /// not searched here.
        /// </summary>
        private void ProcessHlControls(JsonWriter writer)
        {
            writer.WritePropertyName("HlControls");
            writer.WriteStartArray();
            XmlNodeList controls = this.myXaml.SelectNodes("//UltraGrid");
            if (controls != null)
            {
                foreach (XmlElement control in controls)
                {
                    var name = control.Attributes["Name"].InnerText;
                    if (name.StartsWith("hlv"))
                    {
                        writer.WriteValue(name);
                    }
                }
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// For each BindToGrid call whose first argument starts with hlv, writes a &lt;grid&gt;Data
        /// array holding the tree of bands under the bound loop, built by ProcessHLBandData.
        /// Argument 0 is the grid name, its quotes removed by ParseFields. Argument 1 is the loop
        /// name, trimmed of the space that follows the comma.
        /// </summary>
        private void ProcessHlViewData(JsonWriter writer)
        {
            var iIndex = -1;
            var endIndex = -1;
            string[] sFields;

            string bindHlView = "dynamicPanel.BindToGrid(";
            // Each search resumes one character after the previous match, so every call is visited
            // once, in text order.
            while ((iIndex = this.sCode.IndexOf($"{bindHlView}\"hlv", iIndex + 1)) >= 0)
            {
                endIndex = sCode.IndexOf(");", iIndex);
                sFields = ParseFields(sCode.Substring(iIndex + bindHlView.Length, endIndex - iIndex - bindHlView.Length));
                writer.WritePropertyName($"{sFields[0]}Data");
                writer.WriteStartArray();
                ProcessHLBandData(sFields[0], sFields[1].Trim(), 0, writer);
                writer.WriteEndArray();
            }
        }
        /// <summary>
        /// Writes one tree node per band of GridName found under BindingLoop, then recurses into
        /// that node's children. At level 0 the search text ends with a closing quote, so only a
        /// band named exactly BindingLoop matches. At deeper levels it ends with an underscore, so
        /// any band named BindingLoop_ followed by more text matches, and its gridId is that name
        /// with the BindingLoop_ prefix removed. For example, under Loop_A the band Loop_A_Loop_B
        /// becomes gridId Loop_B, and its own children are then searched as Loop_B_ followed by
        /// more text.
        /// </summary>
        private void ProcessHLBandData(string GridName, string BindingLoop, int level, JsonWriter writer, String sParentGridText = "", HashSet<string> stackLoops = null)
        {
            string stringInitializeGridBand = $"dynamicPanel.InitializeGridBand(\"{GridName}\",\"{BindingLoop}{((level > 0) ? "_" : "\"")}";

            if (stackLoops == null)
                stackLoops = new HashSet<string>();
            // stackLoops holds the loop names on the current recursion path. Meeting one of them
            // again throws TokenMapperException instead of recursing without end. The level-0 name
            // is never added.
            if (stackLoops.Contains(BindingLoop))
            {
                throw new TokenMapperException($"recursive use of {BindingLoop} in HL or Grid view.");
            }
            // The finally block removes the name when its level ends, so sibling branches may use
            // the same loop name again.
            try
            {
                if (level > 0)
                    stackLoops.Add(BindingLoop);
                var iBand = sCode.IndexOf(stringInitializeGridBand);
                while (iBand >= 0)
                {
                    var endIndex = sCode.IndexOf(");", iBand);
                    // 32 is the length of dynamicPanel.InitializeGridBand(, so this substring is
                    // the argument list up to the closing );.
                    var dynamicBandCreationString = sCode.Substring(iBand + 32, endIndex - iBand - 32);
                    var sFields = ParseFields(dynamicBandCreationString);
                    String bandName;
                    if (level > 0)
                        bandName = sFields[1].Replace($"{BindingLoop}_", "");
                    else
                        bandName = sFields[1];

                    writer.WriteStartObject();
                    writer.WritePropertyName("text");
                    writer.WriteValue(EscapeText(sFields[2]));
                    writer.WritePropertyName("isExpanded");
                    writer.WriteValue(true);
                    writer.WritePropertyName("viewId");
                    writer.WriteValue(sFields[0]);
                    writer.WritePropertyName("gridId");
                    writer.WriteValue(bandName);
                    // Child nodes also record the parent's loop name and the parent's escaped
                    // title, which arrives as sParentGridText.
                    if (level > 0)
                    {
                        writer.WritePropertyName("parentGridId");
                        writer.WriteValue(BindingLoop);
                        writer.WritePropertyName("parentGridText");
                        writer.WriteValue(EscapeText(sParentGridText));
                    }
                    writer.WritePropertyName("children");
                    writer.WriteStartArray();
                    ProcessHLBandData(GridName, bandName, level + 1, writer, sFields[2], stackLoops);


                    writer.WriteEndArray();

                    writer.WriteEndObject();


                    // Searching again from one past the current match finds the next band with the
                    // same prefix, so siblings come out in text order.
                    iBand = this.sCode.IndexOf(stringInitializeGridBand, iBand + 1);
                }
            }
            finally
            {
                if (level > 0)
                    stackLoops.Remove(BindingLoop);
            }
        }

        private void ProcessStaticCode(XmlWriter writer)
        {
        }

        /// <summary>
        /// Maps a fixed list of integer values to lowercase hex color strings. Any integer not
        /// listed, 0 included, gives #000000.
        /// </summary>
        private string getColorHexFromUint(int Uint)
        {
            string resultString = "#000000";
            switch (Uint)
            {
                case -256:
                    resultString = "#ffff00";

                    break;
                case -65536:
                    resultString = "#ff0000";

                    break;
                case -23296:
                    resultString = "#ffa500";

                    break;
                case -16744448:
                    resultString = "#008000";

                    break;
                case -16776961:
                    resultString = "#0000ff";

                    break;
                case -8388480:
                    resultString = "#800080";

                    break;
                case -8355712:
                    resultString = "#808080";

                    break;
                case -5952982:
                    resultString = "#a52a2a";

                    break;
                case -16777216:
                    resultString = "#000000";

                    break;
                default:
                    break;
            }
            return resultString;
        }

        /// <summary>
        /// Writes a class property holding the expression token('&lt;token&gt;').Required, built
        /// from the binding token name.
        /// </summary>
        private void WriteRequiredClassProperty(JsonWriter writer,string sBindingToken, TokenMapper.TokenTableEntry tokenInfo, bool bTextAreaDefault = false)
        {
            writer.WritePropertyName($"class");
            writer.WriteValue($"token(\'{sBindingToken}\').Required");
        }

        /// <summary>
        /// Writes the transaction header from the mapper's parsed values, escaped, followed by the
        /// two required-field colors as hex strings. NoCombineOnSend and the two execution enums
        /// are written as a boolean and integers, without escaping.
        /// </summary>
        private void ProcessHeader(JsonWriter writer)
        {
            writer.WritePropertyName("PartnerName");
            writer.WriteValue(EscapeText(this.mapper.PartnerName));
            writer.WritePropertyName("ExportFormat");
            writer.WriteValue(EscapeText(this.mapper.ExportFormat));
            writer.WritePropertyName("EdfPrefix");
            writer.WriteValue(EscapeText(this.mapper.EDFPrefix));
            writer.WritePropertyName("EdfSuffix");
            writer.WriteValue(EscapeText(this.mapper.EDFSufix));
            writer.WritePropertyName("EppStandard");
            writer.WriteValue(EscapeText(this.mapper.EDIStandard));
            writer.WritePropertyName("EppStandardVersion");
            writer.WriteValue(EscapeText(this.mapper.EppStandardVersion));
            writer.WritePropertyName("EppX12Version");
            writer.WriteValue(EscapeText(this.mapper.EDIVersion));
            writer.WritePropertyName("EppTxnId");
            writer.WriteValue(EscapeText(this.mapper.TransactionID));
            writer.WritePropertyName("EppProjectVersion");
            writer.WriteValue(EscapeText(this.mapper.EPPVersion));
            writer.WritePropertyName("EppTxnDescription");
            writer.WriteValue(EscapeText(this.mapper.EppTxnDescription));
            writer.WritePropertyName("EppDirection");
            writer.WriteValue(EscapeText(this.mapper.Direction));
            writer.WritePropertyName("TransactionName");
            writer.WriteValue(EscapeText(this.mapper.TransactionName));
            writer.WritePropertyName("GroupID");
            writer.WriteValue(EscapeText(this.mapper.GroupID));
            writer.WritePropertyName("TransactionGroup");
            writer.WriteValue(EscapeText(this.mapper.TransactionGroup));
            writer.WritePropertyName("EPPName");
            writer.WriteValue(EscapeText(this.mapper.EPPName));
            writer.WritePropertyName("PrintTitle");
            writer.WriteValue(EscapeText(this.mapper.PrintTitle));
            writer.WritePropertyName("NoCombineOnSend");
            writer.WriteValue(this.mapper.DontCombineOnSend);
            writer.WritePropertyName("TokenVersion");
            writer.WriteValue(EscapeText(this.mapper.TokenVersion));
            writer.WritePropertyName("FileVersion");
            writer.WriteValue(EscapeText(this.mapper.FileVersion));
            writer.WritePropertyName("ConsolidationExecution");
            writer.WriteValue((int)this.mapper.ConsolidationExecution);
            writer.WritePropertyName("TransformationExecution");
            writer.WriteValue((int)this.mapper.TransformationExecution);
            writer.WritePropertyName("UDRequiredColor");
            writer.WriteValue(EscapeText(getColorHexFromUint(this.UDRequiredColor)));
            writer.WritePropertyName("TPRequiredColor");
            writer.WriteValue(EscapeText(getColorHexFromUint(this.TPRequiredColor)));
        }


        /// <summary>
        /// Dispatches on the element name. A Controls element lays its children out into nested
        /// flex containers, tables and rows; each other known kind goes to its own writer method,
        /// and unknown kinds write nothing.
        /// </summary>
        private bool ProcessControl(XmlElement controlNode, JsonWriter writer, bool DataGridMode = false)
        {
            // A missing child element, such as a group without a Controls element, produces no
            // output.
            if (controlNode == null)
            {
                return false;
            }

            switch (controlNode.LocalName)
            {
                case "Controls":
                    {
                        // The last three flags record what is open in the output at this level: a
                        // tc-flex-shrink container, a tc-field-table, and a tc-field-table-row.
                        // prevLabel marks that the next child is a Label already used as the
                        // previous field's title, or already written together with a grid, so that
                        // child is skipped.
                        bool avoidLabels = false;
                        bool prevLabel = false;
                        bool inRow = false;
                        bool inFlexContainer = false;
                        bool inTable = false;

                        // Each Controls level gets its own row position, starting at -1, and pops
                        // it at the end, so nested group boxes and tab pages keep separate rows.
                        iCurrentVerticalPos.Push(-1);
                        // Each child is cast to XmlElement, so a comment node among the controls
                        // throws.
                        foreach (XmlElement childNode in controlNode.ChildNodes)
                            {
                                if (!prevLabel)
                                {
                                    if (childNode.Attributes["Location"] != null)
                                    {
                                        // The Y coordinate is the second value of Location, so "8,
                                        // 100" gives 100.
                                        int newVerticalPos = int.Parse(ParseFields(childNode.Attributes["Location"].InnerText.Replace(" ", ""))[1]);

                                        if (childNode.LocalName == "Label")
                                        {
                                            // Labels are compared at Y + 4, so a Label at 96
                                            // shares a row with a field at 100.
                                            newVerticalPos += 4;
                                        }
                                        // A trial span check that leaves the column count
                                        // unchanged. If it throws (no row is open yet, or the
                                        // row's columns are used up), the stored row position is
                                        // lowered by one, so the comparison below usually sees a
                                        // different position and starts a new row.
                                        if (childNode.LocalName == "TextBox" || childNode.LocalName == "TcCalendarCombo" || childNode.LocalName == "UltraCalendarCombo" || childNode.LocalName == "TcComboBox" || childNode.LocalName == "Label")
                                        {
                                            try
                                            {
                                               GetColumnSpan(childNode, false);
                                            }
                                            catch
                                            {
                                                iCurrentVerticalPos.Push(iCurrentVerticalPos.Pop() - 1);
                                            }
                                        }

                                        // A new Y closes the open row and pops its column count.
                                        // Field kinds and GroupBox then open a new row, first
                                        // opening the table, and except for a GroupBox the flex
                                        // container around it, when none is open. Any other kind
                                        // at a new Y gets no row. The new Y is stored in every
                                        // case.
                                        if (newVerticalPos != iCurrentVerticalPos.Peek())
                                        {
                                            if (inRow)
                                            {
                                                writer.WriteEndArray();
                                                writer.WriteEndObject();
                                                writer.WriteEndObject();
                                                inRow = false;
                                                iCurrentColumnCount.Pop();
                                            }

                                            if (controlsWithLabels.Contains(childNode.LocalName) || childNode.LocalName == "GroupBox")
                                            {
                                                if (!inRow)
                                                {
                                                    if (!inTable)
                                                    {
                                                        // A GroupBox opens the table without the
                                                        // tc-flex-shrink wrapper and leaves inFlexContainer
                                                        // as it was.
                                                        if (childNode.LocalName != "GroupBox")
                                                        {
                                                            writer.WriteStartObject();
                                                            writer.WritePropertyName("controlName");
                                                            writer.WriteValue("tc-flex-shrink");
                                                            writer.WritePropertyName("data");

                                                            writer.WriteStartObject();
                                                            writer.WritePropertyName("class");
                                                            writer.WriteValue("tc-row tab");
                                                            writer.WritePropertyName("style");
                                                            writer.WriteValue("display: inline;");
                                                            writer.WritePropertyName("children");
                                                            writer.WriteStartArray();
                                                            inFlexContainer = true;
                                                        }
                                                        writer.WriteStartObject();
                                                        writer.WritePropertyName("controlName");
                                                        writer.WriteValue("tc-field-table");
                                                        writer.WritePropertyName("data");

                                                        writer.WriteStartObject();
                                                        writer.WritePropertyName("children");
                                                        writer.WriteStartArray();
                                                        inTable = true;
                                                    }
                                                    writer.WriteStartObject();
                                                    writer.WritePropertyName("controlName");
                                                    writer.WriteValue("tc-field-table-row");
                                                    writer.WritePropertyName("data");

                                                    writer.WriteStartObject();
                                                    writer.WritePropertyName("children");
                                                    writer.WriteStartArray();
                                                    inRow = true;
                                                    // The new row starts with no columns used.
                                                    iCurrentColumnCount.Push(0);
                                                }
                                            }
                                            iCurrentVerticalPos.Pop();
                                            iCurrentVerticalPos.Push(newVerticalPos);
                                        }
                                    }

                                    // Grids are not written inside the field table. The open table
                                    // and flex container are closed before the grid is written and
                                    // reopened after it with the same flags, so later fields
                                    // continue in a fresh table. The reopened flex container has
                                    // no class property.
                                    if (childNode.LocalName == "TcGrid" || childNode.LocalName == "UltraGrid")
                                    {
                                        if (inTable)
                                        {
                                            writer.WriteEndArray();
                                            writer.WriteEndObject();
                                            writer.WriteEndObject();
                                        }

                                        if (inFlexContainer)
                                        {
                                            writer.WriteEndArray();
                                            writer.WriteEndObject();
                                            writer.WriteEndObject();
                                        }
                                    }
                                    avoidLabels = ProcessControl(childNode, writer, avoidLabels);
                                    if (childNode.LocalName == "TcGrid" || childNode.LocalName == "UltraGrid")
                                    {
                                        if (inFlexContainer)
                                        {
                                            writer.WriteStartObject();
                                            writer.WritePropertyName("controlName");
                                            writer.WriteValue("tc-flex-shrink");
                                            writer.WritePropertyName("data");

                                            writer.WriteStartObject();
                                            writer.WritePropertyName("style");
                                            writer.WriteValue("display: inline;");
                                            writer.WritePropertyName("children");
                                            writer.WriteStartArray();
                                        }
                                        if (inTable)
                                        {
                                            writer.WriteStartObject();
                                            writer.WritePropertyName("controlName");
                                            writer.WriteValue("tc-field-table");
                                            writer.WritePropertyName("data");

                                            writer.WriteStartObject();
                                            writer.WritePropertyName("children");
                                            writer.WriteStartArray();
                                        }
                                    }

                                    if (controlsWithLabels.Contains(childNode.LocalName))
                                    {                
                                        // When a field is followed by a Label, that Label is the
                                        // field's title, already read by the field's writer, and
                                        // it is skipped on the next pass.
                                        prevLabel = (childNode.NextSibling != null && childNode.NextSibling.LocalName == "Label");
                                    }
                                    else if ((childNode.LocalName == "TcGrid" || childNode.LocalName == "UltraGrid") &&
                                            (childNode.Attributes["Name"].InnerText.StartsWith("grd") && 
                                            childNode.NextSibling != null && 
                                            childNode.NextSibling.LocalName == "Label" && 
                                            childNode.Attributes["Name"].InnerText.Replace("grd", "lblT_") == childNode.NextSibling.Attributes["Name"].InnerText))
                                    {
                                        // A grd grid followed by a Label named like the grid, with
                                        // grd replaced by lblT_, has that label written right
                                        // after the grid. It is written in DataGridMode, so it
                                        // takes no title from its own sibling, and inside a
                                        // temporary column count of 0, so GetColumnSpan has a row
                                        // to update. The label is then skipped. For grdItems the
                                        // label must be named lblT_Items.
                                        iCurrentColumnCount.Push(0);
                                        ProcessControl(childNode.NextSibling as XmlElement, writer, true);
                                        iCurrentColumnCount.Pop();
                                        prevLabel = true;
                                    }
                                }
                                else
                                {
                                    // A skipped Label clears the flag, so only the single Label
                                    // directly after the field or grid is skipped.
                                    prevLabel = false;
                                }
                            }


                        // Closing runs in the reverse order of opening: row, then table, then flex
                        // container.
                        if (inRow)
                        {
                            writer.WriteEndArray();
                            writer.WriteEndObject();
                            writer.WriteEndObject();
                            iCurrentColumnCount.Pop();
                        }
                        
                        if (inTable)
                        {
                            writer.WriteEndArray();
                            writer.WriteEndObject();
                            writer.WriteEndObject();
                        }

                        if (inFlexContainer)
                        {
                            writer.WriteEndArray();
                            writer.WriteEndObject();
                            writer.WriteEndObject();
                        }

                        // Restores the enclosing level's row position.
                        iCurrentVerticalPos.Pop();
                        if (avoidLabels)
                        {
                            writer.WriteEndArray();
                            writer.WriteEndObject();
                            writer.WriteEndArray();
                            writer.WriteEndObject();
                        }
                        break;
                    }

                case "TabControl":
                    {
                        ProcessTabControl(controlNode, writer);
                        break;
                    }
                case "TabPage":
                    {
                        ProcessTabPage(controlNode, writer);
                        break;
                    }

                case "Label":
                    {
                        ProcessLabel(controlNode, writer, DataGridMode);
                        break;
                    }

                case "GroupBox":
                    {
                        this.ProcessGroupBox(controlNode, writer);
                        break;
                    }
                case "TextBox":
                    if (bUseRichTextViewer )
                    {
                        ProcessRichTextViewer(controlNode, writer);
                    }
                    else
                    {
                        this.ProcessTextBox(controlNode, writer);
                    }
                    break;
                case "TcGrid":
                case "UltraGrid":
                    // A grid whose name starts with grd is written as a plain loop grid; any other
                    // name is written as an HL view.
                    if (controlNode.Attributes["Name"].InnerText.StartsWith("grd"))
                    {
                        ProcessGrid(controlNode, writer);
                    }
                    else
                    {
                        ProcessHLView(controlNode, writer);
                    }
                        break;

                case "TcCalendarCombo":
                case "UltraCalendarCombo":
                    this.ProcessDatePicker(controlNode, writer);
                    break;

                case "TcComboBox":
                    {
                        this.ProcessComboBox(controlNode, writer);
                        break;
                    }
            }

            return DataGridMode;
        }

        /// <summary>
        /// Writes a div, with the control's Name as id, that holds a tabs element. The tab titles
        /// come from the Text of each TabPage directly under the control's Controls element. The
        /// children come from processing that same Controls element, where each TabPage is written
        /// by ProcessTabPage, both in document order.
        /// </summary>
        private void ProcessTabControl(XmlElement controlNode, JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(controlNode.Attributes["Name"].InnerText);
            writer.WritePropertyName("style");
            writer.WriteValue("display: inline;");
            writer.WritePropertyName("children");

            writer.WriteStartArray();
            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tabs");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("tabs");

            writer.WriteStartArray();
            var childNodes = controlNode.SelectNodes("Controls/TabPage");
            if (childNodes != null)
            {
                foreach (XmlElement childNode in childNodes)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("title");
                    writer.WriteValue(EscapeText(childNode.Attributes["Text"].InnerText));
                    writer.WriteEndObject();
                }
            }

            writer.WriteEndArray();
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            this.ProcessControl(controlNode["Controls"], writer);

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
            writer.WriteEndArray();

            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes a div, with the page's Name as id, wrapping a tc-flex-container of class
        /// hj-container whose children are the page's own Controls.
        /// </summary>
        private void ProcessTabPage(XmlElement controlNode, JsonWriter writer)
        {
            
            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(controlNode.Attributes["Name"].InnerText);
            writer.WritePropertyName("style");
            writer.WriteValue("display: inline;");
            writer.WritePropertyName("children");

            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-flex-container");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue("hj-container");
            writer.WritePropertyName("style");
            writer.WriteValue("display: inline;");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            this.ProcessControl(controlNode["Controls"], writer);

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();


            writer.WriteEndArray();

            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes a Label as a field cell containing a tc-label. The text is the expression
        /// token('&lt;token&gt;').Value when the label is bound to a token the mapper knows, and
        /// otherwise a quoted literal. The cell takes the next Label sibling's Text as its title
        /// unless DataGridMode is set, and GetColumnSpan adds the label's span to the open row.
        /// </summary>
        private void ProcessLabel(XmlElement controlNode, JsonWriter writer, bool DataGridMode)
        {
            string GridHeader = string.Empty;
            if (!DataGridMode && controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
            {
                GridHeader = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);
            }
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);
            TokenMapper.TokenTableEntry tokenInfo = null;


            if (sBindingToken.Length > 0)
            {
                tokenInfo = this.mapper.FindToken(sBindingToken);
                sBindingToken = string.Format("token('{0}').Value", sBindingToken);
            }
            else
            {
                // An unbound label uses its own escaped Text.
                sBindingToken = EscapeText(controlNode.Attributes["Text"].InnerText);
            }
            // Without a token entry the text is wrapped in single quotes, with embedded single
            // quotes escaped, so It's becomes 'It\'s'. This also happens when a binding name
            // exists but the mapper has no token of that name.
            if (tokenInfo == null)
                sBindingToken = string.Format("'{0}'", sBindingToken.Replace("'", "\\'"));

            // Hack
            if (sBindingToken != "'Add a new line item by pressing the Down cursor key while on the last line item.  Delete a line item by holding down Ctrl and pressing Delete.'")
            {
                // Only the one literal compared above is dropped; every other label writes a cell.
                writer.WriteStartObject();
                writer.WritePropertyName("controlName");
                writer.WriteValue("tc-field-cell");
                writer.WritePropertyName("data");

                writer.WriteStartObject();
                writer.WritePropertyName("title");
                writer.WriteValue(GridHeader);
                writer.WritePropertyName("columnSpan");
                writer.WriteValue(GetColumnSpan(controlNode));
                this.WriteEnabledOption(writer, controlNode, "tc-field-cell");


                writer.WritePropertyName("children");
                writer.WriteStartArray();
                writer.WriteStartObject();
                writer.WritePropertyName("controlName");
                writer.WriteValue("tc-label");
                writer.WritePropertyName("data");

                writer.WriteStartObject();
                writer.WritePropertyName("text");
                writer.WriteValue(sBindingToken);
                if (tokenInfo != null)
                {
                    writer.WritePropertyName("token");
                    writer.WriteValue(string.Format("T{0}", tokenInfo.Id));
                }
                this.WriteEnabledOption(writer, controlNode, "tc-label");

                writer.WriteEndObject();
                writer.WriteEndObject();
                writer.WriteEndArray();
                writer.WriteEndObject();
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Writes a tc-field-group titled with the escaped Text, or an empty title when the
        /// attribute is absent. It then recurses into the group's Controls, which get their own row
        /// position and tables.
        /// </summary>
        private void ProcessGroupBox(XmlElement controlNode, JsonWriter writer)
        {
            string sTitle = string.Empty;
            if (controlNode.HasAttribute("Text"))
            {
                sTitle = EscapeText(controlNode.Attributes["Text"].InnerText);
            }
            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-field-group");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("title");
            writer.WriteValue(sTitle);
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            this.ProcessControl(controlNode["Controls"], writer);

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes a TextBox as a field cell holding one editor chosen by the bound token's data
        /// type: a multiline or single-line text box for Alpha, a numeric text box with decimals
        /// and optional max/min for numeric types, and a plain text box otherwise. The token entry
        /// is dereferenced without a check, so the TextBox must be bound to a token the mapper
        /// knows. The next Label sibling's Text becomes the cell title.
        /// </summary>
        private void ProcessTextBox(XmlElement controlNode, JsonWriter writer)
        {
            string GridHeader = string.Empty;
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);
            TokenMapper.TokenTableEntry tokenInfo = this.mapper.FindToken(sBindingToken);


            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
            {
                GridHeader = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);
            }

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-field-cell");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("title");
            writer.WriteValue(GridHeader);
            writer.WritePropertyName("columnSpan");
            writer.WriteValue(GetColumnSpan(controlNode));


            writer.WritePropertyName("children");
            writer.WriteStartArray();

            // Defaults when a type sets nothing: 12 digits and 2 decimals. bDecimalRequired marks
            // the types whose max/min get a fractional part and whose size reserves room for it.
            int size = 12;
            int decimals = 2;
            bool bDecimalRequired = false;
            switch (tokenInfo.DataType)
            {
                // Currency and Credit get size 15 and decimals 0. Because decimals is 0, their
                // max/min get neither a fraction nor a size reduction, even though the flag is
                // set.
                case DataFormat.Credit:
                case DataFormat.Currency:
                    size = 15;
                    decimals = 0;
                    bDecimalRequired = true;
                    break;

                // Percent_2 and Percent_4 take their decimals from the integer value of the
                // token's SubType.
                case DataFormat.Percent_2:
                case DataFormat.Percent_4:
                    decimals = (int)tokenInfo.SubType;
                    bDecimalRequired = true;
                    break;

                // Numeric, Decimal and Numeric_Signed also take their decimals from SubType, and a
                // SubType of 0 is written as 15 decimals.
                case DataFormat.Numeric:
                case DataFormat.Decimal:
                case DataFormat.Numeric_Signed:
                    decimals = (int)tokenInfo.SubType;
                    if (decimals == 0)
                    {
                        int s = (int)tokenInfo.SubType;
                        if (s > 0)
                        {
                            decimals = s;
                        }
                        else if (s == 0)
                        {
                            decimals = 15;
                        }
                        else
                        {
                            decimals = -1;
                        }
                    }

                    break;

                // Percent_6 always uses 2 decimals.
                case DataFormat.Percent_6:
                    decimals = 2;
                    bDecimalRequired = true;
                    break;
            }
            // Types not listed in this switch fall through to the plain text box.
            switch (tokenInfo.DataType)
            {
                case DataFormat.Alpha:
                    // Multiline is on only when the attribute's text is exactly True.
                    if (controlNode.Attributes["Multiline"] != null && controlNode.Attributes["Multiline"].InnerText == "True")
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName("controlName");
                        writer.WriteValue("tc-multiline-textbox");
                        writer.WritePropertyName("data");

                        writer.WriteStartObject();
                        WriteRequiredClassProperty(writer, sBindingToken, tokenInfo,true);
                        writer.WritePropertyName("id");
                        writer.WriteValue(sBindingToken);
                        if (controlNode.Attributes["MaxLength"] != null)
                        {
                            writer.WritePropertyName("maxLength");
                            writer.WriteValue(controlNode.Attributes["MaxLength"].InnerText);
                        }
                        writer.WritePropertyName("token");
                        writer.WriteValue(sBindingToken);
                        writer.WritePropertyName("value");
                        // The multiline box also carries a value expression,
                        // token('<token>').Value.
                        writer.WriteValue("token(\'" + sBindingToken + "\').Value");
                        writer.WriteEndObject();
                        writer.WriteEndObject();
                    }
                    else
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName("controlName");
                        writer.WriteValue("tc-textbox");
                        writer.WritePropertyName("data");

                        writer.WriteStartObject();
                        WriteRequiredClassProperty(writer, sBindingToken, tokenInfo);
                        writer.WritePropertyName("id");
                        writer.WriteValue(sBindingToken);
                        if (controlNode.Attributes["MaxLength"] != null)
                        {
                            writer.WritePropertyName("maxLength");
                            writer.WriteValue(controlNode.Attributes["MaxLength"].InnerText);
                        }
                        writer.WritePropertyName("token");
                        writer.WriteValue(sBindingToken);
                        writer.WriteEndObject();
                        writer.WriteEndObject();
                    }
                    break;

                case DataFormat.Numeric:
                case DataFormat.Decimal:
                case DataFormat.Currency:
                case DataFormat.Percent_6:
                case DataFormat.Numeric_Signed:
                case DataFormat.Credit:
                case DataFormat.Percent_2:
                case DataFormat.Percent_4:
                    writer.WriteStartObject();
                    writer.WritePropertyName("controlName");
                    writer.WriteValue("tc-numeric-textbox");
                    writer.WritePropertyName("data");

                    writer.WriteStartObject();
                    WriteRequiredClassProperty(writer, sBindingToken, tokenInfo);
                    writer.WritePropertyName("id");
                    writer.WriteValue(sBindingToken);
                    writer.WritePropertyName("token");
                    writer.WriteValue(sBindingToken);
                    if (decimals > -1)
                    {
                        writer.WritePropertyName("decimals");
                        writer.WriteValue(decimals);
                    }
                    // max and min are written only when the control has a MaxLength attribute. A
                    // non-numeric value counts as 12, and a value of 0 or less writes neither.
                    if (controlNode.Attributes["MaxLength"] != null)
                    {
                        if (!int.TryParse(controlNode.Attributes["MaxLength"].InnerText, out size))
                        {
                            size = 12;
                        }
                        if (size > 0)
                        {
                            // Example: MaxLength 8 with Percent_6 (2 decimals, required) leaves 8
                            // - 3 = 5 integer digits, giving max 99999.999 and min -9999.999. The
                            // fraction has decimals + 1 nines, and the minus sign takes one of the
                            // integer digits.
                            if (decimals > 0)
                            {
                                if (bDecimalRequired)
                                {
                                    size -= decimals + 1;
                                }
                            }
                            string max = "9";
                            string min = "-";
                            // With one digit or fewer left, min starts at 0 instead of a minus
                            // sign, so MaxLength 1 gives max 9 and min 0.
                            if (size <= 1)
                                min = "0";
                            for (int i = 1; i < size; i++)
                            {
                                max += "9";
                                min += "9";
                            }
                            if (decimals > 0 & bDecimalRequired)
                            {
                                max += ".";
                                min += ".";

                                for (int i = 0; i < decimals + 1; i++)
                                {
                                    max += "9";
                                    min += "9";
                                }
                            }
                            writer.WritePropertyName("max");
                            writer.WriteValue(max);
                            writer.WritePropertyName("min");
                            writer.WriteValue(min);
                        }

                    }
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                    break;

                default:
                    writer.WriteStartObject();
                    writer.WritePropertyName("controlName");
                    writer.WriteValue("tc-textbox");
                    writer.WritePropertyName("data");

                    writer.WriteStartObject();
                    WriteRequiredClassProperty(writer, sBindingToken, tokenInfo);
                    writer.WritePropertyName("id");
                    writer.WriteValue(sBindingToken);
                    if (controlNode.Attributes["MaxLength"] != null)
                    {
                        writer.WritePropertyName("maxLength");
                        writer.WriteValue(controlNode.Attributes["MaxLength"].InnerText);
                    }
                    writer.WritePropertyName("token");
                    writer.WriteValue(sBindingToken);
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                    break;
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Used for every TextBox when UseRichTextViewer is set. It writes the same cell as
        /// ProcessTextBox but chooses only between a multiline and a single-line text box, whatever
        /// the data type, and adds enabled options for the cell and the multiline box.
        /// </summary>
        private void ProcessRichTextViewer(XmlElement controlNode, JsonWriter writer)
        {
            string GridHeader = string.Empty;
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);
            TokenMapper.TokenTableEntry tokenInfo = this.mapper.FindToken(sBindingToken);


            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
            {
                GridHeader = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);
            }

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-field-cell");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("title");
            writer.WriteValue(GridHeader);
            writer.WritePropertyName("columnSpan");
            writer.WriteValue(GetColumnSpan(controlNode));
            this.WriteEnabledOption(writer, controlNode, "tc-field-cell");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            if (controlNode.Attributes["Multiline"] != null && controlNode.Attributes["Multiline"].InnerText == "True")
            {
                writer.WriteStartObject();
                writer.WritePropertyName("controlName");
                writer.WriteValue("tc-multiline-textbox");
                writer.WritePropertyName("data");

                writer.WriteStartObject();
                WriteRequiredClassProperty(writer, sBindingToken, tokenInfo, true);
                this.WriteEnabledOption(writer, controlNode, "tc-multiline-textbox");
                writer.WritePropertyName("id");
                writer.WriteValue(sBindingToken);
                if (controlNode.Attributes["MaxLength"] != null)
                {
                    writer.WritePropertyName("maxLength");
                    writer.WriteValue(controlNode.Attributes["MaxLength"].InnerText);
                }
                writer.WritePropertyName("token");
                writer.WriteValue(sBindingToken);
                writer.WritePropertyName("value");
                writer.WriteValue("token(\'" + sBindingToken + "\').Value");
                writer.WriteEndObject();
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteStartObject();
                writer.WritePropertyName("controlName");
                writer.WriteValue("tc-textbox");
                writer.WritePropertyName("data");

                writer.WriteStartObject();
                WriteRequiredClassProperty(writer, sBindingToken, tokenInfo);
                writer.WritePropertyName("id");
                writer.WriteValue(sBindingToken);
                if (controlNode.Attributes["MaxLength"] != null)
                {
                    writer.WritePropertyName("maxLength");
                    writer.WriteValue(controlNode.Attributes["MaxLength"].InnerText);
                }
                writer.WritePropertyName("token");
                writer.WriteValue(sBindingToken);
                writer.WriteEndObject();
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes a field cell holding a tc-dropdownlist bound to the token. The list's data names
        /// the token, and each item uses Display as its text and Value as its value, the same pair
        /// names ProcessLookups writes.
        /// </summary>
        private void ProcessComboBox(XmlElement controlNode, JsonWriter writer)
        {
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);

            TokenMapper.TokenTableEntry tokenInfo = this.mapper.FindToken(sBindingToken);
            string GridHeader = string.Empty;

            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
            {
                GridHeader = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);
            }

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-field-cell");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("title");
            writer.WriteValue(GridHeader);
            writer.WritePropertyName("columnSpan");
            writer.WriteValue(GetColumnSpan(controlNode));
            this.WriteEnabledOption(writer, controlNode, "tc-field-cell");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-dropdownlist");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            WriteRequiredClassProperty(writer, sBindingToken, tokenInfo);
            writer.WritePropertyName("id");
            writer.WriteValue(sBindingToken);
            if (controlNode.Attributes["MaxLength"] != null)
            {
                writer.WritePropertyName("maxLength");
                writer.WriteValue(controlNode.Attributes["MaxLength"].InnerText);
            }
            writer.WritePropertyName("token");
            writer.WriteValue(sBindingToken);
            WriteEnabledOption(writer, controlNode, "tc-dropdownlist");
            writer.WritePropertyName("data");
            writer.WriteValue(sBindingToken);
            writer.WritePropertyName("textField");
            writer.WriteValue("Display");
            writer.WritePropertyName("valueField");
            writer.WriteValue("Value");
            writer.WriteEndObject();
            writer.WriteEndObject();
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes a field cell holding a tc-date-picker bound to the token, with a disabled
        /// expression for the picker.
        /// </summary>
        private void ProcessDatePicker(XmlElement controlNode, JsonWriter writer)
        {
            string GridHeader = string.Empty;
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);
            TokenMapper.TokenTableEntry tokenInfo = this.mapper.FindToken(sBindingToken);

            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
            {
                GridHeader = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);
            }

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-field-cell");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("title");
            writer.WriteValue(GridHeader);
            writer.WritePropertyName("columnSpan");
            writer.WriteValue(GetColumnSpan(controlNode));
            this.WriteEnabledOption(writer, controlNode, "tc-field-cell");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-date-picker");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            WriteRequiredClassProperty(writer, sBindingToken, tokenInfo);
            writer.WritePropertyName("id");
            writer.WriteValue(sBindingToken);
            if (controlNode.Attributes["MaxLength"] != null)
            {
                writer.WritePropertyName("maxLength");
                writer.WriteValue(controlNode.Attributes["MaxLength"].InnerText);
            }
            writer.WritePropertyName("token");
            writer.WriteValue(sBindingToken);
            this.WriteEnabledOption(writer, controlNode, "tc-date-picker");
            writer.WriteEndObject();
            writer.WriteEndObject();
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Finds the grid's BindToGrid call in the Code text and takes its second argument, up to
        /// the next quote, as the loop name. The grid must have such a call, with the loop name
        /// directly after the text ", ". The output is a tc-flex-grow row holding a
        /// tc-transaction-details-grid whose id is &lt;loop&gt;Grid.
        /// </summary>
        private void ProcessGrid(XmlElement controlNode, JsonWriter writer)
        {
            var gridName = controlNode.Attributes["Name"].InnerText;
            string bindLoopStart = $"dynamicPanel.BindToGrid(\"{gridName}\", \"";
            var gridStart = sCode.IndexOf(bindLoopStart);

            // Example: BindToGrid("grdItems", "Loop_2000") gives the loop Loop_2000 and the grid
            // id Loop_2000Grid.
            string sLoop = sCode.Substring(gridStart + bindLoopStart.Length);
            gridStart = sLoop.IndexOf("\"");
            sLoop = sLoop.Substring(0, gridStart);

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-flex-grow");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue("tc-row tab");
            writer.WritePropertyName("style");
            writer.WriteValue("display: inline;");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-transaction-details-grid");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(sLoop + "Grid");
            writer.WritePropertyName("loop");
            writer.WriteValue(sLoop);
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

        }
        /// <summary>
        /// Finds the loop bound to the grid the same way as ProcessGrid, then writes a splitter.
        /// The splitter holds a navigation tree with id &lt;grid&gt;NavTree, three detail text
        /// areas with ids &lt;grid&gt;TxnDetail, &lt;grid&gt;SelectedLoopDetail and
        /// &lt;grid&gt;ClipboardDetail, and a scrollable area that ProcessHLBands fills with one
        /// grid per band. All element ids derive from the grid name, so two HL views with the same
        /// name would share ids.
        /// </summary>
        private void ProcessHLView(XmlElement controlNode, JsonWriter writer)
        {
            var gridName = controlNode.Attributes["Name"].InnerText;
            string bindLoopStart = $"dynamicPanel.BindToGrid(\"{gridName}\", \"";
            var gridStart = sCode.IndexOf(bindLoopStart);

            string sLoop = sCode.Substring(gridStart + bindLoopStart.Length);
            gridStart = sLoop.IndexOf("\"");
            sLoop = sLoop.Substring(0, gridStart);

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-flex-grow");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("style");
            writer.WriteValue("display: inline;");
            writer.WritePropertyName("class");
            writer.WriteValue("tc-row tab");
            writer.WritePropertyName("style");
            writer.WriteValue("display: inline;");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(gridName);
            writer.WritePropertyName("style");
            writer.WriteValue("width: 100%; height: 100%; box-sizing: border-box; overflow-x: hidden; ");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-transaction-details-hl-view-splitter");
            writer.WritePropertyName("data");

            writer.WriteStartObject();


            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("style");
            writer.WriteValue("background-color: #f2f2f2; border: 1px solid #c9c9c9; box-sizing: border-box; height: 100%");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(gridName + "Nav");
            writer.WritePropertyName("class");
            writer.WriteValue("tc-hl-view-nav");
            writer.WritePropertyName("style");
            writer.WriteValue("width: 100%; height: 60%; box-sizing: border-box; background-color: #f2f2f2; border-bottom: 1px solid #c9c9c9; overflow-x: hidden; overflow-y: auto;");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("tc-transaction-details-hl-view-nav-tree");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(gridName + "NavTree");
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue("tc-hl-view-details");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("textarea");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(gridName +"TxnDetail");
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue("tc-hl-view-details");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("textarea");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(gridName + "SelectedLoopDetail");
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();

            writer.WriteEndObject();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue("tc-hl-view-details tc-copy-details");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("textarea");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(gridName + "ClipboardDetail");
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue("tc-hl-view-details-icon");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("i");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue("fa fa-clipboard fa-lg");
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
            writer.WriteEndArray();
            writer.WriteEndObject();

            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("style");
            writer.WriteValue("height: 100%; width: 100%");
            writer.WritePropertyName("children");
            writer.WriteStartArray();

            writer.WriteStartObject();
            writer.WritePropertyName("controlName");
            writer.WriteValue("div");
            writer.WritePropertyName("data");

            writer.WriteStartObject();
            writer.WritePropertyName("style");
            writer.WriteValue("height: 100%;  overflow: auto");
            writer.WritePropertyName("children");
            writer.WriteStartArray();
            ProcessHLBands(gridName, sLoop, 0, writer);
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();

            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
            hlViewCount++;
        }
        /// <summary>
        /// Uses the same band search, name stripping and cycle guard as ProcessHLBandData. It
        /// writes a div per band, with id GridName plus band name, holding a
        /// tc-transaction-details-grid for that band. Nested bands are written right after their
        /// parent in the same array, so the band tree comes out flattened in depth-first order.
        /// </summary>
        private void ProcessHLBands(string GridName, string BindingLoop, int level, JsonWriter writer, HashSet<string> stackLoops = null)
        {
            if(stackLoops == null)
                stackLoops = new HashSet<string>();
            if (stackLoops.Contains(BindingLoop))
            {
                throw new TokenMapperException($"recursive use of {BindingLoop} in HL or Grid view.");
            }
            try
            {
                if (level > 0)
                    stackLoops.Add(BindingLoop);
                string stringInitializeGridBand = $"dynamicPanel.InitializeGridBand(\"{GridName}\",\"{BindingLoop}{((level > 0) ? "_" : "\"")}";
                var iBand = sCode.IndexOf(stringInitializeGridBand);
                while (iBand >= 0)
                {
                    var endIndex = sCode.IndexOf(");", iBand);
                    // 32 is again the length of dynamicPanel.InitializeGridBand(, so this
                    // substring is the band's argument list.
                    var dynamicBandCreationString = sCode.Substring(iBand + 32, endIndex - iBand - 32);
                    var sFields = ParseFields(dynamicBandCreationString);
                    String bandName;
                    if (level > 0)
                        bandName = sFields[1].Replace($"{BindingLoop}_", "");
                    else
                        bandName = sFields[1];

                    writer.WriteStartObject();
                    writer.WritePropertyName("controlName");
                    writer.WriteValue("div");
                    writer.WritePropertyName("data");

                    writer.WriteStartObject();
                    writer.WritePropertyName("id");
                    writer.WriteValue(GridName + bandName);

                    writer.WritePropertyName("style");
                    writer.WriteValue("height: 50%; min-width: 300px;");
                    writer.WritePropertyName("children");
                    writer.WriteStartArray();

                    writer.WriteStartObject();
                    writer.WritePropertyName("controlName");
                    writer.WriteValue("tc-transaction-details-grid");
                    writer.WritePropertyName("data");

                    writer.WriteStartObject();
                    writer.WritePropertyName("id");
                    writer.WriteValue(bandName + "Grid");
                    writer.WritePropertyName("loop");
                    writer.WriteValue(bandName);
                    writer.WriteEndObject();
                    writer.WriteEndObject();

                    writer.WriteEndArray();
                    writer.WriteEndObject();
                    writer.WriteEndObject();

                    ProcessHLBands(GridName, bandName, level + 1, writer, stackLoops);

                    iBand = this.sCode.IndexOf(stringInitializeGridBand, iBand + 1);
                }
            }
            finally
            {
                if (level > 0)
                    stackLoops.Remove(BindingLoop);
            }
        }

        /// <summary>
        /// Resolves the control's binding token from its Name and writes the matching enabled or
        /// disabled property. An unbound control produces the expression with an empty token name.
        /// </summary>
        private void WriteEnabledOption(JsonWriter writer, XmlElement controlNode, string sControlName)
        {
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);
            writeEnabledOptionFromToken(writer, sBindingToken, sControlName);
        }

        /// <summary>
        /// Chooses the property by client control name. Input controls get disabled set to
        /// token('&lt;token&gt;').Disabled, the action bar button gets isDisabled with the same
        /// expression, and tab strips, radio buttons and buttons get enabled set to its negation.
        /// Names not listed, such as tc-field-cell and tc-label, add no property, so calls with
        /// those names write nothing.
        /// </summary>
        private void writeEnabledOptionFromToken(JsonWriter writer, string sBindingToken, string sControlName)
        {
            mapper.FindToken(sBindingToken);
            switch (sControlName)
            {
                case "tc-combobox":
                case "tc-checkbox":
                case "tc-date-picker":
                case "tc-multiselect":
                case "tc-time-picker":
                case "tc-color-picker":
                case "tc-dropdownlist":
                case "tc-datetime-picker":
                case "tc-numeric-textbox":
                case "tc-file-input":
                case "tc-listbox":
                case "tc-textbox":
                case "tc-multiline-textbox":
                case "tc-password-textbox":
                    writer.WritePropertyName($"disabled");
                    writer.WriteValue("token(\'" + sBindingToken + "\').Disabled");
                    break;

                case "tc.ActionBarButton":
                    writer.WritePropertyName($"isDisabled");
                    writer.WriteValue("token(\'" + sBindingToken + "\').Disabled");
                    break;

                case "tc-tabstrip":
                case "tc-radio-button":
                case "tc-button":
                    writer.WritePropertyName($"enabled");
                    writer.WriteValue("!token(\'" + sBindingToken + "\').Disabled");
                    break;

                default:
                    break;
            }
        }
    }
}
