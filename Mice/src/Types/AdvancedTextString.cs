/*
 * Wraps a string in a type that carries a type converter attribute, with implicit conversions both
 * ways so the wrapper can stand in wherever a string is expected.
 */
using Mice.Controls;
using System;

namespace Mice.Types
{
    [System.ComponentModel.TypeConverterAttribute(typeof(Mice.Controls.AdvancedTextStringConverter))]
    class AdvancedTextString : ICloneable
    {
        private string stringValue;

        public int Length
        {
            get
            {
                // A wrapper built from a null string throws here, and the string-to-wrapper
                // conversion below does produce such wrappers.
                return stringValue.Length;
            }
        }

        public char this[int i]
        {
            get
            {
                return stringValue[i];
            }
        }

        public object Clone()
        {
            // The clone shares the same immutable string instance.
            return new AdvancedTextString(stringValue);
        }

        public override string ToString()
        {
            return stringValue;
        }

        public AdvancedTextString(string str)
        {
            stringValue = str;
        }

        /// <summary>
        /// A null wrapper converts to a null string rather than throwing.
        /// </summary>
        public static implicit operator string(AdvancedTextString value)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString();
        }

        public static implicit operator AdvancedTextString(string value)
        {
            return new AdvancedTextString(value);
        }
    }
}
