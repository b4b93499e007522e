using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace BrateVex.Pub.Common.Wcf
{
	/// <summary>
	/// The types a Request/Response may carry behind a base-typed or object member: every event
	/// args and data object of this library, and the public enums (boxed in ResponseParameters).
	/// The hosted contracts list only Request and Response, so these are declared on them.
	/// </summary>
	internal static class WcfKnownTypes
	{
		private static readonly string[] Namespaces =
		{
			"BrateVex.Pub.Common.Events",
			"BrateVex.Pub.Common.DataObjects",
			"BrateVex.Pub.Common.EnumPublic",
			"BrateVex.Pub.Common.EnumSdkServices",
		};

		private static List<Type> _types;

		public static IEnumerable<Type> Get()
		{
			if (_types == null)
				_types = typeof(WcfKnownTypes).Assembly.GetTypes()
					.Where(t => t.IsPublic || t.IsNestedPublic)
					.Where(t => t.Namespace != null && Namespaces.Any(n => t.Namespace == n || t.Namespace.StartsWith(n + ".")))
					.Where(t => t.IsEnum || (t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
						&& (t.IsDefined(typeof(DataContractAttribute), false) || t.IsSerializable || t.GetConstructor(Type.EmptyTypes) != null)))
					.ToList();
			return _types;
		}
	}
}
