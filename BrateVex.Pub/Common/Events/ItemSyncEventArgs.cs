using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>Asks the framework for its items (item synchronisation).</summary>
	[DataContract]
	public class ItemSyncEventArgs : ParameterEventArgs
	{
		[DataMember] public int PartnerConfigID { get; set; }
	}
}
