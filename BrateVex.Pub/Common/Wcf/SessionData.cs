/*
 * Data contract for the session identity: numeric session and customer profile ids, user name,
 * password, language, and an expiry flag.
 */
using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>The caller's session as carried by a Request/Response.</summary>
	[DataContract]
	public class SessionData
	{
		[DataMember] public int SessionId { get; set; }
		[DataMember] public int CustProfileId { get; set; }
		[DataMember] public string UserName { get; set; }
		[DataMember] public string Password { get; set; }
		[DataMember] public string LanguageID { get; set; }
		[DataMember] public bool Expired { get; set; }
	}
}
