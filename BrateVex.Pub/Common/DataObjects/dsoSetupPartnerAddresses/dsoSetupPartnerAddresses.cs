namespace BrateVex.Pub.Common.DataObjects.dsoSetupPartnerAddresses
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoSetupPartnerAddresses : DataSetObject { }
}
