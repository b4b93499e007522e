namespace BrateVex.Pub.Common.DataObjects.dsoCompanyCounters
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoCompanyCounters : DataSetObject { }
}
