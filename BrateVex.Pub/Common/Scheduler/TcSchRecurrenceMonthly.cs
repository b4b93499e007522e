using System;
using System.Collections.Generic;

namespace BrateVex.Pub.Common
{
	/// <summary>
	/// Monthly options, every PatternInterval months from StartTime's month. OptionsType 0: on day
	/// DayOfMonthInterval (the month's last day when it is shorter). OptionsType 1: on the
	/// WeekNumber-th (1 to 4, 5 the last) WeekDay (0 Sunday to 6 Saturday) of the month.
	/// </summary>
	public class TcSchRecurrenceMonthly : TcSchRecurrenceBase
	{
		public const int OPTION_DAY_OF_MONTH = 0;
		public const int OPTION_WEEKDAY_OF_MONTH = 1;
		public const int WEEK_LAST = 5;

		protected override IEnumerable<DateTime> Occurrences()
		{
			int interval = AtLeastOne(PatternInterval);
			DateTime firstMonth = new DateTime(StartTime.Year, StartTime.Month, 1).Add(StartTime.TimeOfDay);
			for (int k = 0; ; k += interval)
			{
				DateTime month = firstMonth.AddMonths(k);
				DateTime occurrence = OptionsType == OPTION_WEEKDAY_OF_MONTH ? WeekDayOf(month) : DayOf(month);
				if (occurrence >= StartTime)
					yield return occurrence;
			}
		}

		private DateTime DayOf(DateTime month)
		{
			int day = Math.Min(Math.Max(DayOfMonthInterval, 1), DateTime.DaysInMonth(month.Year, month.Month));
			return month.AddDays(day - 1);
		}

		private DateTime WeekDayOf(DateTime month)
		{
			int weekDay = ((WeekDay % 7) + 7) % 7;
			DateTime first = month.AddDays((weekDay - (int)month.DayOfWeek + 7) % 7);
			if (WeekNumber >= WEEK_LAST || WeekNumber < 1)
			{
				DateTime last = first;
				while (last.AddDays(7).Month == month.Month)
					last = last.AddDays(7);
				return last;
			}
			return first.AddDays(7 * (WeekNumber - 1));
		}
	}
}
