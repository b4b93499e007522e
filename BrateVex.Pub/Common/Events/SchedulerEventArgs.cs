/*
 * Carries a scheduler request and its notification settings as data-contract members. Every
 * property here is an enum, bool, int, string or DateTime, so BaseEventArgs.ToXml writes each one
 * as an element.
 */
using System;
using System.Runtime.Serialization;
using BrateVex.Pub.Common.EnumPublic;

namespace BrateVex.Pub.Common.Events
{
	/// <summary>A scheduler event (clear locks, finalize a scheduled event) with its notification settings.</summary>
	[DataContract]
	public class SchedulerEventArgs : BaseEventArgs
	{
		[DataMember] public SchedulerEvent schedulerEvt { get; set; }
		[DataMember] public bool ClearLocks { get; set; }
		[DataMember] public int EventId { get; set; }
		[DataMember] public string Name { get; set; }
		[DataMember] public bool ErrorEmailNotification { get; set; }
		[DataMember] public bool WarningEmailNotification { get; set; }
		[DataMember] public string SendTo { get; set; }
		[DataMember] public int OccurrenceCount { get; set; }
		/// <summary>
		/// These dates are not nullable, so an unset date holds DateTime.MinValue, and ToXml writes
		/// it in round-trip form.
		/// </summary>
		[DataMember] public DateTime LastRunDate { get; set; }
		[DataMember] public DateTime NextRunDate { get; set; }
		[DataMember] public bool Log { get; set; }
		[DataMember] public bool RaisedException { get; set; }
		[DataMember] public string Message { get; set; }
	}
}
