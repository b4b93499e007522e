using System;
using System.Data;
using System.Reflection;

namespace BrateVex.Pub.Common.DataObjects
{
    /// <summary>
    /// Base of the dso data objects that travel in Request/Response (UserControlData.ControlData).
    /// Each table is a public DataTableObject property named like the table.
    /// </summary>
    public class DataSetObject
    {
        /// <summary>
        /// Loads the tables that DataSet.ReadXml inferred into the typed tables of the same name
        /// (columns onto row properties of the same name). Tables the DataSet lacks are kept.
        /// bMarkModified tells whether the loaded rows count as modified.
        /// </summary>
        public void Load(DataSet ds, bool bMarkModified)
        {
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                if (!typeof(IDataTableObject).IsAssignableFrom(pi.PropertyType) || !pi.CanWrite || !ds.Tables.Contains(pi.Name))
                    continue;
                var table = (IDataTableObject)(pi.GetValue(this) ?? Activator.CreateInstance(pi.PropertyType));
                table.Load(ds.Tables[pi.Name], bMarkModified);
                pi.SetValue(this, table);
            }
        }
    }
}
