/*
 * Wraps a string in a cloneable reference type that converts implicitly to and from string, and
 * attaches a TypeConverter so that type-descriptor based code can turn text into a MatlabString
 * and back. The converter accepts only a string source and a string target; any other request goes
 * to the base class.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Mice.Types
{
    internal class MatlabStringConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value is not a string, so it falls through to the base conversion.
            if (value is string)
                return new MatlabString((string)value);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The cast uses the implicit operator below, so a null value yields null; a
            // non-MatlabString value throws InvalidCastException.
            if (destinationType == typeof(string))
                return (string)(MatlabString)value;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    [TypeConverter(typeof(MatlabStringConverter))]
    internal class MatlabString : ICloneable
    {
        private string stringValue;

        /// <summary>
        /// When the wrapper holds null, Length and the indexer throw NullReferenceException.
        /// </summary>
        public int Length {
            get { return stringValue.Length; }
        }
        public char this[int i]
        {
            get { return stringValue[i]; }
        }

        public object Clone()
        {
            return new MatlabString(ToString());
        }

        public string ConvertFromBase64()
        {
            // The stored text must be Base64; the decoded bytes are read as UTF-8, so "aGk="
            // yields "hi".
            byte[] val = Convert.FromBase64String(stringValue);
            return Encoding.UTF8.GetString(val, 0, val.Length);
        }

        public override string ToString()
        {
            return stringValue;
        }

        public MatlabString(string str)
        {
            stringValue = str;
        }

        public static implicit operator string(MatlabString value)
        {
            // A null wrapper maps to null instead of throwing.
            if ((object)value == null)
                return null;
            return value.ToString();
        }

        public static implicit operator MatlabString(string value)
        {
            // A null string still produces a non-null wrapper that holds null.
            return new MatlabString(value);
        }
    }
}
