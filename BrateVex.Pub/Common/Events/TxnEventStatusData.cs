using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>The status message of one exported file (by its file guid).</summary>
	[DataContract]
	public class TxnEventStatusData
	{
		[DataMember] public string FileGuid { get; set; }
		[DataMember] public string Message { get; set; }
	}
}
