using System;
using System.Diagnostics;
using System.Linq;

namespace BrateVex.Pub.Log
{
	/// <summary>The platform log for messages of the framework plug-ins; written to the trace listeners.</summary>
	public class LogMgr
	{
		public void LogException(Exception exception)
		{
			Trace.WriteLine(string.Format("{0:u} ERROR {1}", DateTime.Now, exception));
		}

		public void LogMessage(params object[] args)
		{
			Trace.WriteLine(string.Format("{0:u} {1}", DateTime.Now,
				string.Join(" ", (args ?? new object[0]).Select(a => Convert.ToString(a)))));
		}
	}
}
