namespace BrateVex.Pub.Common
{
	/// <summary>Names used in session and framework configuration XML.</summary>
	public static class Sessions
	{
		public static class tmConfigParamKeyword
		{
			public const string PARAMETERS = "Parameters";
		}

		public static class eFramework
		{
			public const string FORMATCONFIGID = "FormatConfigID";
		}
	}
}
