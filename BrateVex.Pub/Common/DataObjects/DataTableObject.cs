/*
 * A typed table that tracks changes. Add marks a row modified, Delete moves a row into
 * DeletedRows, and Modified is true when any live row is modified or any row has been deleted.
 * Load rebuilds the rows from a DataTable: it maps columns onto row properties of the same name
 * and converts each cell with ConvertValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace BrateVex.Pub.Common.DataObjects
{
    /// <summary>
    /// A typed table: the live rows, the rows deleted since the last reset, and the modified state.
    /// </summary>
    public class DataTableObject<TRow> : IDataTableObject where TRow : DataRowObject, new()
    {
        public List<TRow> Rows { get; set; } = new List<TRow>();
        public List<TRow> DeletedRows { get; set; } = new List<TRow>();

        public int Count => Rows.Count;
        public TRow this[int index] => Rows[index];

        public void Add(TRow row)
        {
            row.Modified = true;
            Rows.Add(row);
        }

        /// <summary>Removes the row from Rows and keeps it in DeletedRows.</summary>
        public void Delete(TRow row)
        {
            // Only a row that was in Rows is recorded, so deleting the same row twice adds it to
            // DeletedRows once.
            if (Rows.Remove(row))
                DeletedRows.Add(row);
        }

        /// <summary>True when a row was changed, added or deleted. Setting false resets every row and forgets deleted rows.</summary>
        [IgnoreDataMember]
        public bool Modified
        {
            // Deleting a single unchanged row is enough to make this true.
            get { return Rows.Any(r => r.Modified) || DeletedRows.Count > 0; }
            set
            {
                foreach (TRow row in Rows)
                    row.Modified = value;
                // Setting true marks every live row but leaves DeletedRows as it is.
                if (!value)
                    DeletedRows.Clear();
            }
        }

        void IDataTableObject.Load(DataTable dt, bool bMarkModified)
        {
            Rows.Clear();
            DeletedRows.Clear();
            // Indexers and read-only properties are excluded, and so are properties with no
            // matching column.
            PropertyInfo[] props = typeof(TRow).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && dt.Columns.Contains(p.Name)).ToArray();
            foreach (DataRow dr in dt.Rows)
            {
                var row = new TRow();
                foreach (PropertyInfo pi in props)
                {
                    object value = dr[pi.Name];
                    // A DBNull cell leaves the property at its default, for example null for a
                    // decimal?.
                    if (value != DBNull.Value)
                        pi.SetValue(row, ConvertValue(value, pi.PropertyType));
                }
                // pi.SetValue goes through Set, which marks the row modified, so the flag is reset
                // here.
                row.Modified = bMarkModified;
                Rows.Add(row);
            }
        }

        private static object ConvertValue(object value, Type type)
        {
            // Nullable targets convert to their underlying type: decimal? becomes decimal.
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(value))
                return value;
            string s = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (t == typeof(string))
                return s;
            // Lowercasing lets the DataSet's "True" parse, since XmlConvert accepts only "true",
            // "false", "1" and "0".
            if (t == typeof(bool))
                return XmlConvert.ToBoolean(s.Trim().ToLowerInvariant());
            if (t == typeof(DateTime))
                return XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.RoundtripKind);
            if (t == typeof(Guid))
                return new Guid(s);
            if (t.IsEnum)
                return Enum.Parse(t, s);
            // The conversion uses the invariant culture, so "12.50" becomes 12.50 whatever the
            // machine's culture is.
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }
}
