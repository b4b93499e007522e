using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>A session event (keeps the scheduler session alive); it carries only the base event data.</summary>
	[DataContract]
	public class SessionEventArgs : BaseEventArgs
	{
	}
}
