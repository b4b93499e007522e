/*
 * Maps a schedule frequency code to a new recurrence object, one per call, so the caller sets its
 * pattern fields afterwards.
 */
using System;

namespace BrateVex.Pub.Common
{
	/// <summary>Makes the recurrence of a scheduled event's FrequencyType: 0 daily, 1 weekly, 2 monthly.</summary>
	public class TcSchRecurrenceFactory
	{
		public const int FREQUENCY_DAILY = 0;
		public const int FREQUENCY_WEEKLY = 1;
		public const int FREQUENCY_MONTHLY = 2;

		public TcSchRecurrenceBase CreateRecurrence(int frequencyType)
		{
			switch (frequencyType)
			{
				case FREQUENCY_DAILY:
					return new TcSchRecurrenceDaily();
				case FREQUENCY_WEEKLY:
					return new TcSchRecurrenceWeekly();
				case FREQUENCY_MONTHLY:
					return new TcSchRecurrenceMonthly();
				default:
					// Any other code throws instead of falling back to daily.
					throw new ArgumentOutOfRangeException(nameof(frequencyType), frequencyType, "Unknown schedule frequency type.");
			}
		}
	}
}
