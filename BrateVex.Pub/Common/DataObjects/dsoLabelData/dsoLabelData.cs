namespace BrateVex.Pub.Common.DataObjects.dsoLabelData
{
    /// <summary>The label data rendered for a label export, one file a row.</summary>
    public class dsoLabelData : DataSetObject
    {
        public DataTableObject<droLabelData> LabelData { get; set; } = new();
    }

    public class droLabelData : DataRowObject
    {
        public int BspCompanyID { get => Get<int>(); set => Set(value); }
        public string LabelFileName { get => Get<string>(); set => Set(value); }
        public string LabelData { get => Get<string>(); set => Set(value); }
    }
}
