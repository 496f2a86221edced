using System;
using System.ComponentModel;

namespace IXVEVO.SSF.Common
{
	/// <summary>
	/// 	This is a wrapped to the .NET Framework's type descriptor conversion model. It allows
	/// 	you to create <see cref="TypeConverter"/> classes and register them when the assembly
	/// 	loads. If you won't register type converters, you will not need this.
	/// </summary>
	public class Converters
	{
		/// <summary>
		/// 	This method will take a <see cref="Type"/> with an associated <see cref="TypeConverter"/>
		/// 	which will be used to convert a <em>from</em> a particular type.
		/// </summary>
		/// <typeparam name="T">Type to convert <em>from</em>.</typeparam>
		/// <typeparam name="TC"><see cref="TypeConverter"/> to perform the conversion.</typeparam>
		public static void Register<T, TC>() where TC : TypeConverter
		{
			//check if we were already registered for the given type
			if(typeof(TC).GetCustomAttributes(typeof(T), true).Length > 0)
			{
				//jump out, we're done
				return;
			}
			//going to register a converter now
			TypeDescriptor.AddAttributes(typeof(T), new TypeConverterAttribute(typeof(TC)));
		}
	}
}
