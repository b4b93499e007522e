using System.Runtime.Serialization;
using System.Xml;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>
	/// Base of the events that carry framework parameters as XML text. Parameters is the parsed
	/// text (null when there is none or it is not XML).
	/// </summary>
	[DataContract]
	public class ParameterEventArgs : BaseEventArgs
	{
		[DataMember] public string ParametersAsString { get; set; }

		public XmlNode Parameters
		{
			get { return BrateVex.Pub.Utils.Utils.StringToXmlNode(ParametersAsString); }
		}

		protected override void AddParameters(XmlElement parameters)
		{
			CopyParameters(ParametersAsString, parameters);
		}
	}
}
