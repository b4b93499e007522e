namespace BrateVex.Pub.Common.DataObjects.dsoSetupTxn
{
    /// <summary>A data object the platform sends in a Response; this service passes it on.</summary>
    public class dsoSetupTxn : DataSetObject { }
}
