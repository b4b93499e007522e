using System;

namespace BrateVex.Pub.Common
{
	/// <summary>
	/// An error raised by the integration code, tagged with the module it comes from. bLogged is set
	/// once the error has been reported, so a rethrown exception is not reported twice.
	/// </summary>
	[Serializable]
	public class BrateVexException : Exception
	{
		public BrateVexException(EnumPublic.ErrorModule module, string message)
			: base(message)
		{
			eErrorModule = module;
		}

		public BrateVexException(EnumPublic.ErrorModule module, string message, Exception innerException)
			: base(message, innerException)
		{
			eErrorModule = module;
		}

		public EnumPublic.ErrorModule eErrorModule { get; private set; }

		public bool bLogged { get; set; }
	}
}
