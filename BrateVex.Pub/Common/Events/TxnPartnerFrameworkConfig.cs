using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>A partner's framework configuration changed during an export, sent back with the status update.</summary>
	[DataContract]
	public class TxnPartnerFrameworkConfig
	{
		[DataMember] public int PartnerConfigID { get; set; }
		[DataMember] public int BspFormatID { get; set; }
		[DataMember] public int FormatConfigID { get; set; }
		[DataMember] public string FrameworkConfig { get; set; }
	}
}
