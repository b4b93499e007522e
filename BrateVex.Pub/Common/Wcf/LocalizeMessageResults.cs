/*
 * Data contract echoing a message's language, group and key together with its localized text and a
 * success flag.
 */
using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>A localized message as answered by the cloud.</summary>
	[DataContract]
	public class LocalizeMessageResults
	{
		[DataMember] public bool Successful { get; set; }
		[DataMember] public string LanguageID { get; set; }
		[DataMember] public string GroupID { get; set; }
		[DataMember] public string Key { get; set; }
		[DataMember] public string LocalizedValue { get; set; }
	}
}
