using System;

namespace IXVEVO.SSF.Common
{
	/// <summary>
	/// An attribute for marking optional properties in a Parameter class for Controllers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class OptionalParameterAttribute : Attribute
	{
		
	}
}
