/*
 * An Exception subclass that hands a message, and optionally an inner exception, to its base.
 */
using System;

namespace EldeNix.Map
{
	public class TokenMapperException : Exception
	{
		public TokenMapperException(string message) : base(message)
		{
		}

		public TokenMapperException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
