/*
 * Marks one property or field with a resource id and sort order; it is not inherited.
 */
using System;

namespace Evrivik.Classes
{
	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
	public class UserInterfaceAttribute:Attribute  
	{
		public UserInterfaceAttribute ()
		{}
		public string ResourceId { get; set;}
		public int SortOrder { get; set;}
	}
}
