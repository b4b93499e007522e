/*
 * Turns a form-layout XML document and a token map into one HTML5 fragment: a script that defines
 * a JavaScript map object, a style block, and a tree of custom elements for the form. Convert
 * first normalizes the layout text and loads both documents. It has the TokenMapper parse the map,
 * then calls the Process* steps in a fixed order, and each step appends raw JavaScript or markup
 * to one XmlTextWriter over a memory stream. Many helpers find bindings, grid bands and columns by
 * searching the panel's Code text for call patterns such as BindToGrid, InitializeGridBand and
 * InitializeGridColumn, not by reading XML. Fields carry state between the steps: the sanitized
 * map name, the Code text, the converter names that the lookup step registers and the grid and
 * combo steps read, the row and column stacks of the layout pass, and the HL view counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace EldeNix.Map
{
    /// <summary>
    /// Keeps one TokenMapper for its whole lifetime. Each Convert call re-initializes that mapper
    /// from new map data and overwrites the document fields, so an instance handles one conversion
    /// at a time.
    /// </summary>
    public class MyXaml2Html5
    {
        /// <summary>
        /// Text of the panel's Code element. GetBindingToken, ProcessGrids, ProcessLoops,
        /// ProcessHlViewData, ProcessGrid, ProcessHLView and both HL band methods find bindings by
        /// plain substring search in this text.
        /// </summary>
        private string sCode = string.Empty;
        /// <summary>
        /// Layout text as read. Convert rewrites it in place before parsing it.
        /// </summary>
        private string sMyXaml;
        private string sMyMap;
        /// <summary>
        /// Parsed layout. The XPath queries "//TabControl" and "//UltraGrid" match here only
        /// because Convert strips the element prefixes first.
        /// </summary>
        private XmlDocument myXaml;
        private XmlDocument myMap;
        /// <summary>
        /// First child of the MyXaml root. Its Controls element is where the markup pass starts,
        /// and its Code element supplies sCode.
        /// </summary>
        private XmlElement tcDynamicPanel;
        private XmlElement mapTokens;
        private XmlElement mapLoops;
        /// <summary>
        /// Identifier used as the JavaScript class name and as the prefix of every emitted member,
        /// such as Name.Tokens or Name.T12Values. Convert rebuilds it on every call, so a value
        /// assigned through MapName beforehand is replaced.
        /// </summary>
        private string sMapName = string.Empty;
        /// <summary>
        /// When true, every grid editor is written as a readonly input, and TextBox controls are
        /// routed to ProcessRichTextViewer.
        /// </summary>
        private bool bUseRichTextViewer;
        /// <summary>
        /// Names ("T" plus token id) of the tokens that got a Values array from ProcessLookups.
        /// ProcessGrids and ProcessComboBox use "{name}Values" when the name is listed here and
        /// BlankValues otherwise.
        /// </summary>
        private List<string> converterNames = new List<string>();
        private List<string> hlControls = new List<string>();
        private TokenMapper mapper;
        /// <summary>
        /// Holds one entry per Controls container being laid out: the vertical Location of its
        /// current row. Each entry starts at -1, so a first child with a nonnegative position
        /// differs from it.
        /// </summary>
        private Stack<int> iCurrentVerticalPos = new Stack<int>();
        /// <summary>
        /// Holds one entry per open hj-field-table-row: how many of the row's four columns are
        /// used. GetColumnSpan reads the top entry and advances it.
        /// </summary>
        private Stack<int> iCurrentColumnCount = new Stack<int>();
        /// <summary>
        /// Element names that take a caption from a following Label sibling and that may open a new
        /// field-table row.
        /// </summary>
        private List<string> controlsWithLabels = new List<string>(new string[] { "TextBox", "TcComboBox", "TcCalendarCombo", "UltraCalendarCombo", "Label" });
        /// <summary>
        /// Index of the textarea binding slots for the next HL view. Convert resets it to 0, and
        /// each ProcessHLView call advances it by one.
        /// </summary>
        private int hlViewCount;

        /// <summary>
        /// Subscribes once, so whenever the mapper raises OnRequestUserDefaults it receives this
        /// instance's default and required-field text.
        /// </summary>
        public MyXaml2Html5()
        {
            mapper = new TokenMapper();
            mapper.OnRequestUserDefaults += OnRequestUserDefaults;
        }

        public bool UseRichTextViewer
        {
            get { return bUseRichTextViewer; }
            set { bUseRichTextViewer = value; }
        }

        /// <summary>
        /// Returns the name built by the last Convert call. Setting it does not carry into the next
        /// Convert, which rebuilds the name from the map header.
        /// </summary>
        public string MapName
        {
            get { return sMapName; }
            set { sMapName = value; }
        }

        /// <summary>
        /// Integer color value that getColorHexFromUint turns into a hex string. That string is
        /// used for the TPRequiredField CSS rules and the map's TPRequiredColor member.
        /// </summary>
        public int TPRequiredColor { get; set; }

        /// <summary>
        /// Same as TPRequiredColor, but for the UDRequiredField rules and the UDRequiredColor
        /// member.
        /// </summary>
        public int UDRequiredColor { get; set; }

        /// <summary>
        /// Passed to the mapper after UserDefaultValues by OnRequestUserDefaults.
        /// </summary>
        public string UserRequiredFields { get; set; }

        public string UserDefaultValues { get; set; }

        /// <summary>
        /// Answers the mapper with the defaults text followed by the required-fields text. A null
        /// part adds nothing, because C# string concatenation treats null as empty.
        /// </summary>
        private void OnRequestUserDefaults(object sender, TokenMapperEventArgs e)
        {
            e.Response = UserDefaultValues + UserRequiredFields;
        }

        /// <summary>
        /// Reads both inputs whole, converts them and writes the result. If reading, parsing or
        /// conversion throws, the exception propagates before WriteAllText, so no output file is
        /// written.
        /// </summary>
        public void ConvertFile(string MyXamlFileName, string MyMapFileName, string Html5FileName)
        {
            sMyXaml = File.ReadAllText(MyXamlFileName);
            sMyMap = File.ReadAllText(MyMapFileName);
            string sOutput;

            Convert(sMyXaml, sMyMap, out sOutput);
            File.WriteAllText(Html5FileName, sOutput);
        }

        /// <summary>
        /// Runs the whole pipeline. It initializes the mapper, derives the map name, normalizes and
        /// parses the layout, writes the script steps in dependency order, writes the style block
        /// and the markup tree, and finally decodes the stream into Html5.
        /// </summary>
        public void Convert(string MyXaml, string MyMap, out string Html5)
        {
            sMyXaml = MyXaml;
            sMyMap = MyMap;

            // The map must be loaded and initialized first, because the name below and every later
            // Process step read header values and tables from the mapper.
            mapper.MapData = sMyMap;
            mapper.InitializeMap();

            // Reset for each conversion so that the first HL view's textareas bind to slot 0.
            hlViewCount = 0;

            // Name this entity
            sMapName = mapper.EDFPrefix + "_" + mapper.EDIStandard + "_" + mapper.EDIVersion + "_" + mapper.TransactionID + "_" + mapper.EDFSufix + "_" + mapper.EPPVersion.Replace(".", "");

            // The name becomes a JavaScript variable and function name, so it must begin with a
            // letter or underscore. For example, prefix PO, standard X12, version 4010,
            // transaction 850, suffix IN and EPP version 2.1 give PO_X12_4010_850_IN_21. A name
            // starting with a digit gets a leading "_". An empty name yields '\0' from
            // FirstOrDefault, which is also not a letter, so the result is "_".
            if (!char.IsLetter(sMapName.FirstOrDefault()) && sMapName.FirstOrDefault() != '_')
            {
                sMapName = "_" + sMapName;
            }

            char[] chars = sMapName.ToCharArray();

            // Any character that is not a letter, digit or underscore becomes "_". For example,
            // "A-B.C" becomes "A_B_C".
            for (int i = 0; i < chars.Length; i++)
            {
                if (!char.IsLetterOrDigit(chars[i]) && chars[i] != '_')
                {
                    chars[i] = '_';
                }
            }

            sMapName = new string(chars);

            // Remove unwanted xml stuff
            sMyXaml = sMyXaml.Replace("xmlns=\"\"", "");
            // Namespace declarations and prefixes are removed as plain text. This lets the
            // XmlDocument indexers and XPath below address elements by bare names such as MyXaml,
            // Code, TabControl and UltraGrid without a namespace manager.
            sMyXaml = sMyXaml.Replace("xmlns:tiuwcc=\"tiuwcc\"", "");
            sMyXaml = sMyXaml.Replace("xmlns:iwuwg=\"iwuwg\"", "");
            sMyXaml = sMyXaml.Replace("xmlns:iwuws=\"iwuws\"", "");

            // def:Name becomes Name, which the control handlers read, and def:Code becomes Code,
            // which Convert reads into sCode.
            sMyXaml = sMyXaml.Replace("def:Name=", "Name=");
            sMyXaml = sMyXaml.Replace("<def:Code", "<Code");
            sMyXaml = sMyXaml.Replace("</def:Code", "</Code");
            sMyXaml = sMyXaml.Replace("tiuwcc:TcDynamicPanel", "TcDynamicPanel");
            sMyXaml = sMyXaml.Replace("tiuwcc:TcComboBox", "TcComboBox");
            sMyXaml = sMyXaml.Replace("iwuwg:UltraGrid", "UltraGrid");
            sMyXaml = sMyXaml.Replace("iwuws:UltraCalendarCombo", "UltraCalendarCombo");

            // Deal with the multi line attribute being incorrectly multi line itself - bad bad user unfriendly!
            int iEnd = sMyXaml.IndexOf("\">");

            // Keeps the first seven characters, which are the "<MyXaml" root name, and everything
            // from the first '">' onward without its quote, so all root attributes are dropped.
            // For example, '<MyXaml a="1"\r\n b="2">' becomes '<MyXaml>'. This requires the text
            // to start with the root start tag and that tag's last attribute to end in '">'.
            sMyXaml = sMyXaml.Substring(0, 7) + sMyXaml.Substring(iEnd + 1);

            // Load in the xml
            myXaml = new XmlDocument();
            // With no XmlResolver, external DTDs or entities named in the input are not fetched.
            // Setting InnerXml then parses the text and throws XmlException on malformed input.
            myXaml.XmlResolver = null;
            myXaml.InnerXml = sMyXaml;

            myMap = new XmlDocument();
            myMap.XmlResolver = null;
            myMap.InnerXml = sMyMap;

            // A missing EPP or Transaction element makes the chained indexers throw
            // NullReferenceException.
            mapTokens = (XmlElement)myMap["EPP"]["Transaction"]["TokenIDs"];
            mapLoops = (XmlElement)myMap["EPP"]["Transaction"]["Loops"];
            // The cast requires the root's first child node to be an element. A comment placed
            // before the panel would throw InvalidCastException.
            tcDynamicPanel = (XmlElement)myXaml["MyXaml"].FirstChild;
            // Must be set before any Process step, because the binding, grid, loop and HL lookups
            // all search this text.
            sCode = tcDynamicPanel["Code"].InnerText;

            // Create a memory stream to store the new html5 in
            MemoryStream ms = new MemoryStream();

            // Build up the new code
            XmlTextWriter writer = new XmlTextWriter(ms, new UTF8Encoding(false));
            // The writer was created with UTF8Encoding(false), so no byte-order mark reaches the
            // stream or the returned string. Indentation applies to the elements the writer
            // produces, not to text passed through WriteRaw.
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;

            // All JavaScript is written into this one script element through WriteRaw, so
            // characters such as < and & in the generated code are written unescaped.
            writer.WriteStartElement("script");

            // The order matters. StartOfClass opens a function body that EndOfClass closes, and
            // Header creates the dictionaries that Tokens and Loops fill.
            ProcessStartOfClass(writer);
            ProcessHeader(writer);
            ProcessStaticCode(writer);
            ProcessTokens(writer);
            ProcessGlobalConditions(writer);
            ProcessGlobalCalculations(writer);
            ProcessSegments(writer);
            // ProcessLoops must come before ProcessGrids, because it copies band titles into the
            // loop tables that ProcessGrids reads.
            ProcessLoops(writer);
            // ProcessLookups must come before ProcessGrids and before the markup pass, because
            // both read the converter names it registers.
            ProcessLookups(writer);
            ProcessGrids(writer);
            ProcessTabControls(writer);
            ProcessHlControls(writer);
            ProcessHlViewData(writer);
            ProcessEndOfClass(writer);

            // WriteFullEndElement forces <script></script>. An HTML parser does not treat a
            // self-closed <script/> as closed.
            writer.WriteFullEndElement();

            // The first rules make the tab strip and its panels fill the tc-txn-detail container.
            // After that, the same set of rules is written twice, once for UDRequiredField and
            // once for TPRequiredField, differing only in the color from UDRequiredColor or
            // TPRequiredColor.
            writer.WriteStartElement("style");
            writer.WriteAttributeString("type", "text/css");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("#tc-txn-detail { height: 100%; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("#tc-txn-detail div.k-tabstrip-wrapper { height: 100%; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("#tc-txn-detail div.k-tabstrip-wrapper div.k-tabstrip { height: 100%; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("#tc-txn-detail div.k-tabstrip-wrapper div.k-tabstrip div.k-content[role='tabpanel'] { height: calc(100% - 35px) !important; }");

            writer.WriteWhitespace(Environment.NewLine);
            // Each color rule calls getColorHexFromUint again, so any integer not in its table
            // paints these fields #000000.
            writer.WriteValue(".UDRequiredField input.k-textbox { background-color: " + getColorHexFromUint(UDRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".UDRequiredField input.k-input { background-color: " + getColorHexFromUint(UDRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".UDRequiredField input.k-select { background-color: " + getColorHexFromUint(UDRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".UDRequiredField span.k-dropdown-wrap { background-color: " + getColorHexFromUint(UDRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".UDRequiredField textarea.k-textbox { background-color: " + getColorHexFromUint(UDRequiredColor) + "; height: 100px; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".UDRequiredField span.k-link {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(UDRequiredColor) + " !important;\r\n");
            writer.WriteValue("    border-color: " + getColorHexFromUint(UDRequiredColor) + " !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("li.k-item.k-state-default.k-state-hover.UDRequiredField {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(UDRequiredColor) + " !important;\r\n");
            writer.WriteValue("    font-weight: bold !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("li.k-item.k-state-default.k-tab-on-top.k-state-active.UDRequiredField {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(UDRequiredColor) + " !important;\r\n");
            writer.WriteValue("    border-color: " + getColorHexFromUint(UDRequiredColor) + " !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("li.k-item.k-state-default.UDRequiredField {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(UDRequiredColor) + " !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid td div.UDRequiredField { background-color: " + getColorHexFromUint(UDRequiredColor) + "; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid td.UDRequiredField { background-color: " + getColorHexFromUint(UDRequiredColor) + "; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid td.k-dirty-cell.UDRequiredField { background-color: " + getColorHexFromUint(UDRequiredColor) + " !important; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid tr:hover td.UDRequiredField { background-color: " + getColorHexFromUint(UDRequiredColor) + " !important; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("hj-list-tree div.hj-list-tree ul.tree-container li.tree-item .UDRequiredField .text span:after {\r\n");
            writer.WriteValue("    content: \"\\f057\"; /* \"\u000C05c\" */\r\n");
            writer.WriteValue("    font: normal normal normal 14px/1 FontAwesome;\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(UDRequiredColor) + " !important;\r\n");
            writer.WriteValue("    margin-left: 10px;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteValue(".TPRequiredField input.k-textbox { background-color: " + getColorHexFromUint(TPRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".TPRequiredField input.k-input { background-color: " + getColorHexFromUint(TPRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".TPRequiredField input.k-select { background-color: " + getColorHexFromUint(TPRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".TPRequiredField span.k-dropdown-wrap { background-color: " + getColorHexFromUint(TPRequiredColor) + "; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".TPRequiredField textarea.k-textbox { background-color: " + getColorHexFromUint(TPRequiredColor) + "; height: 100px; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".TPRequiredField span.k-link {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(TPRequiredColor) + " !important;\r\n");
            writer.WriteValue("    border-color: " + getColorHexFromUint(TPRequiredColor) + " !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("li.k-item.k-state-default.k-state-hover.TPRequiredField {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(TPRequiredColor) + " !important;\r\n");
            writer.WriteValue("    font-weight: bold !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("li.k-item.k-state-default.k-tab-on-top.k-state-active.TPRequiredField {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(TPRequiredColor) + " !important;\r\n");
            writer.WriteValue("    border-color: " + getColorHexFromUint(TPRequiredColor) + " !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("li.k-item.k-state-default.TPRequiredField {\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(TPRequiredColor) + " !important;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid td div.TPRequiredField { background-color: " + getColorHexFromUint(TPRequiredColor) + "; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid td.TPRequiredField { background-color: " + getColorHexFromUint(TPRequiredColor) + "; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid td.k-dirty-cell.TPRequiredField { background-color: " + getColorHexFromUint(TPRequiredColor) + " !important; }");
            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue(".k-grid tr:hover td.TPRequiredField { background-color: " + getColorHexFromUint(TPRequiredColor) + " !important; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteValue("hj-list-tree div.hj-list-tree ul.tree-container li.tree-item .TPRequiredField .text span:after {\r\n");
            writer.WriteValue("    content: \"\\f057\"; /* \"\u000C05c\" */\r\n");
            writer.WriteValue("    font: normal normal normal 14px/1 'Font Awesome 5 Free';\r\n");
            writer.WriteValue("    color: " + getColorHexFromUint(TPRequiredColor) + " !important;\r\n");
            writer.WriteValue("    margin-left: 10px;\r\n");
            writer.WriteValue("}\r\n");

            writer.WriteValue(".defaultTextAreaHeight textarea.k-textbox { height: 100px; }");

            writer.WriteWhitespace(Environment.NewLine);
            writer.WriteEndElement();    //style

            // All visible markup sits inside this div, which the first style rules size to full
            // height.
            writer.WriteStartElement("div");
            writer.WriteAttributeString("id", "tc-txn-detail");

            // ProcessControl walks the panel's Controls tree from here. If Controls is missing it
            // returns at once, and the div stays empty.
            ProcessControl(tcDynamicPanel["Controls"], writer);

            writer.WriteEndElement();    //div id="tc-txn-detail"

            // An empty trailing script element, written in full form for the same reason as the
            // first one.
            writer.WriteStartElement("script");
            writer.WriteFullEndElement();

            // Flush moves the writer's buffered output into the stream, so ms.Length covers all of
            // it.
            writer.Flush();

            // GetBuffer returns the whole internal array, which is usually longer than the data,
            // so the decode is limited to ms.Length.
            Html5 = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>
        /// Prepares text for a single-quoted JavaScript literal. Backslashes are doubled first, so
        /// the backslashes later added before quotes are not doubled again: It's C:\x becomes It\'s
        /// C:\\x. CRLF pairs become &lt;br&gt;, while a lone LF is left unchanged. Null is returned
        /// as null, which string.Format then renders as empty text.
        /// </summary>
        private string EscapeText(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r\n", "<br>");
        }

        /// <summary>
        /// Reverses the backslash and quote escaping of EscapeText, turning \\ into \ and \' into
        /// ', and like EscapeText it replaces CRLF with &lt;br&gt;.
        /// </summary>
        private string UnEscapeText(string value)
        {
            if (value == null) return value;
            return value.Replace("\\\\", "\\").Replace("\\'", "'").Replace("\r\n", "<br>");
        }

        /// <summary>
        /// Returns the attributes option of a field cell. An empty or whitespace-only caption gets
        /// 19px of top padding, and any other caption gets inline-block. Callers place the result
        /// between the title and columnSpan options, so it carries its own trailing comma and
        /// space.
        /// </summary>
        private string PadCaption(string value)
        {
            if (value == null || value.Trim().Length == 0)
            {
                return "attributes: { 'style': 'padding-top: 19px;' }, ";
            }

            return "attributes: { 'style': 'display: inline-block;' }, ";
        }

        /// <summary>
        /// Splits an argument list on commas that are outside double quotes. Quote characters are
        /// dropped, a quote preceded by a backslash stays in the field together with that
        /// backslash, and whitespace is kept. For example, '"a,b", c' yields "a,b" and " c". Text
        /// with no comma yields one field, and an empty string yields one empty field, so callers
        /// that index [1], [2] or [4] depend on the text having enough commas.
        /// </summary>
        private string[] ParseFields(string Parameters)
        {
            List<string> fields = new List<string>();
            string field = string.Empty;
            bool bQuote = false;

            for (int i = 0; i < Parameters.Length; i++)
            {
                if (bQuote)
                {
                    // Only a quote that is not preceded by a backslash closes the quoted run. Here
                    // i is at least 1, because the opening quote was consumed at an earlier index.
                    if (Parameters[i] == '"' && Parameters[i - 1] != '\\')
                    {
                        bQuote = false;
                    }
                    else
                    {
                        field += Parameters[i];
                    }
                }
                else
                {
                    if (Parameters[i] == ',')
                    {
                        fields.Add(field);
                        field = string.Empty;
                    }
                    else
                    {
                        if (Parameters[i] == '"')
                        {
                            bQuote = true;
                        }
                        else
                        {
                            field += Parameters[i];
                        }
                    }
                }
            }
            // The text after the last comma is always added, even when it is empty, so n commas
            // always produce n + 1 fields.
            fields.Add(field);

            string[] returnFields = new string[fields.Count];

            for (int i = 0; i < fields.Count; i++)
            {
                returnFields[i] = fields[i];
            }
            return returnFields;
        }

        /// <summary>
        /// Reads the width from a Size attribute such as "320, 20". Spaces are removed, the first
        /// field "320" is returned, and a width of exactly "0" becomes "1". A control without a
        /// Size attribute throws NullReferenceException.
        /// </summary>
        private string GetControlWidth(XmlElement controlNode)
        {
            string[] Parameters = ParseFields(controlNode.Attributes["Size"].InnerText.Replace(" ", ""));

            if (Parameters[0] != "0")
            {
                return Parameters[0];
            }
            else
            {
                return "1";
            }
        }

        /// <summary>
        /// Computes how many of a row's four columns a field cell occupies. When bUpdateCount is
        /// true it also adds that many columns to the open row's count. It reads the top of
        /// iCurrentColumnCount, so a row must be open; otherwise Peek throws
        /// InvalidOperationException.
        /// </summary>
        private int GetColumnSpan(XmlElement controlNode, bool bUpdateCount = true)
        {
            int width = 0;
            int spaces;

            // A control anchored to the right takes every column still free in the row: with one
            // used it spans 3, and with four used it spans 0, which throws below.
            if (controlNode.Attributes["Anchor"] != null && controlNode.Attributes["Anchor"].InnerText.EndsWith(", Right"))
            {
                spaces = Math.Max(4 - iCurrentColumnCount.Peek(), 0);
            }
            else
            {
                // Otherwise the width, or a following Label's width when that is larger, is turned
                // into 160-pixel columns rounded up. For example, 320 gives 2, 350 gives 3 (2 full
                // columns plus a remainder of 30), and 1 gives 1.
                width = int.Parse(GetControlWidth(controlNode));

                if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label" && int.Parse(GetControlWidth((XmlElement)controlNode.NextSibling)) > width)
                {
                    width = int.Parse(GetControlWidth((XmlElement)controlNode.NextSibling));
                }

                spaces = (width / 160) + ((width % 160) > 0 ? 1 : 0);

                // The span is clipped to the columns left in the row. For example, wanting 3 with
                // 2 already used gives 2.
                if ((spaces + iCurrentColumnCount.Peek()) > 4)
                {
                    spaces = 4 - iCurrentColumnCount.Peek();
                }
            }

            // A zero or negative span means the row has no room left. The exception names the
            // control's bound token, and ProcessControl's probing call relies on catching it to
            // detect a full row.
            if (spaces <= 0)
            {
                throw new TokenMapperException(
                    "Invalid column span calculated for " + GetBindingToken(controlNode.Attributes["Name"].InnerText)
                );
            }

            // Probing calls pass false, so the row's count is advanced only when the cell is
            // actually written.
            if (bUpdateCount)
            {
                iCurrentColumnCount.Push(iCurrentColumnCount.Pop() + spaces);
            }
            return spaces;
        }

        /// <summary>
        /// Finds the token bound to a control by searching the Code text for ("Name", " and reading
        /// the quoted path that follows. For example, with ("txtQty", "Tokens.Data.T12") the text
        /// after the first dot is "Data.T12", and its last dot-separated part "T12" is returned.
        /// </summary>
        private string GetBindingToken(string ControlName)
        {
            string sSearch = string.Format("(\"{0}\", \"", ControlName);
            int iPos;

            iPos = sCode.IndexOf(sSearch);

            // A control with no such call in the Code text gets an empty token. Callers treat that
            // as unbound, or pass it on to FindToken unchanged.
            if (iPos < 0) return "";

            // Skips to the first dot after the opening quote. Text before the first dot, such as a
            // leading "Tokens", never becomes the result.
            iPos = sCode.IndexOf(".", iPos + sSearch.Length);

            int iPos1 = sCode.IndexOf("\"", iPos);

            string[] toks = sCode.Substring(iPos + 1, iPos1 - iPos - 1).Split('.');

            return toks[toks.Length - 1];
        }

        /// <summary>
        /// Builds a XAML-style binding string for a control's token. A Parameter without a leading
        /// dot gets one, and Converter is a format string whose {0} receives the token. For
        /// example, token T7, Parameter "Text" and Converter ", Converter={0}Conv" give {Binding
        /// Tokens[T7].Text, Mode=TwoWay, Converter=T7Conv}. An unbound control gives an empty
        /// string.
        /// </summary>
        private string GetControlBinding(string ControlName, string Parameter = "", string Mode = "TwoWay", string Converter = "")
        {
            string BindingToken = GetBindingToken(ControlName);

            if (!string.IsNullOrEmpty(Parameter) && !Parameter.StartsWith("."))
            {
                Parameter = "." + Parameter;
            }

            if (!string.IsNullOrEmpty(Converter))
            {
                Converter = string.Format(Converter, BindingToken);
            }

            if (BindingToken.Length > 0)
                return string.Format("{{Binding Tokens[{0}]{1}, Mode={2}{3}}}", BindingToken, Parameter, Mode, Converter);
            return "";
        }

        /// <summary>
        /// Opens the nested namespace functions for TransactionManager and Maps, and a
        /// self-invoking function holding an empty constructor named after the map. That function
        /// is left open, so the "Name.X = ..." statements of every later step run inside it until
        /// ProcessEndOfClass closes it.
        /// </summary>
        private void ProcessStartOfClass(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendLine("var TransactionManager;");
            sb.AppendLine("(function(TransactionManager) {");
            sb.AppendLine("    var Maps;");
            sb.AppendLine("    (function(Maps) {");
            sb.AppendFormat("        var {0} = (function() {{\r\n", sMapName);
            sb.AppendFormat("            function {0}() {{\r\n", sMapName);
            sb.AppendLine("            }");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Returns the constructor from the self-invoking function and publishes it as
        /// TransactionManager.Maps.Name. It then closes both namespace functions, creating the
        /// namespace objects when they are absent, so it must be the last script step.
        /// </summary>
        private void ProcessEndOfClass(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("            return {0};\r\n", sMapName);
            sb.AppendLine("        } ());");
            sb.AppendFormat("        Maps.{0} = {0};\r\n", sMapName);
            sb.AppendLine("    })(Maps = TransactionManager.Maps || (TransactionManager.Maps = { }));");
            sb.AppendLine("})(TransactionManager || (TransactionManager = { }));");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes the option arrays used by drop-down editors and combo boxes, and records in
        /// converterNames which tokens have one.
        /// </summary>
        private void ProcessLookups(XmlWriter writer)
        {
            string name;
            StringBuilder sb = new StringBuilder();

            name = "Blank";

            sb.AppendLine();
            // BlankValues, holding a single empty option, is always written. Controls whose token
            // has no lookup list bind to it.
            sb.AppendFormat("    {0}.{1}Values = [\r\n", sMapName, name);
            sb.AppendFormat("        {{ Value: '{0}', Display: '{1}' }}", "", "");
            sb.AppendLine();
            sb.AppendLine("    ];");

            foreach (int id in mapper.tokenTable.Keys)
            {
                TokenMapper.TokenTableEntry tableEntry = (TokenMapper.TokenTableEntry)mapper.tokenTable[id];

                // Only tokens with lookup values get a T{id}Values array, and only their names are
                // added to converterNames.
                if ((tableEntry).LookupValues.Count > 0)
                {
                    name = "T" + tableEntry.Id.ToString();

                    converterNames.Add(name);

                    sb.AppendLine();
                    sb.AppendFormat("    {0}.{1}Values = [\r\n", sMapName, name);

                    int iCount = ((TokenMapper.TokenTableEntry)(tableEntry)).LookupValues.Count;
                    bool bWriteBlankValue = false;
                    bool bFirst = true;

                    for (int i = 0; i < iCount; i++)
                    {
                        if (!bFirst)
                        {
                            sb.AppendLine(",");
                        }
                        bFirst = false;

                        sb.AppendFormat("        {{ Value: '{0}', Display: '{1}' }}"
                            , EscapeText(((TokenMapper.TokenTableEntry)(tableEntry)).LookupValues.LookupValues[i])
                            , EscapeText(((TokenMapper.TokenTableEntry)(tableEntry)).LookupValues.DisplayValues[i])
                        );

                        // Records whether the list already holds an option whose value and display
                        // are both empty, so that a second blank option is not appended.
                        if (tableEntry.LookupValues.LookupValues[i].Length == 0 && tableEntry.LookupValues.DisplayValues[i].Length == 0)
                        {
                            bWriteBlankValue = true;
                        }
                    }

                    //Add Blank Option
                    if (!bWriteBlankValue)
                    {
                        // When no blank option existed, one is appended after the last value.
                        // Lookup values A and B give the array A, B, blank.
                        if (!bFirst)
                        {
                            sb.AppendLine(",");
                        }

                        sb.AppendFormat("        {{ Value: '{0}', Display: '{1}' }}", "", "");
                    }

                    sb.AppendLine();
                    sb.AppendLine("    ];");
                }
            }

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes a Name.{Loop}Columns array for each grid band found in the Code text. Each column
        /// entry carries its field, title and an editor and template chosen by the token's data
        /// type, and the array ends with a hidden Notecard column.
        /// </summary>
        private void ProcessGrids(XmlWriter writer)
        {
            int iEditorStart = -1;
            int iEditorEnd = -1;
            int iColumnEnd = -1;
            string extraConvert = "";
            StringBuilder sb = new StringBuilder();
            string[] sFields;
            TokenMapper.TokenTableEntry tableEntry;

            string sInitializeGridBandSearch = "dynamicPanel.InitializeGridBand(";
            string sInitializeGridColumnSearch = "dynamicPanel.InitializeGridColumn(";
            string sTextConvert = ", editor: {0}.{1}, template: '#: TransactionManager.Maps.{0}.TcConvertValue({2}, {0}.{2}Values)#'";

            // Each InitializeGridBand call opens a band. Its columns are the InitializeGridColumn
            // calls between its closing ");" and the next band call (iColumnEnd), or up to the end
            // of the text for the last band.
            while ((iEditorStart = sCode.IndexOf(sInitializeGridBandSearch, iEditorStart + 1)) >= 0)
            {
                iEditorEnd = sCode.IndexOf(");", iEditorStart);
                iColumnEnd = sCode.IndexOf(sInitializeGridBandSearch, iEditorEnd + 1);

                // Arguments are parsed from just after the opening parenthesis up to the ");".
                // Field 1 is the band's loop binding and field 2 its title, the same fields
                // ProcessLoops reads.
                sFields = ParseFields(sCode.Substring(iEditorStart + (sInitializeGridBandSearch.Length), iEditorEnd - iEditorStart - (sInitializeGridBandSearch.Length)));

                // A binding such as "hlv1_Loop2" is cut to "Loop2", the text after the underscore
                // of "_Loop". iEditorStart is reused here as scratch and is reset from iEditorEnd
                // below.
                if ((iEditorStart = sFields[1].IndexOf("_Loop")) >= 0)
                {
                    sFields[1] = sFields[1].Substring(iEditorStart + 1);
                }

                sb.AppendLine();
                sb.AppendFormat("    {0}.{1}Columns = [\r\n", sMapName, sFields[1]);

                string cName = string.Empty;
                // The loop title, set earlier by ProcessLoops, becomes the title of the hidden
                // Notecard column. First throws InvalidOperationException when no loop table has
                // this name.
                cName = ((TokenMapper.LoopTableEntry)(mapper.loopTables.Where(l => l.Name == sFields[1]).First())).Title;

                iEditorStart = iEditorEnd;
                bool bFirst = true;

                // The column scan stops at the end of the text or at the next band's start,
                // whichever comes first.
                while ((iEditorStart = sCode.IndexOf(sInitializeGridColumnSearch, iEditorStart + 1)) != -1 && (iColumnEnd == -1 || iEditorStart < iColumnEnd))
                {
                    iEditorEnd = sCode.IndexOf(");", iEditorStart);
                    // In column arguments, field 2 is the token name such as T12, and field 4 the
                    // column title, which becomes "value" when empty.
                    sFields = ParseFields(sCode.Substring(iEditorStart + (sInitializeGridColumnSearch.Length), iEditorEnd - iEditorStart - (sInitializeGridColumnSearch.Length)));

                    if (!bFirst)
                    {
                        sb.AppendLine(",");
                    }
                    bFirst = false;
                    extraConvert = "";

                    tableEntry = mapper.FindToken(sFields[2]);
                    // Drop-down columns use the token's own lookup array when ProcessLookups wrote
                    // one, and BlankValues otherwise.
                    string converterName = converterNames.Contains(sFields[2]) ? sFields[2] : "Blank";
                    if (tableEntry != null)
                    {
                        // The template is reset on every column, because the numeric, date and
                        // binary cases below overwrite sTextConvert.
                        sTextConvert = ", editor: {0}.{1}, template: '#: TransactionManager.Maps.{0}.TcConvertValue({2}, TransactionManager.Maps.{0}.{3}Values)#'";
                        switch (tableEntry.DataType)
                        {
                            case DataFormat.DropDown:
                            case DataFormat.DropDownElem:
                            case DataFormat.DropDownSub:
                            case DataFormat.DropDownGroup:
                                extraConvert = string.Format(sTextConvert, sMapName, "TcDropDownEditor", sFields[2], converterName);
                                break;
                            case DataFormat.FormattedReal:
                            case DataFormat.FixedReal:
                            case DataFormat.Real:
                            case DataFormat.ForcedReal:
                            case DataFormat.Integer:
                            case DataFormat.MoneyInteger:
                            case DataFormat.MoneyReal:
                            case DataFormat.N2:
                                // Numeric columns are right-aligned and display through
                                // TcConvertNumericValue. The call receives the field, the token id
                                // as a string, the integer DataType, the integer SubType (which
                                // the JavaScript treats as decimals), MaxLength, and the
                                // lowercased FixedLength flag. For example, T12 with MaxLength 10
                                // and FixedLength true yields TcConvertNumericValue(T12, "12",
                                // <type>, <subtype>, 10, true).
                                sTextConvert = ", attributes:{{style:\"text-align:right; \"}}, editor: {0}.{1}, template: '#: TransactionManager.Maps.{0}.TcConvertNumericValue({2}, \"{3}\", {4}, {5}, {6}, {7})#'";
                                extraConvert = string.Format(sTextConvert, sMapName, "TcNumericTextEditor", sFields[2], tableEntry.Id, ((int)tableEntry.DataType), ((int)tableEntry.SubType), tableEntry.MaxLength, tableEntry.FixedLength.ToString().ToLower());
                                break;
                            case DataFormat.Date:
                            case DataFormat.DateTime:
                                // Date columns get the date editor and a month/day/year display
                                // format. The doubled braces make string.Format write a literal
                                // {0:MM/dd/yyyy}.
                                sTextConvert = ", editor: {0}.{1}, format: \"{{0:MM/dd/yyyy}}\"";
                                extraConvert = string.Format(sTextConvert, sMapName, "TcDateEditor");
                                break;
                            // Binary tokens get the multi-line editor when their EditorType is
                            // Memo and the single-line editor otherwise. A data type not listed in
                            // this switch leaves extraConvert empty, so that column gets no editor
                            // or template.
                            case DataFormat.Binary:
                                if (tableEntry.EditorType == EditorType.Memo)
                                {
                                    sTextConvert = ", editor: {0}.{1}";
                                    extraConvert = string.Format(sTextConvert, sMapName, "TcMultiLineTextEditor");
                                }
                                else
                                {
                                    sTextConvert = ", editor: {0}.{1}";
                                    extraConvert = string.Format(sTextConvert, sMapName, "TcTextEditor");
                                }
                                break;
                        }
                    }

                    // A column writes as { field: 'T12', title: 'Qty', sortable: true, filterable:
                    // true, editor: ... }, and the title is escaped for the single-quoted literal.
                    sb.AppendFormat("        {{ field: '{0}', title: '{1}', sortable: true, filterable: true{2} }}", sFields[2], EscapeText(string.IsNullOrEmpty(sFields[4]) ? "value" : sFields[4]), extraConvert);
                }

                // After the columns, a hidden Notecard column with sorting and filtering turned
                // off is appended, titled with the loop title.
                sb.AppendLine(",");
                sb.AppendFormat("        {{ field: 'Notecard', title: '{0}', sortable: false, filterable: false, hidden: true }}", EscapeText(cName));
                sb.AppendLine();
                sb.AppendLine("    ];");

                // An iEditorStart of -1 means the column scan ran off the end of the text, so no
                // later band exists.
                if (iEditorStart == -1)
                {
                    break;
                }

                // Otherwise the scan resumes one character before the next band's start, so the
                // outer IndexOf from iEditorStart + 1 finds exactly that band.
                iEditorStart = iColumnEnd - 1;
            }

            writer.WriteRaw(sb.ToString());
        }


        /// <summary>
        /// Writes the loop metadata the client works with: Name.Loops with dictionary registration,
        /// a data-source schema per loop, and a row factory per loop. It first copies band titles
        /// from the Code text into the mapper's loop tables.
        /// </summary>
        private void ProcessLoops(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();
            int iEditorStart = -1;
            int iEditorEnd;
            string sInitializeGridBandSearch = "dynamicPanel.InitializeGridBand(";
            string[] sFields;
            string loopName;
            Dictionary<string, string> loops = new Dictionary<string, string>();

            while ((iEditorStart = sCode.IndexOf(sInitializeGridBandSearch, iEditorStart + 1)) >= 0)
            {
                iEditorEnd = sCode.IndexOf(");", iEditorStart);

                sFields = ParseFields(sCode.Substring(iEditorStart + (sInitializeGridBandSearch.Length), iEditorEnd - iEditorStart - (sInitializeGridBandSearch.Length)));

                // Derives the loop name from the band binding. For example, "a_Loop5_b" has
                // "Loop5" as its second-to-last part and gives "Loop5_b", while "a_Loop5" gives
                // its last part "Loop5".
                string[] toks = sFields[1].Split('_');
                if (toks.Length >= 2 && toks[toks.Length - 2].StartsWith("Loop"))
                {
                    loopName = string.Format("{0}_{1}", toks[toks.Length - 2], toks[toks.Length - 1]);
                }
                else
                {
                    loopName = toks[toks.Length - 1];
                }
                // When a loop appears in several bands, the first band's title is kept.
                if (!loops.ContainsKey(loopName))
                {
                    loops.Add(loopName, sFields[2]);
                }
            }

            // The titles are stored on the mapper's loop tables, where the Loops array below and
            // ProcessGrids read them.
            foreach (TokenMapper.LoopTableEntry loopTable in mapper.loopTables)
            {
                if (loops.ContainsKey(loopTable.Name))
                {
                    loopTable.Title = loops[loopTable.Name];
                }
            }

            sb.AppendLine();
            sb.AppendFormat("    {0}.Loops = [\r\n", sMapName);

            bool bFirst = true;
            foreach (TokenMapper.LoopTableEntry loopTable in mapper.loopTables)
            {
                if (!bFirst)
                {
                    sb.AppendLine(",");
                }
                bFirst = false;
                sb.Append("        { ");
                sb.AppendFormat("LoopId: {0}, ", loopTable.Id);
                sb.AppendFormat("LoopName: '{0}', ", loopTable.Name);
                sb.AppendFormat("Title: '{0}', ", EscapeText(loopTable.Title));
                sb.AppendFormat("Path: '{0}', ", loopTable.Path);
                // ParentId is the parent loop's ThisIndex, not its LoopId, or null at the top
                // level. ParentLoop, ChildLoops, Tokens and Rows are written as null or empty.
                sb.AppendFormat("ParentId: {0}, ", loopTable.ParentTable == null ? "null" : ((TokenMapper.LoopTableEntry)loopTable.ParentTable).ThisIndex.ToString());
                sb.AppendFormat("ParentLoop: {0}, ", "null");
                sb.AppendFormat("HL: '{0}', ", loopTable.HL);
                sb.AppendFormat("HasCalc: {0}, ", loopTable.HasCalc.ToString().ToLower());
                sb.AppendFormat("HasAlias: {0}, ", loopTable.HasAlias.ToString().ToLower());
                sb.AppendFormat("Required: {0}, ", loopTable.Required.ToString().ToLower());
                sb.AppendFormat("IdentityField: '{0}', ", loopTable.IdentityField);
                sb.AppendFormat("ThisIndex: {0}, ", loopTable.ThisIndex);
                sb.AppendFormat("LoopRowId: {0}, ", 0);
                sb.AppendFormat("IsLoopTraceTable: {0}, ", "false");
                sb.Append("ChildLoops: [], ");
                sb.Append("Tokens: [], ");
                sb.Append("Rows: [] }");
            }

            sb.AppendLine();
            sb.AppendLine("    ];");
            sb.AppendLine();
            // Registers each loop under "LoopId" plus its id and under its name, in the
            // dictionaries ProcessHeader created, so ProcessHeader must run first.
            sb.AppendFormat("    {0}.Loops.forEach(function (loop) {{\r\n", sMapName);
            sb.AppendFormat("        {0}.LoopIdDictionary.add(\"LoopId\" + loop.LoopId, loop);\r\n", sMapName);
            sb.AppendFormat("        {0}.LoopNameDictionary.add(loop.LoopName, loop);\r\n", sMapName);
            sb.AppendLine("    });");

            //build loop schemas
            foreach (TokenMapper.LoopTableEntry loopTable in mapper.loopTables)
            {
                // Each loop's schema reads rows from Rows and the count from RowCount, with RowId
                // as the key. Its fields are T{id} per token: date (yyyy/MM/dd) for Date and
                // DateTime, number for Integer, N2 and MoneyInteger, and string for everything
                // else, including the real types.
                sb.AppendLine();
                sb.AppendFormat("    {0}.{1}Schema = {{\r\n", sMapName, loopTable.Name);
                sb.AppendLine("        data: 'Rows',");
                sb.AppendLine("        total: 'RowCount',");
                sb.AppendLine("        model: {");
                sb.AppendLine("            id: 'RowId',");
                sb.AppendLine("            fields: {");

                bool bFirst2 = true;

                foreach (TokenMapper.TokenTableEntry token in loopTable.Tokens)
                {
                    if (!bFirst2)
                    {
                        sb.AppendLine(",");
                    }
                    bFirst2 = false;

                    switch (token.DataType)
                    {
                        case DataFormat.Date:
                        case DataFormat.DateTime:
                            sb.AppendFormat("                \"T{1}\": {{ type: \"date\", editable: true, format: \"yyyy/MM/dd\" }}", sMapName, token.Id);
                            break;

                        case DataFormat.Integer:
                        case DataFormat.N2:
                        case DataFormat.MoneyInteger:
                            sb.AppendFormat("                \"T{1}\": {{ type: \"number\", editable: true }}", sMapName, token.Id);
                            break;
                        default:
                            sb.AppendFormat("                \"T{1}\": {{ type: \"string\", editable: true }}", sMapName, token.Id);
                            break;
                    }
                }

                // Notecard is always the last field, and the comma before it is written only when
                // a token field precedes it.
                if (!bFirst2)
                {
                    sb.AppendLine(",");
                }

                sb.AppendLine("                \"Notecard\": { type: \"string\", editable: true }");

                sb.AppendLine();
                sb.AppendLine("            }");
                sb.AppendLine("        }");
                sb.AppendLine("    };");
            }

            //build loop row constructors
            foreach (TokenMapper.LoopTableEntry loopTable in mapper.loopTables)
            {
                // Each loop gets a factory Name.{Loop}Row that returns a row with ParentId and
                // RowId of -1, every token field set to '', and a Children dictionary.
                sb.AppendLine();
                sb.AppendFormat("    {0}.{1}Row = function () {{\r\n", sMapName, loopTable.Name);
                sb.AppendLine("");
                sb.AppendLine("        var row = {");
                sb.AppendLine("");
                sb.AppendLine("            ParentId: -1,");
                sb.AppendLine("            RowId: -1,");
                sb.AppendLine("");
                sb.AppendLine("            Children: new Dictionary([]),");
                sb.AppendLine("");

                foreach (TokenMapper.TokenTableEntry token in loopTable.Tokens)
                {
                    sb.AppendFormat("            T{0}: '',\r\n", token.Id);
                }

                sb.AppendLine("        };");
                sb.AppendLine();

                // Adds one empty child-row list for each loop whose ParentTable is this very loop
                // object, compared by reference, so only direct children are listed.
                foreach (TokenMapper.LoopTableEntry loopTable2 in mapper.loopTables)
                {
                    if ((object)loopTable2.ParentTable == (object)loopTable)
                    {
                        sb.AppendFormat("        row.Children.add('{0}', []);\r\n", loopTable2.Name);
                    }
                }

                sb.AppendLine();
                sb.AppendLine("        return row;");
                sb.AppendLine("    };");
            }

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes Name.Tokens with one object literal per token table entry, registers each one in
        /// TokenDictionary, and writes the conditional and calculation dependency lists. Enum
        /// values are written as integers, booleans are lowercased into JavaScript literals, and
        /// text is escaped inside single quotes.
        /// </summary>
        private void ProcessTokens(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.Tokens = [\r\n", sMapName);

            bool bFirst = true;

            foreach (TokenMapper.TokenTableEntry tableEntry in mapper.tokenTable.Values)
            {
                if (!bFirst)
                {
                    sb.AppendLine(",");
                }
                bFirst = false;

                sb.Append("        { ");
                sb.AppendFormat("TokenId: {0}, ", tableEntry.Id);
                sb.AppendFormat("TokenName: 'T{0}', ", tableEntry.Id);
                // Each token must have its LoopTable set; otherwise this line throws
                // NullReferenceException.
                sb.AppendFormat("LoopId: {0}, ", tableEntry.LoopTable.Id);
                // AppendLine only inserts line breaks inside the object literal. LoopTable and
                // AliasToken are written as null.
                sb.AppendLine("LoopTable: null,");
                sb.AppendFormat("AliasOf: {0}, ", tableEntry.AliasOf);
                sb.AppendLine("AliasToken: null, ");
                sb.AppendFormat("Segment: '{0}', ", EscapeText(tableEntry.Segment));
                sb.AppendFormat("ElementPos: {0}, ", tableEntry.ElementPos);
                sb.AppendFormat("AlternatePos: {0}, ", tableEntry.AlternatePos);
                sb.AppendFormat("HasAlias: {0}, ", tableEntry.HasAlias.ToString().ToLower());
                sb.AppendFormat("DataType: {0}, ", (int)tableEntry.DataType);
                sb.AppendFormat("SubType: {0}, ", (int)tableEntry.SubType);
                sb.AppendFormat("Functionality: {0}, ", (int)tableEntry.Functionality);
                sb.AppendFormat("EditorType: {0}, ", (int)tableEntry.EditorType);
                sb.AppendFormat("PrintLocation: {0}, ", tableEntry.PrintLocation);
                sb.AppendFormat("Caption: '{0}', ", EscapeText(string.IsNullOrEmpty(tableEntry.Caption) ? "value" : tableEntry.Caption));
                sb.AppendFormat("Group: {0}, ", tableEntry.Group);
                sb.AppendFormat("Calculation: '{0}', ", EscapeText(tableEntry.Calculation));
                sb.AppendFormat("CalculationIndex: {0}, ", tableEntry.CalculationIndex);
                sb.AppendFormat("FixedLength: {0}, ", tableEntry.FixedLength.ToString().ToLower());
                sb.AppendFormat("MaxLength: {0}, ", tableEntry.MaxLength);
                sb.AppendFormat("MinLength: {0}, ", tableEntry.MinLength);
                sb.AppendFormat("IsVariable: {0}, ", tableEntry.IsVariable.ToString().ToLower());
                sb.AppendFormat("IsParentCalculation: {0}, ", tableEntry.IsParentCalculation.ToString().ToLower());
                sb.AppendFormat("IsLoopCalculationDependency: {0}, ", tableEntry.IsLoopCalculationDependency.ToString().ToLower());
                sb.AppendFormat("IsLoopCalculation: {0}, ", tableEntry.IsLoopCalculation.ToString().ToLower());
                sb.AppendFormat("IsGlobalCalculation: {0}, ", tableEntry.IsGlobalCalculation.ToString().ToLower());
                sb.AppendFormat("IsFormParentCalc: {0}, ", tableEntry.IsFormParentCalc.ToString().ToLower());
                sb.AppendFormat("IsReportParentCalculation: {0}, ", tableEntry.IsReportParentCalculation.ToString().ToLower());
                sb.AppendFormat("IsDependency: {0}, ", tableEntry.IsDependency.ToString().ToLower());
                sb.AppendFormat("IsCounter: {0}, ", tableEntry.IsCounter.ToString().ToLower());
                sb.AppendFormat("IsConditional: {0}, ", tableEntry.IsConditional.ToString().ToLower());
                sb.AppendFormat("ItemTranslation: {0}, ", tableEntry.ItemTranslation.ToString().ToLower());
                sb.AppendFormat("AutoPopulate: {0}, ", tableEntry.AutoPopulate.ToString().ToLower());
                // A null partner or user default is written as JavaScript null, which stays
                // distinct from an empty string ''.
                sb.AppendFormat("PartnerDefault: {0}, ", tableEntry.PartnerDefault == null ? "null" : "'" + EscapeText(tableEntry.PartnerDefault) + "'");
                sb.AppendFormat("PartnerManditory: {0}, ", tableEntry.PartnerManditory.ToString().ToLower());
                sb.AppendFormat("UserDefault: {0}, ", tableEntry.UserDefault == null ? "null" : "'" + EscapeText(tableEntry.UserDefault) + "'");
                sb.AppendFormat("UserManditory: {0}, ", tableEntry.UserManditory.ToString().ToLower());
                // DependantTokens is written as a numeric array of the dependent tokens' ids, such
                // as [ 4, 9 ].
                sb.AppendFormat("DependantTokens: [ ", new object[0]);
                bool bFirst2 = true;
                foreach (TokenMapper.TokenTableEntry dependantToken in tableEntry.DependantTokens)
                {
                    if (!bFirst2)
                    {
                        sb.Append(", ");
                    }
                    bFirst2 = false;

                    sb.Append(dependantToken.Id);
                }
                sb.Append(" ], ");
                sb.AppendFormat("SegmentQualCount: {0}, ", tableEntry.SegmentQualCount);
                sb.AppendFormat("SegmentQualifiers: [ ", new object[0]);
                bFirst2 = true;
                // The qualifier arrays are sized by the count fields, so SegmentQualifiers and
                // ElementQualifiers must hold at least that many entries.
                for (int i = 0; i < tableEntry.SegmentQualCount; i++)
                {
                    if (!bFirst2)
                    {
                        sb.Append(", ");
                    }
                    bFirst2 = false;

                    sb.AppendFormat("'{0}'", EscapeText(tableEntry.SegmentQualifiers[i]));
                }
                sb.Append(" ], ");
                sb.AppendFormat("ElementQualCount: {0}, ", tableEntry.ElementQualCount);
                sb.AppendFormat("ElementQualifiers: [ ", new object[0]);
                bFirst2 = true;
                for (int i = 0; i < tableEntry.ElementQualCount; i++)
                {
                    if (!bFirst2)
                    {
                        sb.Append(", ");
                    }
                    bFirst2 = false;

                    sb.AppendFormat("'{0}'", EscapeText(tableEntry.ElementQualifiers[i]));
                }
                sb.Append(" ]");
                sb.Append(" }");
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            sb.AppendLine();
            // TokenDictionary is keyed by TokenName, the "T{id}" string that markup bindings such
            // as token('T12') and grid fields use.
            sb.AppendFormat("    {0}.Tokens.forEach(function (token) {{\r\n", sMapName);
            sb.AppendFormat("        {0}.TokenDictionary.add(token.TokenName, token);\r\n", sMapName);
            sb.AppendLine("    });");

            sb.AppendLine();
            sb.AppendFormat("    {0}.ConditionalDependancies = [\r\n", sMapName);

            bFirst = true;

            // Each dependency becomes { TokenId, DependsOn } with the raw values. An empty list is
            // written as an empty array.
            foreach (TokenMapper.TokenDependency dependancy in mapper.ConditionalDependancies)
            {
                if (!bFirst)
                {
                    sb.AppendLine(",");
                }
                bFirst = false;

                sb.AppendFormat("        {{ TokenId: {0}, DependsOn: {1} }}", dependancy.TokenId, dependancy.DependsOn);
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            sb.AppendLine();
            sb.AppendFormat("    {0}.CalculationDependancies = [\r\n", sMapName);

            bFirst = true;

            foreach (TokenMapper.TokenDependency dependancy in mapper.CalculationDependancies)
            {
                if (!bFirst)
                {
                    sb.AppendLine(",");
                }
                bFirst = false;

                sb.AppendFormat("        {{ TokenId: {0}, DependsOn: {1} }}", dependancy.TokenId, dependancy.DependsOn);
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes Name.GlobalConditions, one entry per condition with its token id and escaped
        /// condition text. The last property keeps its comma, which JavaScript object literals
        /// accept.
        /// </summary>
        private void ProcessGlobalConditions(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.GlobalConditions = [\r\n", sMapName);

            bool bFirst = true;

            foreach (TokenMapper.GlobalCondition condition in mapper.globalConditions)
            {
                if (!bFirst)
                {
                    sb.AppendLine(",");
                }
                bFirst = false;

                sb.Append("        { ");
                sb.AppendFormat("TokenId: {0}, ", condition.TokenId);
                sb.AppendFormat("Condition: '{0}', ", EscapeText(condition.Condition));
                sb.Append(" }");
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes Name.GlobalCalculations with each calculation's token id, the loop it belongs to,
        /// and its escaped calculation text.
        /// </summary>
        private void ProcessGlobalCalculations(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.GlobalCalculations = [\r\n", sMapName);

            bool bFirst = true;

            foreach (TokenMapper.GlobalCalculation calc in mapper.globalCalculations)
            {
                if (!bFirst)
                {
                    sb.AppendLine(",");
                }
                bFirst = false;

                sb.Append("        { ");
                sb.AppendFormat("TokenId: {0}, ", calc.TokenId);
                sb.AppendFormat("LoopId: {0}, ", calc.Loop);
                sb.AppendFormat("Calculation: '{0}' ", EscapeText(calc.Calculation));
                sb.Append(" }");
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes Name.SegmentTable. Each entry holds its loop id, loop level, loop flag, and three
        /// escaped segment paths: the path, the original path and the unqualified path.
        /// </summary>
        private void ProcessSegments(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.SegmentTable = [\r\n", sMapName);

            bool bFirst = true;

            foreach (TokenMapper.SegmentTableEntry table in mapper.segmentTable)
            {
                if (!bFirst)
                {
                    sb.AppendLine(",");
                }
                bFirst = false;

                sb.Append("        { ");
                sb.AppendFormat("LoopId: {0}, ", table.LoopID);
                sb.AppendFormat("LoopLevel: {0}, ", table.LoopLevel);
                sb.AppendFormat("LoopFlag: {0}, ", table.LoopFlag.ToString().ToLower());
                sb.AppendFormat("SegPath: '{0}', ", EscapeText(table.SegPath));
                sb.AppendFormat("OriginalSegPath: '{0}', ", EscapeText(table.OriginalSegPath));
                sb.AppendFormat("UnqualifiedSegPath: '{0}'", EscapeText(table.UnqualifiedSegPath));
                sb.Append(" }");
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Lists the Name of every TabControl anywhere in the layout, in document order.
        /// ProcessTabControl uses the same name as the id of the tab strip's div.
        /// </summary>
        private void ProcessTabControls(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.TabControls = [\r\n", sMapName);

            bool bFirst = true;

            XmlNodeList xnl = myXaml.SelectNodes("//TabControl");
            if (xnl != null)
            {
                foreach (XmlElement tabControlNode in xnl)
                {
                    if (!bFirst)
                    {
                        sb.AppendLine(",");
                    }
                    bFirst = false;

                    sb.AppendFormat("        '{0}'", tabControlNode.Attributes["Name"].InnerText);
                }
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Lists the names of UltraGrid elements whose name starts with "hlv", in document order.
        /// </summary>
        private void ProcessHlControls(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.HlControls = [\r\n", sMapName);

            bool bFirst = true;

            XmlNodeList xnl = myXaml.SelectNodes("//UltraGrid");
            if (xnl != null)
            {
                foreach (XmlElement gridControlNode in xnl)
                {
                    if (gridControlNode.Attributes["Name"].InnerText.StartsWith("hlv"))
                    {
                        if (!bFirst)
                        {
                            sb.AppendLine(",");
                        }
                        bFirst = false;

                        sb.AppendFormat("        '{0}'", gridControlNode.Attributes["Name"].InnerText);
                    }
                }
            }

            sb.AppendLine();
            sb.AppendLine("    ];");

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Builds the navigation tree data for each HL view. Every BindToGrid call whose first
        /// argument starts with "hlv" produces a Name.{grid}Data array, which the hj-list-tree
        /// written by ProcessHLView binds to.
        /// </summary>
        private void ProcessHlViewData(XmlWriter writer)
        {
            int iEditorStart = -1;
            int iEditorEnd = -1;
            string[] sFields;
            StringBuilder sb = new StringBuilder();
            string sInitializeGridSearch = "dynamicPanel.BindToGrid(";

            while ((iEditorStart = sCode.IndexOf(sInitializeGridSearch + "\"hlv", iEditorStart + 1)) >= 0)
            {
                iEditorEnd = sCode.IndexOf(");", iEditorStart);
                // Field 0 is the grid name and field 1 the top loop. ParseFields keeps the space
                // after the comma, which is why field 1 is trimmed.
                sFields = ParseFields(sCode.Substring(iEditorStart + sInitializeGridSearch.Length, iEditorEnd - iEditorStart - sInitializeGridSearch.Length));

                sb.AppendLine();
                sb.AppendFormat("    {0}.{1}Data = [\r\n", sMapName, sFields[0]);
                // Level 0 starts the band search with an empty parent title and a fresh recursion
                // path.
                ProcessHLBandData(sFields[0], sFields[1].Trim(), 0, sb);

                sb.AppendLine("    ];");
            }

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes one tree node per band under BindingLoop and recurses into each node's child
        /// bands, so the output nests the same way the bands do. Each node carries text, viewId and
        /// gridId, and nodes below the top level also carry parentGridId and parentGridText.
        /// </summary>
        private void ProcessHLBandData(string GridName, string BindingLoop, int level, StringBuilder sb, string sParentGridText = "", HashSet<string> stackLoops = null)
        {
            int iEditorStart;
            int iEditorEnd;
            // Indentation grows by 8 spaces per level, with 4 more for properties: level 0 uses 8
            // and 12, and level 1 uses 16 and 20.
            string sInclude = new String(' ', (level + 1) * 8);
            string sExtraInclude = new String(' ', ((level + 1) * 8) + 4);
            string[] sFields;
            // Level 0 matches the exact binding with its closing quote, as in
            // InitializeGridBand("hlv1","Loop1". Deeper levels match the prefix "Loop1_", which
            // catches child bindings such as "Loop1_Loop2".
            string sInitializeGridBandSearch = string.Format("dynamicPanel.InitializeGridBand(\"{0}\",\"{1}{2}", GridName, BindingLoop, level > 0 ? "_" : "\"");
            bool bFirst = true;
            string sGridName;

            // stackLoops holds the loops on the current recursion path. Meeting one of them again
            // would recurse without end, so it throws instead.
            if (stackLoops == null) stackLoops = new HashSet<string>();
            if (stackLoops.Contains(BindingLoop)) throw new TokenMapperException(
                string.Format("recursive use of {0} in HL or Grid view.", BindingLoop)
            );

            try
            {
                // Only levels below the top add their loop to the path.
                if (level > 0) stackLoops.Add(BindingLoop);
                iEditorStart = sCode.IndexOf(sInitializeGridBandSearch);
                while (iEditorStart >= 0)
                {
                    iEditorEnd = sCode.IndexOf(");", iEditorStart);
                    // 32 is the length of "dynamicPanel.InitializeGridBand(", so parsing starts at
                    // the first argument.
                    sFields = ParseFields(sCode.Substring(iEditorStart + 32, iEditorEnd - iEditorStart - 32));

                    if (level > 0)
                    {
                        // Child bindings carry the parent prefix. Under Loop1, "Loop1_Loop2" gives
                        // the node id "Loop2", which is also the binding searched at the next
                        // level.
                        sGridName = sFields[1].Replace(BindingLoop + "_", "");
                    }
                    else
                    {
                        sGridName = sFields[1];
                    }

                    if (!bFirst)
                    {
                        sb.AppendLine(",");
                    }
                    bFirst = false;

                    sb.AppendFormat("{0}{{\r\n", sInclude);
                    // The title is escaped for single quotes by EscapeText and then for the
                    // double-quoted literal used here.
                    sb.AppendFormat("{0}text: \"{1}\",\r\n", sExtraInclude, EscapeText(sFields[2]).Replace("\"", "\\\""));
                    sb.AppendFormat("{0}isExpanded: true,\r\n", sExtraInclude);
                    sb.AppendFormat("{0}viewId: \"{1}\",\r\n", sExtraInclude, sFields[0]);
                    sb.AppendFormat("{0}gridId: \"{1}\",\r\n", sExtraInclude, sGridName);
                    if (level > 0)
                    {
                        sb.AppendFormat("{0}parentGridId: \"{1}\",\r\n", sExtraInclude, BindingLoop);
                        sb.AppendFormat("{0}parentGridText: \"{1}\",\r\n", sExtraInclude, EscapeText(sParentGridText).Replace("\"", "\\\""));
                    }
                    sb.AppendFormat("{0}children: [\r\n", sExtraInclude);

                    // Child nodes are written inside this node's children array before the node
                    // closes.
                    ProcessHLBandData(GridName, sGridName, level + 1, sb, sFields[2], stackLoops);

                    sb.AppendFormat("{0}]\r\n", sExtraInclude);
                    sb.AppendFormat("{0}}}\r\n", sInclude);

                    // Searching again from one past the current match finds the next band under
                    // the same parent.
                    iEditorStart = sCode.IndexOf(sInitializeGridBandSearch, iEditorStart + 1);
                }
            }
            finally
            {
                // Removes this loop from the path when the level finishes, so sibling branches may
                // use the same loop.
                if (level > 0) stackLoops.Remove(BindingLoop);
            }
        }

        /// <summary>
        /// Writes the JavaScript helpers that the grid columns and editors call. These are the cell
        /// editors, the value converters, and the functions that derive maxlength, numeric bounds,
        /// decimals and number format from a token in TokenDictionary.
        /// </summary>
        private void ProcessStaticCode(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.TcDropDownEditor = function (container, options) {{\r\n", sMapName);
            // With the rich text viewer, every editor is a readonly input bound to the field, so
            // grid cells can be viewed but not edited.
            if (UseRichTextViewer)
            {
                sb.AppendLine("        $('<input readonly data-bind=\"value:' + options.field + '\"/>').appendTo(container);");
            }
            else
            {
                sb.AppendLine("        $('<input data-text-field=\"Display\" data-value-field=\"Value\" data-bind=\"value:' + options.field + '\"/>')");
                sb.AppendLine("            .appendTo(container)");
                sb.AppendLine("            .kendoDropDownList({");
                sb.AppendLine("                autoBind: true,");
                // The Kendo drop-down reads its options from the map member named after the field
                // plus "Values", which is the T{id}Values array ProcessLookups wrote.
                sb.AppendFormat("                dataSource: TransactionManager.Maps.{0}[options.field+'Values']\r\n", sMapName);
                sb.AppendLine("        });");
            }
            sb.AppendLine("    }");

            sb.AppendLine();
            sb.AppendFormat("    {0}.TcMultiLineTextEditor = function (container, options) {{\n", sMapName);
            if (UseRichTextViewer)
            {
                sb.AppendLine("        $('<input readonly data-bind=\"value:' + options.field + '\"/>').appendTo(container);");
            }
            else
            {
                // maxLength is either an attribute fragment such as maxlength="40" from
                // TcGetMaxLengthPropertyFromTokenSchema, or empty when the token has no positive
                // MaxLength.
                sb.AppendFormat("        var maxLength = {0}[\"TcGetMaxLengthPropertyFromTokenSchema\"](options.field)\r\n", sMapName);
                sb.AppendLine("        $('<textarea data-text-field=\"Display\" data-value-field=\"Value\" data-bind=\"value:' + options.field + '\" type=\"textarea\" ' + maxLength + ' />')");
                sb.AppendLine("            .appendTo(container);");
            }
            sb.AppendLine("    }");

            sb.AppendLine();
            sb.AppendFormat("    {0}.TcTextEditor = function (container, options) {{\r\n", sMapName);
            if (UseRichTextViewer)
            {
                sb.AppendLine("        $('<input readonly data-bind=\"value:' + options.field + '\"/>').appendTo(container);");
            }
            else
            {
                sb.AppendFormat("        var maxLength = {0}[\"TcGetMaxLengthPropertyFromTokenSchema\"](options.field)\r\n", sMapName);
                sb.AppendLine("        $('<input type=\"text\" data-text-field=\"Display\" data-value-field=\"Value\" data-bind=\"value:' + options.field + '\" ' + maxLength + '/>')");
                sb.AppendLine("            .appendTo(container);");
            }
            sb.AppendLine("    }");

            sb.AppendLine();
            sb.AppendFormat("    {0}.TcNumericTextEditor = function (container, options) {{\r\n", sMapName);
            if (UseRichTextViewer)
            {
                sb.AppendLine("        $('<input readonly data-bind=\"value:' + options.field + '\"/>').appendTo(container);");
            }
            else
            {
                sb.AppendLine("        $('<input data-text-field=\"Display\" data-value-field=\"Value\" data-bind=\"value:' + options.field + '\"/>')");
                sb.AppendLine("            .appendTo(container)");
                sb.AppendLine("            .kendoNumericTextBox({");
                // The bounds, decimals and format all come from the token-schema helpers written
                // below, looked up by field name.
                sb.AppendFormat("                max: {0}.TcGetMaxValueFromTokenSchema(options.field),\r\n", sMapName);
                sb.AppendFormat("                min: {0}.TcGetMinValueFromTokenSchema(options.field),\r\n", sMapName);
                sb.AppendFormat("                decimals: {0}.TcGetDecimalsFromTokenSchema(options.field),\r\n", sMapName);
                sb.AppendFormat("                format: {0}.TcGetNumberFormatFromTokenSchema(options.field),\r\n", sMapName);
                sb.AppendFormat("                value: options.field\r\n", sMapName);
                sb.AppendLine("        });");
            }
            sb.AppendLine("    }");

            sb.AppendLine();
            sb.AppendFormat("    {0}.TcDateEditor = function (container, options) {{\r\n", sMapName);
            if (UseRichTextViewer)
            {
                sb.AppendLine("        $('<input readonly data-bind=\"value:' + options.field + '\"/>').appendTo(container);");
            }
            else
            {
                sb.AppendLine("        $('<input data-text-field=\"Display\" data-value-field=\"Value\" data-bind=\"value:' + options.field + '\"/>')");
                sb.AppendLine("            .appendTo(container)");
                sb.AppendLine("            .kendoDatePicker({");
                sb.AppendLine("                format: \"MM/dd/yyyy\",");
                sb.AppendFormat("                value: Date.parse({0}[options.field])\r\n", sMapName);
                sb.AppendLine("        });");
            }
            sb.AppendLine("    }");

            sb.AppendLine();
            // Maps a stored value to its display text by strict comparison over a Values array,
            // and returns the value itself when no entry matches.
            sb.AppendFormat("    {0}.TcConvertValue = function (fieldValue, conversionValues)\r\n", sMapName);
            sb.AppendLine("    {");
            sb.AppendLine("        for (var i = 0; i < conversionValues.length; i++) {");
            sb.AppendLine("            if (conversionValues[i].Value === fieldValue) {");
            sb.AppendLine("                return conversionValues[i].Display;");
            sb.AppendLine("            }");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        return fieldValue;");
            sb.AppendLine("    }");

            sb.AppendLine();
            // Formats a number for grid display. For example, "12.3456" as Real with 2 decimals
            // becomes "12.34". FixedReal with 3 decimals and fixedLength turns "5.1" into "5.100",
            // but a value without a point such as "5" stays "5". Empty, null or undefined input
            // returns ''.
            sb.AppendFormat("    {0}.TcConvertNumericValue = function (fieldValue, tokenId, datType, decimals, maxLength, fixedLength)\r\n", sMapName);
            sb.AppendLine("    {");
            // The DataType values in the switch are compared with the integers that ProcessGrids
            // passes as datType.
            sb.AppendLine("        var DataFormat = EldeNix.Map.DataFormat;");
            // A maxLength of zero or less means 15 characters.
            sb.AppendLine("        var iMaxLength = maxLength <= 0 ? 15 : maxLength;");
            sb.AppendLine("        var iMaxDecimals = 2;");
            sb.AppendLine();
            sb.AppendLine("         if (typeof(fieldValue) === \"number\") {");
            sb.AppendLine("             fieldValue = fieldValue.toString();");
            sb.AppendLine("         }");
            sb.AppendLine();
            // Numbers were converted to strings just above, so length and indexOf work for both
            // kinds of input.
            sb.AppendLine("        if (fieldValue !== undefined && fieldValue !== null && fieldValue.length > 0) {");
            sb.AppendLine("             switch (datType)");
            sb.AppendLine("             {");
            sb.AppendLine("             \tcase DataFormat.Integer:");
            sb.AppendLine("             \tcase DataFormat.MoneyInteger:");
            sb.AppendLine("             \tcase DataFormat.FixedReal:");
            sb.AppendLine("             \tcase DataFormat.ForcedReal:");
            sb.AppendLine("             \t\tiMaxDecimals = decimals;");
            sb.AppendLine("             \t\tbreak;");
            sb.AppendLine("             \tcase DataFormat.FormattedReal:");
            sb.AppendLine("             \tcase DataFormat.MoneyReal:");
            sb.AppendLine("             \tcase DataFormat.Real:");
            // For Real, FormattedReal and MoneyReal, 0 decimals means unlimited, written as -1 and
            // then raised to 15.
            sb.AppendLine("             \t\tiMaxDecimals = decimals === 0 ? -1 : decimals;");
            sb.AppendLine("             \t\tbreak;");
            sb.AppendLine("             \tcase DataFormat.N2:");
            sb.AppendLine("             \t\tiMaxDecimals = 2;");
            sb.AppendLine("             \t\tbreak;");
            sb.AppendLine("             \tdefault:");
            sb.AppendLine("             \t\tiMaxDecimals = -1;");
            sb.AppendLine("             \t\tbreak;");
            sb.AppendLine("             }");
            sb.AppendLine();
            sb.AppendLine("             if (iMaxDecimals == -1) {");
            sb.AppendLine("             \tiMaxDecimals = 15;");
            sb.AppendLine("             }");
            sb.AppendLine();
            sb.AppendLine("             var sIntegerValue;");
            sb.AppendLine("             var sDecimalValue;");
            sb.AppendLine();
            sb.AppendLine("             var iDecimalPos = fieldValue.indexOf('.');");
            sb.AppendLine("             if (iDecimalPos > -1) {");
            sb.AppendLine("                 sIntegerValue = fieldValue.substring(0, iDecimalPos);");
            sb.AppendLine("                 sDecimalValue = fieldValue.substring(iDecimalPos + 1);");
            sb.AppendLine("             } else {");
            sb.AppendLine("                 sIntegerValue = fieldValue;");
            sb.AppendLine("             }");
            sb.AppendLine();
            // The decimal part is cut to iMaxDecimals and, for fixed-length tokens, padded with
            // zeros up to that count.
            sb.AppendLine("             if (sDecimalValue && iMaxDecimals > -1) {");
            sb.AppendLine("                 sDecimalValue = sDecimalValue.substring(0, iMaxDecimals);");
            sb.AppendLine();
            sb.AppendLine("                 if (fixedLength) {");
            sb.AppendLine("                     while (sDecimalValue.length < iMaxDecimals) {");
            sb.AppendLine("                         sDecimalValue = sDecimalValue + '0';");
            sb.AppendLine("                     }");
            sb.AppendLine("                 }");
            sb.AppendLine("             }");
            sb.AppendLine();
            sb.AppendLine("             fieldValue = sIntegerValue;");
            sb.AppendLine();
            sb.AppendLine("             if (sDecimalValue && sDecimalValue !== \"\") {");
            sb.AppendLine("                 fieldValue = fieldValue + '.' + sDecimalValue;");
            sb.AppendLine("             }");
            sb.AppendLine();
            // An over-long result is cut to iMaxLength, and a point left at the end is dropped.
            // For example, "1234.56" with maxLength 5 becomes "1234." and then "1234".
            sb.AppendLine("             if (iMaxLength > 0 && fieldValue.length > iMaxLength) {");
            sb.AppendLine("                 fieldValue = fieldValue.substr(0, iMaxLength);");
            sb.AppendLine("                 var iDecimalPos = fieldValue.indexOf('.');");
            sb.AppendLine("                 if (iDecimalPos === fieldValue.length - 1) {");
            sb.AppendLine("                     fieldValue = fieldValue.substr(0, iDecimalPos)");
            sb.AppendLine("                 }");
            sb.AppendLine("             }");
            sb.AppendLine("        }");
            sb.AppendLine("        else");
            sb.AppendLine("        {");
            sb.AppendLine("             fieldValue = ''");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        return fieldValue;");
            sb.AppendLine("    }");

            sb.AppendLine();
            // Returns an HTML maxlength attribute for a positive MaxLength, such as
            // maxlength="40", and an empty string otherwise.
            sb.AppendFormat("    {0}.TcGetMaxLengthPropertyFromTokenSchema = function (tokenId)\r\n", sMapName);
            sb.AppendLine("    {");
            sb.AppendFormat("        var token = TransactionManager.Maps.{0}.TokenDictionary[tokenId];\r\n", sMapName);
            sb.AppendLine();
            sb.AppendLine("        if (token.MaxLength > 0) {");
            sb.AppendLine("            return \"maxlength=\\\"\" + token.MaxLength + \"\\\"\";");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        return \"\";");
            sb.AppendLine("    }");

            sb.AppendLine();
            // The maximum is a string of MaxLength nines: MaxLength 4 gives "9999". MaxLength 0
            // gives null, meaning no bound.
            sb.AppendFormat("    {0}.TcGetMaxValueFromTokenSchema = function (tokenId)\r\n", sMapName);
            sb.AppendLine("    {");
            sb.AppendFormat("        var token = TransactionManager.Maps.{0}.TokenDictionary[tokenId];\r\n", sMapName);
            sb.AppendLine();
            sb.AppendLine("        var returnValue = \"\";");
            sb.AppendLine();
            sb.AppendLine("        for (var i = 0; i < token.MaxLength; i++) {");
            sb.AppendLine("            returnValue = returnValue + \"9\"");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        if (returnValue == \"\") {");
            sb.AppendLine("            return null;");
            sb.AppendLine("        } else {");
            sb.AppendLine("            return returnValue;");
            sb.AppendLine("        }");
            sb.AppendLine("    }");

            sb.AppendLine();
            // The minimum is a minus sign followed by MaxLength - 1 nines, so the sign counts
            // toward the length: MaxLength 4 gives "-999". MaxLength 0 or 1 gives null.
            sb.AppendFormat("    {0}.TcGetMinValueFromTokenSchema = function (tokenId)\r\n", sMapName);
            sb.AppendLine("    {");
            sb.AppendFormat("        var token = TransactionManager.Maps.{0}.TokenDictionary[tokenId];\r\n", sMapName);
            sb.AppendLine();
            sb.AppendLine("        var returnValue = \"-\";");
            sb.AppendLine();
            sb.AppendLine("        for (var i = 1; i < token.MaxLength; i++) {");
            sb.AppendLine("            returnValue = returnValue + \"9\"");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        if (returnValue == \"-\") {");
            sb.AppendLine("            return null;");
            sb.AppendLine("        } else {");
            sb.AppendLine("            return returnValue;");
            sb.AppendLine("        }");
            sb.AppendLine("    }");

            sb.AppendLine();
            // Applies the same decimal rules as TcConvertNumericValue but reads SubType from the
            // token. Fixed types use SubType as it is, real types treat 0 as unlimited, N2 always
            // gives 2, and unlimited is reported as 15.
            sb.AppendFormat("    {0}.TcGetDecimalsFromTokenSchema = function (tokenId)\r\n", sMapName);
            sb.AppendLine("    {");
            sb.AppendFormat("        var token = TransactionManager.Maps.{0}.TokenDictionary[tokenId];\r\n", sMapName);
            sb.AppendLine();
            sb.AppendLine("        var iMaxDecimals;");
            sb.AppendLine("        var DataFormat = EldeNix.Map.DataFormat;");
            sb.AppendLine();
            sb.AppendLine("        switch (token.DataType)");
            sb.AppendLine("        {");
            sb.AppendLine("            case DataFormat.Integer:");
            sb.AppendLine("            case DataFormat.MoneyInteger:");
            sb.AppendLine("            case DataFormat.FixedReal:");
            sb.AppendLine("            case DataFormat.ForcedReal:");
            sb.AppendLine("                iMaxDecimals = token.SubType;");
            sb.AppendLine("                break;");
            sb.AppendLine();
            sb.AppendLine("            case DataFormat.FormattedReal:");
            sb.AppendLine("            case DataFormat.MoneyReal:");
            sb.AppendLine("            case DataFormat.Real:");
            sb.AppendLine("                if (token.SubType == 0) {");
            sb.AppendLine("                    iMaxDecimals = -1;");
            sb.AppendLine("                } else {");
            sb.AppendLine("                    iMaxDecimals = token.SubType;");
            sb.AppendLine("                }");
            sb.AppendLine("                break;");
            sb.AppendLine();
            sb.AppendLine("            case DataFormat.N2:");
            sb.AppendLine("                iMaxDecimals = 2;");
            sb.AppendLine("                break;");
            sb.AppendLine();
            sb.AppendLine("            default:");
            sb.AppendLine("                iMaxDecimals = -1;");
            sb.AppendLine("                break;");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        if (iMaxDecimals == -1) {");
            sb.AppendLine("            iMaxDecimals = 15;");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        return iMaxDecimals;");
            sb.AppendLine("    }");

            sb.AppendLine();
            // Builds a number format string. MoneyReal with SubType 2 gives "C2". Integer with
            // SubType 0 and no fixed length gives "#.###############". MoneyInteger with SubType 0
            // gives "C0". Integer with fixed length and SubType 0 gives "N0".
            sb.AppendFormat("    {0}.TcGetNumberFormatFromTokenSchema = function (tokenId)\r\n", sMapName);
            sb.AppendLine("    {");
            sb.AppendFormat("        var token = TransactionManager.Maps.{0}.TokenDictionary[tokenId];\r\n", sMapName);
            sb.AppendLine();
            sb.AppendLine("        var sFormat = \"N\";");
            sb.AppendLine("        var DataFormat = EldeNix.Map.DataFormat;");
            sb.AppendLine();
            sb.AppendLine("        if (token.DataType == DataFormat.MoneyInteger || token.DataType == DataFormat.MoneyReal) {");
            sb.AppendLine("            sFormat = \"C\";");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        if (token.FixedLength || token.SubType > 0) {");
            sb.AppendLine("            sFormat = sFormat + token.SubType;");
            sb.AppendLine("        }");
            sb.AppendLine("        else if (sFormat == \"N\") {");
            sb.AppendLine("            sFormat = \"#.###############\";");
            sb.AppendLine("        }");
            sb.AppendLine("        else {");
            sb.AppendLine("            sFormat = sFormat + \"0\";");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        return sFormat;");
            sb.AppendLine("    }");

            sb.AppendLine();
            // Returns true for every token.
            sb.AppendFormat("    {0}.TcGetEnabledOptionFromToken = function (tokenId, data)\r\n", sMapName);
            sb.AppendLine("    {");
            sb.AppendLine("        return true;");
            sb.AppendLine("    }");
            sb.AppendLine();

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Maps a fixed set of integer color values to CSS hex strings. Any other value, including
        /// 0 from a color property that was never set, gives #000000.
        /// </summary>
        private string getColorHexFromUint(int Uint)
        {
            string colorHex = "#000000";

            switch (Uint)
            {
                case -65536: // Color.Red 
                    colorHex = "#ff0000";
                    break;
                case -16777216: // Color.Black 
                    colorHex = "#000000";
                    break;
                case -23296: // Color.Orange 
                    colorHex = "#ffa500";
                    break;
                case -16744448: // Color.Green 
                    colorHex = "#008000";
                    break;
                case -16776961: // Color.Blue 
                    colorHex = "#0000ff";
                    break;
                case -5952982: // Color.Brown 
                    colorHex = "#a52a2a";
                    break;
                case -256: // Color.Yellow 
                    colorHex = "#ffff00";
                    break;
                case -8355712: // Color.Gray 
                    colorHex = "#808080";
                    break;
                case -8388480: // Color.Purple 
                    colorHex = "#800080";
                    break;
            }

            return colorHex;
        }

        /// <summary>
        /// Adds a data-bind css binding, so the element's classes come from token(...).Required at
        /// runtime. The style block colors elements that carry UDRequiredField or TPRequiredField.
        /// </summary>
        private void WriteRequiredClassAttribute(XmlWriter writer, string sBindingToken, TokenMapper.TokenTableEntry tokenInfo, bool bTextAreaDefault = false)
        {
            writer.WriteAttributeString("data-bind", "css: token('" + sBindingToken + "').Required");
        }

        /// <summary>
        /// Writes the map's identifying header as string members, the two execution settings as
        /// enum integers, and the required colors as hex strings. It then creates the three empty
        /// dictionaries that ProcessTokens and ProcessLoops fill, so it must run before them.
        /// </summary>
        private void ProcessHeader(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendFormat("    {0}.PartnerName='{1}';\r\n", sMapName, EscapeText(mapper.PartnerName));
            sb.AppendFormat("    {0}.ExportFormat='{1}';\r\n", sMapName, EscapeText(mapper.ExportFormat));
            sb.AppendFormat("    {0}.EdfPrefix='{1}';\r\n", sMapName, EscapeText(mapper.EDFPrefix));
            sb.AppendFormat("    {0}.EdfSuffix='{1}';\r\n", sMapName, EscapeText(mapper.EDFSufix));
            sb.AppendFormat("    {0}.EppStandard='{1}';\r\n", sMapName, EscapeText(mapper.EDIStandard));
            sb.AppendFormat("    {0}.EppStandardVersion='{1}';\r\n", sMapName, EscapeText(mapper.EppStandardVersion));
            sb.AppendFormat("    {0}.EppX12Version='{1}';\r\n", sMapName, EscapeText(mapper.EDIVersion));
            sb.AppendFormat("    {0}.EppTxnId='{1}';\r\n", sMapName, EscapeText(mapper.TransactionID));
            sb.AppendFormat("    {0}.EppProjectVersion='{1}';\r\n", sMapName, EscapeText(mapper.EPPVersion));
            sb.AppendFormat("    {0}.EppTxnDescription='{1}';\r\n", sMapName, EscapeText(mapper.EppTxnDescription));
            sb.AppendFormat("    {0}.EppDirection='{1}';\r\n", sMapName, EscapeText(mapper.Direction));
            sb.AppendFormat("    {0}.TransactionName='{1}';\r\n", sMapName, EscapeText(mapper.TransactionName));
            sb.AppendFormat("    {0}.GroupID='{1}';\r\n", sMapName, EscapeText(mapper.GroupID));
            sb.AppendFormat("    {0}.TransactionGroup='{1}';\r\n", sMapName, EscapeText(mapper.TransactionGroup));
            sb.AppendFormat("    {0}.EPPName='{1}';\r\n", sMapName, EscapeText(mapper.EPPName));
            sb.AppendFormat("    {0}.PrintTitle='{1}';\r\n", sMapName, EscapeText(mapper.PrintTitle));

            // The mapper's DontCombineOnSend flag is written under the name NoCombineOnSend,
            // lowercased into a JavaScript boolean.
            sb.AppendFormat("    {0}.NoCombineOnSend={1};\r\n", sMapName, mapper.DontCombineOnSend.ToString().ToLower());

            sb.AppendFormat("    {0}.TokenVersion='{1}';\r\n", sMapName, EscapeText(mapper.TokenVersion));
            sb.AppendFormat("    {0}.FileVersion='{1}';\r\n", sMapName, EscapeText(mapper.FileVersion));

            sb.AppendFormat("    {0}.ConsolidationExecution={1};\r\n", sMapName, ((int)mapper.ConsolidationExecution));
            sb.AppendFormat("    {0}.TransformationExecution={1};\r\n", sMapName, ((int)mapper.TransformationExecution));

            sb.AppendFormat("    {0}.UDRequiredColor='{1}';\r\n", sMapName, EscapeText(getColorHexFromUint(UDRequiredColor)));
            sb.AppendFormat("    {0}.TPRequiredColor='{1}';\r\n", sMapName, EscapeText(getColorHexFromUint(TPRequiredColor)));

            sb.AppendLine();

            sb.AppendFormat("    {0}.TokenDictionary = new Dictionary([]);\r\n", sMapName);
            sb.AppendFormat("    {0}.LoopIdDictionary = new Dictionary([]);\r\n", sMapName);
            sb.AppendFormat("    {0}.LoopNameDictionary = new Dictionary([]);\r\n", sMapName);

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Writes the markup for one layout element, chosen by its local name. Controls containers
        /// arrange their children into rows, and the other names go to their own handlers. It
        /// returns the DataGridMode flag it was given, and a null node returns false without
        /// writing anything.
        /// </summary>
        private bool ProcessControl(XmlElement controlNode, XmlWriter writer, bool DataGridMode = false)
        {
            if (controlNode == null)
            {
                return false;
            }

            bool bGridMode;
            bool bRow;
            bool bGroup;
            bool bColumn;
            bool bGroupColumn;

            switch (controlNode.LocalName)
            {
                // Groups children into rows by their vertical Location. Children sharing a
                // position become cells of one hj-field-table-row with four columns, and the first
                // row of a container opens the field table that holds them.
                case "Controls":
                    bGridMode = false;
                    bRow = false;
                    bGroup = false;
                    bColumn = false;
                    bGroupColumn = false;
                    // Each container pushes its own row position and pops it at the end, so nested
                    // group boxes and tab pages do not disturb the outer container's row.
                    iCurrentVerticalPos.Push(-1);
                    foreach (XmlElement childNode in controlNode.ChildNodes)
                    {
                        // When bGroupColumn is true, this child is the caption Label already used
                        // by the previous control, so it is skipped and the flag cleared.
                        if (!bGroupColumn)
                        {
                            if (childNode.Attributes["Location"] != null)
                            {
                                // Location has the form "x, y", and its second field is the
                                // vertical position.
                                int iVertical = int.Parse(ParseFields(childNode.Attributes["Location"].InnerText.Replace(" ", ""))[1]);

                                if (childNode.LocalName == "Label")
                                {
                                    // Labels count 4 units lower, so a label at y 16 shares a row
                                    // with a field at y 20.
                                    iVertical = iVertical + 4;
                                }

                                // Probes whether the field fits in the current row without using
                                // up columns. Any exception, whether from a full row or from no
                                // row being open yet, lowers the stored position by one, so the
                                // comparison below normally opens a new row.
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

                                // A new vertical position closes the open row and its column
                                // count. Captioned controls and group boxes then open a new row.
                                if (iVertical != iCurrentVerticalPos.Peek())
                                {
                                    if (bRow)
                                    {
                                        writer.WriteEndElement();
                                        bRow = false;
                                        iCurrentColumnCount.Pop();
                                    }

                                    if (controlsWithLabels.Contains(childNode.LocalName) || childNode.LocalName == "GroupBox")
                                    {
                                        if (!bRow)
                                        {
                                            if (!bGroup)
                                            {
                                                // The first row in a container also opens the field
                                                // table. Unless the child is a GroupBox, the table
                                                // is wrapped in an hj-flex-shrink with the class
                                                // "hj-row tab".
                                                if (childNode.LocalName != "GroupBox")
                                                {
                                                    writer.WriteStartElement("hj-flex-shrink");
                                                    writer.WriteAttributeString("class", "hj-row tab");
                                                    bColumn = true;
                                                }
                                                writer.WriteStartElement("hj-field-table");

                                                bGroup = true;
                                            }

                                            writer.WriteStartElement("hj-field-table-row");
                                            bRow = true;

                                            // Each new row starts with none of its four columns
                                            // used.
                                            iCurrentColumnCount.Push(0);
                                        }
                                    }

                                    // The container's stored position becomes this child's
                                    // position, so later children at the same height join the row.
                                    iCurrentVerticalPos.Pop();
                                    iCurrentVerticalPos.Push(iVertical);
                                }
                            }

                            // The open field table and its wrapper are closed before a grid and
                            // reopened after it, so the grid does not sit inside the table.
                            if (childNode.LocalName == "TcGrid" || childNode.LocalName == "UltraGrid")
                            {
                                if (bGroup)
                                {
                                    writer.WriteEndElement();
                                }
                                if (bColumn)
                                {
                                    writer.WriteEndElement();
                                }
                            }

                            // Recurses into the child. The value returned is the DataGridMode that
                            // was passed in.
                            bGridMode = ProcessControl(childNode, writer, bGridMode);

                            if (childNode.LocalName == "TcGrid" || childNode.LocalName == "UltraGrid")
                            {
                                if (bColumn)
                                {
                                    writer.WriteStartElement("hj-flex-shrink");
                                }
                                if (bGroup)
                                {
                                    writer.WriteStartElement("hj-field-table");
                                }
                            }

                            if (controlsWithLabels.Contains(childNode.LocalName))
                            {
                                // When the next sibling is a Label, it is this control's caption
                                // and is skipped on the next pass.
                                bGroupColumn = (childNode.NextSibling != null && childNode.NextSibling.LocalName == "Label");
                            }
                            else if ((childNode.LocalName == "TcGrid" || childNode.LocalName == "UltraGrid") && (childNode.Attributes["Name"].InnerText.StartsWith("grd") && childNode.NextSibling != null && childNode.NextSibling.LocalName == "Label" && childNode.Attributes["Name"].InnerText.Replace("grd", "lblT_") == childNode.NextSibling.Attributes["Name"].InnerText))
                            {
                                // A "grd" grid followed by the label whose name swaps "grd" for
                                // "lblT_" (for example grd12 and lblT_12) gets that label written
                                // right away. The label is written in data-grid mode, without a
                                // caption, using a temporary column count of zero, and is skipped
                                // afterwards.
                                iCurrentColumnCount.Push(0);
                                ProcessControl(childNode.NextSibling as XmlElement, writer, true);
                                iCurrentColumnCount.Pop();

                                bGroupColumn = true;
                            }
                        }
                        else
                        {
                            bGroupColumn = false;
                        }
                    }

                    // Closes whatever the container still has open, innermost first: the row, then
                    // the table, then the wrapper.
                    if (bRow)
                    {
                        writer.WriteEndElement();
                        iCurrentColumnCount.Pop();
                    }

                    if (bGroup)
                    {
                        writer.WriteEndElement();
                    }

                    if (bColumn)
                    {
                        writer.WriteEndElement();
                    }

                    iCurrentVerticalPos.Pop();

                    if (bGridMode)
                    {
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    break;

                case "TabControl":
                    ProcessTabControl(controlNode, writer);
                    break;

                case "TabPage":
                    ProcessTabPage(controlNode, writer);
                    break;

                case "Label":
                    ProcessLabel(controlNode, writer, DataGridMode);
                    break;

                case "GroupBox":
                    ProcessGroupBox(controlNode, writer);
                    break;

                case "TextBox":
                    // With the rich text viewer, TextBoxes get plain or multi-line text editors
                    // regardless of the token's data type.
                    if (bUseRichTextViewer)
                    {
                        ProcessRichTextViewer(controlNode, writer);
                        break;
                    }
                    ProcessTextBox(controlNode, writer);
                    break;

                case "TcGrid":
                case "UltraGrid":
                    // Grids whose name starts with "grd" become bound grid placeholders, and any
                    // other grid name is treated as an HL view.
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
                    ProcessDatePicker(controlNode, writer);
                    break;

                case "TcComboBox":
                    ProcessComboBox(controlNode, writer);
                    break;
            }

            return DataGridMode;
        }

        /// <summary>
        /// Writes the tab strip: a div whose id is the control's name, containing a ul with one li
        /// per TabPage caption (the first marked k-state-active), followed by the page divs built
        /// from the same Controls children.
        /// </summary>
        private void ProcessTabControl(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("div");
            writer.WriteAttributeString("id", controlNode.Attributes["Name"].InnerText);

            // Start of Tab Node
            writer.WriteStartElement("ul");

            XmlNodeList xnl = controlNode.SelectNodes("Controls/TabPage");
            if (xnl != null)
            {
                bool bIsFirst = true;
                foreach (XmlElement tabPageNode in xnl)
                {
                    writer.WriteStartElement("li");
                    if (bIsFirst)
                    {
                        writer.WriteAttributeString("class", "k-state-active");
                        bIsFirst = false;
                    }

                    writer.WriteValue(EscapeText(tabPageNode.Attributes["Text"].InnerText));

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            //End of Tab Node

            // Deal with children
            ProcessControl(controlNode["Controls"], writer);

            // Closes the tab strip's div after all the page divs.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each page becomes a div with the page's name as its id, holding an hj-flex-container.
        /// Its Controls children are laid out as a separate container with their own row stack
        /// entry.
        /// </summary>
        private void ProcessTabPage(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("div");
            writer.WriteAttributeString("id", controlNode.Attributes["Name"].InnerText);
            writer.WriteStartElement("hj-flex-container");
            writer.WriteAttributeString("class", "hj-container");

            ProcessControl(controlNode["Controls"], writer);

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a label as a field cell holding a tc-label. A token-bound label shows the token's
        /// value, and an unbound label shows its own Text as a quoted literal.
        /// </summary>
        private void ProcessLabel(XmlElement controlNode, XmlWriter writer, bool DataGridMode)
        {
            string sCaption = string.Empty;
            // A following Label supplies the caption except in data-grid mode, where the title
            // stays empty.
            if (!DataGridMode && controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
                sCaption = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);

            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);

            TokenMapper.TokenTableEntry tokenInfo = null;

            // For a bound label, FindToken looks up the token entry, and the text becomes
            // token('T..').Value.
            if (sBindingToken.Length > 0)
            {
                tokenInfo = mapper.FindToken(sBindingToken);
                sBindingToken = string.Format("token('{0}').Value",
                                                        sBindingToken);
            }
            else
            {
                sBindingToken = EscapeText(controlNode.Attributes["Text"].InnerText);
            }

            // When no token entry was found, the text is wrapped in single quotes so it reaches
            // the params as a string literal.
            if (tokenInfo == null)
            {
                sBindingToken = string.Format("'{0}'", sBindingToken);
            }

            // Added to remove HardCoded Instructions from legacy maps.  Sometimes the control's Text property was named
            // based on implementation instead of purpose.
            if (sBindingToken != "'Add a new line item by pressing the Down cursor key while on the last line item.  Delete a line item by holding down Ctrl and pressing Delete.'")
            {
                writer.WriteStartElement("tc-field-cell");
                // GetColumnSpan advances the row's column count here. getEnabledOption adds
                // nothing for tc-field-cell or tc-label.
                writer.WriteAttributeString("params", string.Format("title: '{0}',{1}columnSpan: {2}{3}",
                                                            sCaption,
                                                            PadCaption(sCaption),
                                                            GetColumnSpan(controlNode),
                                                            getEnabledOption(controlNode, "tc-field-cell")));
                writer.WriteStartElement("tc-label");
                writer.WriteAttributeString("params", string.Format("text: {0}{1}",
                                                        sBindingToken,
                                                        getEnabledOption(controlNode, "tc-label")));
                // tc-label is written with a full end tag, because HTML does not honor
                // self-closing custom elements.
                writer.WriteFullEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes an hj-field-group titled with the box's escaped Text, or with an empty title when
        /// there is none. Its Controls children are laid out inside it as a separate container.
        /// </summary>
        private void ProcessGroupBox(XmlElement controlNode, XmlWriter writer)
        {
            string sGroupTitle = string.Empty;
            if (controlNode.HasAttribute("Text"))
            {
                sGroupTitle = EscapeText(controlNode.Attributes["Text"].InnerText);
            }

            writer.WriteStartElement("hj-field-group");
            writer.WriteAttributeString("params", string.Format("title: '{0}{1}'",
                sGroupTitle,
                getEnabledOption(controlNode, "hj-field-group")));

            ProcessControl(controlNode["Controls"], writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a text field as a field cell holding an editor chosen by the token's data type.
        /// Numeric types get hj-numeric-textbox with decimals, a format and bounds. Binary gets a
        /// single-line or multi-line textbox, and everything else a plain textbox. The control must
        /// be bound to a token the mapper knows, because tokenInfo.DataType is read without a null
        /// check.
        /// </summary>
        private void ProcessTextBox(XmlElement controlNode, XmlWriter writer)
        {
            string sCaption = string.Empty;
            string sParams = string.Empty;
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);

            TokenMapper.TokenTableEntry tokenInfo = mapper.FindToken(sBindingToken);

            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
                sCaption = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);

            // The cell's params carry the caption, its padding and the column span. Computing the
            // span here advances the row's column count.
            sParams = string.Format("title: '{0}', {1}columnSpan: {2}",
                                                            sCaption,
                                                            PadCaption(sCaption),
                                                            GetColumnSpan(controlNode));
            writer.WriteStartElement("tc-field-cell");
            writer.WriteAttributeString("params", sParams);

            // The defaults are a maximum length of 12 and 2 decimals. bUseSubType marks the types
            // whose decimals take digits away from the integer part when bounds are computed.
            int iDfltMaxLen = 12;
            int iDecimals = 2;
            bool bUseSubType = false;

            sParams = string.Empty;

            switch (tokenInfo.DataType)
            {
                case DataFormat.Integer:
                case DataFormat.MoneyInteger:
                    iDfltMaxLen = 15;
                    iDecimals = 0;
                    bUseSubType = true;
                    break;

                case DataFormat.FixedReal:
                case DataFormat.ForcedReal:
                    iDecimals = (int)tokenInfo.SubType;
                    bUseSubType = true;
                    break;

                case DataFormat.N2:
                    iDecimals = 2;
                    bUseSubType = true;
                    break;

                // Real types with SubType 0 are treated as having up to 15 decimals.
                case DataFormat.FormattedReal:
                case DataFormat.Real:
                case DataFormat.MoneyReal:
                    iDecimals = (int)tokenInfo.SubType;
                    if (iDecimals == 0)
                    {
                        iDecimals = 15;
                    }
                    break;
            }

            switch (tokenInfo.DataType)
            {
                // Number
                case DataFormat.Integer:
                case DataFormat.MoneyInteger:
                case DataFormat.FormattedReal:
                case DataFormat.Real:
                case DataFormat.N2:
                case DataFormat.FixedReal:
                case DataFormat.ForcedReal:
                case DataFormat.MoneyReal:

                    if (iDecimals > -1)
                    {
                        sParams += ", decimals: " + iDecimals;
                    }

                    // format binds to the token's NFormatValue at runtime, so the display format
                    // comes from the client rather than from this converter.
                    sParams += string.Format(", format: token('{0}').NFormatValue",
                                                        sBindingToken);

                    // Bounds are written only when the control has a MaxLength. For example,
                    // FixedReal with SubType 2 and MaxLength 10 leaves 7 integer digits and gives
                    // max 9999999.999 and min -999999.999. A MaxLength of zero or less writes no
                    // bounds.
                    if (controlNode.Attributes["MaxLength"] != null)
                    {
                        //Some maps are allowing tokens to have maxLength to be below 0.  This causes problems.
                        if (!int.TryParse(controlNode.Attributes["MaxLength"].InnerText, out iDfltMaxLen))
                        {
                            // A MaxLength that is not an integer falls back to 12.
                            iDfltMaxLen = 12;
                        }

                        if (iDfltMaxLen > 0)
                        {
                            if (iDecimals > 0)
                            {
                                if (bUseSubType)
                                {
                                    // The decimals and the point are taken from the length:
                                    // MaxLength 10 with 2 decimals leaves 10 - 3 = 7 integer
                                    // digits.
                                    iDfltMaxLen = iDfltMaxLen - (iDecimals + 1);
                                }
                            }

                            string sHtmlMax = "9";
                            string sHtmlMin = "-";
                            // With at most one integer digit the minimum starts at "0". For
                            // example, Integer with MaxLength 1 gives max 9 and min 0.
                            if (iDfltMaxLen <= 1)
                            {
                                sHtmlMin = "0";
                            }
                            // The maximum gets one nine per integer digit. The minimum's "-" takes
                            // the place of one digit, so it gets one nine fewer.
                            for (int i = 1; i < iDfltMaxLen; i++)
                            {
                                sHtmlMax += "9";
                                sHtmlMin += "9";
                            }
                            // Only types marked by bUseSubType with positive decimals get a
                            // fractional part, which is iDecimals + 1 nines after the point.
                            if (iDecimals > 0 && bUseSubType)
                            {
                                sHtmlMax += ".";
                                sHtmlMin += ".";
                                for (int i = 0; i < (iDecimals + 1); i++)
                                {
                                    sHtmlMax += "9";
                                    sHtmlMin += "9";
                                }
                            }

                            sParams += ", max: " + sHtmlMax;
                            sParams += ", min: " + sHtmlMin;
                        }
                    }

                    sParams += getEnabledOption(controlNode, "hj-numeric-textbox");
                    writer.WriteStartElement("hj-numeric-textbox");
                    // The editor gets its css binding, then an id equal to the token name, then
                    // its params.
                    WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo);
                    writer.WriteAttributeString("id", sBindingToken);
                    writer.WriteAttributeString("params", string.Format("value: token('{0}').Value{1}",
                                                                sBindingToken,
                                                                sParams));
                    break;

                case DataFormat.Binary:
                    if (controlNode.Attributes["MaxLength"] != null)
                    {
                        sParams += ", maxLength: " + controlNode.Attributes["MaxLength"].InnerText;
                    }

                    // Multiline is checked against the exact text "True".
                    if (controlNode.Attributes["Multiline"] != null && controlNode.Attributes["Multiline"].InnerText == "True")
                    {
                        sParams += getEnabledOption(controlNode, "hj-multiline-textbox");

                        writer.WriteStartElement("hj-multiline-textbox");
                        WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo, true);
                        writer.WriteAttributeString("id", sBindingToken);
                        writer.WriteAttributeString("params", string.Format("value: token('{0}').Value{1}",
                                                                    sBindingToken,
                                                                    sParams));
                    }
                    else
                    {
                        sParams += getEnabledOption(controlNode, "hj-textbox");

                        writer.WriteStartElement("hj-textbox");
                        WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo);
                        writer.WriteAttributeString("id", sBindingToken);
                        writer.WriteAttributeString("params", string.Format("value: token('{0}').Value{1}",
                                                                    sBindingToken,
                                                                    sParams));
                    }
                    break;

                default:
                    if (controlNode.Attributes["MaxLength"] != null)
                    {
                        sParams += ", maxLength: " + controlNode.Attributes["MaxLength"].InnerText;
                    }

                    sParams += getEnabledOption(controlNode, "hj-textbox");

                    writer.WriteStartElement("hj-textbox");
                    WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo);
                    writer.WriteAttributeString("id", sBindingToken);
                    writer.WriteAttributeString("params", string.Format("value: token('{0}').Value{1}",
                                                                    sBindingToken,
                                                                    sParams));
                    break;
            }

            // Closes the editor with a full end tag, then closes the tc-field-cell.
            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// The rich-text variant of a text field. It writes the same caption cell as
        /// ProcessTextBox, but always uses hj-textbox or hj-multiline-textbox with an optional
        /// maxLength and no numeric handling, whatever the token's data type.
        /// </summary>
        private void ProcessRichTextViewer(XmlElement controlNode, XmlWriter writer)
        {
            string sCaption = string.Empty;
            string sParams = string.Empty;
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);

            TokenMapper.TokenTableEntry tokenInfo = mapper.FindToken(sBindingToken);

            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
                sCaption = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);

            writer.WriteStartElement("tc-field-cell");
            writer.WriteAttributeString("params", string.Format("title: '{0}', {1}columnSpan: {2}{3}",
                                                            sCaption,
                                                            PadCaption(sCaption),
                                                            GetColumnSpan(controlNode),
                                                            getEnabledOption(controlNode, "tc-field-cell")));

            if (controlNode.Attributes["MaxLength"] != null)
            {
                sParams += ", maxLength: " + controlNode.Attributes["MaxLength"].InnerText;
            }

            if (controlNode.Attributes["Multiline"] != null && controlNode.Attributes["Multiline"].InnerText == "True")
            {
                sParams += getEnabledOption(controlNode, "hj-multiline-textbox");

                writer.WriteStartElement("hj-multiline-textbox");
                WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo, true);
                writer.WriteAttributeString("id", sBindingToken);
                writer.WriteAttributeString("params", string.Format("value: token('{0}').Value{1}",
                                                                    sBindingToken,
                                                                    sParams));
                writer.WriteFullEndElement();
            }
            else
            {
                sParams += getEnabledOption(controlNode, "hj-textbox");

                writer.WriteStartElement("hj-textbox");
                WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo);
                writer.WriteAttributeString("id", sBindingToken);
                writer.WriteAttributeString("params", string.Format("value: token('{0}').Value{1}",
                                                                    sBindingToken,
                                                                    sParams));
                writer.WriteFullEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a combo box as a field cell holding an hj-dropdownlist. The list's options are
        /// the token's own Values array when ProcessLookups wrote one, and BlankValues otherwise.
        /// </summary>
        private void ProcessComboBox(XmlElement controlNode, XmlWriter writer)
        {
            string converterName;
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);

            if (converterNames.Contains(sBindingToken))
            {
                converterName = sBindingToken;
            }
            else
            {
                converterName = "Blank";
            }

            TokenMapper.TokenTableEntry tokenInfo = mapper.FindToken(sBindingToken);

            string sCaption = string.Empty;
            string sParams = string.Empty;

            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
                sCaption = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);

            writer.WriteStartElement("tc-field-cell");
            writer.WriteAttributeString("params", string.Format("title: '{0}', {1}columnSpan: {2}{3}",
                                                        sCaption,
                                                        PadCaption(sCaption),
                                                        GetColumnSpan(controlNode),
                                                        getEnabledOption(controlNode, "tc-field-cell")));

            if (controlNode.Attributes["MaxLength"] != null)
            {
                sParams += ", maxLength: " + controlNode.Attributes["MaxLength"].InnerText;
            }

            writer.WriteStartElement("hj-dropdownlist");
            writer.WriteAttributeString("id", sBindingToken);
            sParams += getEnabledOption(controlNode, "hj-dropdownlist");
            WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo);
            // {0} is the map name, {1} the token and {2} the list name. For example, T12 with a
            // lookup gives data: TransactionManager.Maps.Name.T12Values with dataText Display and
            // dataValue Value.
            writer.WriteAttributeString("params", string.Format("value: token('{1}').Value, data: TransactionManager.Maps.{0}.{2}Values, dataText: 'Display', dataValue: 'Value'{3}",
                                                                sMapName,
                                                                sBindingToken,
                                                                converterName,
                                                                sParams));

            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a date field as a field cell holding an hj-date-picker bound to the token's
        /// value, with an optional maxLength and the enabled option.
        /// </summary>
        private void ProcessDatePicker(XmlElement controlNode, XmlWriter writer)
        {
            string sCaption = string.Empty;
            string sParams = string.Empty;
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);

            TokenMapper.TokenTableEntry tokenInfo = mapper.FindToken(sBindingToken);

            if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
                sCaption = EscapeText(controlNode.NextSibling.Attributes["Text"].InnerText);

            writer.WriteStartElement("tc-field-cell");
            writer.WriteAttributeString("params", string.Format("title: '{0}', {1}columnSpan: {2}{3}",
                                                            sCaption,
                                                            PadCaption(sCaption),
                                                            GetColumnSpan(controlNode),
                                                            getEnabledOption(controlNode, "tc-field-cell")));

            if (controlNode.Attributes["MaxLength"] != null)
            {
                sParams += ", maxLength: " + controlNode.Attributes["MaxLength"].InnerText;
            }

            sParams += getEnabledOption(controlNode, "hj-date-picker");
            writer.WriteStartElement("hj-date-picker");
            WriteRequiredClassAttribute(writer, sBindingToken, tokenInfo);
            writer.WriteAttributeString("id", sBindingToken);
            writer.WriteAttributeString("params", string.Format("value: token('{0}').Value{1}",
                                                                sBindingToken,
                                                                sParams));

            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a bound-grid placeholder. The binding is the second argument of
        /// BindToGrid("name", "X"...): the text after the search string up to the next quote. The
        /// inner div's id is that binding plus "Grid", for example Loop1Grid.
        /// </summary>
        private void ProcessGrid(XmlElement controlNode, XmlWriter writer)
        {
            string sName = controlNode.Attributes["Name"].InnerText;
            string sInitializeGridSearch = string.Format("dynamicPanel.BindToGrid(\"{0}\", \"", sName);
            string sBindingToken;
            int iEditorStart = sCode.IndexOf(sInitializeGridSearch);

            sBindingToken = sCode.Substring(iEditorStart + sInitializeGridSearch.Length);
            iEditorStart = sBindingToken.IndexOf("\"");
            sBindingToken = sBindingToken.Substring(0, iEditorStart);

            writer.WriteStartElement("hj-flex-grow");
            writer.WriteAttributeString("class", "hj-row tab");

            writer.WriteStartElement("div");
            writer.WriteAttributeString("id", string.Format("{0}Grid",
                                                            sBindingToken));

            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an HL view inside a splitter. The left pane holds the navigation tree bound to
        /// Name.{view}Data and three readonly textareas: transaction details, selected details, and
        /// clipboard details with a clipboard icon. The band grid divs follow after the panes.
        /// </summary>
        private void ProcessHLView(XmlElement controlNode, XmlWriter writer)
        {
            string sName = controlNode.Attributes["Name"].InnerText;
            string sInitializeGridSearch = string.Format("dynamicPanel.BindToGrid(\"{0}\", \"", sName);
            string sBindingToken;
            int iEditorStart = sCode.IndexOf(sInitializeGridSearch);

            sBindingToken = sCode.Substring(iEditorStart + sInitializeGridSearch.Length);
            iEditorStart = sBindingToken.IndexOf("\"");
            sBindingToken = sBindingToken.Substring(0, iEditorStart);

            writer.WriteStartElement("hj-flex-grow");
            writer.WriteAttributeString("class", "hj-row tab");

            writer.WriteStartElement("div");
            writer.WriteAttributeString("id", string.Format("{0}", sName));
            writer.WriteAttributeString("style", "width: 100%; height: 100%; box-sizing: border-box; overflow-x: hidden; ");

            writer.WriteStartElement("tc-application-splitter");
            writer.WriteAttributeString("params", "context: splitterContext");

            writer.WriteStartElement("div");
            writer.WriteAttributeString("style", "background-color: #f2f2f2; border: 1px solid #c9c9c9; box-sizing: border-box; ");

            writer.WriteStartElement("div");
            writer.WriteAttributeString("id", string.Format("{0}Nav", sName));
            writer.WriteAttributeString("class", "tc-hl-view-nav");
            writer.WriteAttributeString("style", "width: 100%; height: 60%; box-sizing: border-box; background-color: #f2f2f2; border: 1px solid #c9c9c9; overflow-x: hidden; overflow-y: auto;");

            writer.WriteStartElement("hj-list-tree");
            // The tree binds to the {view}Data array that ProcessHlViewData wrote for this view's
            // name.
            writer.WriteAttributeString("params", string.Format("data: TransactionManager.Maps.{0}.{1}Data, select: hlSelection", sMapName, sName));
            writer.WriteAttributeString("style", "height: 100%; width: 100%;");

            writer.WriteFullEndElement();
            writer.WriteFullEndElement();

            writer.WriteStartElement("div");
            writer.WriteAttributeString("class", "tc-hl-view-details");

            writer.WriteStartElement("div");

            writer.WriteStartElement("textarea");
            // hlViewCount gives each HL view its own slot: the first view binds
            // hlViewTxnDetails[0], the second [1].
            writer.WriteAttributeString("data-bind", string.Format("value: hlViewTxnDetails[{0}]", hlViewCount));
            writer.WriteAttributeString("readonly", "");
            // After Flush the stream ends with readonly="", the attribute just written. Stepping
            // back three bytes lets the closing tag overwrite the ="" part, so the element comes
            // out as <textarea ... readonly></textarea> with a bare readonly attribute. This
            // relies on the writer being the XmlTextWriter over the seekable MemoryStream created
            // in Convert.
            writer.Flush();
            ((XmlTextWriter)writer).BaseStream.Position = ((XmlTextWriter)writer).BaseStream.Position - 3;
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();

            writer.WriteStartElement("div");
            writer.WriteAttributeString("class", "tc-hl-view-details");

            writer.WriteStartElement("div");

            writer.WriteStartElement("textarea");
            writer.WriteAttributeString("data-bind", string.Format("value: hlViewSelectedDetails[{0}]", hlViewCount));
            writer.WriteAttributeString("readonly", "");
            writer.Flush();
            ((XmlTextWriter)writer).BaseStream.Position = ((XmlTextWriter)writer).BaseStream.Position - 3;
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();

            writer.WriteStartElement("div");
            writer.WriteAttributeString("class", "tc-hl-view-details tc-copy-details");

            writer.WriteStartElement("div");

            writer.WriteStartElement("textarea");
            // clipboardDetails carries no index, so every HL view binds the same value.
            writer.WriteAttributeString("data-bind", "value: clipboardDetails");
            writer.WriteAttributeString("readonly", "");
            writer.Flush();
            ((XmlTextWriter)writer).BaseStream.Position = ((XmlTextWriter)writer).BaseStream.Position - 3;
            writer.WriteFullEndElement();

            writer.WriteStartElement("div");
            writer.WriteAttributeString("class", "tc-hl-view-details-icon");

            writer.WriteStartElement("i");
            writer.WriteAttributeString("class", "fa fa-clipboard fa-lg");
            writer.WriteFullEndElement();

            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
            writer.WriteEndElement();

            writer.WriteStartElement("div");
            writer.WriteAttributeString("style", "line-height: 0;");
            // The band grids go in their own div after the detail panes, with line-height 0 so the
            // inline-block halves sit side by side.
            ProcessHLBands(sName, sBindingToken, 0, writer);

            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement();
            // Advanced after the markup, so the next HL view uses the next slot.
            hlViewCount++;
        }

        /// <summary>
        /// Writes a pair of divs for each band, using the same search, naming and recursion guard
        /// as ProcessHLBandData, so the tree's gridId values match the {gridId}Grid div ids. The
        /// outer div's id is the view name plus the gridId. A child band's divs come after its
        /// parent's, not inside them, because the parent's elements close before the recursive
        /// call.
        /// </summary>
        private void ProcessHLBands(string GridName, string BindingLoop, int level, XmlWriter writer, HashSet<string> stackLoops = null)
        {
            if (stackLoops == null) stackLoops = new HashSet<string>();
            if (stackLoops.Contains(BindingLoop)) throw new TokenMapperException(
                string.Format("recursive use of {0} in HL or Grid view.", BindingLoop)
            );

            try
            {
                if (level > 0) stackLoops.Add(BindingLoop);

                int iEditorStart;
                int iEditorEnd;
                string sGridName;
                string[] sFields;
                // As in ProcessHLBandData, level 0 matches the exact binding and deeper levels
                // match the "Parent_" prefix.
                string sInitializeGridBandSearch = string.Format("dynamicPanel.InitializeGridBand(\"{0}\",\"{1}{2}", GridName, BindingLoop, level > 0 ? "_" : "\"");

                iEditorStart = sCode.IndexOf(sInitializeGridBandSearch);
                while (iEditorStart >= 0)
                {
                    iEditorEnd = sCode.IndexOf(");", iEditorStart);
                    // 32 is the length of "dynamicPanel.InitializeGridBand(", the start of the
                    // first argument.
                    sFields = ParseFields(sCode.Substring(iEditorStart + 32, iEditorEnd - iEditorStart - 32));

                    if (level > 0)
                    {
                        sGridName = sFields[1].Replace(BindingLoop + "_", "");
                    }
                    else
                    {
                        sGridName = sFields[1];
                    }

                    writer.WriteStartElement("div");
                    writer.WriteAttributeString("id", string.Format("{0}{1}",
                                                                    GridName,
                                                                    sGridName));
                    // Each band takes half the width minus 3px, at least 300px, as an inline
                    // block, so bands pair up two per line.
                    writer.WriteAttributeString("style", "width: calc(50% - 3px); height: 100%; min-width: 300px; display: inline-block");

                    writer.WriteStartElement("div");
                    writer.WriteAttributeString("id", string.Format("{0}Grid",
                                                                    sGridName));
                    writer.WriteAttributeString("style", "box-sizing: border-box;");

                    writer.WriteFullEndElement();
                    writer.WriteEndElement();
                    ProcessHLBands(GridName, sGridName, level + 1, writer, stackLoops);

                    iEditorStart = sCode.IndexOf(sInitializeGridBandSearch, iEditorStart + 1);
                }
            }
            finally
            {
                if (level > 0) stackLoops.Remove(BindingLoop);
            }
        }

        /// <summary>
        /// Writes a kendoTabStrip() call for each TabControl, addressing the div ids that
        /// ProcessTabControl writes.
        /// </summary>
        private void InitializeTabControls(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();
            XmlNodeList xnl = myXaml.SelectNodes("//TabControl");

            sb.AppendLine();

            if (xnl != null)
            {
                foreach (XmlElement tabControlNode in xnl)
                {
                    sb.AppendFormat("    $(\"#{0}\").kendoTabStrip();\r\n", tabControlNode.Attributes["Name"].InnerText);
                }
            }

            writer.WriteRaw(sb.ToString());
        }

        private void InitializeHlViews(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string hlControl in hlControls)
            {
            }

            writer.WriteRaw(sb.ToString());
        }

        /// <summary>
        /// Finds the control's bound token and returns the option fragment that disables the given
        /// component when that token is disabled.
        /// </summary>
        private string getEnabledOption(XmlElement controlNode, string sControlName)
        {
            string sBindingToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);
            return getEnabledOptionFromToken(sBindingToken, sControlName);
        }

        /// <summary>
        /// Returns a params fragment that ties the component's enabled state to
        /// token(...).Disabled. Its syntax depends on the component kind: disabled for the input
        /// components, isDisabled for action bar buttons, and enabled with a negation for tabs,
        /// radio buttons and buttons. Any other kind, such as tc-field-cell, tc-label or
        /// hj-field-group, gets an empty string.
        /// </summary>
        private string getEnabledOptionFromToken(string sBindingToken, string sControlName)
        {
            string sOption = string.Empty;

            mapper.FindToken(sBindingToken);

            switch (sControlName)
            {
                case "hj-combobox":
                case "hj-checkbox":
                case "hj-date-picker":
                case "hj-multiselect":
                case "hj-time-picker":
                case "hj-color-picker":
                case "hj-dropdownlist":
                case "hj-datetime-picker":
                case "hj-numeric-textbox":
                case "hj-file-input":
                case "hj-listbox":
                case "hj-textbox":
                case "hj-multiline-textbox":
                case "hj-password-textbox":
                    sOption = string.Format(", disabled: token('{0}').Disabled", sBindingToken);
                    break;

                case "hj.ActionBarButton":
                    sOption = string.Format(", isDisabled: token('{0}').Disabled", sBindingToken);
                    break;

                case "hj-tabstrip":
                case "hj-radio-button":
                case "hj-button":
                    sOption = string.Format(", enabled: !(token('{0}').Disabled)", sBindingToken);
                    break;
            }

            return sOption;
        }
    }
}
