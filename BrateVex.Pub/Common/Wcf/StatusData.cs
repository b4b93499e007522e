using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>One status line of a response.</summary>
	[DataContract]
	public class StatusData
	{
		[DataMember] public EnumPublic.MessageType MessageType { get; set; }
		[DataMember] public string MessageData { get; set; }
	}
}
