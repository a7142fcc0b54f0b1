/*
 * Stores a table of string-renaming rules as one Base64 string, so it can be edited and saved as
 * plain text. The decoded text is UTF-8, with rows separated by "<@>" and fields by "<&>", in the
 * order condition, pattern, newname, casesensitive. The DataTable constructor builds that
 * encoding, ToDataTable rebuilds the table for editing, and ToRulesDictionary turns each row into
 * a StringComparatorRule mapped to its new name. The converter wraps strings as they are, without
 * decoding them.
 */
using Mice.Utility;
using StringUtils = Mice.Utility.StringUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Mice.Types
{
    class StringMappingTableConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
                return new StringMappingTable((string)value);
            else
                return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Uses the implicit string operator, which returns the stored Base64 text.
            if (destinationType == typeof(string))
                return (string)(StringMappingTable)value;
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }
    }


    [System.ComponentModel.TypeConverterAttribute(typeof(StringMappingTableConverter))]
    class StringMappingTable : ICloneable
    {
        private string stringValue;

        /// <summary>
        /// Length and the indexer work on the encoded text, not on the decoded rows.
        /// </summary>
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

        /// <summary>
        /// The key is built from condition, pattern and the case flag (fields 0, 1 and 3), and the
        /// value is newname (field 2). Every row needs at least 4 fields, and two rows with equal
        /// keys make Dictionary.Add throw.
        /// </summary>
        public Dictionary<StringUtils.StringComparatorRule, string> ToRulesDictionary()
        {
            Dictionary<StringUtils.StringComparatorRule, string> result = new Dictionary<StringUtils.StringComparatorRule, string>();
            string str = ConvertFromBase64();
            string[] split = str.Split(new string[] { "<@>" }, StringSplitOptions.None);
            // An empty string decodes to empty text, which splits into one blank entry; this check
            // on the first entry keeps that blank from becoming a rule.
            if (split[0].Trim().Length > 0)
            {
                for (int i = 0; i < split.Length; i++)
                {
                    string[] subsplit = split[i].Split(new string[] { "<&>" }, StringSplitOptions.None);
                    result.Add(new StringUtils.StringComparatorRule(subsplit[0], subsplit[1], subsplit[3]), subsplit[2]);
                }
            }
            return result;
        }

        public DataTable ToDataTable()
        {
            DataTable result = new DataTable();
            DataColumn[] cols = new DataColumn[4];
            cols[0] = new DataColumn("condition");
            cols[1] = new DataColumn("pattern");
            cols[2] = new DataColumn("newname");
            cols[3] = new DataColumn("casesensitive");

            cols[0].DataType = typeof(string);
            cols[1].DataType = typeof(string);
            cols[2].DataType = typeof(string);
            cols[3].DataType = typeof(bool);

            result.Columns.AddRange(cols);

            string str = ConvertFromBase64();
            string[] split = str.Split(new string[] { "<@>" }, StringSplitOptions.None);
            if (split[0].Trim().Length > 0)
            {
                for (int i = 0; i < split.Length; i++)
                {
                    string[] subsplit = split[i].Split(new string[] { "<&>" }, StringSplitOptions.None);

                    DataRow row = result.NewRow();
                    // Fields go into the columns by position, and the DataRow converts the text of
                    // the fourth field to bool for casesensitive.
                    for (int j = 0; j < subsplit.Length; j++)
                    {
                        row[j] = subsplit[j];
                    }

                    result.Rows.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilt from the encoded text, so no decoding happens.
        /// </summary>
        public object Clone()
        {
            return new StringMappingTable(this.ToString());
        }

        public string ConvertFromBase64()
        {
            // Throws FormatException when stringValue is not valid Base64.
            var base64EncodedBytes = Convert.FromBase64String(stringValue);
            return Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length);
        }

        public override string ToString()
        {
            return stringValue;
        }

        public StringMappingTable(string str)
        {
            stringValue = str;
        }

        /// <summary>
        /// Example: one row a, b, c, True becomes "a&lt;&amp;&gt;b&lt;&amp;&gt;c&lt;&amp;&gt;True"
        /// before Base64 encoding. An empty table leaves stringValue empty and is not encoded.
        /// </summary>
        public StringMappingTable(DataTable table)
        {
            string result = "";
            if (table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    foreach (object item in row.ItemArray)
                    {
                        result += item.ToString() + "<&>";
                    }
                    result = result.TrimEnd("<&>".ToCharArray()) + "<@>";
                }
                // Removes the "<@>" that was added after the last row.
                result = result.Substring(0, result.Length - 3);

                byte[] toEncodeAsBytes = Encoding.UTF8.GetBytes(result);
                result = System.Convert.ToBase64String(toEncodeAsBytes);
            }
            stringValue = result;
        }

        public StringMappingTable()
        {
            stringValue = string.Empty;
        }


        public static implicit operator string(StringMappingTable value)
        {
            if (value == null)
                return null;
            else
                return value.ToString();
        }

        public static implicit operator StringMappingTable(string value)
        {
            return new StringMappingTable(value);
        }
    }
}
