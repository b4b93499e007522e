using System;
using System.Collections.Generic;

namespace BrateVex.Pub.Common
{
	/// <summary>
	/// Daily options. OptionsType 0: every PatternInterval units from StartTime, the unit given by
	/// IntervalType (0 days, 1 hours, 2 minutes). OptionsType 1: every weekday (Monday to Friday).
	/// </summary>
	public class TcSchRecurrenceDaily : TcSchRecurrenceBase
	{
		public const int OPTION_EVERY_INTERVAL = 0;
		public const int OPTION_EVERY_WEEKDAY = 1;
		public const int INTERVAL_DAYS = 0;
		public const int INTERVAL_HOURS = 1;
		public const int INTERVAL_MINUTES = 2;

		protected override IEnumerable<DateTime> Occurrences()
		{
			if (OptionsType == OPTION_EVERY_WEEKDAY)
			{
				for (DateTime day = StartTime; ; day = day.AddDays(1))
				{
					if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
						yield return day;
				}
			}

			int interval = AtLeastOne(PatternInterval);
			for (long k = 0; ; k++)
			{
				switch (IntervalType)
				{
					case INTERVAL_HOURS:
						yield return StartTime.AddHours(k * interval);
						break;
					case INTERVAL_MINUTES:
						yield return StartTime.AddMinutes(k * interval);
						break;
					default:
						yield return StartTime.AddDays(k * interval);
						break;
				}
			}
		}
	}
}
