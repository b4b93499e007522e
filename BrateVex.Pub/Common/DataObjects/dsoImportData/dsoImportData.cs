using BrateVex.Pub.Common.DataObjects.dsoTransactionList;

namespace BrateVex.Pub.Common.DataObjects.dsoImportData
{
    /// <summary>An import reply: its activity log ids and, for cloud scheduled imports, the id of the next batch.</summary>
    public class dsoImportData : DataSetObject
    {
        public DataTableObject<droSysIntActLogId> SysIntActLogId { get; set; } = new();
        public DataTableObject<droCloudSchedReturnData> CloudSchedReturnData { get; set; } = new();
    }

    public class droCloudSchedReturnData : DataRowObject
    {
        public string ImportRequesDataTempID { get => Get<string>(); set => Set(value); }
    }
}
