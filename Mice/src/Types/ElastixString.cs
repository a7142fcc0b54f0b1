/*
 * Wraps a string so it can carry its own type converter, converting implicitly to and from plain
 * strings and decoding its text from Base64 into UTF-8.
 */
using Mice.Types;
using System;
using System.Text;

namespace Mice.Types
{
    [System.ComponentModel.TypeConverter(typeof(ElastixStringConverter))]
    class ElastixString : ICloneable
    {
        private string stringValue;
        public int Length
        {
            get
            {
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
            return new ElastixString(ToString());
        }

        /// <summary>
        /// Throws FormatException if the stored text is not valid Base64.
        /// </summary>
        public string ConvertFromBase64()
        {
            var data = System.Convert.FromBase64String(this.stringValue);
            return System.Text.UTF8Encoding.UTF8.GetString(data, 0, data.Length);
        }

        public override string ToString()
        {
            return stringValue;
        }


        public ElastixString(string str)
        {
            stringValue = str;
        }

        public static implicit operator string(ElastixString value)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString();
        }

        /// <summary>
        /// A null string gives a wrapper around null, on which Length and the indexer throw.
        /// </summary>
        public static implicit operator ElastixString(string value)
        {
            return new ElastixString(value);
        }


    }
}
