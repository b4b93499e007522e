/*
 * Converts a form description, whose embedded Code text holds dynamicPanel setup calls, plus a
 * token map into Silverlight XAML for a UserControl. Convert strips prefixes, loads both documents
 * into fields and writes the output through one XmlWriter. ProcessLookups first scans the Code
 * text and emits a shared Grid.Resources block of value lists and converters keyed by token name,
 * recording list names in converterNames. ProcessControl then walks the Controls tree recursively
 * and hands each known element kind to its writer. The writers take layout from Location, Size and
 * Anchor, bindings and grid columns from the Code text, and numeric formats from the map's Token
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace EldeNix.Map
{
    /// <summary>
    /// Keeps the state of one conversion in fields: the loaded form and map documents, the panel
    /// element, its Code text and the token names that got value lists. Convert replaces or clears
    /// all of these before writing, so an instance can be reused for successive conversions. Two
    /// conversions must not run on the same instance at the same time, because the writer methods
    /// read these shared fields.
    /// </summary>
    public class MyXaml2SilverlightXaml
    {
        /// <summary>
        /// Form document after the prefix stripping in Convert; ProcessLookups runs an XPath query
        /// on it to find the item list of a named TcComboBox.
        /// </summary>
        private XmlDocument myXaml;
        /// <summary>
        /// Map document; it is read once in Convert, to locate the TokenIDs element stored in
        /// mapTokens.
        /// </summary>
        private XmlDocument myMap;
        /// <summary>
        /// First element under the form root; Convert reads its Code child into sCode and hands its
        /// Controls child to ProcessControl.
        /// </summary>
        private XmlElement tcDynamicPanel;
        /// <summary>
        /// TokenIDs element of the map. Its Token children are found by their ID attribute to read
        /// DataType, SplitType and MaxLen when sizing numeric fields and grid columns.
        /// </summary>
        private XmlElement mapTokens;
        /// <summary>
        /// Text of the panel's Code element. All binding and grid information is found by plain
        /// string searches in it, so the exact spelling and spacing of each dynamicPanel call
        /// matters. InitializeGridColumn and InitializeGridBand calls are matched with no space
        /// after their commas, while BindToGrid calls and control bindings are matched with one
        /// space.
        /// </summary>
        private string sCode = string.Empty;
        private bool bUseRichTextViewer;
        /// <summary>
        /// Token names for which ProcessLookups wrote a {name}Values list with KeyToValue and
        /// KeyToDisplay converters. Combo boxes and list-type grid columns use their own token name
        /// when it is in here and fall back to the Blank resources otherwise, so the list must be
        /// filled before any control is written.
        /// </summary>
        private List<string> converterNames = new List<string>();

        public MyXaml2SilverlightXaml()
        {
            
        }

        /// <summary>
        /// When true, TextBox elements of the form become tc:TcRichTextViewer elements instead of
        /// TextBox. ProcessControl reads it while writing, so set it before calling Convert.
        /// </summary>
        public bool UseRichTextViewer
        {
            get { return this.bUseRichTextViewer; }
            set { this.bUseRichTextViewer = value; }
        }

        /// <summary>
        /// Reads the form and map files as text, converts them in memory and writes the result to
        /// the target path, replacing any existing file. Exceptions from reading, parsing or
        /// converting propagate to the caller, and since the write comes last, a failed conversion
        /// writes no output file.
        /// </summary>
        public void ConvertFile(string MyXamlFileName, string MyMapFileName, string SilverlightXamlFileName)
        {
            string MyXaml = File.ReadAllText(MyXamlFileName);
            string MyMap = File.ReadAllText(MyMapFileName);

            string SilverlightXaml;
            Convert(MyXaml, MyMap, out SilverlightXaml);

            File.WriteAllText(SilverlightXamlFileName, SilverlightXaml);
        }

        /// <summary>
        /// Produces the XAML text in four steps. It rewrites the form text so it parses without
        /// namespace prefixes, then loads both documents and caches the panel, Code text and token
        /// map. Next it writes the UserControl root with its namespace declarations, then emits
        /// resources and controls into a single Grid named LayoutRoot. The result is the UTF-8
        /// bytes of the writer's stream decoded back to a string.
        /// </summary>
        public void Convert(string MyXaml, string MyMap, out string SilverlightXaml) 
        {
            // Cleared first because names left from a previous call would make combos and columns
            // reference resources that this output does not define.
            converterNames.Clear();
            // NOTE: very ugly but much shorter solution
            MyXaml = MyXaml.Replace("xmlns=\"\"", "");
            // Dropping these prefix declarations, together with the prefixes on element and
            // attribute names, leaves plain names. Later lookups such as myXaml["MyXaml"],
            // tcDynamicPanel["Code"] and the XPath //TcComboBox[@Name=...] then match without a
            // namespace manager. Each replacement must keep its pair: removing a declaration but
            // not its prefix would make the text fail to load.
            MyXaml = MyXaml.Replace("xmlns:tiuwcc=\"tiuwcc\"", "");
            MyXaml = MyXaml.Replace("xmlns:iwuwg=\"iwuwg\"", "");
            MyXaml = MyXaml.Replace("xmlns:iwuws=\"iwuws\"", "");
            MyXaml = MyXaml.Replace("def:Name=", "Name=");
            MyXaml = MyXaml.Replace("<def:Code", "<Code");
            MyXaml = MyXaml.Replace("</def:Code", "</Code");
            MyXaml = MyXaml.Replace("tiuwcc:TcDynamicPanel", "TcDynamicPanel");
            MyXaml = MyXaml.Replace("tiuwcc:TcComboBox", "TcComboBox");
            MyXaml = MyXaml.Replace("iwuwg:UltraGrid", "UltraGrid");
            MyXaml = MyXaml.Replace("iwuws:UltraCalendarCombo", "UltraCalendarCombo");
            // Finds the first quote followed by an angle bracket, taken as the end of the root
            // start tag's last attribute. Keeping the first seven characters and everything from
            // that bracket on removes all root attributes: <MyXaml a="b" c="d"> becomes <MyXaml>.
            // This requires the root to be named MyXaml and its start tag to end with an attribute
            // value; otherwise text inside the document is cut out.
            int iLen = MyXaml.IndexOf("\">");
            MyXaml = MyXaml.Substring(0, 7) + MyXaml.Substring(iLen + 1);

            
            myXaml = new XmlDocument();
            // With XmlResolver set to null, neither document fetches external resources such as
            // DTDs while loading; malformed text still throws XmlException.
            myXaml.XmlResolver = null;
            myXaml.InnerXml = MyXaml;
            myMap = new XmlDocument();
            myMap.XmlResolver = null;
            myMap.InnerXml = MyMap;
            // The chained indexers return null for a missing child, so a map without
            // EPP/Transaction/TokenIDs throws NullReferenceException here rather than a
            // descriptive error.
            mapTokens = myMap["EPP"]["Transaction"]["TokenIDs"];
            // After the prefix stripping, the first child of the root is expected to be the
            // TcDynamicPanel element; the cast throws if that first child is a comment or other
            // non-element node.
            tcDynamicPanel = (XmlElement)myXaml["MyXaml"].FirstChild;
            // The Code element is required. The whole resource scan and every control binding
            // search run against this one string.
            sCode = tcDynamicPanel["Code"].InnerText;

            MemoryStream myStream = new MemoryStream();
            // UTF8Encoding(false) writes no byte order mark, so the decoded string does not start
            // with an invisible BOM character.
            XmlTextWriter writer = new XmlTextWriter(myStream, new UTF8Encoding(false));
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;

            writer.WriteStartElement("UserControl");
            // The prefixes declared on the root (sdk, toolkit, igEdit, igGrid, tc, df and the
            // others) are used by later WriteStartElement calls that pass a prefix with a null
            // namespace. The writer resolves those calls against the declarations in scope here,
            // so each prefix used later must stay declared on this element.
            writer.WriteAttributeString("xmlns", null, null, "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            writer.WriteAttributeString("xmlns", "x", null, "http://schemas.microsoft.com/winfx/2006/xaml");
            writer.WriteAttributeString("xmlns", "d", null, "http://schemas.microsoft.com/expression/blend/2008");
            writer.WriteAttributeString("xmlns", "mc", null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
            writer.WriteAttributeString("xmlns", "sdk", null, "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk");
            writer.WriteAttributeString("xmlns", "toolkit", null, "http://schemas.microsoft.com/winfx/2006/xaml/presentation/toolkit");
            writer.WriteAttributeString("xmlns", "igEdit", null, "clr-namespace:Infragistics.Controls.Editors;assembly=InfragisticsSL4.Controls.Editors.v10.2");
            writer.WriteAttributeString("xmlns", "igGrid", null, "clr-namespace:Infragistics.Controls.Grids;assembly=InfragisticsSL4.Controls.Grids.XamGrid.v10.2");
            writer.WriteAttributeString("xmlns", "tc", null, "clr-namespace:BrateVex.Ui.Silverlight.Pub.CustomControls;assembly=BrateVex.Ui.Silverlight.Pub.CustomControls");
            writer.WriteAttributeString("xmlns", "df", null, "clr-namespace:BrateVex.Ui.Silverlight.TransactionManager.TransactionDetails;assembly=BrateVex.Ui.Silverlight.TransactionManager.TransactionDetails");
            writer.WriteAttributeString("xmlns", "l", null, "clr-namespace:BrateVex.Ui.Silverlight.TransactionManager.TransactionDetails");
            // mc:Ignorable="d" marks the d prefix as one that XAML readers may skip if they do not
            // know it.
            writer.WriteAttributeString("mc", "Ignorable", null, "d");
            writer.WriteAttributeString("HorizontalAlignment", null, "Stretch");
            writer.WriteAttributeString("VerticalAlignment", null, "Stretch");
            // The two-argument overload takes a local name and a value, so FontSize and FontFamily
            // land on UserControl as plain attributes, like the alignment attributes above.
            writer.WriteAttributeString("FontSize", "10");
            writer.WriteAttributeString("FontFamily", "Arial");

            // LayoutRoot holds everything: first the Grid.Resources written by ProcessLookups,
            // then the controls. This order puts every StaticResource key earlier in the document
            // than its first use.
            writer.WriteStartElement("Grid");
            writer.WriteAttributeString("x", "Name", null, "LayoutRoot");
            writer.WriteAttributeString("Background", "White");

            // Must run before ProcessControl. It fills converterNames, which ProcessComboBox and
            // the column writers consult to pick a list name, and it writes the resources those
            // controls refer to.
            ProcessLookups(writer);

            // Starts the recursive walk at the panel's top-level Controls element; a missing
            // Controls child writes nothing, because ProcessControl returns at once on null.
            ProcessControl(tcDynamicPanel["Controls"], writer);


            // Closes LayoutRoot and then UserControl. The walk above returns at the depth where it
            // started, because the StackPanel and Grid that a grid leaves open in ProcessControl
            // are closed by the enclosing Controls case.
            writer.WriteEndElement();

            writer.WriteEndElement();
            // Flush pushes buffered output into the stream before its length is read; without it
            // the decoded string could be cut short.
            writer.Flush();

            // GetBuffer returns the stream's whole internal array, which can be longer than the
            // data written, so only Length bytes are decoded.
            SilverlightXaml = System.Text.Encoding.UTF8.GetString(myStream.GetBuffer(), 0, (int)myStream.Length);
        }

        public void Convert(string MyXaml, out string SilverlightXaml)
        {
            SilverlightXaml = null;
        }

        /// <summary>
        /// Writes one Grid.Resources element and fills it from the Code text. It starts with the
        /// Blank set: a list holding one empty item plus its two converters. It then scans in turn
        /// for BindToComboBox, BindToDateTimePicker, InitializeGridList, InitializeGridColumn and
        /// InitializeGridBand calls, adding value lists, date and numeric converters, and a
        /// LoopTitles list. Because gridResources is set to false before the element is opened, the
        /// guarded opens inside the loops do not fire, and the final check closes the single
        /// element.
        /// </summary>
        private void ProcessLookups(XmlWriter writer)
        {
            int iPos = -1;
            int iEnd = -1;
            string[] lookups;
            string sName;
            string sConverterName;
            
            bool gridResources = true;
            bool gridResourcesErrorCodeCmbConverter = true;
            string searchFor = "dynamicPanel.BindToComboBox(";

            // Blank is the fallback list name for combos and list columns whose token has no list
            // of its own. Its one empty item and its converters keep those StaticResource
            // references resolvable.
            sConverterName = "Blank";
            gridResources = false;

            writer.WriteStartElement("Grid.Resources");
                    
            writer.WriteStartElement("df", "ComboBoxValues", null);
            writer.WriteAttributeString("x:Key", sConverterName + "Values");
            writer.WriteStartElement("df", "ComboBoxValue", null);
            writer.WriteAttributeString("Value", "");
            writer.WriteAttributeString("Display", "");
            writer.WriteEndElement(); // df:ComboBoxValue
            writer.WriteEndElement(); // df:ComboBoxValues

            writer.WriteStartElement("df", "ComboBoxValueConverter", null);
            writer.WriteAttributeString("x:Key", sConverterName + "KeyToValue");
            writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
            writer.WriteAttributeString("ValuePath", "Value");
            writer.WriteAttributeString("DisplayMemberPath", "Display");
            writer.WriteEndElement(); // df:ComboBoxValueConverter

            writer.WriteStartElement("df", "ComboBoxDisplayConverter", null);
            writer.WriteAttributeString("x:Key", sConverterName + "KeyToDisplay");
            writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
            writer.WriteAttributeString("ValuePath", "Value");
            writer.WriteAttributeString("DisplayMemberPath", "Display");
            writer.WriteEndElement(); // df:ComboBoxDisplayConverter

            // iPos starts at -1, so the first search begins at index 0, and each later search
            // begins one past the last match. When no match remains, IndexOf returns -1, so the
            // next loop's search also begins at 0 without resetting iPos.
            while ((iPos = sCode.IndexOf(searchFor, iPos + 1)) >= 0)
            {
                if (gridResources)
                {
                    gridResources = false;
                    writer.WriteStartElement("Grid.Resources");
                }
                
                // Each call is taken to end at the first ");" after it, so an argument containing
                // that text would cut the call short.
                iEnd = sCode.IndexOf(");", iPos);

                // The argument text is split on plain commas, so the first two arguments must not
                // contain commas. For dynamicPanel.BindToComboBox("cboA", "Tokens.Main.T100"); the
                // pieces are the quoted control name and the quoted path. Spaces and quotes are
                // then removed, giving sName cboA, and the path splits into Tokens, Main and T100,
                // whose last part T100 becomes the list name.
                lookups = sCode.Substring(iPos + searchFor.Length, iEnd - iPos - searchFor.Length).Split(',');
                sName = lookups[0].Replace(" ", "").Replace("\"", "").Trim();
                string[] arr = lookups[1].Replace(" ", "").Replace("\"", "").Trim().Split('.');
                sConverterName = arr[arr.Length - 1];
                
                // Stripping the prefixes and renaming def:Name to Name in Convert is what lets
                // this unqualified XPath reach the combo's DataSource/item nodes. A name with no
                // matching combo gives an empty node list, which still yields a list holding just
                // the added empty item.
                XmlNodeList listNodes = myXaml.SelectNodes("//TcComboBox[@Name='" + sName + "']/DataSource/item");
                // The name is recorded before its resources are written. Any combo or column bound
                // to the same token then uses this list instead of Blank.
                converterNames.Add(sConverterName);

                writer.WriteStartElement("df", "ComboBoxValues", null);
                writer.WriteAttributeString("x:Key", sConverterName + "Values");
                // Each item needs both value and text attributes; a missing one makes the
                // Attributes indexer return null and the read throws. An item with both attributes
                // empty counts as the blank choice, so no second empty item is added.
                bool foundEmptyValue = false;
                foreach (XmlNode cmbValue in listNodes)
                {
                    writer.WriteStartElement("df", "ComboBoxValue", null);
                    writer.WriteAttributeString("Value", cmbValue.Attributes["value"].InnerText);
                    writer.WriteAttributeString("Display", cmbValue.Attributes["text"].InnerText);
                    writer.WriteEndElement(); // df:ComboBoxValue
                    
                    if (cmbValue.Attributes["value"].InnerText.Length == 0 && cmbValue.Attributes["text"].InnerText.Length == 0)
                    {
                        foundEmptyValue = true;
                    }
                }

                // Make sure we have an empty value for the combo
                if (!foundEmptyValue)
                {
                    writer.WriteStartElement("df", "ComboBoxValue", null);
                    writer.WriteAttributeString("Value", "");
                    writer.WriteAttributeString("Display", "");
                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); // df:ComboBoxValues

                // Both converters share the {name}Values list, with Value as the stored key and
                // Display as the shown text. The key suffixes KeyToValue and KeyToDisplay are what
                // combo SelectedItem bindings and read-only grid cells refer to.
                writer.WriteStartElement("df", "ComboBoxValueConverter", null);
                writer.WriteAttributeString("x:Key", sConverterName + "KeyToValue");
                writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
                writer.WriteAttributeString("ValuePath", "Value");
                writer.WriteAttributeString("DisplayMemberPath", "Display");
                writer.WriteEndElement(); // df:ComboBoxValueConverter

                writer.WriteStartElement("df", "ComboBoxDisplayConverter", null);
                writer.WriteAttributeString("x:Key", sConverterName + "KeyToDisplay");
                writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
                writer.WriteAttributeString("ValuePath", "Value");
                writer.WriteAttributeString("DisplayMemberPath", "Display");
                writer.WriteEndElement(); // df:ComboBoxDisplayConverter

            }

            // Date pickers only need a converter. Each call's second argument yields a token name
            // and a df:DateValueConverter keyed {name}ToDate, which ProcessDatePicker's binding
            // names through the same token.
            searchFor = "dynamicPanel.BindToDateTimePicker(";
            while ((iPos = sCode.IndexOf(searchFor, iPos + 1)) >= 0)
            {
                if (gridResources)
                {
                    gridResources = false;
                    writer.WriteStartElement("Grid.Resources");
                }
                
                iEnd = sCode.IndexOf(");", iPos);

                lookups = sCode.Substring(iPos + searchFor.Length, iEnd - iPos - searchFor.Length).Split(',');
                sName = lookups[0].Replace(" ", "").Replace("\"", "").Trim();
                string[] arr = lookups[1].Replace(" ", "").Replace("\"", "").Trim().Split('.');
                sConverterName = arr[arr.Length - 1];

                writer.WriteStartElement("df", "DateValueConverter", null);
                writer.WriteAttributeString("x:Key", sConverterName + "ToDate");
                writer.WriteEndElement();
            }

            // Grid lists carry their items inline in the Code text as a two-dimensional string
            // array, so their items are parsed from the source text instead of from the form XML.
            searchFor = "dynamicPanel.InitializeGridList(";
            while ((iPos = sCode.IndexOf(searchFor, iPos + 1)) >= 0)
            {
                if (gridResources)
                {
                    gridResources = false;
                    writer.WriteStartElement("Grid.Resources");
                }
                
                // The argument list ends where the array literal starts, so the text must read
                // exactly new string [,] {{ with those spaces; if it is not found, iEnd is -1 and
                // Substring throws.
                iEnd = sCode.IndexOf("new string [,] {{", iPos);

                // ParseFields honours quotes, so index 2 holds the token path even if earlier
                // arguments contain commas.
                lookups = ParseFields(sCode.Substring(iPos + searchFor.Length, iEnd - iPos - searchFor.Length));

                string[] arr = lookups[2].Replace(" ", "").Replace("\"", "").Trim().Split('.');
                sConverterName = arr[arr.Length - 1];
                // The literal new string [,] {{ is 17 characters long, so adding 18 also skips the
                // opening quote of the first item. For {{"Yes","Y"},{"No","N"}}); the remaining
                // text, minus the closing quote before }});, is Yes","Y"},{"No","N. That text
                // splits on "},{" into Yes","Y and No","N.
                iPos = iEnd + 18;
                iEnd = sCode.IndexOf("}});", iPos);
                lookups = sCode.Substring(iPos, iEnd - iPos - 1).Split(new string[] { "\"},{\"" }, StringSplitOptions.None);
                
                converterNames.Add(sConverterName);
                writer.WriteStartElement("df", "ComboBoxValues", null);
                writer.WriteAttributeString("x:Key", sConverterName + "Values");
                bool foundEmpty = false;
                foreach (string values in lookups)
                {
                    // Each pair splits on "," into display text first and value second, so Yes","Y
                    // gives Value Y and Display Yes. A pair without that separator leaves one
                    // element, and reading value[1] throws.
                    string[] value = values.Substring(0, values.Length).Split(new string[] { "\",\"" }, StringSplitOptions.None);
                    writer.WriteStartElement("df", "ComboBoxValue", null);
                    writer.WriteAttributeString("Value", value[1]);
                    writer.WriteAttributeString("Display", value[0]);
                    writer.WriteEndElement(); // df:ComboBoxValue               
                    
                    if (value[1].Length == 0 && value[0].Length == 0)
                    {
                        foundEmpty = true;
                    }
                }

                // Make sure we have an empty value for the combo
                if (!foundEmpty)
                {
                    writer.WriteStartElement("df", "ComboBoxValue", null);
                    writer.WriteAttributeString("Value", "");
                    writer.WriteAttributeString("Display", "");
                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); // df:ComboBoxValues

                writer.WriteStartElement("df", "ComboBoxValueConverter", null);
                writer.WriteAttributeString("x:Key", sConverterName + "KeyToValue");
                writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
                writer.WriteAttributeString("ValuePath", "Value");
                writer.WriteAttributeString("DisplayMemberPath", "Display");
                writer.WriteEndElement(); // df:ComboBoxValueConverter

                writer.WriteStartElement("df", "ComboBoxDisplayConverter", null);
                writer.WriteAttributeString("x:Key", sConverterName + "KeyToDisplay");
                writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
                writer.WriteAttributeString("ValuePath", "Value");
                writer.WriteAttributeString("DisplayMemberPath", "Display");
                writer.WriteEndElement(); // df:ComboBoxDisplayConverter
            }

            // Grid columns of date and numeric types need converters keyed by token. Compared with
            // the column writers, whose search text already covers the grid and loop arguments,
            // the indices here are two higher. lookups[2] is the token, lookups[7] the column
            // type, and lookups[8] a number whose integer part is the length.
            searchFor = "dynamicPanel.InitializeGridColumn(";
            while ((iPos = sCode.IndexOf(searchFor, iPos + 1)) >= 0)
            {
                if (gridResources)
                {
                    gridResources = false;
                    writer.WriteStartElement("Grid.Resources");
                }
                
                // ParseFields keeps unquoted text as written, so the type argument must have no
                // surrounding spaces to match the case labels.
                iEnd = sCode.IndexOf(");", iPos);
                lookups = ParseFields(sCode.Substring(iPos + searchFor.Length, iEnd - iPos - searchFor.Length));

                // Only date and numeric column types need resources; other types write nothing
                // here.
                switch (lookups[7])
                {
                    case "2":
                        writer.WriteStartElement("df", "DateValueConverter", null);
                        writer.WriteAttributeString("x:Key", lookups[2] + "ToDate");
                        writer.WriteEndElement();
                        break;
                    case "5":
                    case "6":
                    case "7":
                        // The map's Token ID is the token name without its first character, so
                        // token T100 looks up Token[@ID='100']. An unknown ID returns null, and
                        // the attribute reads below then throw.
                        XmlElement tokenNode = mapTokens.SelectSingleNode(string.Format("Token[@ID='{0}']", lookups[2].Substring(1))) as XmlElement;
                        string[] parameters = lookups[8].Split(new string[] { "." }, StringSplitOptions.None);
                        // DataType and SplitType must be integers. DataType values outside the
                        // cases listed below leave fractionDigits at 0.
                        int dataType = int.Parse(tokenNode.Attributes["DataType"].InnerText);
                        int splitType = int.Parse(tokenNode.Attributes["SplitType"].InnerText);
                        int fractionDigits = 0;
                        int fieldLength;
                        // Both branches compute the same length and decimals; type 6 differs only
                        // in the FixedDecimals attribute written afterwards.
                        if (lookups[7] != "6")
                        {
                            switch ((DataFormat)dataType)
                            {
                                case DataFormat.income:
                                case DataFormat.cost:
                                case DataFormat.checkSum:
                                case DataFormat.originalAmount:
                                    fractionDigits = splitType;
                                    break;

                                case DataFormat.isoCurrency:
                                case DataFormat.exchangeRate:
                                case DataFormat.percentage:
                                    // For these formats a SplitType of 0 yields -1. That value is
                                    // not greater than 0, so the length calculation below adds
                                    // nothing for decimals, and -1 is written as MaxDecimals.
                                    if (splitType == 0)
                                    {
                                        fractionDigits = -1;
                                    }
                                    else
                                    {
                                        fractionDigits = splitType;
                                    }
                                    break;

                                case DataFormat.date:
                                    fractionDigits = 2;
                                    break;
                            }
                            // Only the part before the first dot is used, and it must parse as an
                            // integer.
                            fieldLength = int.Parse(parameters[0]);
                            // Worked example: length 10 with SplitType 2 on a cost token gives
                            // fractionDigits 2. 10 minus 3 leaves 7; (7-2)/3 = 1 adds 1, giving 8;
                            // adding 3 back gives MaxLength 11. A length of 0 or less defaults to
                            // 15, so a percentage with SplitType 0 gives 15 plus (15-2)/3 = 4, for
                            // 19.
                            fieldLength = (fieldLength <= 0 ? 15 : fieldLength) - (fractionDigits > 0 ? fractionDigits + 1 : 0);
                            // The guard keeps this step from subtracting: for small or negative
                            // values (n-2)/3 is 0 or below, and nothing is added.
                            fieldLength += (fieldLength - 2) / 3 > 0 ? (fieldLength - 2) / 3 : 0;
                            fieldLength += fractionDigits > 0 ? fractionDigits + 1 : 0;

                        }
                        else
                        {
                            switch ((DataFormat)dataType)
                            {
                                case DataFormat.income:
                                case DataFormat.cost:
                                case DataFormat.checkSum:
                                case DataFormat.originalAmount:
                                    fractionDigits = splitType;
                                    break;
                                case DataFormat.isoCurrency:
                                case DataFormat.exchangeRate:
                                case DataFormat.percentage:
                                    if (splitType == 0)
                                    {
                                        fractionDigits = -1;
                                    }
                                    else
                                    {
                                        fractionDigits = splitType;
                                    }
                                    break;
                                case DataFormat.date:
                                    fractionDigits = 2;
                                    break;
                            }
                            fieldLength = int.Parse(parameters[0]);
                            fieldLength = (fieldLength <= 0 ? 15 : fieldLength) - (fractionDigits > 0 ? fractionDigits + 1 : 0);
                            fieldLength += (fieldLength - 2) / 3 > 0 ? (fieldLength - 2) / 3 : 0;
                            fieldLength += fractionDigits > 0 ? fractionDigits + 1 : 0;
                            
                        }

                        // The key {token}ToNumeric matches the converter name that the column
                        // writers put in their Text and Value bindings for types 5 to 7.
                        writer.WriteStartElement("df", "NumericValueConverter", null);
                        writer.WriteAttributeString("x:Key", lookups[2] + "ToNumeric");
                        writer.WriteAttributeString("MaxLength", fieldLength.ToString());
                        writer.WriteAttributeString("MaxDecimals", fractionDigits.ToString());
                        // Type 6 adds FixedDecimals=True; types 5 and 7 get the same converter
                        // without it.
                        if (lookups[7] == "6")
                        {
                            writer.WriteAttributeString("FixedDecimals", "True");
                        }
                        writer.WriteEndElement();
                       
                        break;
                }
                
            }

            // InitializeGridBand calls are listed as items of the LoopTitles list, one item per
            // band call.
            iPos = -1;
            searchFor = "dynamicPanel.InitializeGridBand(";
            while ((iPos = sCode.IndexOf(searchFor, iPos + 1)) >= 0)
            {
                iEnd = sCode.IndexOf(");", iPos);

                if (gridResources)
                {
                    gridResources = false;
                    writer.WriteStartElement("Grid.Resources");
                }

                // The LoopTitles list is opened at the first band only and closed after the loop,
                // so a form without bands writes no LoopTitles list.
                if (gridResourcesErrorCodeCmbConverter)
                {
                    gridResourcesErrorCodeCmbConverter = false;
                    writer.WriteStartElement("df", "ComboBoxValues", null);
                    writer.WriteAttributeString("x:Key", "LoopTitles");
                }

                lookups = ParseFields(sCode.Substring(iPos + searchFor.Length, iEnd - iPos - searchFor.Length));
                // The item value comes from the loop name's underscore parts. In Main_Loop2_Lines
                // the second-to-last part starts with Loop, giving Loop2_Lines, while Main_Lines
                // gives Lines. The third argument becomes the displayed title.
                string[] controlNameParts = lookups[1].Split('_');
                writer.WriteStartElement("df", "ComboBoxValue", null);
                if (controlNameParts.Length >= 2 && controlNameParts[controlNameParts.Length - 2].StartsWith("Loop"))
                {
                    writer.WriteAttributeString("Value", String.Format("{0}_{1}", controlNameParts[controlNameParts.Length - 2], controlNameParts[controlNameParts.Length - 1]));
                }
                else
                {
                    writer.WriteAttributeString("Value", controlNameParts[controlNameParts.Length - 1]);
                }
                writer.WriteAttributeString("Display", lookups[2]);
                writer.WriteEndElement(); // df:ComboBoxValue
            }

            // Closes LoopTitles only when the band loop opened it.
            if (!gridResourcesErrorCodeCmbConverter)
            {   
                writer.WriteEndElement(); // df:ComboBoxValues
            }

            // Closes the Grid.Resources element opened at the top; gridResources is false by this
            // point.
            if (!gridResources)
            {
                writer.WriteEndElement();
            }
        }
        
        /// <summary>
        /// Writes one form element and returns the grid layout flag for the next sibling. The
        /// Controls case threads that flag from child to child. A grid whose following siblings are
        /// all Labels opens a two-row Grid with a StackPanel in its second row and returns true, so
        /// those Labels are written as plain TextBlocks into the panel. Element names without a
        /// case write nothing and pass the flag through unchanged.
        /// </summary>
        private bool ProcessControl(XmlElement controlNode, XmlWriter writer, bool DataGridMode = false)
        {
            if (controlNode == null)
                return false;
           
            switch (controlNode.LocalName)
            {
                case "Controls":
                    {
                        bool stackPanel = false;
                        // Iterating ChildNodes as XmlElement throws InvalidCastException if a
                        // Controls element has a comment or text child.
                        foreach (XmlElement child in controlNode.ChildNodes)
                        {
                            stackPanel = ProcessControl(child, writer, stackPanel);
                        }
                        // Closes the StackPanel and then the two-row Grid that a trailing grid
                        // left open.
                        if (stackPanel)
                        {
                            writer.WriteEndElement();
                            writer.WriteEndElement();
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
                        ProcessGroupBox(controlNode, writer);
                        break;
                    }
                case "TextBox":
                    {
                        if (bUseRichTextViewer == true)
                        {
                            ProcessRichTextViewer(controlNode, writer);
                        }
                        else
                        {
                            ProcessTextBox(controlNode, writer);
                        }
                        break;
                    }
                case "TcGrid":
                case "UltraGrid":
                    {
                        // Example: children TextBox, UltraGrid, Label, Label turn the flag on for
                        // the grid, placing it in row 0 with both labels stacked in row 1.
                        // Children UltraGrid, TextBox keep it off. A grid with no following
                        // sibling also turns it on, producing an empty StackPanel.
                        DataGridMode = true;
                        XmlElement siblingNode = (XmlElement)controlNode.NextSibling;
                        while (siblingNode != null)
                        {
                            if (siblingNode.LocalName != "Label")
                            {
                                DataGridMode = false;
                                break;
                            }
                            siblingNode = (XmlElement)siblingNode.NextSibling;
                        }
                        // Row 0 takes the remaining height (star sizing) and row 1 sizes to its
                        // content, so the labels below the grid keep their natural height.
                        if (DataGridMode)
                        {
                            writer.WriteStartElement("Grid");
                            writer.WriteAttributeString("Margin", "0, 0, 0, 0");
                            writer.WriteAttributeString("VerticalAlignment", "Stretch");
                            writer.WriteStartElement("Grid.RowDefinitions");
                            writer.WriteStartElement("RowDefinition");
                            writer.WriteAttributeString("Height", "*");
                            writer.WriteEndElement();
                            writer.WriteStartElement("RowDefinition");
                            writer.WriteAttributeString("Height", "auto");
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        // Both TcGrid and UltraGrid are written as an igGrid:XamGrid by
                        // ProcessHLView, with or without the surrounding Grid.
                        ProcessHLView(controlNode, writer);
                        // This StackPanel and the Grid above are left open here; the enclosing
                        // Controls case closes them after its last child.
                        if (DataGridMode)
                        {
                            writer.WriteStartElement("StackPanel");
                            writer.WriteAttributeString("Grid.Row", "1");
                            writer.WriteAttributeString("Orientation", "Vertical");
                        }
                        break;
                    }
                case "TcCalendarCombo":
                case "UltraCalendarCombo":
                    {
                        ProcessDatePicker(controlNode, writer);
                        break;
                    }
                case "TcComboBox":
                    {
                        ProcessComboBox(controlNode, writer);
                        break;
                    }
            }
            return DataGridMode;
        }

        /// <summary>
        /// Writes an sdk:TabControl with the element's size, alignment, margin and name, then its
        /// TabPage children from the nested Controls element.
        /// </summary>
        private void ProcessTabControl(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("sdk", "TabControl", null); 
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);

            ProcessControl(controlNode["Controls"], writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an sdk:TabItem whose header pairs a collapsed image with the page's Text,
        /// followed by the page body. Top-level pages without a grid get a ScrollViewer around the
        /// body Grid. Pages that contain a grid, or sit deeper in the tree, get only a Grid with a
        /// small negative side margin.
        /// </summary>
        private void ProcessTabPage(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("sdk", "TabItem", null);
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteStartElement("sdk", "TabItem.Header", null);
            writer.WriteStartElement("StackPanel");
            writer.WriteAttributeString("Orientation", "Horizontal");
            writer.WriteStartElement("Image");
            writer.WriteAttributeString("Visibility", "Collapsed");
            writer.WriteAttributeString("Source", "/BrateVex.Ui.Silverlight.TransactionManager.TransactionDetails;component/Images/fail.png");
            writer.WriteEndElement(); // Image
            writer.WriteStartElement("TextBlock");
            writer.WriteAttributeString("VerticalAlignment", "Center");
            writer.WriteAttributeString("Text", controlNode.Attributes["Text"].InnerText);
            writer.WriteEndElement(); // TextBlock
            writer.WriteEndElement(); // StackPanel
            writer.WriteEndElement(); // TabItem.Header

            // descendant:: matches grids at any depth inside the page, including grids inside
            // nested group boxes.
            bool hasDataGrid = controlNode.SelectNodes("descendant::TcGrid | descendant::UltraGrid").Count > 0;
            // Four steps up from a TabPage are Controls, TabControl, Controls and the panel. This
            // is therefore true only for pages of a tab control placed directly in the panel's
            // Controls.
            bool scrollRows = (controlNode.ParentNode.ParentNode.ParentNode.ParentNode.LocalName == "TcDynamicPanel");

            if (!hasDataGrid && scrollRows != false)
            {
                writer.WriteStartElement("ScrollViewer");
                writer.WriteAttributeString("Name", "sv" + controlNode.Attributes["Name"].InnerText);
                writer.WriteAttributeString("Margin", "-2, 0, -2, 0");
                writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                writer.WriteAttributeString("VerticalAlignment", "Stretch");
                writer.WriteAttributeString("HorizontalScrollBarVisibility", "Auto");
                writer.WriteAttributeString("VerticalScrollBarVisibility", "Auto");
                writer.WriteStartElement("Grid");               
                writer.WriteAttributeString("Margin", "0, 0, 0, 0");
            }
            else
            {                
                writer.WriteStartElement("Grid");
                writer.WriteAttributeString("Margin", "-2, 0, -2, 0");
            }
            ProcessControl(controlNode["Controls"], writer);

            writer.WriteEndElement(); // Grid
            // The closing conditions mirror the opening test, so the ScrollViewer is closed
            // exactly when it was opened.
            if (!hasDataGrid)
            {
                if (scrollRows)
                {
                    writer.WriteEndElement(); // ScrollViewer
                }
            }
            writer.WriteEndElement(); // TabItem
        }

        /// <summary>
        /// Writes a label whose text is a OneWay binding to the token bound to this control in the
        /// Code text, or the static Text attribute when no call names the control. In grid layout
        /// mode it becomes a wrapping TextBlock without size or position, because it sits in the
        /// StackPanel under the grid. Otherwise it is an sdk:Label placed by margin and anchor.
        /// </summary>
        private void ProcessLabel(XmlElement controlNode, XmlWriter writer, bool DataGridMode)
        {
            // GetControlBinding returns an empty string when no call names the control, and that
            // empty result selects the static text.
            string sText = GetControlBinding(controlNode.Attributes["Name"].InnerText, "Value", "OneWay", "");
            if (sText.Length == 0)
            {
                sText = controlNode.Attributes["Text"].InnerText;
            }

            if (DataGridMode)
            {
                writer.WriteStartElement("TextBlock");
                writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
                writer.WriteAttributeString("Text", sText);
                writer.WriteAttributeString("TextWrapping", "Wrap");
                writer.WriteAttributeString("Padding", "4, 2, 2, 4");
                writer.WriteEndElement();
                return;
            }

            writer.WriteStartElement("sdk", "Label", null);
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("Content", sText);
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a tc:TcSimpleGroupBox, with a Header only when the source has a Text attribute,
        /// and lays out its children in an inner Grid.
        /// </summary>
        private void ProcessGroupBox(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("tc", "TcSimpleGroupBox", null);
            if (controlNode.HasAttribute("Text"))
            {
                writer.WriteAttributeString("Header", controlNode.Attributes["Text"].InnerText);
            }
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);
            writer.WriteStartElement("Grid");
            // The inner Grid gets a negative margin of -9, -18, -5, -9, which pulls it outward
            // relative to the box's content area.
            writer.WriteAttributeString("Margin", "-9, -18, -5, -9");
            ProcessControl(controlNode["Controls"], writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        

        /// <summary>
        /// Writes a TextBox bound TwoWay to its token's Value, with the background bound OneWay to
        /// RequiredColor. When no token is found, both attributes are written as empty strings.
        /// </summary>
        private void ProcessTextBox(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("TextBox");
            writer.WriteAttributeString("Text", GetControlBinding(controlNode.Attributes["Name"].InnerText, "Value"));
            writer.WriteAttributeString("Background", GetControlBinding(controlNode.Attributes["Name"].InnerText, "RequiredColor", "OneWay"));
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            // MaxLength is copied only when present. Multiline must be exactly True, case
            // included, to turn on the scroll bars and Enter for new lines.
            if (controlNode.Attributes["MaxLength"] != null)
            {
                writer.WriteAttributeString("MaxLength", controlNode.Attributes["MaxLength"].InnerText);
            }
            if (controlNode.Attributes["Multiline"] != null && controlNode.Attributes["Multiline"].InnerText == "True")
            {
                writer.WriteAttributeString("VerticalScrollBarVisibility", "Visible");
                writer.WriteAttributeString("HorizontalScrollBarVisibility", "Auto");
                writer.WriteAttributeString("AcceptsReturn", "True");
            }
            WriteControlWidth(controlNode, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the same attributes as ProcessTextBox, but as tc:TcRichTextViewer and without
        /// copying MaxLength.
        /// </summary>
        private void ProcessRichTextViewer(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("tc", "TcRichTextViewer", null);
            writer.WriteAttributeString("Text", GetControlBinding(controlNode.Attributes["Name"].InnerText, "Value"));
            writer.WriteAttributeString("Background", GetControlBinding(controlNode.Attributes["Name"].InnerText, "RequiredColor", "OneWay"));
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            if (controlNode.Attributes["Multiline"] != null && controlNode.Attributes["Multiline"].InnerText == "True")
            {
                writer.WriteAttributeString("VerticalScrollBarVisibility", "Visible");
                writer.WriteAttributeString("HorizontalScrollBarVisibility", "Auto");
                writer.WriteAttributeString("AcceptsReturn", "True");
            }
            WriteControlWidth(controlNode, writer);
            writer.WriteEndElement();
        }

        private void ProcessRichTextBox(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("RichTextBox");
            writer.WriteAttributeString("Text", GetControlBinding(controlNode.Attributes["Name"].InnerText, "Value"));
            writer.WriteAttributeString("Background", GetControlBinding(controlNode.Attributes["Name"].InnerText, "RequiredColor", "OneWay"));
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);
            writer.WriteEndElement();
        }

        private void ProcessGrid(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("sdk", "DataGrid", null);
            string sControlName = controlNode.Attributes["Name"].InnerText;
            string sFindCode = string.Format("dynamicPanel.BindToGrid(\"{0}\", \"", sControlName);
            int i = sCode.IndexOf(sFindCode);
            string sDataLoop = sCode.Substring(i + sFindCode.Length);
            i = sDataLoop.IndexOf("\"");
            sDataLoop = sDataLoop.Substring(0, i);
            writer.WriteAttributeString("ItemsSource", string.Format("{{Binding Path=Loops[{0}].Rows}}", sDataLoop));
            writer.WriteAttributeString("AutoGenerateColumns", "False");
            if (HasGridChildren(sControlName, sDataLoop))
                writer.WriteAttributeString("RowHeight", "40");
            else
                writer.WriteAttributeString("RowHeight", "20");
            writer.WriteAttributeString("Tag", sDataLoop);
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("x", "Name", null, controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);
            ProcessGridFields(sControlName, sDataLoop, sDataLoop, writer);
            ProcessGridChildren(sControlName, sDataLoop, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes DataGrid.Columns for one loop from its InitializeGridColumn calls, in Code order.
        /// GridName and BindingLoop form the search text, while ThisLoop is the short loop name
        /// used to ask whether child bands exist. Column types 0 to 8 each get a template column
        /// with a read-only cell template and an editing template; any other type throws. When the
        /// loop has child bands, the first column's templates are wrapped to show
        /// DetailsInformation under the value.
        /// </summary>
        private void ProcessGridFields(string GridName, string BindingLoop, string ThisLoop, XmlWriter writer)
        {
            int iPos;
            int iEnd;
            string sCodeFragment;
            string[] AI;
            int iMask = 0;
            int iDecSize = 0;
            string sConverterName;
            bool bColumnsStarted = false;
            bool bFirstField = false;
            bool bIsHlView;

            // The first two arguments are matched literally, with no spaces, so AI starts at the
            // third argument: AI[0] is the token, AI[2] the header, AI[5] the column type and
            // AI[6] the length.
            string sSearchFor = string.Format("dynamicPanel.InitializeGridColumn(\"{0}\",\"{1}\",", GridName, BindingLoop);
            bIsHlView = HasGridChildren(GridName, ThisLoop);

            iPos = sCode.IndexOf(sSearchFor);
            // DataGrid.Columns is opened only if at least one column call exists, and it is closed
            // at the end on the same condition.
            if (iPos >= 0)
            {
                bColumnsStarted = true;
                bFirstField = true;
                writer.WriteStartElement("sdk", "DataGrid.Columns", null);
            }

            while (iPos >= 0)
            {
                iEnd = sCode.IndexOf(");", iPos);

                sCodeFragment = sCode.Substring(iPos + sSearchFor.Length, iEnd - iPos - sSearchFor.Length);
                AI = ParseFields(sCodeFragment);
                switch (AI[5])
                {
                    case "0":
                        {
                            // Type 0 is plain text: a TextBlock inside a Border coloured by
                            // RequiredColor for display, and a TextBox for editing.
                            writer.WriteStartElement("sdk", "DataGridTemplateColumn", null);
                            writer.WriteAttributeString("x:Name", "dgt" + AI[0]);
                            writer.WriteAttributeString("Header", AI[2]);
                            writer.WriteAttributeString("Width", "Auto");

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellTemplate

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellEditingTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("TextBox", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("Width", "Auto");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            
                            // AI[6] must parse as a number; it is rounded to an int, and MaxLength
                            // is written only when that int is positive.
                            iMask = System.Convert.ToInt32(System.Convert.ToDouble(AI[6]));
                            if (iMask > 0)
                            {
                                writer.WriteAttributeString("MaxLength", iMask.ToString());
                            }

                            writer.WriteEndElement(); // TextBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellEditingTemplate

                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn
                            break;
                        }
                    case "1":
                        {
                            // A list column uses its token's own Values list and converters when
                            // ProcessLookups wrote them, else the Blank set, so its StaticResource
                            // keys resolve either way.
                            if (converterNames.Contains(AI[0]))
                            {
                                sConverterName = AI[0];
                            }
                            else
                            {
                                sConverterName = "Blank";
                            }

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn", null);
                            writer.WriteAttributeString("x:Name", "dgt" + AI[0]);
                            writer.WriteAttributeString("Header", AI[2]);
                            writer.WriteAttributeString("Width", "Auto");

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay, Converter={{StaticResource {1}KeyToDisplay}}}}", AI[0], sConverterName));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellTemplate

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellEditingTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("ComboBox");
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("DisplayMemberPath", "Display");
                            writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
                            writer.WriteAttributeString("ItemContainerStyle", "{StaticResource DynamicFormComboBoxItemStyle}");
                            writer.WriteAttributeString("Template", "{StaticResource DynamicFormComboBoxTemplate}");
                            writer.WriteAttributeString("SelectedItem", string.Format("{{Binding {0}.Value, Mode=TwoWay, Converter={{StaticResource {1}KeyToValue}}}}", AI[0], sConverterName));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteEndElement(); // ComboBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellEditingTemplate

                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn
                            break;
                        }
                    case "2":
                        {
                            // Type 2 edits in an sdk:DatePicker bound directly to SelectedDate,
                            // without the ToDate converter that the XamGrid date columns use.
                            writer.WriteStartElement("sdk", "DataGridTemplateColumn", null);
                            writer.WriteAttributeString("x:Name", "dgt" + AI[0]);
                            writer.WriteAttributeString("Header", AI[2]);
                            writer.WriteAttributeString("Width", "Auto");

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellTemplate

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellEditingTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("sdk", "DatePicker", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("SelectedDate", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteEndElement(); // DatePicker
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellEditingTemplate

                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn
                            break;
                        }
                    case "3":
                        {
                            // Type 3 shows plain text and edits in a toolkit:TimePicker bound
                            // TwoWay to Value.
                            writer.WriteStartElement("sdk", "DataGridTemplateColumn", null);
                            writer.WriteAttributeString("x:Name", "dgt" + AI[0]);
                            writer.WriteAttributeString("Header", AI[2]);
                            writer.WriteAttributeString("Width", "Auto");

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellTemplate

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellEditingTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("toolkit", "TimePicker", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("Value", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteEndElement(); // TimePicker
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellEditingTemplate

                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn
                            break;
                        }
                    case "4":
                        {
                            // Type 4 is edited in a multi-line TextBox that accepts Enter and
                            // always shows a vertical scroll bar; its display TextBlock has no
                            // margin, unlike the other types.
                            writer.WriteStartElement("sdk", "DataGridTemplateColumn", null);
                            writer.WriteAttributeString("x:Name", "dgt" + AI[0]);
                            writer.WriteAttributeString("Header", AI[2]);
                            writer.WriteAttributeString("Width", "Auto");

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellTemplate

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellEditingTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("TextBox", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalScrollBarVisibility", "Visible");
                            writer.WriteAttributeString("HorizontalScrollBarVisibility", "Auto");
                            writer.WriteAttributeString("AcceptsReturn", "True");
                            writer.WriteAttributeString("Width", "Auto");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            iMask = System.Convert.ToInt32(System.Convert.ToDouble(AI[6]));
                            if (iMask > 0)
                            {
                                writer.WriteAttributeString("MaxLength", iMask.ToString());
                            }

                            writer.WriteEndElement(); // TextBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellEditingTemplate

                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn
                            break;
                        }
                    case "5":
                    case "6":
                    case "7":
                        {
                            // Token lookup and decimals follow the same rules as in
                            // ProcessLookups, except that a SplitType of 0 for these three formats
                            // gives 7 decimals here instead of -1.
                            XmlElement tokenNode = mapTokens.SelectSingleNode(string.Format("Token[@ID='{0}']", AI[0].Substring(1))) as XmlElement;
                            string[] arrs = AI[6].Split(new string[] { "." }, StringSplitOptions.None);
                            int dataType = int.Parse(tokenNode.Attributes["DataType"].InnerText);
                            int splitType = int.Parse(tokenNode.Attributes["SplitType"].InnerText);
                            iDecSize = 0;

                            // Both branches give identical results for types 5, 6 and 7.
                            if (AI[5] != "6")
                            {
                                switch ((DataFormat)dataType)
                                {
                                    case DataFormat.income:
                                    case DataFormat.cost:
                                    case DataFormat.checkSum:
                                    case DataFormat.originalAmount:
                                        iDecSize = splitType;
                                        break;
                                    case DataFormat.isoCurrency:
                                    case DataFormat.exchangeRate:
                                    case DataFormat.percentage:
                                        if (splitType == 0)
                                        {
                                            iDecSize = 7;
                                        }
                                        else
                                        {
                                            iDecSize = splitType;
                                        }
                                        break;
                                    case DataFormat.date:
                                        iDecSize = 2;
                                        break;
                                }
                                // No extra characters are added here. Length 10 with SplitType 2
                                // gives iMask 10 - 3 = 7, so AI[6] becomes 7.2; a length of 0 or
                                // less defaults to 15.
                                iMask = int.Parse(arrs[0]);
                                iMask = (iMask <= 0 ? 15 : iMask) - (iDecSize > 0 ? iDecSize + 1 : 0);
                            }
                            else
                            {
                                switch ((DataFormat)dataType)
                                {
                                    case DataFormat.income:
                                    case DataFormat.cost:
                                    case DataFormat.checkSum:
                                    case DataFormat.originalAmount:
                                        iDecSize = splitType;
                                        break;
                                    case DataFormat.isoCurrency:
                                    case DataFormat.exchangeRate:
                                    case DataFormat.percentage:
                                        if (splitType == 0)
                                        {
                                            iDecSize = 7;
                                        }
                                        else
                                        {
                                            iDecSize = splitType;
                                        }
                                        break;
                                    case DataFormat.date:
                                        iDecSize = 2;
                                        break;
                                }
                                iMask = int.Parse(arrs[0]);
                                iMask = (iMask <= 0 ? 15 : iMask) - (iDecSize > 0 ? iDecSize + 1 : 0);
                            }

                            // AI[6] is overwritten with integer digits and decimals for the mask
                            // below.
                            AI[6] = string.Format("{0}.{1}", iMask, iDecSize);
                            writer.WriteStartElement("sdk", "DataGridTemplateColumn", null);
                            writer.WriteAttributeString("x:Name", "dgt" + AI[0]);
                            writer.WriteAttributeString("Header", AI[2]);
                            writer.WriteAttributeString("Width", "Auto");

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            // The ToNumeric converter is the one ProcessLookups wrote for this
                            // token; ConverterParameter=True is passed only in the display
                            // template.
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay, Converter={{StaticResource {0}ToNumeric}}, ConverterParameter=True}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Right");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,4,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellTemplate

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellEditingTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("igEdit", "XamNumericEditor", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            // The leading {} stops XAML from reading the value as a markup
                            // extension, so for 7.2 the Mask attribute holds the literal text
                            // {double:-7.2}.
                            writer.WriteAttributeString("Mask", string.Format("{{}}{{double:-{0}}}", AI[6]));
                            writer.WriteAttributeString("Value", string.Format("{{Binding {0}.Value, Mode=TwoWay, Converter={{StaticResource {0}ToNumeric}}}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteEndElement(); // XamNumericEditor
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellEditingTemplate

                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn
                            break;
                        }
                    case "8":
                        {
                            // Type 8 is a single-line TextBox whose MaxLength comes from AI[6], as
                            // with type 0.
                            writer.WriteStartElement("sdk", "DataGridTemplateColumn", null);
                            writer.WriteAttributeString("x:Name", "dgt" + AI[0]);
                            writer.WriteAttributeString("Header", AI[2]);
                            writer.WriteAttributeString("Width", "Auto");

                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellTemplate

                            
                            writer.WriteStartElement("sdk", "DataGridTemplateColumn.CellEditingTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("TextBox", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("Width", "Auto");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            iMask = System.Convert.ToInt32(System.Convert.ToDouble(AI[6]));
                            if (iMask > 0)
                            {
                                writer.WriteAttributeString("MaxLength", iMask.ToString());
                            }

                            writer.WriteEndElement(); // TextBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn.CellEditingTemplate

                            writer.WriteEndElement(); // sdk:DataGridTemplateColumn
                            break;
                        }
                    default:
                        {
                            // Unknown column types abort the whole conversion, naming the type and
                            // token in the message.
                            throw new Exception(string.Format("unknown field type, \"{0}\", for {1}", AI[5], AI[0]));
                        }
                }

                // The next search starts one past the current call. bFirstField drops after the
                // first column, so only that column carries the details panel.
                iPos = sCode.IndexOf(sSearchFor, iPos + 1);
                bFirstField = false;
            }

            // Closes DataGrid.Columns only when it was opened above.
            if (bColumnsStarted)
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Opens a vertical StackPanel only for the first column of a loop that has child bands.
        /// WriteHLViewDetailsEnd must follow with the same two flags so that the panel is closed.
        /// </summary>
        private void WriteHLViewDetailsStart(bool IsFirstField, bool IsHlView, XmlWriter writer)
        {
            if (IsFirstField && IsHlView)
            {
                writer.WriteStartElement("StackPanel");
                writer.WriteAttributeString("Orientation", "Vertical");
            }
        }
        /// <summary>
        /// Pairs with WriteHLViewDetailsStart. It adds a small bold TextBlock bound OneWay to the
        /// row's DetailsInformation under the cell content, then closes the StackPanel.
        /// </summary>
        private void WriteHLViewDetailsEnd(bool IsFirstField, bool IsHlView, XmlWriter writer)
        {
            if (IsFirstField && IsHlView)
            {
                writer.WriteStartElement("TextBlock");
                writer.WriteAttributeString("MinHeight", "14");
                writer.WriteAttributeString("VerticalAlignment", "Top");
                writer.WriteAttributeString("Margin", "12, 2, 1, 0");
                writer.WriteAttributeString("Text", "{Binding DetailsInformation, Mode=OneWay}");
                writer.WriteAttributeString("FontWeight", "Bold");
                writer.WriteAttributeString("FontSize", "9");
                writer.WriteEndElement(); // TextBlock
                writer.WriteEndElement(); // StackPanel
            }
        }

        /// <summary>
        /// Writes a RowDetailsTemplate holding one nested DataGrid per child band of BindingLoop.
        /// Each nested grid gets its own columns and, recursively, its own child bands, with
        /// 9-pixel spacer TextBlocks between them.
        /// </summary>
        private void ProcessGridChildren(string GridName, string BindingLoop, XmlWriter writer)
        {
            int iPos;
            int iEnd;
            string sCodeFragment;
            string sChildLoop;
            string[] AI;

            bool bFoundChildren = false;

            // A child band is any InitializeGridBand call for this grid whose loop argument starts
            // with the parent loop name and an underscore.
            string sSearchFor = string.Format("dynamicPanel.InitializeGridBand(\"{0}\",\"{1}_", GridName, BindingLoop);
            iPos = sCode.IndexOf(sSearchFor);
            if (iPos >= 0)
            {
                bFoundChildren = true;
                writer.WriteStartElement("sdk", "DataGrid.RowDetailsTemplate", null);
                writer.WriteStartElement("DataTemplate");
                writer.WriteStartElement("StackPanel");
                writer.WriteAttributeString("Orientation", "Vertical");
                writer.WriteAttributeString("Margin", "32, 0, 0, 0");
            }
            while (iPos >= 0)
            {
                iEnd = sCode.IndexOf(");", iPos);

                // dynamicPanel.InitializeGridBand( is 32 characters long, so the fragment starts
                // at the first argument: AI[0] is the grid name, AI[1] the full loop name and
                // AI[2] the title.
                sCodeFragment = sCode.Substring(iPos + 32, iEnd - iPos - 32);
                AI = ParseFields(sCodeFragment);
                // Main_Lines under Main becomes Lines. The recursion below searches with Lines, so
                // a deeper band is found only when its loop argument starts with Lines_.
                sChildLoop = AI[1].Replace(BindingLoop + "_", "");

                writer.WriteStartElement("TextBlock");
                writer.WriteAttributeString("Text", "");
                writer.WriteAttributeString("Height", "9");
                writer.WriteEndElement();

                writer.WriteStartElement("sdk", "DataGrid", null);
                writer.WriteAttributeString("ItemsSource", string.Format("{{Binding Path=ChildLoops[{0}].Rows}}", sChildLoop));
                writer.WriteAttributeString("AutoGenerateColumns", "False");
                // Rows are 40 high when the child itself has bands and 20 otherwise.
                if (HasGridChildren(GridName, sChildLoop))
                    writer.WriteAttributeString("RowHeight", "40");
                else
                    writer.WriteAttributeString("RowHeight", "20");
                writer.WriteAttributeString("x", "Name", null, string.Format("{0}_{1}", GridName, sChildLoop));
                writer.WriteAttributeString("Tag", sChildLoop);
                // Columns are searched with the full loop name AI[1], while child bands are
                // searched with the short name.
                ProcessGridFields(GridName, AI[1], sChildLoop, writer);
                ProcessGridChildren(GridName, sChildLoop, writer);

                writer.WriteEndElement(); // DataGrid

                iPos = sCode.IndexOf(sSearchFor, iPos + 1);
            }
            // Adds a closing spacer and closes the panel, template and RowDetailsTemplate only
            // when at least one band was found.
            if (bFoundChildren)
            {
                writer.WriteStartElement("TextBlock");
                writer.WriteAttributeString("Text", "");
                writer.WriteAttributeString("Height", "9");
                writer.WriteEndElement();

                writer.WriteEndElement(); // StackPanel
                writer.WriteEndElement(); // DataTemplate
                writer.WriteEndElement(); // sdk:DataGrid.RowDetailsTemplate
            }
        }

        /// <summary>
        /// True when the Code text has an InitializeGridBand call for GridName whose loop argument
        /// begins with BindingLoop followed by an underscore, written with no spaces between the
        /// arguments.
        /// </summary>
        private bool HasGridChildren(string GridName, string BindingLoop)
        {
            string sSearchFor = string.Format("dynamicPanel.InitializeGridBand(\"{0}\",\"{1}_", GridName, BindingLoop);
            return (sCode.IndexOf(sSearchFor) >= 0);
        }

        /// <summary>
        /// Writes an igGrid:XamGrid for a TcGrid or UltraGrid element, taking the data loop from
        /// the element's BindToGrid call. The columns come next, then nested ColumnLayouts for
        /// child bands, then fixed editing, sorting, row selector and selection settings, in that
        /// order.
        /// </summary>
        private void ProcessHLView(XmlElement controlNode, XmlWriter writer)
        {
            string sControlName = controlNode.Attributes["Name"].InnerText;
            // Matches a BindToGrid call with one space after the comma. For
            // dynamicPanel.BindToGrid("grdA", "Lines"); the text after the match starts with
            // Lines", and cutting at the next quote leaves Lines, which is bound as
            // Loops[Lines].Rows.
            string sFindCode = string.Format("dynamicPanel.BindToGrid(\"{0}\", \"", sControlName);
            int i = sCode.IndexOf(sFindCode);
            string sDataLoop = sCode.Substring(i + sFindCode.Length);
            i = sDataLoop.IndexOf("\"");
            sDataLoop = sDataLoop.Substring(0, i);
            writer.WriteStartElement("igGrid", "XamGrid", null);             
            writer.WriteAttributeString("ItemsSource", string.Format("{{Binding Path=Loops[{0}].Rows}}", sDataLoop));
            writer.WriteAttributeString("AutoGenerateColumns", "false");
            writer.WriteAttributeString("ColumnWidth", "*");
           
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("x", "Name", null, controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            writer.WriteAttributeString("MinimumRowHeight", "20");
            writer.WriteAttributeString("Tag", sDataLoop);
            WriteControlWidth(controlNode, writer);

            writer.WriteStartElement("igGrid", "XamGrid.Columns", null);              
            // Top-level columns use the data loop both as the search name and as the name checked
            // for child bands.
            ProcessHLViewFields(sControlName, sDataLoop, sDataLoop, writer);
            // Child bands are written inside XamGrid.Columns as ColumnLayout entries, after the
            // plain columns.
            ProcessHLViewBands(sControlName, sDataLoop, 0, writer);
            writer.WriteEndElement();


            // Editing works per row and starts on a single click, on Enter or F2, or when a cell
            // becomes active.
            writer.WriteStartElement("igGrid", "XamGrid.EditingSettings", null);
            writer.WriteStartElement("igGrid", "EditingSettings", null);
            writer.WriteAttributeString("AllowEditing", "Row");
            writer.WriteAttributeString("IsEnterKeyEditingEnabled", "True");
            writer.WriteAttributeString("IsF2EditingEnabled", "True");
            writer.WriteAttributeString("IsMouseActionEditingEnabled", "SingleClick");
            writer.WriteAttributeString("IsOnCellActiveEditingEnabled", "True");
            writer.WriteEndElement();
            writer.WriteEndElement();
            
            writer.WriteStartElement("igGrid", "XamGrid.SortingSettings", null);
            writer.WriteStartElement("igGrid", "SortingSettings", null);
            writer.WriteAttributeString("AllowSorting", "True");
            writer.WriteAttributeString("AllowMultipleColumnSorting", "True");
            writer.WriteAttributeString("ShowSortIndicator", "True");
            writer.WriteEndElement();
            writer.WriteEndElement();
            
            writer.WriteStartElement("igGrid", "XamGrid.RowSelectorSettings", null);
            writer.WriteStartElement("igGrid", "RowSelectorSettings", null);
            writer.WriteAttributeString("EnableRowNumbering", "False");
            writer.WriteAttributeString("Visibility", "Visible");
            writer.WriteEndElement();
            writer.WriteEndElement();

            // Clicking a cell selects its row, and several rows may be selected at once.
            writer.WriteStartElement("igGrid", "XamGrid.SelectionSettings", null);
            writer.WriteStartElement("igGrid", "SelectionSettings", null);
            writer.WriteAttributeString("RowSelection", "Multiple");
            writer.WriteAttributeString("CellClickAction", "SelectRow");
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement(); // igGrid:XamGrid
        }

        /// <summary>
        /// Writes a ColumnLayout for each child band of BindingLoop, recursing into the child's own
        /// bands. stackLoops holds the loop names on the current recursion path. Finding
        /// BindingLoop already on that path throws TokenMapperException instead of recursing
        /// without end.
        /// </summary>
        private void ProcessHLViewBands(string GridName, string BindingLoop, int level, XmlWriter writer, HashSet<string> stackLoops = null)
        {
            if (stackLoops == null)
                stackLoops = new HashSet<string>();

            // Example: under loop B, a band named B_B strips to B again, so the nested call finds
            // B on the path and throws.
            if (stackLoops.Contains(BindingLoop))
            {
                throw new TokenMapperException(
                    String.Format("recursive use of {0} in HL or Grid view.", BindingLoop));
            }

            try
            {
                // The name is added before searching and removed in finally. Sibling bands may
                // therefore reuse a name, and the set is restored even when a nested call throws.
                stackLoops.Add(BindingLoop);

                int iPos;
                int iEnd;
                string sCodeFragment;
                string sChildLoop;
                string[] AI;

                string sSearchFor = string.Format("dynamicPanel.InitializeGridBand(\"{0}\",\"{1}_", GridName, BindingLoop);
                iPos = sCode.IndexOf(sSearchFor);

                while (iPos >= 0)
                {
                    iEnd = sCode.IndexOf(");", iPos);

                    // The same 32-character skip as in ProcessGridChildren puts the fragment at
                    // the band's first argument.
                    sCodeFragment = sCode.Substring(iPos + 32, iEnd - iPos - 32);


                    AI = ParseFields(sCodeFragment);
                    sChildLoop = AI[1].Replace(BindingLoop + "_", "");

                    writer.WriteStartElement("igGrid", "ColumnLayout", null);
                    
                    // The layout key {child}.Rows names the child collection that the nested
                    // columns bind to.
                    writer.WriteAttributeString("Key", string.Format("{0}.Rows", sChildLoop));
                    writer.WriteStartElement("igGrid", "ColumnLayout.Columns", null);
                    ProcessHLViewFields(GridName, AI[1], sChildLoop, writer);
                    // The recursion shares stackLoops, so the path check covers every level below
                    // this one.
                    ProcessHLViewBands(GridName, sChildLoop, level + 1, writer, stackLoops);

                    writer.WriteEndElement(); // igGrid:ColumnLayout.Columns
                    writer.WriteEndElement(); // igGrid:ColumnLayout

                    iPos = sCode.IndexOf(sSearchFor, iPos + 1);
                }
            }
            finally
            {
                stackLoops.Remove(BindingLoop);
            }

        }

        /// <summary>
        /// Writes XamGrid TemplateColumns for one loop's InitializeGridColumn calls, in Code order.
        /// Each column reads its token's MaxLen from the map to size its default width. Types 0 to
        /// 8 choose the display and editor templates, and any other type throws. As in
        /// ProcessGridFields, the first column gets the details panel when ThisLoop has child
        /// bands.
        /// </summary>
        private void ProcessHLViewFields(string GridName, string BindingLoop, string ThisLoop, XmlWriter writer)
        {
            int iPos;
            int iEnd;
            int iDecSize;
            int iLength;
            int iColWidth;
            string sCodeFragment;
            string[] AI;
            string sConverterName;
            bool bFirstField = true;
            bool bIsHlView;

            string sSearchFor = string.Format("dynamicPanel.InitializeGridColumn(\"{0}\",\"{1}\",", GridName, BindingLoop);
            bIsHlView = HasGridChildren(GridName, ThisLoop);

            iPos = sCode.IndexOf(sSearchFor);
            while (iPos >= 0)
            {
                iEnd = sCode.IndexOf(");", iPos);
                sCodeFragment = sCode.Substring(iPos + sSearchFor.Length, iEnd - iPos - sSearchFor.Length);
                AI = ParseFields(sCodeFragment);

                // Every column token must exist in the map, not only numeric ones, because MaxLen
                // is read for all types; a missing Token throws here.
                XmlElement tokenControl = mapTokens.SelectSingleNode(string.Format("Token[@ID='{0}']", AI[0].Substring(1))) as XmlElement;
                iLength = int.Parse(tokenControl.Attributes["MaxLen"].InnerText);              
                if (iLength == 0) iLength = 20;                
                // The default width is 8 per character of the longer of header and MaxLen, capped
                // at 400. Header Amount (6) with MaxLen 12 gives 96; MaxLen 0 becomes 20 and gives
                // 160; MaxLen 60 gives 400. An AI[3] other than "0" is used instead.
                iColWidth = Math.Min(Math.Max(AI[2].Length, iLength) * 8, 400);

             switch (AI[5])
                {
                    case "0":
                        {
                            // Type 0 is plain text, shown in a TextBlock and edited in a TextBox
                            // limited by AI[6].
                            writer.WriteStartElement("igGrid", "TemplateColumn", null);
                            writer.WriteAttributeString("Key", string.Format("{0}.Value",AI[0]));
                            writer.WriteAttributeString("HeaderText", AI[2]);
                            writer.WriteAttributeString("Width", AI[3] != "0" ? AI[3] : iColWidth.ToString());
                            writer.WriteStartElement("igGrid", "TemplateColumn.ItemTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.ItemTemplate

                            writer.WriteStartElement("igGrid", "TemplateColumn.EditorTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("TextBox", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("Width", "Auto");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            iDecSize = System.Convert.ToInt32(System.Convert.ToDouble(AI[6]));
                            if (iDecSize > 0)
                            {
                                writer.WriteAttributeString("MaxLength", iDecSize.ToString());
                            }
                            writer.WriteEndElement(); // TextBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.EditorTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn
                            break;
                        }
                    case "1":
                        {
                            // Same list choice as in ProcessGridFields: the token's own list when
                            // ProcessLookups wrote one, else Blank.
                            if (converterNames.Contains(AI[0]))
                            {
                                sConverterName = AI[0];
                            }
                            else
                            {
                                sConverterName = "Blank";
                            }
                            writer.WriteStartElement("igGrid", "TemplateColumn", null);
                            writer.WriteAttributeString("Key", string.Format("{0}.Value", AI[0]));
                            writer.WriteAttributeString("HeaderText", AI[2]);
                            // List, date and time columns add 25 to the computed width; explicit
                            // widths are used unchanged.
                            writer.WriteAttributeString("Width", AI[3] != "0" ? AI[3] : (iColWidth + 25).ToString());
                            writer.WriteStartElement("igGrid", "TemplateColumn.ItemTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay, Converter={{StaticResource {1}KeyToDisplay}}}}", AI[0], sConverterName));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.ItemTemplate

                            writer.WriteStartElement("igGrid", "TemplateColumn.EditorTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("ComboBox");
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("DisplayMemberPath", "Display");
                            writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
                            writer.WriteAttributeString("ItemContainerStyle", "{StaticResource DynamicFormComboBoxItemStyle}");
                            writer.WriteAttributeString("Template", "{StaticResource DynamicFormComboBoxTemplate}");
                            writer.WriteAttributeString("SelectedItem", string.Format("{{Binding {0}.Value, Mode=TwoWay, Converter={{StaticResource {1}KeyToValue}}}}", AI[0], sConverterName));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteEndElement(); // ComboBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.EditorTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn
                            break;
                        }
                    case "2":
                        {
                            // Type 2 shows and edits through the {token}ToDate converter that
                            // ProcessLookups wrote for type-2 column calls.
                            writer.WriteStartElement("igGrid", "TemplateColumn", null);
                            writer.WriteAttributeString("Key", string.Format("{0}.Value", AI[0]));
                            writer.WriteAttributeString("HeaderText", AI[2]);
                            writer.WriteAttributeString("Width", AI[3] != "0" ? AI[3] : (iColWidth + 25).ToString());
                            writer.WriteStartElement("igGrid", "TemplateColumn.ItemTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay, Converter={{StaticResource {0}ToDate}}, ConverterParameter=True}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.ItemTemplate

                            writer.WriteStartElement("igGrid", "TemplateColumn.EditorTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("sdk", "DatePicker", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("SelectedDate", string.Format("{{Binding {0}.Value, Mode=TwoWay, Converter={{StaticResource {0}ToDate}}}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteEndElement(); // DatePicker
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.EditorTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn
                            break;
                        }
                    case "3":
                        {
                            // Type 3 shows plain text and edits in a toolkit:TimePicker.
                            writer.WriteStartElement("igGrid", "TemplateColumn", null);
                            writer.WriteAttributeString("Key", string.Format("{0}.Value", AI[0]));
                            writer.WriteAttributeString("HeaderText", AI[2]);
                            writer.WriteAttributeString("Width", AI[3] != "0" ? AI[3] : (iColWidth + 25).ToString());
                            writer.WriteStartElement("igGrid", "TemplateColumn.ItemTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.ItemTemplate

                            writer.WriteStartElement("igGrid", "TemplateColumn.EditorTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("toolkit", "TimePicker", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("Value", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteEndElement(); // TimePicker
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.EditorTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn
                            break;
                        }
                    case "4":
                        {
                            // Type 4 edits in a multi-line TextBox that accepts Enter.
                            writer.WriteStartElement("igGrid", "TemplateColumn", null);
                            writer.WriteAttributeString("Key", string.Format("{0}.Value", AI[0]));
                            writer.WriteAttributeString("HeaderText", AI[2]);
                            writer.WriteAttributeString("Width", AI[3] != "0" ? AI[3] : (iColWidth).ToString());
                            writer.WriteStartElement("igGrid", "TemplateColumn.ItemTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.ItemTemplate

                            writer.WriteStartElement("igGrid", "TemplateColumn.EditorTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("TextBox", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            // This editor binds through the same token property as its display
                            // template.
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalScrollBarVisibility", "Visible");
                            writer.WriteAttributeString("HorizontalScrollBarVisibility", "Auto");
                            writer.WriteAttributeString("AcceptsReturn", "True");
                            writer.WriteAttributeString("Width", "Auto");
                            writer.WriteAttributeString("VerticalAlignment", "Top");

                            iDecSize = System.Convert.ToInt32(System.Convert.ToDouble(AI[6]));
                            if (iDecSize > 0)
                            {
                                writer.WriteAttributeString("MaxLength", iDecSize.ToString());
                            }

                            writer.WriteEndElement(); // TextBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.EditorTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn
                            break;
                        }
                    case "5":                        
                    case "6":
                    case "7":
                        {
                            bool bText;
                            XmlElement tokenNode = mapTokens.SelectSingleNode(string.Format("Token[@ID='{0}']", AI[0].Substring(1))) as XmlElement;
                            string[] arrs = AI[6].Split(new string[] { "." }, StringSplitOptions.None);
                            int dataType = int.Parse(tokenNode.Attributes["DataType"].InnerText);
                            int splitType = int.Parse(tokenNode.Attributes["SplitType"].InnerText);
                            iDecSize = 0;
                            bText = false;
                            // bText switches the column to a plain right-aligned TextBox. This
                            // happens for the isoCurrency, exchangeRate and percentage formats
                            // with SplitType 0, and for type 6 when the declared length exceeds
                            // 15.
                            if (AI[5] != "6")
                            {
                                switch ((DataFormat)dataType)
                                {
                                    case DataFormat.income:
                                    case DataFormat.cost:
                                    case DataFormat.checkSum:
                                    case DataFormat.originalAmount:
                                        iDecSize = splitType;
                                        break;
                                    case DataFormat.isoCurrency:
                                    case DataFormat.exchangeRate:
                                    case DataFormat.percentage:
                                        if (splitType == 0)
                                        {
                                            bText = true;
                                            iDecSize = -1;
                                        }
                                        else
                                        {
                                            iDecSize = splitType;
                                        }
                                        break;
                                    case DataFormat.date:
                                        iDecSize = 2;
                                        break;
                                }
                                // Unlike ProcessGridFields, this adds (n-2)/3 characters, as
                                // ProcessLookups does: length 10 with SplitType 2 gives 7, then 8,
                                // then 11, so the mask is 11.2.
                                iLength = int.Parse(arrs[0]);
                                iLength = (iLength <= 0 ? 15 : iLength) - (iDecSize > 0 ? iDecSize + 1 : 0);
                                iLength += (iLength - 2) / 3 > 0 ? (iLength - 2) / 3 : 0;
                                iLength += (iDecSize > 0 ? iDecSize + 1 : 0);
                            }
                            else
                            {
                                switch ((DataFormat)dataType)
                                {
                                    case DataFormat.income:
                                    case DataFormat.cost:
                                    case DataFormat.checkSum:
                                    case DataFormat.originalAmount:
                                        iDecSize = splitType;
                                        break;
                                    case DataFormat.isoCurrency:
                                    case DataFormat.exchangeRate:
                                    case DataFormat.percentage:
                                        if (splitType == 0)
                                        {
                                            bText = true;
                                            iDecSize = -1;
                                        }
                                        else
                                        {
                                            iDecSize = splitType;
                                        }
                                        break;
                                    case DataFormat.date:
                                        iDecSize = 2;
                                        break;
                                }
                                iLength = int.Parse(arrs[0]);
                                // This is checked on the raw length, before the default of 15 is
                                // applied.
                                if (iLength > 15) bText = true;
                                iLength = (iLength <= 0 ? 15 : iLength) - (iDecSize > 0 ? iDecSize + 1 : 0);
                                iLength += (iLength - 2) / 3 > 0 ? (iLength - 2) / 3 : 0;
                                iLength += (iDecSize > 0 ? iDecSize + 1 : 0);

                            }
                            // AI[6] becomes digits.decimals for the numeric editor mask, for
                            // example 11.2. With SplitType 0 and length 0 it is 19.-1, which the
                            // mask never uses because bText is then true.
                            AI[6] = string.Format("{0}.{1}", iLength, iDecSize);

                            writer.WriteStartElement("igGrid", "TemplateColumn", null);
                            writer.WriteAttributeString("Key", string.Format("{0}.Value", AI[0]));
                            
                            writer.WriteAttributeString("HeaderText", AI[2]);
                            writer.WriteAttributeString("Width", AI[3] != "0" ? AI[3] : (iColWidth).ToString());
                            writer.WriteStartElement("igGrid", "TemplateColumn.ItemTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView , writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            // Text columns bind the raw value; numeric columns show it through the
                            // token's ToNumeric converter.
                            if (bText)
                            {
                                writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            }
                            else
                            {
                                writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay, Converter={{StaticResource {0}ToNumeric}}, ConverterParameter=True}}", AI[0]));
                            }
                            writer.WriteAttributeString("HorizontalAlignment", "Right");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,4,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.ItemTemplate

                            writer.WriteStartElement("igGrid", "TemplateColumn.EditorTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            if (bText)
                            {
                                writer.WriteStartElement("TextBox", null);
                                writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                                writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                                writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                                writer.WriteAttributeString("Width", "Auto");
                                writer.WriteAttributeString("VerticalAlignment", "Top");
                                writer.WriteAttributeString("TextAlignment", "Right");
                                // MaxLength is the raw declared length text before any dot, not
                                // the adjusted iLength.
                                writer.WriteAttributeString("MaxLength", arrs[0]);
                                writer.WriteEndElement(); // TextBox
                            }
                            else
                            {
                                writer.WriteStartElement("igEdit", "XamNumericEditor", null);
                                writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                                writer.WriteAttributeString("Mask", string.Format("{{}}{{double:-{0}}}", AI[6]));
                                writer.WriteAttributeString("Value", string.Format("{{Binding {0}.Value, Mode=TwoWay, Converter={{StaticResource {0}ToNumeric}}}}", AI[0]));
                                writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                                writer.WriteAttributeString("VerticalAlignment", "Top");
                                writer.WriteEndElement(); // XamNumericEditor
                            }
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.EditorTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn
                            break;
                        }
                    case "8":
                        {
                            // Type 8 is a single-line TextBox limited by AI[6].
                            writer.WriteStartElement("igGrid", "TemplateColumn", null);
                            writer.WriteAttributeString("Key", string.Format("{0}.Value", AI[0]));
                            writer.WriteAttributeString("HeaderText", AI[2]);                            
                            writer.WriteAttributeString("Width", AI[3] != "0" ? AI[3] : (iColWidth).ToString());
                            writer.WriteStartElement("igGrid", "TemplateColumn.ItemTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("Border");
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("HorizontalAlignment", "Stretch");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteStartElement("TextBlock");
                            writer.WriteAttributeString("Name", "tbDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            writer.WriteAttributeString("Height", "20");
                            writer.WriteAttributeString("Margin", "4,4,0,0");
                            writer.WriteEndElement(); // TextBlock
                            writer.WriteEndElement(); // Border
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.ItemTemplate

                            writer.WriteStartElement("igGrid", "TemplateColumn.EditorTemplate", null);
                            writer.WriteStartElement("DataTemplate");
                            WriteHLViewDetailsStart(bFirstField, bIsHlView, writer);
                            writer.WriteStartElement("TextBox", null);
                            writer.WriteAttributeString("Name", "cboDgt" + AI[0]);
                            writer.WriteAttributeString("Text", string.Format("{{Binding {0}.Value, Mode=TwoWay}}", AI[0]));
                            writer.WriteAttributeString("Background", string.Format("{{Binding {0}.RequiredColor, Mode=OneWay}}", AI[0]));
                            writer.WriteAttributeString("Width", "Auto");
                            writer.WriteAttributeString("VerticalAlignment", "Top");
                            iDecSize = System.Convert.ToInt32(System.Convert.ToDouble(AI[6]));
                            if (iDecSize > 0)
                            {
                                writer.WriteAttributeString("MaxLength", iDecSize.ToString());
                            }
                            writer.WriteEndElement(); // TextBox
                            WriteHLViewDetailsEnd(bFirstField, bIsHlView, writer);
                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn.EditorTemplate
                            writer.WriteEndElement(); // igGrid:TemplateColumn
                            break;
                        }
                    default:
                        {
                            // Unknown column types abort the conversion, naming the type and token
                            // in the message.
                            throw new Exception(string.Format("unknown field type, \"{0}\", for {1}", AI[5], AI[0]));
                        }
                }

                iPos = sCode.IndexOf(sSearchFor, iPos + 1);
                bFirstField = false;
            }
        }

        /// <summary>
        /// Writes an sdk:DatePicker bound TwoWay through the token's ToDate converter. The
        /// converter text doubles its braces because GetControlBinding runs it through
        /// string.Format with the token as {0}, which for token T100 gives ,
        /// Converter={StaticResource T100ToDate}.
        /// </summary>
        private void ProcessDatePicker(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("sdk", "DatePicker", null);
            writer.WriteAttributeString("SelectedDate", GetControlBinding(controlNode.Attributes["Name"].InnerText, "Value", "TwoWay", ", Converter={{StaticResource {0}ToDate}}"));
            writer.WriteAttributeString("Background", GetControlBinding(controlNode.Attributes["Name"].InnerText, "RequiredColor", "OneWay"));
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);
            writer.WriteEndElement();
        }

        private void ProcessTimePicker(XmlElement controlNode, XmlWriter writer)
        {
            writer.WriteStartElement("toolkit", "TimePicker", null);
            writer.WriteAttributeString("Value", GetControlBinding(controlNode.Attributes["Name"].InnerText, "Value", "TwoWay", ""));
            writer.WriteAttributeString("Background", GetControlBinding(controlNode.Attributes["Name"].InnerText, "RequiredColor", "OneWay"));
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a ComboBox whose items come from the token's Values list, or from Blank when no
        /// list was written. Its selection binds TwoWay to Tokens[token].Value through the matching
        /// KeyToValue converter.
        /// </summary>
        private void ProcessComboBox(XmlElement controlNode, XmlWriter writer)
        {
            // GetBindingToken returns the last part of the path in the first call that names this
            // control. A control without such a call yields an empty token, which is not in
            // converterNames, so the Blank list is used.
            string sToken = GetBindingToken(controlNode.Attributes["Name"].InnerText);
            string sConverterName;
            if (converterNames.Contains(sToken))
            {
                sConverterName = sToken;
            }
            else
            {
                sConverterName = "Blank";
            }
            writer.WriteStartElement("ComboBox");
            writer.WriteAttributeString("DisplayMemberPath", "Display");
            writer.WriteAttributeString("ItemsSource", string.Format("{{StaticResource {0}Values}}", sConverterName));
            writer.WriteAttributeString("ItemContainerStyle", "{StaticResource DynamicFormComboBoxItemStyle}");
            writer.WriteAttributeString("Template", "{StaticResource DynamicFormComboBoxTemplate}");
            writer.WriteAttributeString("SelectedItem", string.Format("{{Binding Tokens[{0}].Value, Mode=TwoWay, Converter={{StaticResource {1}KeyToValue}}}}", sToken, sConverterName));
            writer.WriteAttributeString("Background", GetControlBinding(controlNode.Attributes["Name"].InnerText, "RequiredColor", "OneWay"));
            WriteControlHeight(controlNode, writer);
            writer.WriteAttributeString("HorizontalAlignment", GetControlHorizontalAlignment(controlNode));
            writer.WriteAttributeString("Margin", GetControlMargin(controlNode));
            writer.WriteAttributeString("Name", controlNode.Attributes["Name"].InnerText);
            writer.WriteAttributeString("VerticalAlignment", GetControlVerticalAlignment(controlNode));
            WriteControlWidth(controlNode, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Height is left out when the control stretches vertically, so a control anchored to both
        /// Top and Bottom fills its space instead of keeping its design height.
        /// </summary>
        private void WriteControlHeight(XmlElement controlNode, XmlWriter writer)
        {
            if (GetControlVerticalAlignment(controlNode) != "Stretch")
            {
                writer.WriteAttributeString("Height", GetControlHeight(controlNode));
            }
        }

        /// <summary>
        /// Likewise, Width is left out when the control is anchored both Left and Right.
        /// </summary>
        private void WriteControlWidth(XmlElement controlNode, XmlWriter writer)
        {
            if (GetControlHorizontalAlignment(controlNode) != "Stretch")
            {
                writer.WriteAttributeString("Width", GetControlWidth(controlNode));
            }
        }

        /// <summary>
        /// Builds the margin from Location: left and top come from x and y, right is always 4, and
        /// bottom is 4 unless a grid is followed by a Label. For a grid at Location 12, 40 followed
        /// by a Label of Size 200, 16, the margin is 12, 40, 4, 20.
        /// </summary>
        private string GetControlMargin(XmlElement controlNode)
        {
            string[] location;
            string[] size;
            string height1;
            string height2;

            // Spaces are removed first, so "12, 40" parses to 12 and 40. Location and Size must
            // both be present, or the attribute read throws.
            location = ParseFields(controlNode.Attributes["Location"].InnerText.Replace(" ", ""));
            size = ParseFields(controlNode.Attributes["Size"].InnerText.Replace(" ", ""));

            height1 = "4";
            height2 = "4";
            if (controlNode.LocalName == "TcGrid" || controlNode.LocalName == "UltraGrid")
            {
                if (controlNode.NextSibling != null && controlNode.NextSibling.LocalName == "Label")
                {
                    // The following Label's height plus 4 becomes the bottom margin; that Label's
                    // Size must hold integers.
                    height2 = (int.Parse(GetControlHeight((XmlElement)controlNode.NextSibling)) + 4).ToString();
                }
            }

            return string.Format("{0}, {1}, {2}, {3}",
                location[0],
                location[1],
                height1,
                height2
                );
        }

        /// <summary>
        /// Maps the Anchor text to a horizontal alignment. Left and Right together give Stretch,
        /// Right alone gives Right, and anything else, including no Anchor, gives Left.
        /// </summary>
        private string GetControlHorizontalAlignment(XmlElement controlNode)
        {
            string sAnchor;

            if (controlNode.Attributes["Anchor"] == null)
                return "Left";

            sAnchor = controlNode.Attributes["Anchor"].InnerText;
            // These are substring tests, so "Top, Left, Right" gives Stretch and "Top, Right"
            // gives Right.
            if (sAnchor.Contains("Right"))
            {
                if (sAnchor.Contains("Left"))
                {
                    return "Stretch";
                }
                else
                {
                    return "Right";
                }
            }
            else
            {
                return "Left";
            }
        }

        /// <summary>
        /// Vertical counterpart: Top and Bottom together give Stretch, Bottom alone gives Bottom,
        /// and anything else, including no Anchor, gives Top.
        /// </summary>
        private string GetControlVerticalAlignment(XmlElement controlNode)
        {
            string sAnchor;

            if (controlNode.Attributes["Anchor"] == null)
                return "Top";

            sAnchor = controlNode.Attributes["Anchor"].InnerText;
            if (sAnchor.Contains("Bottom"))
            {
                if (sAnchor.Contains("Top"))
                {
                    return "Stretch";
                }
                else
                {
                    return "Bottom";
                }
            }
            else
            {
                return "Top";
            }
        }


        /// <summary>
        /// Finds the token bound to a control by searching for the first text ("Name", " in the
        /// Code text, whatever call it belongs to. It then takes the last dotted part of that
        /// second argument. For someCall("txtA", "Tokens.Main.T100") the search skips to the first
        /// dot, reads Main.T100 up to the quote and returns T100.
        /// </summary>
        private string GetBindingToken(string ControlName)
        {
            string sFindCode = string.Format("(\"{0}\", \"", ControlName);
            int i = sCode.IndexOf(sFindCode);
            // No call with this control as its first argument, written with one space after the
            // comma, gives an empty token.
            if (i < 0) return "";

            // The second argument is expected to contain a dot; the text after its first dot, up
            // to the next quote, is taken.
            i = sCode.IndexOf(".", i + sFindCode.Length);
            int j = sCode.IndexOf("\"", i);

            string [] tokenParts = sCode.Substring(i + 1, j - i - 1).Split('.');

            return tokenParts[tokenParts.Length - 1];
        }

        /// <summary>
        /// Wraps the token in a binding such as {Binding Tokens[T100].Value, Mode=TwoWay}. A
        /// Parameter without a leading dot gets one. Converter is a format string whose {0} is
        /// replaced by the token before it is appended after the mode. With no token found the
        /// result is empty, which callers write as an empty attribute or, for labels, replace with
        /// static text.
        /// </summary>
        private string GetControlBinding(string ControlName, string Parameter = "", string Mode = "TwoWay", string Converter = "")
        {
            string token = GetBindingToken(ControlName);
            if (!string.IsNullOrEmpty(Parameter) && !Parameter.StartsWith("."))
                Parameter = "." + Parameter;
            if (!string.IsNullOrEmpty(Converter))
                Converter = string.Format(Converter, token);
            if (token.Length > 0)
            {
                return string.Format("{{Binding Tokens[{0}]{1}, Mode={2}{3}}}", token, Parameter, Mode, Converter);
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Size is read as width, height; spaces are removed and the second field is returned as
        /// text.
        /// </summary>
        private string GetControlHeight(XmlElement controlNode)
        {
            string[] Attrs = ParseFields(controlNode.Attributes["Size"].InnerText.Replace(" ", ""));
            return Attrs[1];
        }

        /// <summary>
        /// Returns the first field of Size, the width, as text.
        /// </summary>
        private string GetControlWidth(XmlElement controlNode)
        {
            string[] Attrs = ParseFields(controlNode.Attributes["Size"].InnerText.Replace(" ", ""));
            return Attrs[0];
        }


        /// <summary>
        /// Splits an argument list on commas that are outside double quotes. Quote characters are
        /// dropped, characters inside quotes are kept as they are (including a backslash and the
        /// quote it escapes), and unquoted text keeps its spaces. For "a,b", 12,"c" the result is
        /// a,b then " 12" then c. An empty input gives one empty string, and a trailing comma gives
        /// a final empty string.
        /// </summary>
        private string[] ParseFields(string Parameters)
        {
            List<string> Groups = new List<string>();
            string sAux = string.Empty;
            int j;
            bool bInString;

            bInString = false;
            for (j = 0; j < Parameters.Length; j++)
            {
                if (bInString)
                {
                    // j - 1 is never read at j = 0, because a string can only be open after a
                    // quote has been seen.
                    if (Parameters[j] == '\"' && Parameters[j - 1] != '\\')
                    {
                        bInString = false;
                    }
                    else
                    {
                        sAux += Parameters[j];
                    }
                }
                else
                {
                    if (Parameters[j] == ',')
                    {
                        Groups.Add(sAux);
                        sAux = string.Empty;
                    }
                    else if (Parameters[j] == '\"')
                    {
                        bInString = true;
                    }
                    else
                    {
                        sAux += Parameters[j];
                    }
                }
            }
            // The text after the last unquoted comma is always added, so the result has one more
            // element than there are unquoted commas.
            Groups.Add(sAux);

            string[] Array = new string[Groups.Count];
            for (j = 0; j < Groups.Count; j++)
            {
                Array[j] = Groups[j];
            }

            return Array;
        }

    }
}
