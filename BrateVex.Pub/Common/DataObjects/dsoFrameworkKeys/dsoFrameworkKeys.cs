namespace BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys
{
    /// <summary>One page of framework keys (accounting system keys) with the platform transaction id each is known under.</summary>
    public class dsoFrameworkKeys : DataSetObject
    {
        public DataTableObject<droFrameworkKeys> FrameworkKeys { get; set; } = new();
        public int PageNumber { get; set; }
        public int TotalPages { get; set; }
    }

    public class droFrameworkKeys : DataRowObject
    {
        public string FrameworkKey { get => Get<string>(); set => Set(value); }
        public int TransactionID { get => Get<int>(); set => Set(value); }
    }
}
