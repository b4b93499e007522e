using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BrateVex.Pub.Common.DataSets;
using BrateVex.Pub.Common.Events;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>A request to the integration services: the session, the event to run and its data.</summary>
	[DataContract]
	[KnownType("GetKnownTypes")]
	public class Request
	{
		[DataMember] public SessionData SessionData { get; set; }
		[DataMember] public BaseEventArgs EventData { get; set; }
		[DataMember] public ControlDates ControlDates { get; set; }
		[DataMember] public TDSSession Session { get; set; }
		// stamped by Sdk.ProcessRequest: the sending integration service and whether the client acknowledges progress
		[DataMember] public string IntegrationServiceID { get; set; }
		[DataMember] public string IntegrationServiceVersion { get; set; }
		[DataMember] public bool WaitForAck { get; set; }

		private static IEnumerable<Type> GetKnownTypes()
		{
			return WcfKnownTypes.Get();
		}
	}
}
