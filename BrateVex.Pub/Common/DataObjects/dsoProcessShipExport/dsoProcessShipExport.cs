namespace BrateVex.Pub.Common.DataObjects.dsoProcessShipExport
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoProcessShipExport : DataSetObject { }
}
