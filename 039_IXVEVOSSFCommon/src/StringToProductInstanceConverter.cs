using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace IXVEVO.SSF.Common
{
	/// <summary>
	/// Converts a comma-delimited string into a ProductInstance[] array.
	/// </summary>
	class StringToProductInstanceConverter : TypeConverter
	{
		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified context.
		/// </summary>
		/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="sourceType">A <see cref="T:System.Type"/> that represents the type you want to convert from.</param>
		/// <returns>
		/// true if this converter can perform the conversion; otherwise, false.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException">
		/// 	<paramref name="sourceType"/> is null. 
		/// </exception>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(String) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"/>. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The <see cref="T:System.Object"/> to convert.</param>
		/// <returns>
		/// An <see cref="T:System.Object"/> that represents the converted value.
		/// </returns>
		/// <exception cref="T:System.NotSupportedException">
		/// 	The conversion cannot be performed.
		/// </exception>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var stringValue = value as String;
			// Null and empty strings go to the base class, which throws NotSupportedException. An
			// empty item inside a list, as in "a,,b", makes the ProductInstance constructor throw
			// ArgumentException.
			if (!String.IsNullOrEmpty(stringValue))
			{
				// Commas always separate instances, so a comma inside a product's own query also
				// splits it, and each side becomes a separate instance.
				var stringProductInstances = stringValue.Split(',');

				var productInstances = stringProductInstances.Select(item => new ProductInstance(item));
				return productInstances.ToArray();
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
