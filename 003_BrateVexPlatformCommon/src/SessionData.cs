/*
 * Wraps a one-row session table inside a TDSSession dataset and exposes its columns as typed
 * properties. The constructors either build a new dataset with one row, stamped with the current
 * UTC time for both time fields, or take an existing dataset as it is. Every property reads and
 * writes row 0 of ttcSsnSession directly. If a wrapped dataset has no rows, every accessor fails,
 * and any change is seen by anything else holding the same dataset.
 */
using System;
using BrateVex.Pub.Common.DataSets;

namespace BrateVex.Platform.Common
{
	[Serializable]
	public class SessionData
	{
		/// <summary>
		/// Backing dataset; all properties go through its first session row.
		/// </summary>
		TDSSession _sessionData;
		public SessionData(int ProfileId, string UserName, string ConnectionString, string HJSession = "", string sDWConnectionStr = "",string sLanguageID="")
		{
			_sessionData = new TDSSession();
			_sessionData.ttcSsnSession.AddttcSsnSessionRow(1, UserName, DateTime.UtcNow, DateTime.UtcNow, false, 120, "", ProfileId, ConnectionString, HJSession, sDWConnectionStr, sLanguageID);
            // Checked after the row is added. A name such as "AsyncUser7" whose row session id
            // reads -1 gets -2 instead; other names keep the row's value.
            if (!string.IsNullOrEmpty(UserName) && UserName.Contains("AsyncUser") && SessionId == -1)
            {
                SessionId = -2;
            }
        }

		public SessionData(int ProfileId, int SessionId, string UserName, string ConnectionString, string HJSession = "", string sDWConnectionStr = "",string sLanguageID="")
		{
			_sessionData = new TDSSession();
			_sessionData.ttcSsnSession.AddttcSsnSessionRow(1, UserName, DateTime.UtcNow, DateTime.UtcNow, false, 120, "", ProfileId, ConnectionString, HJSession, sDWConnectionStr, sLanguageID);
			// Set after the row exists, so the given id replaces the one the row was created with.
			this.SessionId = SessionId;
		}
        public SessionData(int ProfileId, int SessionId, string ConnectionString, string HJSession = "", string sDWConnectionStr = "", string sLanguageID = "")
        {
            _sessionData = new TDSSession();
            // Builds the same row as the other constructors but with an empty user name.
            _sessionData.ttcSsnSession.AddttcSsnSessionRow(1, "", DateTime.UtcNow, DateTime.UtcNow, false, 120, "", ProfileId, ConnectionString, HJSession, sDWConnectionStr, sLanguageID);
            this.SessionId = SessionId;
        }
		public SessionData(TDSSession sessionData)
		{
			// Keeps the caller's dataset instance without copying it, so edits made through either
			// reference are shared.
			_sessionData = sessionData;
		}
		public SessionData(TDSSession sessionData, string ConnectionString)
		{
			_sessionData = sessionData;
			// Writes into row 0 of the passed dataset, so that dataset must already hold at least
			// one session row.
			this.ConnectionString = ConnectionString;
		}

		public string UserName
		{
			get	{return _sessionData.ttcSsnSession[0].UserName;}
			set	{_sessionData.ttcSsnSession[0].UserName = value;}
		}
		public string LanguageID
		{
			get	{return _sessionData.ttcSsnSession[0].LocalizationLanguageID;}
			set	{_sessionData.ttcSsnSession[0].LocalizationLanguageID = value;}
		}
		public int UserId
		{
			get	{return _sessionData.ttcSsnSession[0].UserId;}
			set {_sessionData.ttcSsnSession[0].UserId = value;}
		}
		
		public int ProfileId
		{
			get	{return _sessionData.ttcSsnSession[0].CustProfileId;	}
			set	{_sessionData.ttcSsnSession[0].CustProfileId = value; }
		}
		
		public int SessionId
		{
			get	{return _sessionData.ttcSsnSession[0].SessionId;	}
			set	{_sessionData.ttcSsnSession[0].SessionId = value;}
		}
		public string HJSession
		{
			get	{return _sessionData.ttcSsnSession[0].HJSession;}
			set	{_sessionData.ttcSsnSession[0].HJSession = value;}
		}

		public bool Expired
		{
			get	{return _sessionData.ttcSsnSession[0].Expired;}
			set	{_sessionData.ttcSsnSession[0].Expired = value;}
		}
		public DateTime CreateTime
		{
			get	{return _sessionData.ttcSsnSession[0].CreateTime;}
			set	{_sessionData.ttcSsnSession[0].CreateTime = value;}
		}
		public DateTime LastAccess
		{
			get	{return _sessionData.ttcSsnSession[0].LastAccess;}
			set	{_sessionData.ttcSsnSession[0].LastAccess = value;}
		}
		public int TimeOutDurration
		{
			get	{return _sessionData.ttcSsnSession[0].TimeOutDur;}
			set	{_sessionData.ttcSsnSession[0].TimeOutDur = value;}
		}
		public string Data
		{
			get	{return _sessionData.ttcSsnSession[0].SessionData;}
			set	{_sessionData.ttcSsnSession[0].SessionData = value;}
		}
		public string ConnectionString
		{
			get {return _sessionData.ttcSsnSession[0].ConnectionString;}
			set {_sessionData.ttcSsnSession[0].ConnectionString = value;}
		}
		public string DWConnectionString
		{
			get {return _sessionData.ttcSsnSession[0].DWConnectionString;}
			set {_sessionData.ttcSsnSession[0].DWConnectionString = value;}
		}
		/// <summary>
		/// Setting this swaps the whole dataset, and every property afterward reads row 0 of the
		/// new one.
		/// </summary>
		public TDSSession DataSet
		{
			get	{return _sessionData;}
			set	{_sessionData = value;}
		}
	}
}
