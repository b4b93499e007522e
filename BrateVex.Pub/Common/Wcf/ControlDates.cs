using System;
using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>Dates of the client's controls; the service only passes them from request to response.</summary>
	[DataContract]
	public class ControlDates
	{
		[DataMember] public DateTime? StartDate { get; set; }
		[DataMember] public DateTime? EndDate { get; set; }
	}
}
