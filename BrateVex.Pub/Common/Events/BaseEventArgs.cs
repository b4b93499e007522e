using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using BrateVex.Pub.Common.EnumSdkServices;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>
	/// The event part of a Request: which interface to run, the async identity of the run and who
	/// asked. A new event gets a fresh RequestID, which batches share.
	/// </summary>
	[DataContract]
	public class BaseEventArgs : EventArgs
	{
		public BaseEventArgs()
		{
			RequestID = Guid.NewGuid();
		}

		[DataMember] public SdkInterfaces SdkInterface { get; set; }
		[DataMember] public Guid? RequestID { get; set; }
		[DataMember] public int? RequestSequenceID { get; set; }
		[DataMember] public int? EventID { get; set; }
		[DataMember] public bool IsAsyncEvent { get; set; }
		[DataMember] public string AsyncEventName { get; set; }
		[DataMember] public string RequestUser { get; set; }
		[DataMember] public string ThisComputer { get; set; }
		[DataMember] public string ProgressMessage { get; set; }
		[DataMember] public bool CloudIntegrationRequest { get; set; }
		[DataMember] public bool CloudOnlyIntegrationRequest { get; set; }
		[DataMember] public int ClientType { get; set; }

		/// <summary>The XML element name of this event: the name of its interface.</summary>
		public string SdkEnum
		{
			get { return SdkInterface.ToString(); }
		}

		/// <summary>
		/// The event as XML for the framework: a document whose element [SdkEnum] holds one element
		/// per simple property and a Parameters element (see AddParameters).
		/// </summary>
		public XmlNode ToXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(SdkEnum);
			doc.AppendChild(root);
			foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!p.CanRead || p.GetIndexParameters().Length > 0 || p.Name == "SdkEnum")
					continue;
				Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
				if (!(t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Guid) || t == typeof(DateTime) || t == typeof(decimal)))
					continue;
				object value = p.GetValue(this, null);
				XmlElement e = doc.CreateElement(p.Name);
				e.InnerText = value is DateTime ? XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind)
					: value is bool ? XmlConvert.ToString((bool)value) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
				root.AppendChild(e);
			}
			XmlElement parameters = doc.CreateElement("Parameters");
			root.AppendChild(parameters);
			AddParameters(parameters);
			return doc;
		}

		/// <summary>Fills the Parameters element of ToXml. The base event has no parameters.</summary>
		protected virtual void AddParameters(XmlElement parameters)
		{
		}

		/// <summary>
		/// Copies parameter XML text into a Parameters element: the children and attributes of a
		/// Parameters root, or the whole element otherwise.
		/// </summary>
		internal static void CopyParameters(string parametersXml, XmlElement parameters)
		{
			XmlNode node = BrateVex.Pub.Utils.Utils.StringToXmlNode(parametersXml);
			if (node == null)
				return;
			XmlDocument doc = parameters.OwnerDocument;
			if (node.Name == "Parameters")
			{
				foreach (XmlAttribute a in node.Attributes)
					parameters.SetAttribute(a.Name, a.Value);
				foreach (XmlNode child in node.ChildNodes)
					parameters.AppendChild(doc.ImportNode(child, true));
			}
			else
				parameters.AppendChild(doc.ImportNode(node, true));
		}
	}
}
