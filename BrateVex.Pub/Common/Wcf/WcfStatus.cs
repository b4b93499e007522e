using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>
	/// Outcome of a service call. The files name success Success/Successful/WCF_SUCCESS/Ok/Completed
	/// and failure Failure/Failed/Error; each set is one value.
	/// </summary>
	[DataContract]
	public enum WcfStatus
	{
		[EnumMember] Success = 0,
		Successful = Success,
		WCF_SUCCESS = Success,
		Ok = Success,
		Completed = Success,
		[EnumMember] Failure = 1,
		Failed = Failure,
		Error = Failure,
	}
}
