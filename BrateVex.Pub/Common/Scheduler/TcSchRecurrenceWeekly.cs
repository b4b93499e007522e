using System;
using System.Collections.Generic;

namespace BrateVex.Pub.Common
{
	/// <summary>
	/// Weekly options: every PatternInterval weeks (counted from the week, Sunday to Saturday, that
	/// holds StartTime) on the days checked; with no day checked, on StartTime's day.
	/// </summary>
	public class TcSchRecurrenceWeekly : TcSchRecurrenceBase
	{
		protected override IEnumerable<DateTime> Occurrences()
		{
			bool[] days = { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday };
			if (Array.IndexOf(days, true) < 0)
				days[(int)StartTime.DayOfWeek] = true;

			int interval = AtLeastOne(PatternInterval);
			DateTime weekStart = StartTime.AddDays(-(int)StartTime.DayOfWeek);
			for (long week = 0; ; week += interval)
			{
				for (int d = 0; d < 7; d++)
				{
					DateTime occurrence = weekStart.AddDays(week * 7 + d);
					if (days[d] && occurrence >= StartTime)
						yield return occurrence;
				}
			}
		}
	}
}
