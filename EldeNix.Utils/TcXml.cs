using System.Xml;

namespace EldeNix.Utils
{
	/// <summary>Small XML helpers.</summary>
	public static class TcXml
	{
		/// <summary>The inner text of the first node the XPath selects, or the default when none matches.</summary>
		public static object GetValueFromXml(XmlNode doc, string xpath, object defaultValue)
		{
			XmlNode node = doc == null ? null : doc.SelectSingleNode(xpath);
			return node == null ? defaultValue : node.InnerText;
		}

		/// <summary>
		/// The text as an XPath string literal: in ' or " quotes, or as concat() of both kinds when
		/// it holds both quote characters.
		/// </summary>
		public static string BuildXPathString(string value)
		{
			value = value ?? "";
			if (!value.Contains("'"))
				return "'" + value + "'";
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
	}
}
