namespace BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners
{
    /// <summary>The accounting system's customer/vendor accounts, for setting up EDI partners.</summary>
    public class dsoFrameworkPartners : DataSetObject
    {
        public DataTableObject<droPartners> Partners { get; set; } = new();
    }

    public class droPartners : DataRowObject
    {
        public string AccountID { get => Get<string>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }
}
