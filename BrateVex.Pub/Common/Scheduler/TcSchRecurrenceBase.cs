using System;
using System.Collections.Generic;
using System.Globalization;

namespace BrateVex.Pub.Common
{
	/// <summary>
	/// A scheduled event's recurrence: the pattern (set by the daily, weekly or monthly option
	/// class), its start, and its end (EndType 0 no end, 1 after Occurences runs, 2 after the day of EndTime).
	/// Every occurrence takes the time of day of StartTime.
	/// </summary>
	public abstract class TcSchRecurrenceBase
	{
		public const int ENDTYPE_NOLIMIT = 0;
		public const int ENDTYPE_LIMITBYOCCURENCES = 1;
		public const int ENDTYPE_LIMITBYDATE = 2;

		/// <summary>True while the schedule is being set up: the next run may then be "now" itself.</summary>
		public bool Initializing { get; set; }
		public DateTime StartTime { get; set; }
		/// <summary>The run now due (or just done); the next run comes after it.</summary>
		public DateTime NextRunTime { get; set; }
		public DateTime EndTime { get; set; }
		public int EndType { get; set; }
		public int Occurences { get; set; }

		public int OptionsType { get; set; }
		public int PatternInterval { get; set; }
		public int IntervalType { get; set; }
		public int DayOfMonthInterval { get; set; }
		public int WeekNumber { get; set; }
		public int WeekDay { get; set; }
		public bool Sunday { get; set; }
		public bool Monday { get; set; }
		public bool Tuesday { get; set; }
		public bool Wednesday { get; set; }
		public bool Thursday { get; set; }
		public bool Friday { get; set; }
		public bool Saturday { get; set; }

		/// <summary>The occurrences of the pattern from StartTime on, in order.</summary>
		protected abstract IEnumerable<DateTime> Occurrences();

		/// <summary>
		/// The first occurrence after now (and after NextRunTime); while Initializing, the first at
		/// or after now. DateTime.MinValue when the recurrence has ended before it.
		/// </summary>
		public DateTime GetNextRecurrenceStartTime(string now)
		{
			DateTime after = DateTime.Parse(now, CultureInfo.CurrentCulture);
			if (!Initializing && NextRunTime > after)
				after = NextRunTime;

			int count = 0;
			foreach (DateTime occurrence in Occurrences())
			{
				count++;
				if (EndType == ENDTYPE_LIMITBYOCCURENCES && count > Occurences)
					return DateTime.MinValue;
				if (EndType == ENDTYPE_LIMITBYDATE && occurrence.Date > EndTime.Date)
					return DateTime.MinValue;
				if (occurrence > after || (Initializing && occurrence == after))
					return occurrence;
			}
			return DateTime.MinValue;
		}

		protected static int AtLeastOne(int interval)
		{
			return interval < 1 ? 1 : interval;
		}
	}
}
