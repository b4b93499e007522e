using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.DataObjects
{
    /// <summary>
    /// Base of the dro rows. The column values are kept by name; setting one marks the row Modified.
    /// </summary>
    public class DataRowObject
    {
        private Dictionary<string, object> _values;

        [IgnoreDataMember]
        public bool Modified { get; set; }

        protected T Get<T>([CallerMemberName] string column = null)
        {
            object value;
            return _values != null && _values.TryGetValue(column, out value) && value != null ? (T)value : default(T);
        }

        protected void Set<T>(T value, [CallerMemberName] string column = null)
        {
            (_values ??= new Dictionary<string, object>())[column] = value;
            Modified = true;
        }

        /// <summary>A row received over the wire is unchanged.</summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Modified = false;
        }
    }
}
