using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>Asks the framework for its partner names (partner synchronisation).</summary>
	[DataContract]
	public class PartnerSyncEventArgs : ParameterEventArgs
	{
		[DataMember] public int PartnerConfigID { get; set; }
	}
}
