/*
 * Wraps a string as its own type, optionally holding base64 text that can be decoded to UTF-8. The
 * TypeConverter attribute attaches PythonStringConverter, which builds a PythonString from text
 * and turns one back into text, while the implicit operators let it stand in for a string
 * directly.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace Mice.Types
{
    internal class PythonStringConverter : TypeConverter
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
            if (value is string s)
            {
                return new PythonString(s);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // The cast goes through the implicit string operator, so a null value converts to
            // null.
            if (destinationType == typeof(string))
                return (string)(PythonString)value;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    [TypeConverter(typeof(PythonStringConverter))]
    internal class PythonString : ICloneable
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

        public object Clone()
        {
            // Wraps the same text in a new instance.
            return new PythonString(this.ToString());
        }

        /// <summary>
        /// Converts the Python String from base64 bytes encoding to string
        /// </summary>
        /// <returns></returns>
        public string ConvertFromBase64()
        {
            // FromBase64String throws FormatException when the stored text isn't valid base64; for
            // example, "aGk=" decodes to the two bytes of "hi".
            byte[] data = System.Convert.FromBase64String(stringValue);
            // The bytes are always read as UTF-8, whatever encoding produced them.
            string decodedString = Encoding.UTF8.GetString(data, 0, data.Length);
            return decodedString;
        }

        public override string ToString()
        {
            return stringValue;
        }

        /// <summary>
        /// There is no null check; null is stored as is.
        /// </summary>
        public PythonString(string str)
        {
            stringValue = str;
        }

        public static implicit operator String(PythonString value)
        {
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }

        public static implicit operator PythonString(String value)
        {
            return new PythonString(value);
        }
    }
}
