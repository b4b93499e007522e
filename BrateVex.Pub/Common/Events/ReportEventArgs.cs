using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>Runs a report with the settings of a scheduled event.</summary>
	[DataContract]
	public class ReportEventArgs : BaseEventArgs
	{
		[DataMember] public string SchEventSettings { get; set; }
	}
}
