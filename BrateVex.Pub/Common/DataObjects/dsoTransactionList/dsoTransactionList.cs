namespace BrateVex.Pub.Common.DataObjects.dsoTransactionList
{
    /// <summary>
    /// The companies of a user with their plug-in header, framework configuration, export/import
    /// settings, the partner framework configurations, the account table and the activity log ids.
    /// The row classes are nested here (callers write dsoTransactionList.droBspCompanys) and the
    /// rows in the tables are their namespace-level subclasses.
    /// </summary>
    public class dsoTransactionList : DataSetObject
    {
        public DataTableObject<global::BrateVex.Pub.Common.DataObjects.dsoTransactionList.droBspCompanys> BspCompanys { get; set; } = new();
        public DataTableObject<global::BrateVex.Pub.Common.DataObjects.dsoTransactionList.droFrameworkConfiguration> FrameworkConfiguration { get; set; } = new();
        public DataTableObject<droSysIntActLogId> SysIntActLogId { get; set; } = new();
        public DataTableObject<droCompanysIDs> CompanysIDs { get; set; } = new();
        public DataTableObject<droIntegrationFormats> IntegrationFormats { get; set; } = new();

        public class droBspCompanys : DataRowObject
        {
            public int BspCompanyID { get => Get<int>(); set => Set(value); }
            public string CompanyName { get => Get<string>(); set => Set(value); }
            public string BSPName { get => Get<string>(); set => Set(value); }
            public string PlugInHeader { get => Get<string>(); set => Set(value); }
            public string FrameworkConfig { get => Get<string>(); set => Set(value); }
            public int DefaultEncoding { get => Get<int>(); set => Set(value); }
            public string ExportFileNetworkPath { get => Get<string>(); set => Set(value); }
            public int FlatFileFormats { get => Get<int>(); set => Set(value); }
            public string ShippingExportNetworkPath { get => Get<string>(); set => Set(value); }
            public bool ShippingPromptOnExportDirClear { get => Get<bool>(); set => Set(value); }
            public bool ShippingUseUniqueExportFileName { get => Get<bool>(); set => Set(value); }
            public bool ImportFlatFileBatchingEnabled { get => Get<bool>(); set => Set(value); }
            public int ImportFlatFileBatchSize { get => Get<int>(); set => Set(value); }
            public bool PromptOnExportDirClear { get => Get<bool>(); set => Set(value); }
            /// <summary>Where flat import files are taken from: 0/1 the local folder, 2/3 the network folder (0/2 ask for the files, 1/3 take all).</summary>
            public int ImportFileSelection { get => Get<int>(); set => Set(value); }
            public string ImportFileLocalPath { get => Get<string>(); set => Set(value); }
            public string ImportFileNetworkPath { get => Get<string>(); set => Set(value); }
            public string ShippingImportNetworkPath { get => Get<string>(); set => Set(value); }
            public string LabelingLaunchPath { get => Get<string>(); set => Set(value); }
            public string LabelingExportNetworkPath { get => Get<string>(); set => Set(value); }
        }

        public class droFrameworkConfiguration : DataRowObject
        {
            public int PartnerConfigID { get => Get<int>(); set => Set(value); }
            public int? BspFormatID { get => Get<int?>(); set => Set(value); }
            public int? FormatConfigID { get => Get<int?>(); set => Set(value); }
            public string FormatName { get => Get<string>(); set => Set(value); }
            public string FrameworkConfig { get => Get<string>(); set => Set(value); }
        }
    }

    public class droBspCompanys : dsoTransactionList.droBspCompanys { }

    public class droFrameworkConfiguration : dsoTransactionList.droFrameworkConfiguration { }

    /// <summary>An integration activity log id; shared by the import, export and transaction list replies.</summary>
    public class droSysIntActLogId : DataRowObject
    {
        public int SysIntActLogId { get => Get<int>(); set => Set(value); }
    }

    /// <summary>CompanyIDs holds the account table as XML: _x0040_AccountTable elements with EDIPartnerName, BspCompanyID and PartnerConfigID.</summary>
    public class droCompanysIDs : DataRowObject
    {
        public string CompanyIDs { get => Get<string>(); set => Set(value); }
    }

    public class droIntegrationFormats : DataRowObject
    {
        public bool FlatFile { get => Get<bool>(); set => Set(value); }
        public string NameExtension { get => Get<string>(); set => Set(value); }
    }
}
