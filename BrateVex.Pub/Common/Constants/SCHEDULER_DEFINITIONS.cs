namespace BrateVex.Pub.Common
{
	/// <summary>Event type ids of scheduled events (EventTypeId in the scheduler data file).</summary>
	public static class SCHEDULER_DEFINITIONS
	{
		public const int EVENT_TYPE_SEND = 1;
		public const int EVENT_TYPE_IMPORT = 2;
		public const int EVENT_TYPE_EXPORT = 3;
		public const int EVENT_TYPE_IMPORT_ADV = 4;
		public const int EVENT_TYPE_CSV_EXPORT = 5;
		public const int EVENT_TYPE_DEL_MSGS = 6;
		public const int EVENT_TYPE_SHIP_EXPORT = 7;
		public const int EVENT_TYPE_SHIP_IMPORT = 8;
		public const int EVENT_TYPE_RUN_REPORT = 9;
	}
}
