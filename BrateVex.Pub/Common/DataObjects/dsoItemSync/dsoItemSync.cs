/*
 * Item rows loaded by column name into typed properties. Price is the only property that is not a
 * string.
 */
namespace BrateVex.Pub.Common.DataObjects.dsoItemSync
{
    /// <summary>The accounting system's item catalog, for mapping items to a partner's items.</summary>
    public class dsoItemSync : DataSetObject
    {
        public DataTableObject<droItems> Items { get; set; } = new();
    }

    public class droItems : DataRowObject
    {
        public string ItemNumber { get => Get<string>(); set => Set(value); }
        public string Description { get => Get<string>(); set => Set(value); }
        public string UnitOfMeasure { get => Get<string>(); set => Set(value); }
        public string UPC { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Because Price is nullable, a missing price stays null instead of becoming 0.
        /// </summary>
        public decimal? Price { get => Get<decimal?>(); set => Set(value); }
    }
}
