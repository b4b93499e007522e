// Stand-in for the accounting-system framework (BrateVex.Platform.FormatMapper): the real framework DLL
// with the accounting package behind it can't be had; this replacement keeps the accounting data in a
// folder of XML files, one file a list: Addresses.xml, Items.xml, Partners.xml, Transactions.xml. Each
// file has a root element holding one element a record, whose child elements are its fields.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrateVex.Platform.FormatMapper
{
	/// <summary>
	/// The accounting system's data folder. Taken from the environment variable AccountingDataPath,
	/// else the appSettings key AccountingDataPath, else the folder AccountingData beside the program.
	/// A company configuration with a DataFolder element or attribute points at its own folder.
	/// </summary>
	internal class AccountingFolder
	{
		public const string SETTING = "AccountingDataPath";
		private static readonly object _fileLock = new object();

		public string Path { get; private set; }

		public AccountingFolder(string path)
		{
			Path = path;
		}

		public static string DefaultPath()
		{
			string path = Environment.GetEnvironmentVariable(SETTING);
			if (string.IsNullOrEmpty(path))
				path = ConfigurationManager.AppSettings[SETTING];
			if (string.IsNullOrEmpty(path))
				path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AccountingData");
			return path;
		}

		public string FileOf(string list)
		{
			return System.IO.Path.Combine(Path, list + ".xml");
		}

		/// <summary>The records of one list; a missing file is an empty list.</summary>
		public List<XElement> Load(string list)
		{
			lock (_fileLock)
			{
				string file = FileOf(list);
				if (!File.Exists(file))
					return new List<XElement>();
				return XDocument.Load(file).Root.Elements().ToList();
			}
		}

		/// <summary>Adds records to a list, creating its file when missing.</summary>
		public void Append(string list, IEnumerable<XElement> records)
		{
			lock (_fileLock)
			{
				string file = FileOf(list);
				XDocument doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement(list));
				doc.Root.Add(records);
				Directory.CreateDirectory(Path);
				doc.Save(file);
			}
		}

		/// <summary>A field's text: child element first, then attribute; null when absent.</summary>
		public static string Field(XElement record, string name)
		{
			XElement e = record.Elements().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
			if (e != null)
				return e.Value;
			XAttribute a = record.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
			return a == null ? null : a.Value;
		}
	}
}
