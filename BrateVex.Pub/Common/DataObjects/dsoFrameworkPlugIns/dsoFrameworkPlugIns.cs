namespace BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns
{
    /// <summary>The framework plug-in of a partner's company (header and configuration) and the formats of its setup lists.</summary>
    public class dsoFrameworkPlugIns : DataSetObject
    {
        public DataTableObject<droFrameworkPlugIns> FrameworkPlugIns { get; set; } = new();
        public DataTableObject<droSetupFormats> SetupFormats { get; set; } = new();
    }

    public class droFrameworkPlugIns : DataRowObject
    {
        public int PartnerConfigID { get => Get<int>(); set => Set(value); }
        public int BspCompanyID { get => Get<int>(); set => Set(value); }
        public string PlugInHeader { get => Get<string>(); set => Set(value); }
        public string FrameworkConfig { get => Get<string>(); set => Set(value); }
    }

    /// <summary>The format (field list) the framework uses for one setup list: Addresses, Items or Partners.</summary>
    public class droSetupFormats : DataRowObject
    {
        public string ListName { get => Get<string>(); set => Set(value); }
        public string Format { get => Get<string>(); set => Set(value); }
    }
}
