/*
 * Wraps a string in its own type so a TypeConverter can be attached, and converts implicitly to
 * and from string. A null wrapper converts to a null string. Replace and Clone return new wrappers
 * rather than changing this one.
 */
using System;
using System.ComponentModel;

namespace Mice.Types
{
    [TypeConverter(typeof(DatabaseStringConverter))]
    class DatabaseString : ICloneable
    {
        private string stringValue;

        public int Length
        {
            get { return stringValue.Length; }
        }

        public char this[int i]
        {
            get { return stringValue[i];  }
        }

        public override string ToString()
        {
            return stringValue;
        }

        public object Clone()
        {
            return new DatabaseString(stringValue);
        }

        public DatabaseString(string str) {
            stringValue = str;
        }

        public static implicit operator string(DatabaseString value)
        {
            if (value == null)
            {
                return null;
            }
            else
            {
                return value.ToString();
            }
        }

        public static implicit operator DatabaseString(string value)
        {
            return new DatabaseString(value);
        }

        /// <summary>
        /// Builds a new instance from the replaced text; the original's stringValue is unchanged.
        /// </summary>
        public DatabaseString  Replace (string v1, string v2)
        {
            return new DatabaseString(stringValue.Replace(v1, v2));
        }
    }
}
