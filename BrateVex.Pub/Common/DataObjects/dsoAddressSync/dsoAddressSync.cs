/*
 * Address rows loaded by name from an inferred DataSet table into typed string properties.
 */
namespace BrateVex.Pub.Common.DataObjects.dsoAddressSync
{
    /// <summary>The accounting system's addresses, for mapping them to a partner's addresses.</summary>
    public class dsoAddressSync : DataSetObject
    {
        /// <summary>
        /// The property name must equal the DataSet table name "Addresses", or DataSetObject.Load
        /// skips it.
        /// </summary>
        public DataTableObject<droAddresses> Addresses { get; set; } = new();
    }

    public class droAddresses : DataRowObject
    {
        /// <summary>
        /// CallerMemberName makes the property name the storage key, and it matches the column Load
        /// maps. An unset value reads as null.
        /// </summary>
        public string AccountID { get => Get<string>(); set => Set(value); }
        public string AddressID { get => Get<string>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Address1 { get => Get<string>(); set => Set(value); }
        public string Address2 { get => Get<string>(); set => Set(value); }
        public string City { get => Get<string>(); set => Set(value); }
        public string State { get => Get<string>(); set => Set(value); }
        public string PostalCode { get => Get<string>(); set => Set(value); }
        public string Country { get => Get<string>(); set => Set(value); }
    }
}
