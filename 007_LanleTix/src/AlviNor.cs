/*
 * Defines a property-only record for a queued event, whose values are all set by callers, and an
 * enum with warning (0) and error (1) notification values.
 */
using System;

namespace LanleTix
{
	public class QueuedEvent
	{

		public int EventId { get; set; }
		public int EventTypeId { get; set; }
		public string EventName { get; set; }
		public bool ErrorEmailNotification { get; set; }
		public bool WarningEmailNotification { get; set; }
		public string SendTo { get; set; }
		public DateTime NextRunDate { get; set; }
		public int Priority { get; set; }
		public int Attempts { get; set; }
		public bool Finished { get; set; }
		public string EventSettings { get; set; }
		public Guid RequestID { get; set; }
		public int RequestSequenceID { get; set; }
		public int EventPhase { get; set; }

		/// <summary>
		/// Leaves every property at its default: null strings, zero numbers, false flags,
		/// DateTime.MinValue and Guid.Empty.
		/// </summary>
		public QueuedEvent()
		{

		}
	}

	public enum EmailNotificationSetting
	{
		onWarning = 0,
		onError = 1,
	}
}
