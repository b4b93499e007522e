using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>An event of the cloud application, named in the services' known types; it carries only the base event data.</summary>
	[DataContract]
	public class DbAdminEventArgs : BaseEventArgs
	{
	}
}
