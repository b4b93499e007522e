/*
 * Builds a typed ADO.NET DataSet by hand for one table of session rows. The constructor adds the
 * table, and the table defines its columns and primary key. The DataTable overrides make NewRow,
 * Clone and Copy yield typed rows and tables. AddttcSsnSessionRow fills every column in
 * constructor order and leaves SessionId to the auto-increment.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.DataSets
{
	/// <summary>
	/// Typed DataSet holding one user session in table ttcSsnSession. SessionId is an
	/// auto-increment column seeded at -1 and stepping by -1, so a new row gets -1.
	/// </summary>
	[Serializable]
	public class TDSSession : DataSet
	{
		public TDSSession()
		{
			DataSetName = "TDSSession";
			Tables.Add(new ttcSsnSessionDataTable());
		}

		protected TDSSession(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ttcSsnSessionDataTable ttcSsnSession
		{
			// Looks the table up by name on each call. The cast holds for a set built by the
			// constructor, which adds a ttcSsnSessionDataTable under this name.
			get { return (ttcSsnSessionDataTable)Tables["ttcSsnSession"]; }
		}

		[Serializable]
		public class ttcSsnSessionDataTable : DataTable
		{
			public ttcSsnSessionDataTable() : base("ttcSsnSession")
			{
				DataColumn id = Columns.Add("SessionId", typeof(int));
				// A seed of -1 with a step of -1 makes ids count down. The first new row gets -1
				// and the next -2, so ids made here are always negative.
				id.AutoIncrement = true;
				id.AutoIncrementSeed = -1;
				id.AutoIncrementStep = -1;
				Columns.Add("UserId", typeof(int));
				Columns.Add("UserName", typeof(string));
				Columns.Add("CreateTime", typeof(DateTime));
				Columns.Add("LastAccess", typeof(DateTime));
				Columns.Add("Expired", typeof(bool));
				Columns.Add("TimeOutDur", typeof(int));
				Columns.Add("SessionData", typeof(string));
				Columns.Add("CustProfileId", typeof(int));
				Columns.Add("ConnectionString", typeof(string));
				Columns.Add("HJSession", typeof(string));
				Columns.Add("DWConnectionString", typeof(string));
				Columns.Add("LocalizationLanguageID", typeof(string));
				// With SessionId as primary key, the table rejects a second row with the same id,
				// and Rows.Find can look a session up by it.
				PrimaryKey = new[] { id };
			}

			protected ttcSsnSessionDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}

			public ttcSsnSessionRow this[int index]
			{
				get { return (ttcSsnSessionRow)Rows[index]; }
			}

			public ttcSsnSessionRow AddttcSsnSessionRow(int UserId, string UserName, DateTime CreateTime, DateTime LastAccess, bool Expired, int TimeOutDur, string SessionData, int CustProfileId, string ConnectionString, string HJSession, string DWConnectionString, string LocalizationLanguageID)
			{
				// NewRow builds its row through NewRowFromBuilder below, so this cast holds.
				ttcSsnSessionRow row = (ttcSsnSessionRow)NewRow();
				// The leading null fills the SessionId slot, and ItemArray skips null entries, so
				// the row keeps its generated id. For the same reason, a null string argument
				// leaves its column DBNull. The values must follow the column order of the
				// constructor.
				row.ItemArray = new object[] { null, UserId, UserName, CreateTime, LastAccess, Expired, TimeOutDur, SessionData, CustProfileId, ConnectionString, HJSession, DWConnectionString, LocalizationLanguageID };
				Rows.Add(row);
				return row;
			}

			/// <summary>
			/// GetRowType and NewRowFromBuilder together make the table create ttcSsnSessionRow
			/// instead of plain DataRow, which the indexer and AddttcSsnSessionRow cast to.
			/// </summary>
			protected override Type GetRowType()
			{
				return typeof(ttcSsnSessionRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ttcSsnSessionRow(builder);
			}

			/// <summary>
			/// Clone and Copy obtain their new table through this override, so the result is a
			/// ttcSsnSessionDataTable as well.
			/// </summary>
			protected override DataTable CreateInstance()
			{
				return new ttcSsnSessionDataTable();
			}
		}

		public class ttcSsnSessionRow : DataRow
		{
			internal ttcSsnSessionRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// Each getter casts the stored value directly, so reading a column that still holds
			/// DBNull throws InvalidCastException.
			/// </summary>
			public int SessionId { get { return (int)this["SessionId"]; } set { this["SessionId"] = value; } }
			public int UserId { get { return (int)this["UserId"]; } set { this["UserId"] = value; } }
			public string UserName { get { return (string)this["UserName"]; } set { this["UserName"] = value; } }
			public DateTime CreateTime { get { return (DateTime)this["CreateTime"]; } set { this["CreateTime"] = value; } }
			public DateTime LastAccess { get { return (DateTime)this["LastAccess"]; } set { this["LastAccess"] = value; } }
			public bool Expired { get { return (bool)this["Expired"]; } set { this["Expired"] = value; } }
			public int TimeOutDur { get { return (int)this["TimeOutDur"]; } set { this["TimeOutDur"] = value; } }
			public string SessionData { get { return (string)this["SessionData"]; } set { this["SessionData"] = value; } }
			public int CustProfileId { get { return (int)this["CustProfileId"]; } set { this["CustProfileId"] = value; } }
			public string ConnectionString { get { return (string)this["ConnectionString"]; } set { this["ConnectionString"] = value; } }
			public string HJSession { get { return (string)this["HJSession"]; } set { this["HJSession"] = value; } }
			public string DWConnectionString { get { return (string)this["DWConnectionString"]; } set { this["DWConnectionString"] = value; } }
			public string LocalizationLanguageID { get { return (string)this["LocalizationLanguageID"]; } set { this["LocalizationLanguageID"] = value; } }
		}
	}
}
