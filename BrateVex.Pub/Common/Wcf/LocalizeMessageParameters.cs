/*
 * Data contract naming one message by language, group and key, with its default text and a field
 * for the localized text.
 */
using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>One message to localize (LocalizeMultipleMessagesEndPoint).</summary>
	[DataContract]
	public class LocalizeMessageParameters
	{
		[DataMember] public string LanguageID { get; set; }
		[DataMember] public string GroupID { get; set; }
		[DataMember] public string Key { get; set; }
		[DataMember] public string DefaultValue { get; set; }
		[DataMember] public string LocalizedValue { get; set; }
	}
}
