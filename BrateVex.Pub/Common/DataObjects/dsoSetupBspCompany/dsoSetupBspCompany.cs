namespace BrateVex.Pub.Common.DataObjects.dsoSetupBspCompany
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoSetupBspCompany : DataSetObject { }
}
