using System.Runtime.Serialization;
using BrateVex.Pub.Common.DataObjects;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>The client control a response targets and the data object it shows.</summary>
	[DataContract]
	public class UserControlData
	{
		[DataMember] public string ControlName { get; set; }
		[DataMember] public string DataSetName { get; set; }
		[DataMember] public DataSetObject ControlData { get; set; }
	}
}
