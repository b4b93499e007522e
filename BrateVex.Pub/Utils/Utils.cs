using System;
using System.IO;
using System.Xml;

namespace BrateVex.Pub.Utils
{
	public static class Utils
	{
		/// <summary>
		/// The per-machine folder the hosted clients share (port file, scheduler data, logs),
		/// ending with a directory separator. The environment variable HostedClientDataPath
		/// moves it; it is created when missing.
		/// </summary>
		public static string GetHostedClientDataPath()
		{
			string path = Environment.GetEnvironmentVariable("HostedClientDataPath");
			if (string.IsNullOrEmpty(path))
				path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrateVex", "HostedClientData");
			Directory.CreateDirectory(path);
			return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
		}

		/// <summary>The folder the running program lives in, ending with a directory separator.</summary>
		public static string GetWorkingDir()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>The document element of the XML text, or null for null or invalid XML.</summary>
		public static XmlNode StringToXmlNode(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return null;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				return doc.DocumentElement;
			}
			catch (XmlException)
			{
				return null;
			}
		}
	}
}
