/*
 * Carries an optional XML node and an optional message to parser event handlers, which receive it
 * through the nested delegate type below.
 */
using System;
using System.Xml;

namespace EldeNix.Map
{
	public class CipParserEventArgs
	{
		public XmlNode Node;
		public string Msg;

		/// <summary>
		/// Leaves both fields null; each single-value constructor leaves the other field null.
		/// </summary>
		public CipParserEventArgs()
		{
		}
		public CipParserEventArgs(XmlNode xmlNode)
		{
			Node = xmlNode;
		}

		public CipParserEventArgs(String msg)
		{
			Msg = msg;
		}

		public CipParserEventArgs(XmlNode xmlNode, String msg)
		{
			Node = xmlNode;
			Msg = msg;
		}

		public delegate void CipParserEvtHandler(object sender, CipParserEventArgs e);

	}
}
