/*
 * Wraps a string as a distinct path type that component-model conversion can turn text into and
 * back. The TypeConverter attribute attaches PathStringConverter, so a TypeDescriptor-based
 * conversion of text yields a PathString, and the implicit operators let PathString and string be
 * passed interchangeably.
 */
using System;
using System.ComponentModel;

namespace Mice.Types
{
    internal class PathStringConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
                return new PathString((string)value);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // The value is cast to PathString and then converted through the implicit string
            // operator, so a null value comes back as null rather than text.
            if (destinationType == typeof(string))
                return (string)(PathString)value;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    [TypeConverter(typeof(PathStringConverter))]
    internal class PathString : ICloneable
    {
        private string stringValue;

        public int Length
        {
            get { return stringValue.Length; }
        }

        public char this[int i]
        {
            get { return stringValue[i]; }
        }

        public override string ToString()
        {
            return stringValue;
        }

        public object Clone()
        {
            var v = new PathString(stringValue);
            return v;
        }

        /// <summary>
        /// No check is made here, so a null argument yields an instance whose Length, indexer and
        /// Replace throw NullReferenceException.
        /// </summary>
        public PathString(string str)
        {
            stringValue = str;
        }

        public static implicit operator String(PathString value)
        {
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }

        public static implicit operator PathString(String value)
        {
            return new PathString(value);
        }

        /// <summary>
        /// Returns a new instance because string.Replace leaves this one's text unchanged.
        /// </summary>
        public PathString Replace(string v1, string v2)
        {
            return new PathString(stringValue.Replace(v1, v2));
        }
    }
}
