using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BrateVex.Pub.Common.DataSets;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>
	/// The answer to a Request. A new Response has an empty status list, empty parameters and both
	/// user controls, so callers can add to them at once.
	/// </summary>
	[DataContract]
	[KnownType("GetKnownTypes")]
	public class Response
	{
		public Response()
		{
			ResponseStatus = new List<StatusData>();
			ResponseParameters = new Dictionary<string, object>();
			UserControl1 = new UserControlData();
			UserControl2 = new UserControlData();
		}

		[DataMember] public WcfStatus WcfStatus { get; set; }
		[DataMember] public List<StatusData> ResponseStatus { get; set; }
		[DataMember] public SessionData SessionData { get; set; }
		[DataMember] public ControlDates ControlDates { get; set; }
		[DataMember] public TDSSession Session { get; set; }
		[DataMember] public UserControlData UserControl1 { get; set; }
		[DataMember] public UserControlData UserControl2 { get; set; }
		[DataMember] public object ConfigurationData { get; set; }
		[DataMember] public object UserPermissions { get; set; }
		[DataMember] public object CustomerProfile { get; set; }
		[DataMember] public object MenuData { get; set; }
		[DataMember] public object FolderData { get; set; }
		[DataMember] public bool DeactivateScheduler { get; set; }
		[DataMember] public Dictionary<string, object> ResponseParameters { get; set; }

		private static IEnumerable<Type> GetKnownTypes()
		{
			return WcfKnownTypes.Get();
		}
	}
}
