/*
 * Lets the designer and the property grid turn a MiceProcess into a string and back. Parsing goes
 * through MiceProcess.FromString and formatting through MiceProcess's explicit string conversion.
 * Any other source or target type is passed to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace Mice
{
	internal class MiceProcessConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			else
				return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context,
		   CultureInfo culture, object value)
		{
			if (value is string)
				return MiceProcess.FromString((string)value);
			else
				return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context,
		   CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return (string)(MiceProcess)value;
			else
				return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
