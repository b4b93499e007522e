namespace BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners
{
    /// <summary>The EDI partner names of a company with their partner configuration ids.</summary>
    public class dsoFrameworkEdiPartners : DataSetObject
    {
        public DataTableObject<droBspCompanyEdiPartners> BspCompanyEdiPartners { get; set; } = new();

        public class droBspCompanyEdiPartners : DataRowObject
        {
            public string EDIPartnerName { get => Get<string>(); set => Set(value); }
            public int PartnerConfigID { get => Get<int>(); set => Set(value); }
        }
    }
}
