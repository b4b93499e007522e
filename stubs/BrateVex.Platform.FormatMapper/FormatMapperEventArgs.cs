// Stand-in for the accounting-system framework (BrateVex.Platform.FormatMapper): the real framework DLL
// with the accounting package behind it can't be had; this replacement keeps the accounting data in a
// folder of XML files (see AccountingFolder).
using System;

namespace BrateVex.Platform.FormatMapper
{
	/// <summary>
	/// Carries one question of the framework to its caller: Request is what the framework asks,
	/// Response is what the caller answers.
	/// </summary>
	public class FormatMapperEventArgs : EventArgs
	{
		public delegate void FormatMapperEvtHandler(object sender, FormatMapperEventArgs e);

		public string Request { get; set; }
		public string Response { get; set; }

		public FormatMapperEventArgs()
		{
		}

		public FormatMapperEventArgs(string request)
		{
			Request = request;
		}
	}
}
