namespace BrateVex.Pub.Common.DataObjects.dsoExportData
{
    /// <summary>
    /// The rendered export documents, one row per file. It is a transaction list as well (the
    /// status update reads its activity log ids through that type).
    /// </summary>
    public class dsoExportData : dsoTransactionList.dsoTransactionList
    {
        public DataTableObject<global::BrateVex.Pub.Common.DataObjects.dsoExportData.droExportData> ExportData { get; set; } = new();

        public class droExportData : DataRowObject
        {
            public string FileGuid { get => Get<string>(); set => Set(value); }
            public int BspCompanyID { get => Get<int>(); set => Set(value); }
            public int BspPlugInID { get => Get<int>(); set => Set(value); }
            /// <summary>1 = integrated through the framework; otherwise a flat file.</summary>
            public int IntegrationType { get => Get<int>(); set => Set(value); }
            public string MainData { get => Get<string>(); set => Set(value); }
            public string DetailData { get => Get<string>(); set => Set(value); }
            public string FrameworkConfig { get => Get<string>(); set => Set(value); }
            public bool FlatFileFormatFailed { get => Get<bool>(); set => Set(value); }
            public bool UseUniqueExportFileName { get => Get<bool>(); set => Set(value); }
            public string ExportFileName { get => Get<string>(); set => Set(value); }
            public string ExportFileNamePartsDelimiter { get => Get<string>(); set => Set(value); }
            public string ExportFileExt { get => Get<string>(); set => Set(value); }
        }
    }

    public class droExportData : dsoExportData.droExportData { }
}
