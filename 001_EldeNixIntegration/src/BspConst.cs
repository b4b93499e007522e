/*
 * Holds the XML element names, attribute names and XPath-style location strings that describe a
 * format definition document, as public compile-time constants grouped by the section they
 * describe. Paths that begin with // select their elements at any depth in the document. Paths
 * such as Columns/Column have no leading slash, so they only match beneath whatever context node
 * they are evaluated from. Each relative path is its container name and its item name joined by a
 * slash, so the paired constants stay consistent only if they are changed together. Because every
 * member is const, its value is copied into each compiled caller, so changing a value means
 * rebuilding those callers.
 */
using System;
using System.Linq;

namespace EldeNix.Integration {
    /// <summary>
    /// Every member is const, so callers reach them through the type name, as in
    /// BspConst.XML_BSP_NODE_COLUMN, and no instance holds any state.
    /// </summary>
    public class BspConst {
        // XML constant values
        // format object xml nodes
        public const string XML_BSP_IMPORT_FORMATS = "//ImportFormats/ImportFormat";
        public const string XML_BSP_EXPORT_FORMATS = "//ExportFormats/ExportFormat";
        /// <summary>
        /// Partner formats use the same root-wide // form. A single query with this path returns
        /// the PartnerFormat elements from every PartnerFormats container in the document.
        /// </summary>
        public const string XML_BSP_FORMAT_PARTNERS = "//PartnerFormats/PartnerFormat";
        public const string XML_BSP_FORMAT_ITEMS = "//ItemFormats/ItemFormat";

        // container xml nodes
        public const string XML_BSP_NODE_EXPORT_FORMATS = "ExportFormats";
        public const string XML_BSP_NODE_IMPORT_FORMATS = "ImportFormats";
        public const string XML_BSP_NODE_PARTNER_FORMATS = "PartnerFormats";
        public const string XML_BSP_NODE_ITEM_FORMATS = "ItemFormats";

        // format attributes
        public const string XML_BSP_ATR_FORMAT_TYPE = "FormatType";
        public const string XML_BSP_ATR_FORMAT_FILE_SEP = "FormatFileSep";
        public const string XML_BSP_ATR_FORMAT_FILE_EXT = "FormatFileExt";
        /// <summary>
        /// The value Name is shared with XML_BSP_ATR_FRAMEWORK_NAME, XML_BSP_ATR_ROW_NAME and
        /// XML_BSP_ATR_DOC_NAME, so the value alone does not show which section a Name attribute
        /// belongs to.
        /// </summary>
        public const string XML_BSP_ATR_FORMAT_NAME = "Name";

        // format node tags
        public const string XML_BSP_NODE_FORMAT_TYPE = "Type";
        /// <summary>
        /// The value TPName is shorter than the constant name, and the document must use TPName
        /// itself.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_PARTNER_NAME = "TPName";

        /// <summary>
        /// The identifier group consists of four distinct names: Row, Cell, Str and ExactMatch.
        /// Because names match exactly, FormatIdentifierStr does not also match
        /// FormatIdentifierExactMatch.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_IDENTIFIER_ROW = "FormatIdentifierRow";
        public const string XML_BSP_NODE_FORMAT_IDENTIFIER_CELL = "FormatIdentifierCell";
        public const string XML_BSP_NODE_FORMAT_IDENTIFIER_STR = "FormatIdentifierStr";
        public const string XML_BSP_NODE_FORMAT_IDENTIFIER_EXACT_MATCH = "FormatIdentifierExactMatch";
        /// <summary>
        /// IgnoreRow and IgnoreValue carry no FORMAT prefix in their values, even though their
        /// constant names do.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_IGNORE_ROW = "IgnoreRow";
        public const string XML_BSP_NODE_FORMAT_IGNORE_VALUE = "IgnoreValue";

        /// <summary>
        /// These three header-related names share no common prefix in their values, so a query for
        /// one of them does not find the others.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_HEADER_INCLUDED = "HeaderIncluded";
        public const string XML_BSP_NODE_FORMAT_HEADER_SPLIT = "HeaderSplit";
        public const string XML_BSP_NODE_FORMAT_REPEAT_HEADER_INFO = "RepeatHeaderInfo";

        /// <summary>
        /// The ID names come in Col/Row pairs for documents and items. Item IDs also have ColStr
        /// and ParamIndex forms, which makes four separate element names.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_DOC_ID_COL = "DocIDCol";
        public const string XML_BSP_NODE_FORMAT_DOC_ID_ROW = "DocIDRow";
        public const string XML_BSP_NODE_FORMAT_ITEM_ID_COL = "ItemIDCol";
        public const string XML_BSP_NODE_FORMAT_ITEM_ID_ROW = "ItemIDRow";
        public const string XML_BSP_NODE_FORMAT_ITEM_ID_COL_STR = "ItemIDColStr";
        public const string XML_BSP_NODE_FORMAT_ITEM_ID_PARAM_INDEX = "ItemIDParamIndex";
        /// <summary>
        /// LinkTransName and LinkPartnerID sit beside the column-based link names below. Each of
        /// them is looked up as a distinct element name.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_LINK_TRANS_NAME = "LinkTransName";
        public const string XML_BSP_NODE_FORMAT_LINK_PARTNER_ID = "LinkPartnerID";
        public const string XML_BSP_NODE_FORMAT_LINK_PARTNER_COL_STR = "LinkPartnerColStr";
        public const string XML_BSP_NODE_FORMAT_LINK_TRANS_ID_COL = "LinkTransIDCol";
        public const string XML_BSP_NODE_FORMAT_LINK_TRANS_ID_COL_STR = "LinkTransIDColStr";
        /// <summary>
        /// The 2 suffix gives separate element names, LinkTransIDCol2 and LinkTransIDColStr2. An
        /// exact-name match on LinkTransIDCol does not return them.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_LINK_TRANS_ID_COL2 = "LinkTransIDCol2";
        public const string XML_BSP_NODE_FORMAT_LINK_TRANS_ID_COL_STR2 = "LinkTransIDColStr2";

        /// <summary>
        /// These split-file names pair an ID column with a column count for both the header file
        /// and the item file, giving four distinct names.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_SPLIT_FILE = "SplitFile";
        public const string XML_BSP_NODE_FORMAT_HEADER_FILE_ID_COL = "HeaderFileIDCol";
        public const string XML_BSP_NODE_FORMAT_HEADER_FILE_COL_COUNT = "HeaderFileColCount";
        public const string XML_BSP_NODE_FORMAT_ITEM_FILE_ID_COL = "ItemFileIDCol";
        public const string XML_BSP_NODE_FORMAT_ITEM_FILE_COL_COUNT = "ItemFileColCount";

        /// <summary>
        /// HeaderMustBeInOrder is grouped here with the store-number link names LinkStoreNumCol and
        /// LinkStoreNumColStr, which follow the same Col/ColStr pattern as the other link names.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_HEADER_MUST_BE_IN_ORDER = "HeaderMustBeInOrder";
        public const string XML_BSP_NODE_FORMAT_LINK_STORE_NUM_COL = "LinkStoreNumCol";
        public const string XML_BSP_NODE_FORMAT_LINK_STORE_NUM_COL_STR = "LinkStoreNumColStr";

        /// <summary>
        /// UniqueCol and AuxFormatOnly are single names with no Str or ParamIndex companion.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_UNIQUE_COL = "UniqueCol";
        public const string XML_BSP_NODE_FORMAT_AUX_FORMAT_ONLY = "AuxFormatOnly";

        /// <summary>
        /// Account IDs repeat the Col, ColStr and ParamIndex trio that item IDs use, under the
        /// AccountID prefix.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_ACCOUNT_ID_COL = "AccountIDCol";
        public const string XML_BSP_NODE_FORMAT_ACCOUNT_ID_COL_STR = "AccountIDColStr";
        public const string XML_BSP_NODE_FORMAT_ACCOUNT_ID_PARAM_INDEX = "AccountIDParamIndex";

        /// <summary>
        /// ItemCountRow and ItemCountPosition share the ItemCount prefix. Sequential stands alone.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_SEQUENTIAL = "Sequential";
        public const string XML_BSP_NODE_FORMAT_ITEM_COUNT_ROW = "ItemCountRow";
        public const string XML_BSP_NODE_FORMAT_ITEM_COUNT_POSITION = "ItemCountPosition";
        /// <summary>
        /// The constant names abbreviate DESC, but the values spell out TermsDescriptionColName and
        /// TermsDescriptionParamIndex in full. The long form is what a document must contain.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_TERMS_DESC_COL_NAME = "TermsDescriptionColName";
        public const string XML_BSP_NODE_FORMAT_TERMS_START_DATE_COL_NAME = "TermsStartDateColName";
        public const string XML_BSP_NODE_FORMAT_TERMS_DESC_PARAM_INDEX = "TermsDescriptionParamIndex";
        public const string XML_BSP_NODE_FORMAT_TERMS_START_DATE_PARAM_INDEX = "TermsStartDateParamIndex";
        /// <summary>
        /// The constant names say AMT and CALC_STR, while the values read UserChargeAmountCalcStr
        /// and UserChargeAmountParam. The second value ends in Param, not ParamIndex.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_USER_CHARGE_AMT_CALC_STR = "UserChargeAmountCalcStr";
        public const string XML_BSP_NODE_FORMAT_USER_CHARGE_AMT_PARAM = "UserChargeAmountParam";
        /// <summary>
        /// The four Override names each hold a separate element name. OverrideFieldDelim has no
        /// counterpart among the format attributes, which only list the file separator, type and
        /// extension.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_OVERRIDE_FILE_SEP = "OverrideFileSep";
        public const string XML_BSP_NODE_FORMAT_OVERRIDE_FORMAT_TYPE = "OverrideFormatType";
        public const string XML_BSP_NODE_FORMAT_OVERRIDE_FILE_EXT = "OverrideFileExt";
        public const string XML_BSP_NODE_FORMAT_OVERRIDE_FIELD_DELIM = "OverrideFieldDelim";
        /// <summary>
        /// IntegrationType and IntegrationFormat are distinct element names that share the
        /// Integration prefix.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_INTEGRATION_TYPE = "IntegrationType";
        public const string XML_BSP_NODE_FORMAT_INTEGRATION_FORMAT = "IntegrationFormat";
        /// <summary>
        /// The value IncludeEmptyColumnValues is longer than the INCLUDE_EMPTY_VALUES constant name
        /// suggests.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_INCLUDE_EMPTY_VALUES = "IncludeEmptyColumnValues";
        public const string XML_BSP_NODE_FORMAT_DOC_ID_TOKEN = "DocIDToken";

        /// <summary>
        /// Despite the COL suffix in its constant name, this value is RowID. That is the same
        /// string as XML_BSP_NODE_ROWID further down, so both constants refer to one element name.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_ROW_ID_COL = "RowID";
        public const string XML_BSP_NODE_FORMAT_ROW_ID_ROW = "RowIDRow";
        public const string XML_BSP_NODE_FORMAT_ROW_ID_TOKEN = "RowIDToken";
        /// <summary>
        /// DisableCrossRowLooping is the value behind this constant, spelled exactly as shown.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_DISABLE_CROSS_ROW_LOOPING = "DisableCrossRowLooping";

        /// <summary>
        /// Company IDs have ColStr and ParamIndex forms but no plain Col name. Transaction type IDs
        /// have Str and ParamIndex forms.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_COMPANY_ID_COL_STR = "CompanyIDColStr";
        public const string XML_BSP_NODE_FORMAT_COMPANY_ID_PARAM_INDEX = "CompanyIDParamIndex";
        public const string XML_BSP_NODE_FORMAT_TRANS_TYPE_ID_STR = "TransTypeIDStr";
        public const string XML_BSP_NODE_FORMAT_TRANS_TYPE_ID_PARAM_INDEX = "TransTypeIDParamIndex";
        /// <summary>
        /// SKU is stored in upper case. Because XML names are case-sensitive, Sku or sku would not
        /// match it.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_SKU = "SKU";

        // Integration Framework nodes
        public const string XML_BSP_NODE_FORMAT_ASSEMBLY_NAME = "AssemblyName";
        public const string XML_BSP_NODE_FORMAT_CLASS_NAME = "ClassName";
        /// <summary>
        /// The value is BSPFileFormatVersion, which is longer than the FILE_FORMAT_VERSION constant
        /// name suggests.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_FILE_FORMAT_VERSION = "BSPFileFormatVersion";
        public const string XML_BSP_NODE_FORMAT_ACCOUNTING_SYSTEM_NAME = "AccountingSystemName";
        public const string XML_BSP_NODE_FORMAT_ACCOUNTING_SYSTEM_ID = "AccountingSystemID";
        public const string XML_BSP_NODE_FORMAT_PLUGIN_VERSION = "PlugInVersion";
        public const string XML_BSP_NODE_FORMAT_COMPILED = "Compiled";
        public const string XML_BSP_NODE_FORMAT_AUTHOR = "Author";
        public const string XML_BSP_NODE_FORMAT_APP_LEVEL = "AppLevel";
        public const string XML_BSP_NODE_FORMAT_USE_EDI_LIST_VALUES = "UseEDIListValues";
        //Added IntegratedBSPName as an additional metadata description tag
        public const string XML_BSP_NODE_FORMAT_INTEGRATED = "Integrated";
        public const string XML_BSP_NODE_FORMAT_BSPNAME = "IntegratedBSPName";
        /// <summary>
        /// The NOTES constant maps to the singular value PlugInNote.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_NOTES = "PlugInNote";
        public const string XML_BSP_NODE_FORMAT_SYSTEM_TYPE = "SystemType";
        public const string XML_BSP_NODE_FORMAT_BSP_TYPE = "BSPType";
        /// <summary>
        /// The export and import auto-run entries each pair a command name with a params name:
        /// AutoRunExport and AutoRunParamsExport, then AutoRunImport and AutoRunParamsImport. The
        /// direction comes last in each value.
        /// </summary>
        public const string XML_BSP_NODE_FORMAT_AUTORUN_EXPORT_CMD = "AutoRunExport";
        public const string XML_BSP_NODE_FORMAT_AUTO_RUN_EXPORT_PARAMS = "AutoRunParamsExport";
        public const string XML_BSP_NODE_FORMAT_AUTORUN_IMPORT_CMD = "AutoRunImport";
        public const string XML_BSP_NODE_FORMAT_AUTO_RUN_IMPORT_PARAMS = "AutoRunParamsImport";

        /// <summary>
        /// These are the framework section element names. Parameter here equals
        /// XML_BSP_NODE_PARAMETER, so the same element name appears both in this section and in the
        /// Parameters section.
        /// </summary>
        public const string XML_BSP_NODE_FRAMEWORK_PARAMS = "FrameworkParameters";
        public const string XML_BSP_NODE_FRAMEWORK_ITEMS = "Items";
        public const string XML_BSP_NODE_FRAMEWORK_ADDRESSES = "Addresses";
        public const string XML_BSP_NODE_FRAMEWORK_TXNS = "Transactions";
        public const string XML_BSP_NODE_FRAMEWORK_CONFIG = "Configuration";
        public const string XML_BSP_NODE_FRAMEWORK_PARTNERS = "Partners";
        public const string XML_BSP_NODE_FRAMEWORK_PARAM = "Parameter";
        public const string XML_BSP_NODE_FRAMEWORK_OPTIONS = "FrameworkOptions";
        /// <summary>
        /// The enabled flags are not consistent in number: PartnersEnabled is plural, while
        /// ItemEnabled, AddressEnabled and TransactionEnabled are singular. A document has to match
        /// each spelling exactly.
        /// </summary>
        public const string XML_BSP_NODE_FRAMEWORK_ITEM_ENABLED = "ItemEnabled";
        public const string XML_BSP_NODE_FRAMEWORK_ADDRESS_ENABLED = "AddressEnabled";
        public const string XML_BSP_NODE_FRAMEWORK_TXN_ENABLED = "TransactionEnabled";
        public const string XML_BSP_NODE_FRAMEWORK_PARTNER_ENABLED = "PartnersEnabled";

        /// <summary>
        /// The framework attributes reuse Name and Description, which are also the row attribute
        /// strings. Values is also the container element name in XML_BSP_NODE_VALUES.
        /// </summary>
        public const string XML_BSP_ATR_FRAMEWORK_NAME = "Name";
        public const string XML_BSP_ATR_FRAMEWORK_DESC = "Description";
        public const string XML_BSP_ATR_FRAMEWORK_CTRLTYPE = "ControlType";
        public const string XML_BSP_ATR_FRAMEWORK_VALUES = "Values";

        // format columns nodes
        public const string XML_BSP_FORMAT_COLUMNS = "Columns/Column";
        public const string XML_BSP_NODE_COLUMNS = "Columns";
        public const string XML_BSP_NODE_COLUMN = "Column";

        /// <summary>
        /// CalcStr and ParamIndex, used here as column attributes, recur with the same values in
        /// the Values, FieldConversions and ConvertItems sections.
        /// </summary>
        public const string XML_BSP_ATR_COLUMN_TITLE = "Title";
        public const string XML_BSP_ATR_COLUMN_DATA_TYPE = "DataType";
        public const string XML_BSP_ATR_COLUMN_SUB_TYPE = "SubType";
        public const string XML_BSP_ATR_COLUMN_SIZE = "Size";
        public const string XML_BSP_ATR_COLUMN_ITEM_LEVEL = "ItemLevel";
        public const string XML_BSP_ATR_COLUMN_CALC_STR = "CalcStr";
        public const string XML_BSP_ATR_COLUMN_PARAM_INDEX = "ParamIndex";
        public const string XML_BSP_ATR_COLUMN_SUB_LOOP = "SubLoop";
        /// <summary>
        /// IsAttribute, HasAttributes, AttributeName and AttributeValue are four attributes on a
        /// column element. AttributeName and AttributeValue equal XML_BSP_ATTR_NAME and
        /// XML_BSP_ATTR_VALUE at the end of the class.
        /// </summary>
        public const string XML_BSP_ATR_COLUMN_IS_ATTRIBUTE = "IsAttribute";
        public const string XML_BSP_ATR_COLUMN_HAS_ATTRIBUTES = "HasAttributes";
        public const string XML_BSP_ATR_COLUMN_ATTRIBUTE_NAME = "AttributeName";
        public const string XML_BSP_ATR_COLUMN_ATTRIBUTE_VALUE = "AttributeValue";
        /// <summary>
        /// LoopIDToken is an attribute name here and equals XML_BSP_NODE_ROW_LOOP_ID_TOKEN, which
        /// the row section groups with node names. Only the string itself is fixed by these
        /// constants.
        /// </summary>
        public const string XML_BSP_ATR_COLUMN_LOOP_ID_TOKEN = "LoopIDToken";
        public const string XML_BSP_ATR_COLUMN_LOOP_KEY = "LoopKey";
        public const string XML_BSP_ATR_COLUMN_XPATH_QUERY = "XPathQuery";

        // format rows nodes
        public const string XML_BSP_FORMAT_ROWS = "Rows/Row";
        public const string XML_BSP_NODE_ROWS = "Rows";
        public const string XML_BSP_NODE_ROW = "Row";

        /// <summary>
        /// The row attributes Name and Description are the same strings as the framework
        /// attributes. RowType is the row's own type attribute; the plain Type constant is
        /// separate.
        /// </summary>
        public const string XML_BSP_ATR_ROW_NAME = "Name";
        public const string XML_BSP_ATR_ROW_TYPE = "RowType";
        public const string XML_BSP_ATR_ROW_DESC = "Description";
        public const string XML_BSP_ATR_ROW_IDENTIFIER_CELL = "IdentifierCell";
        public const string XML_BSP_ATR_ROW_IDENTIFIER_STR = "IdentifierStr";
        public const string XML_BSP_ATR_ROW_CURRENT_FILE_ROW = "CurrentFileRow";
        public const string XML_BSP_ATR_ROW_LOOP_ID = "LoopID";
        public const string XML_BSP_ATR_ROW_PARENT_LOOP_ID = "ParentLoopID";
        /// <summary>
        /// ChildOf and AlwaysProcessChildren are separate attribute names, spelled exactly as
        /// shown.
        /// </summary>
        public const string XML_BSP_ATR_ROW_CHILD_OF = "ChildOf";
        public const string XML_BSP_ATR_ROW_ALWAYS_PROCESS_CHILDREN = "AlwaysProcessChildren";

        public const string XML_BSP_NODE_ROW_LOOP_ID_TOKEN = "LoopIDToken";
        public const string XML_BSP_NODE_ROW_PARENT_LOOP_ID_TOKEN = "ParentLoopIDToken";
        /// <summary>
        /// There are two condition groups, Cond1 and Cond2. Each has two operand pairs, made of a
        /// calc string and a parameter index, plus a condition. The same five values per group
        /// recur for convert items and alt docs.
        /// </summary>
        public const string XML_BSP_ATR_ROW_COND1_CALCSTR1 = "Cond1CalcStr1";
        public const string XML_BSP_ATR_ROW_COND1_PARAM_INDEX1 = "Cond1ParamIndex1";
        public const string XML_BSP_ATR_ROW_COND1_CALC_STR2 = "Cond1CalcStr2";
        public const string XML_BSP_ATR_ROW_COND1_PARAM_INDEX2 = "Cond1ParamIndex2";
        public const string XML_BSP_ATR_ROW_COND1_CONDITION = "Cond1Condition";

        public const string XML_BSP_ATR_ROW_COND2_CALCSTR1 = "Cond2CalcStr1";
        public const string XML_BSP_ATR_ROW_COND2_PARAM_INDEX1 = "Cond2ParamIndex1";
        public const string XML_BSP_ATR_ROW_COND2_CALC_STR2 = "Cond2CalcStr2";
        public const string XML_BSP_ATR_ROW_COND2_PARAM_INDEX2 = "Cond2ParamIndex2";
        public const string XML_BSP_ATR_ROW_COND2_CONDITION = "Cond2Condition";
        /// <summary>
        /// The value ProcessAllLoopEntries stands behind the shorter PROCESS_ALL_LOOPS constant
        /// name.
        /// </summary>
        public const string XML_BSP_ATR_ROW_PROCESS_ALL_LOOPS = "ProcessAllLoopEntries";
        public const string XML_BSP_ATR_ROW_INCLUDE_UNMAPPED_LOOP = "IncludeUnmappedLoop";
        public const string XML_BSP_ATR_ROW_NODE_POSITION = "NodePosition";

        // format rowids nodes
        public const string XML_BSP_ROWIDS = "RowIDs/RowID";
        public const string XML_BSP_NODE_ROWIDS = "RowIDs";
        public const string XML_BSP_NODE_ROWID = "RowID";

        /// <summary>
        /// Each RowID element carries RowIndex, Position and Value attributes. Value is also the
        /// item element name in XML_BSP_NODE_VALUE.
        /// </summary>
        public const string XML_BSP_ATR_ROWID_ROW_INDEX = "RowIndex";
        public const string XML_BSP_ATR_ROWID_POSITION = "Position";
        public const string XML_BSP_ATR_ROWID_VALUE = "Value";

        // format Parameter nodes
        public const string XML_BSP_FORMAT_PARAMETERS = "Parameters/Parameter";
        public const string XML_BSP_NODE_PARAMETERS = "Parameters";
        public const string XML_BSP_NODE_PARAMETER = "Parameter";

        public const string XML_BSP_ATR_PARAMETER_STR_VALUE = "StrValue";
        public const string XML_BSP_ATR_PARAMETER_NUM_VALUE = "NumValue";
        /// <summary>
        /// FunctionType and ParamType are two separate type attributes on a parameter.
        /// </summary>
        public const string XML_BSP_ATR_PARAMETER_FUNCTION_TYPE = "FunctionType";
        public const string XML_BSP_ATR_PARAMETER_PARAM_TYPE = "ParamType";
        /// <summary>
        /// There are five numbered index attributes, ParamIndex1 to ParamIndex5, plus
        /// ParamIndexStr. ParamIndex1 and ParamIndex2 equal the convert-header attribute strings.
        /// </summary>
        public const string XML_BSP_ATR_PARAMETER_PARAM_INDEX1 = "ParamIndex1";
        public const string XML_BSP_ATR_PARAMETER_PARAM_INDEX2 = "ParamIndex2";
        public const string XML_BSP_ATR_PARAMETER_PARAM_INDEX3 = "ParamIndex3";
        public const string XML_BSP_ATR_PARAMETER_PARAM_INDEX4 = "ParamIndex4";
        public const string XML_BSP_ATR_PARAMETER_PARAM_INDEX5 = "ParamIndex5";
        public const string XML_BSP_ATR_PARAMETER_PARAM_INDEX_STR = "ParamIndexStr";

        // format Values nodes
        public const string XML_BSP_FORMAT_VALUES = "Values/Value";
        public const string XML_BSP_NODE_VALUES = "Values";
        public const string XML_BSP_NODE_VALUE = "Value";

        /// <summary>
        /// ID and IDName are distinct attributes, and ID equals XML_BSP_ATR_CONVERT_ITEM_ID. Level
        /// equals XML_BSP_ATR_CONVERT_ITEM_LEVEL.
        /// </summary>
        public const string XML_BSP_ATR_VALUE_CALC_STR = "CalcStr";
        public const string XML_BSP_ATR_VALUE_ID = "ID";
        public const string XML_BSP_ATR_VALUE_ID_NAME = "IDName";
        public const string XML_BSP_ATR_VALUE_LEVEL = "Level";
        public const string XML_BSP_ATR_VALUE_PARAM_INDEX = "ParamIndex";

        // format addresses nodes
        public const string XML_BSP_FORMAT_ADDRESSES = "Addresses/Address";
        public const string XML_BSP_NODE_ADDRESSES = "Addresses";
        public const string XML_BSP_NODE_ADDRESS = "Address";

        public const string XML_BSP_ATR_ADDRESS_TYPE = "AddressType";
        public const string XML_BSP_ATR_ADDRESS_CONVERT_LINES = "ConvertLines";
        public const string XML_BSP_ATR_ADDRESS_USE_MULTI_STORE = "UseMultiStore";

        // format addresses parameters nodes
        public const string XML_BSP_FORMAT_ADDRESS_PARAMETERS = "AddressParameters/AddressParameter";
        public const string XML_BSP_NODE_ADDRESS_PARAMETERS = "AddressParameters";
        public const string XML_BSP_NODE_ADDRESS_PARAMETER = "AddressParameter";

        /// <summary>
        /// ParamIndex and Index are different attribute names, and exact matching does not treat
        /// Index as a suffix of ParamIndex.
        /// </summary>
        public const string XML_BSP_ATR_ADDRESS_PARAMETERS_PARAM_INDEX = "ParamIndex";
        public const string XML_BSP_ATR_ADDRESS_PARAMETERS_COL_NAME = "ColName";
        public const string XML_BSP_ATR_ADDRESS_PARAMETERS_INDEX = "Index";

        // format partners nodes
        public const string XML_BSP_EXPORT_FORMAT_PARTNERS = "FormatPartners/FormatPartner";

        /// <summary>
        /// PartnerName equals XML_BSP_ATR_ROW_LINK_PARTNER_NAME, so the partner and row-link
        /// sections share one attribute name.
        /// </summary>
        public const string XML_BSP_ATR_PARTNER_NAME = "PartnerName";

        // format docs nodes
        public const string XML_BSP_FORMAT_DOCS = "Docs/Doc";
        public const string XML_BSP_NODE_DOCS = "Docs";
        public const string XML_BSP_NODE_DOC = "Doc";

        public const string XML_BSP_ATR_DOC_NAME = "Name";

        // format extra rows nodes
        public const string XML_BSP_FORMAT_EXTRA_ROWS = "ExtraRows/ExtraRow";
        public const string XML_BSP_NODE_EXTRA_ROWS = "ExtraRows";
        public const string XML_BSP_NODE_EXTRA_ROW = "ExtraRow";

        public const string XML_BSP_ATR_EXTRA_ROW_PLACEMENT = "Placement";

        // convert headers nodes
        public const string XML_BSP_FORMAT_CONVERT_HEADERS = "ConvertHeaders/ConvertHeader";
        public const string XML_BSP_NODE_CONVERT_HEADERS = "ConvertHeaders";
        public const string XML_BSP_NODE_CONVERT_HEADER = "ConvertHeader";

        public const string XML_BSP_ATR_CONVERT_HEADERS_CALC_STR1 = "CalcStr1";
        public const string XML_BSP_ATR_CONVERT_HEADERS_PARAM_INDEX1 = "ParamIndex1";
        public const string XML_BSP_ATR_CONVERT_HEADERS_CALC_STR2 = "CalcStr2";
        public const string XML_BSP_ATR_CONVERT_HEADERS_PARAM_INDEX2 = "ParamIndex2";
        public const string XML_BSP_ATR_CONVERT_HEADERS_CONDITION = "Condition";

        // item trans titles nodes
        public const string XML_BSP_FORMAT_ITEM_TRANS_TITLES = "ItemTransTitles/ItemTransTitle";
        public const string XML_BSP_NODE_ITEM_TRANS_TITLES = "ItemTransTitles";
        public const string XML_BSP_NODE_ITEM_TRANS_TITLE = "ItemTransTitle";

        /// <summary>
        /// The attribute values Col and Row are shorter than the ID_COL and ID_ROW constant names.
        /// Row also equals XML_BSP_NODE_ROW and XML_BSP_ATR_ROW_LINK_ROW.
        /// </summary>
        public const string XML_BSP_ATR_ITEM_TRANS_TITLE_ID_NAME = "IDName";
        public const string XML_BSP_ATR_ITEM_TRANS_TITLE_ID_COL = "Col";
        public const string XML_BSP_ATR_ITEM_TRANS_TITLE_ID_ROW = "Row";

        // field conversions nodes
        public const string XML_BSP_FORMAT_FIELD_CONVERSIONS = "FieldConversions/FieldConversion";
        public const string XML_BSP_NODE_FIELD_CONVERSIONS = "FieldConversions";
        public const string XML_BSP_NODE_FIELD_CONVERSION = "FieldConversion";

        public const string XML_BSP_ATR_FIELD_CONVERSION_TITLE = "Title";
        public const string XML_BSP_ATR_FIELD_CONVERSION_CALC_STR = "CalcStr";
        public const string XML_BSP_ATR_FIELD_CONVERSION_PARAM_INDEX = "ParamIndex";

        // convert items nodes
        public const string XML_BSP_FORMAT_CONVERT_ITEMS = "ConvertItems/ConvertItem";
        public const string XML_BSP_NODE_CONVERT_ITEMS = "ConvertItems";
        public const string XML_BSP_NODE_CONVERT_ITEM = "ConvertItem";

        public const string XML_BSP_ATR_CONVERT_ITEM_ID = "ID";
        public const string XML_BSP_ATR_CONVERT_ITEM_PARAM_INDEX = "ParamIndex";
        public const string XML_BSP_ATR_CONVERT_ITEM_CALC_STR = "CalcStr";
        public const string XML_BSP_ATR_CONVERT_ITEM_LEVEL = "Level";
        public const string XML_BSP_ATR_CONVERT_ITEM_ITEM_LEVEL = "ItemLevel";
        /// <summary>
        /// The single-condition attributes CondParamIndex and CondCalcStr sit alongside the two
        /// numbered condition groups below. CondParamIndex and CondCalcStr also appear as alt-doc
        /// attributes.
        /// </summary>
        public const string XML_BSP_ATR_CONVERT_ITEM_ADD_RESULT = "AddResult";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND_PARAM_INDEX = "CondParamIndex";
        public const string XML_BSP_ATR_CONVERT_ITEM_REMOVE_ITEM = "RemoveItem";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND_CALC_STR = "CondCalcStr";

        /// <summary>
        /// These Cond1 and Cond2 values are the same strings as the row condition attributes.
        /// </summary>
        public const string XML_BSP_ATR_CONVERT_ITEM_COND1_CALCSTR1 = "Cond1CalcStr1";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND1_PARAM_INDEX1 = "Cond1ParamIndex1";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND1_CALC_STR2 = "Cond1CalcStr2";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND1_PARAM_INDEX2 = "Cond1ParamIndex2";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND1_CONDITION = "Cond1Condition";

        public const string XML_BSP_ATR_CONVERT_ITEM_COND2_CALCSTR1 = "Cond2CalcStr1";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND2_PARAM_INDEX1 = "Cond2ParamIndex1";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND2_CALC_STR2 = "Cond2CalcStr2";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND2_PARAM_INDEX2 = "Cond2ParamIndex2";
        public const string XML_BSP_ATR_CONVERT_ITEM_COND2_CONDITION = "Cond2Condition";

        /// <summary>
        /// SubLoop also names the column attribute XML_BSP_ATR_COLUMN_SUB_LOOP.
        /// </summary>
        public const string XML_BSP_ATR_CONVERT_ITEM_SUB_LOOP = "SubLoop";

        // alt docs nodes
        public const string XML_BSP_FORMAT_ALT_DOCS = "AltDocs/AltDoc";
        public const string XML_BSP_NODE_ALT_DOCS = "AltDocs";
        public const string XML_BSP_NODE_ALT_DOC = "AltDoc";

        public const string XML_BSP_ATR_ALT_DOC_COND_PARAM_INDEX = "CondParamIndex";
        public const string XML_BSP_ATR_ALT_DOC_COND_CALC_STR = "CondCalcStr";
        /// <summary>
        /// FormatName and FormatIndex are two separate attributes on an alt doc.
        /// </summary>
        public const string XML_BSP_ATR_ALT_DOC_FORMAT_NAME = "FormatName";
        public const string XML_BSP_ATR_ALT_DOC_FORMAT_INDEX = "FormatIndex";

        /// <summary>
        /// These condition groups repeat the row and convert-item Cond1/Cond2 strings.
        /// </summary>
        public const string XML_BSP_ATR_ALT_DOC_COND1_CALCSTR1 = "Cond1CalcStr1";
        public const string XML_BSP_ATR_ALT_DOC_COND1_PARAM_INDEX1 = "Cond1ParamIndex1";
        public const string XML_BSP_ATR_ALT_DOC_COND1_CALC_STR2 = "Cond1CalcStr2";
        public const string XML_BSP_ATR_ALT_DOC_COND1_PARAM_INDEX2 = "Cond1ParamIndex2";
        public const string XML_BSP_ATR_ALT_DOC_COND1_CONDITION = "Cond1Condition";

        public const string XML_BSP_ATR_ALT_DOC_COND2_CALCSTR1 = "Cond2CalcStr1";
        public const string XML_BSP_ATR_ALT_DOC_COND2_PARAM_INDEX1 = "Cond2ParamIndex1";
        public const string XML_BSP_ATR_ALT_DOC_COND2_CALC_STR2 = "Cond2CalcStr2";
        public const string XML_BSP_ATR_ALT_DOC_COND2_PARAM_INDEX2 = "Cond2ParamIndex2";
        public const string XML_BSP_ATR_ALT_DOC_COND2_CONDITION = "Cond2Condition";

        // row links nodes
        public const string XML_BSP_FORMAT_ROW_LINKS = "RowLinks/RowLink";
        public const string XML_BSP_NODE_ROW_LINKS = "RowLinks";
        public const string XML_BSP_NODE_ROW_LINK = "RowLink";

        /// <summary>
        /// Each row link carries Row, Link and PartnerName attributes.
        /// </summary>
        public const string XML_BSP_ATR_ROW_LINK_ROW = "Row";
        public const string XML_BSP_ATR_ROW_LINK_LINK = "Link";
        public const string XML_BSP_ATR_ROW_LINK_PARTNER_NAME = "PartnerName";

        // lookups nodes
        public const string XML_BSP_FORMAT_LOOKUPS = "//Lookups/Lookup";
        public const string XML_BSP_NODE_LOOKUPS = "Lookups";
        public const string XML_BSP_NODE_LOOKUP = "Lookup";

        /// <summary>
        /// ExtData and IntData are shorter values than the EXTERNAL_DATA and INTERNAL_DATA constant
        /// names suggest. Type equals the format element name XML_BSP_NODE_FORMAT_TYPE.
        /// </summary>
        public const string XML_BSP_ATR_LOOKUP_TITLE = "Title";
        public const string XML_BSP_ATR_LOOKUP_EXTERNAL_DATA = "ExtData";
        public const string XML_BSP_ATR_LOOKUP_INTERNAL_DATA = "IntData";
        public const string XML_BSP_ATR_LOOKUP_TABLE_TYPE = "TableType";
        public const string XML_BSP_ATR_LOOKUP_NOTE = "Note";
        public const string XML_BSP_ATR_LOOKUP_TYPE = "Type";

        // partner formulas nodes
        public const string XML_BSP_FORMAT_PARTNER_FORMULAS = "//PartnerFormulas/PartnerFormula";
        public const string XML_BSP_NODE_PARTNER_FORMULAS = "PartnerFormulas";
        public const string XML_BSP_NODE_PARTNER_FORMULA = "PartnerFormula";
        /// <summary>
        /// These values equal XML_BSP_ATR_COLUMN_ATTRIBUTE_NAME and
        /// XML_BSP_ATR_COLUMN_ATTRIBUTE_VALUE. The constant names use an ATTR prefix where the rest
        /// of the class uses ATR.
        /// </summary>
        public const string XML_BSP_ATTR_NAME = "AttributeName";
        public const string XML_BSP_ATTR_VALUE = "AttributeValue";
    }
}
