/*
 * Holds a numeric value as normalized invariant-culture text, or the literal None, and converts to
 * and from it through the component model. Both string and double inputs pass through the string
 * constructor, which parses, re-formats and rejects anything else. Every instance therefore
 * carries either a round-tripped number string or "None".
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Mice.Types
{
    internal class PythonDoubleConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if(sourceType == typeof(string) || sourceType == typeof(double))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
                return new PythonDouble((string)value);
            // The double is first written with the invariant culture so that the constructor
            // reparses it under the same rules; 2.0, for example, ends up stored as "2".
            if (value is double)
                return new PythonDouble(((double)value).ToString(CultureInfo.InvariantCulture));
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return (string)(PythonDouble)value;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    [TypeConverter(typeof(PythonDoubleConverter))]
    internal class PythonDouble : ICloneable
    {
        public int Length
        {
            get { return stringValue.Length; }
        }

        public object Clone()
        {
            return new PythonDouble(this.ToString());
        }

        public override string ToString()
        {
            return stringValue;
        }

        string stringValue = "0.0";
        public PythonDouble(string str)
        {
            string trimmedStr = str.Trim();
            // The untrimmed input is parsed, but NumberStyles.Any allows surrounding whitespace,
            // thousands separators and signs. So " 1,000.50 " parses to 1000.5 and is stored as
            // "1000.5". A null argument fails earlier, at Trim.
            if (!double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out var dValue))
            {
                // The match is exact and case-sensitive after trimming, so "none" throws.
                if (trimmedStr != "None")
                {
                    throw new Exception("'" + trimmedStr + "' is not a valid python numeric representation.");
                }
                else
                {
                    stringValue = trimmedStr;
                }
            }
            else
            {
                stringValue = dValue.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static implicit operator String(PythonDouble value)
        {
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }

        public static implicit operator PythonDouble(String value)
        {
            return new PythonDouble(value);
        }
    }
}
