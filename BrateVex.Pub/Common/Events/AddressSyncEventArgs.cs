using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>Asks the framework for its addresses (address synchronisation).</summary>
	[DataContract]
	public class AddressSyncEventArgs : ParameterEventArgs
	{
		[DataMember] public int PartnerConfigID { get; set; }
	}
}
