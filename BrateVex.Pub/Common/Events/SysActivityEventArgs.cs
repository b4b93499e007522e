/*
 * Asks for the details of system integration activity log entries: the constructor starts LogIds
 * as an empty list, so LogIdAdd can append at once.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BrateVex.Pub.Common.EnumPublic;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>Asks for the details of system integration activity log entries.</summary>
	[DataContract]
	public class SysActivityEventArgs : BaseEventArgs
	{
		public SysActivityEventArgs()
		{
			LogIds = new List<int>();
		}

		[DataMember] public SysActivityEvent SysActivityEvt { get; set; }
		/// <summary>
		/// Ids stay in the order added, and duplicates are kept.
		/// </summary>
		[DataMember] public List<int> LogIds { get; set; }

		public void LogIdAdd(int logId)
		{
			LogIds.Add(logId);
		}
	}
}
