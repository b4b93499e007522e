namespace BrateVex.Pub.Common.DataObjects
{
    /// <summary>Element and attribute names of the framework's transaction and account XML.</summary>
    public static class dsoImportFormItems
    {
        public const string ACCOUNT_ID = "AccountID";
        public const string FORMAT_NAME = "FormatName";
        public const string ACCOUNTS = "Accounts";
        public const string PARTNER_CONFIG_ID = "PartnerConfigID";
        public const string CONFIGURATION = "Configuration";
    }
}
