namespace BrateVex.Pub.Common
{
	/// <summary>Event type ids of the cloud (SaaS) scheduled events, beside SCHEDULER_DEFINITIONS.</summary>
	public static class SAAS_SCHEDULER_DEFINITIONS
	{
		public const int EVENT_TYPE_IMPORT_SAAS = 101;
		public const int EVENT_TYPE_EXP_FUL_TASK = 102;
		public const int EVENT_TYPE_IMPORT_SAAS_EXPORT = 103;
	}
}
