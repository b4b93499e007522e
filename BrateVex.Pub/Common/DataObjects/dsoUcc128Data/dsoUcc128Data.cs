namespace BrateVex.Pub.Common.DataObjects.dsoUcc128Data
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoUcc128Data : DataSetObject { }
}
