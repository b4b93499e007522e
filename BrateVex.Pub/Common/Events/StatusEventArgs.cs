using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>An event of the cloud application, named in the services' known types; it carries only the base event data.</summary>
	[DataContract]
	public class StatusEventArgs : BaseEventArgs
	{
		// a status message sent to the platform activity log (Sdk.LogStatusMessage)
		[DataMember] public BrateVex.Pub.Common.EnumPublic.MessageType MessageType { get; set; }
		[DataMember] public string MessageData { get; set; }
	}
}
