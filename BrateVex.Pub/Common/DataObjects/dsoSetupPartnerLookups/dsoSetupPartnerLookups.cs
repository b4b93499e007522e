namespace BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLookups
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoSetupPartnerLookups : DataSetObject { }
}
