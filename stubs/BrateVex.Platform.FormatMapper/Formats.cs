// Stand-in for the accounting-system framework (BrateVex.Platform.FormatMapper): the real framework DLL
// with the accounting package behind it can't be had; this replacement keeps the accounting data in a
// folder of XML files (see AccountingFolder).
using System.Collections.Generic;

namespace BrateVex.Platform.FormatMapper
{
	/// <summary>
	/// The plug-in formats of one framework call. It is the sender of OnRequestConfiguration: the
	/// caller adds the company's plug-in header to it while answering.
	/// </summary>
	public class Formats
	{
		private readonly List<string> _headers = new List<string>();

		public IList<string> Headers
		{
			get { return _headers; }
		}

		public void AddFormat(string pluginHeader)
		{
			if (!string.IsNullOrEmpty(pluginHeader))
				_headers.Add(pluginHeader);
		}
	}
}
