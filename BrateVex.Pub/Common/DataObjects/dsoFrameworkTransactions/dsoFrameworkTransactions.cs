/*
 * Three typed tables loaded by name from a DataSet, plus two plain settings carried beside them.
 */
namespace BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions
{
    /// <summary>The accounting system's transactions that can be imported, the saved search and the company configuration.</summary>
    public class dsoFrameworkTransactions : DataSetObject
    {
        public DataTableObject<droTransactions> Transactions { get; set; } = new();
        public DataTableObject<droSearchData> SearchData { get; set; } = new();
        public DataTableObject<droBspCompany> BspCompany { get; set; } = new();
        /// <summary>
        /// These are plain properties, not IDataTableObject tables, so DataSetObject.Load never
        /// fills them.
        /// </summary>
        public bool DoAsyncImport { get; set; }
        public string AsyncEventName { get; set; }
    }

    public class droTransactions : DataRowObject
    {
        public string TransactionKey { get => Get<string>(); set => Set(value); }
        public string TransactionType { get => Get<string>(); set => Set(value); }
        public string TransactionID { get => Get<string>(); set => Set(value); }
        public string TransactionStatus { get => Get<string>(); set => Set(value); }
    }

    public class droSearchData : DataRowObject
    {
        /// <summary>
        /// Load converts the cell text with Convert.ChangeType, for example "2" becomes 2. An empty
        /// cell leaves 0.
        /// </summary>
        public int ImportProcessingMode { get => Get<int>(); set => Set(value); }
        public string SearchValues { get => Get<string>(); set => Set(value); }
    }

    public class droBspCompany : DataRowObject
    {
        /// <summary>
        /// The table is loaded as a list of rows, so a single configuration is read from its rows.
        /// </summary>
        public string FrameworkConfig { get => Get<string>(); set => Set(value); }
    }
}
