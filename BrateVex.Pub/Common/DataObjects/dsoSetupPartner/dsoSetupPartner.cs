namespace BrateVex.Pub.Common.DataObjects.dsoSetupPartner
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoSetupPartner : DataSetObject { }
}
