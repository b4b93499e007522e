using System.Data;

namespace BrateVex.Pub.Common.DataObjects
{
    /// <summary>What DataSetObject.Load needs of a typed table.</summary>
    public interface IDataTableObject
    {
        void Load(DataTable dt, bool bMarkModified);
    }
}
