/*
 * Lets a property grid edit a string that is chosen from a fixed list. StringList keeps the
 * selected string together with the allowed Values and converts implicitly to and from string.
 * When the context is a DevExpress vertical grid descriptor, StringListConverter supplies Values
 * as the standard choices. On an edit it sets the chosen text on the current StringList and hands
 * back a clone of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace Mice.Types
{
    class StringListConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only the DevExpress grid context with a current value is handled. The current list
            // is changed in place before being cloned, so both the old instance and the returned
            // one carry the new selection.
            if (context is DevExpress.XtraVerticalGrid.Data.DescriptorContext c)
            {
                if (value is string && c.Value != null)
                {
                    StringList list = c.Value as StringList;
                    list.SelectedValue = value.ToString();
                    return list.Clone();
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a string value is handled here, and it comes back as the same text. A
            // StringList value falls to the base converter, which uses ToString and so returns the
            // selected text.
            if (destinationType == typeof(string) && value is string) return (string)new StringList(value as string);
            return base.ConvertTo(context, culture, value, destinationType);
        }

 
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returns an empty collection when the context is not the grid or the grid has no current
        /// value.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context is DevExpress.XtraVerticalGrid.Data.DescriptorContext c)
            {
                if (c.Value != null)
                {
                    return new TypeConverter.StandardValuesCollection((c.Value as StringList).Values);
                }
            }
            return new TypeConverter.StandardValuesCollection(new List<string>());
        }
    }

    [TypeConverter(typeof(StringListConverter))]
    class StringList : ICloneable
    {
        public string SelectedValue
        {
            get
            {
                return selectedValue;
            }
            // A value that is not in Values falls back to the first entry; if Values is empty,
            // this throws.
            set
            {
                if (Values.Contains(value))
                    selectedValue = value;
                else
                    selectedValue = Values[0];
            }
        }
        public int Length
        {
            get
            {
                return SelectedValue.Length;
            }
        }
        /// <summary>
        /// Reads the backing field directly, so the result matches SelectedValue and ToString.
        /// </summary>
        public char this[int i]
        {
            get
            {
                return selectedValue[i];
            }
        }

        private string selectedValue = "";
        public List<string> Values = new List<string>();

        public override string ToString()
        {
            return selectedValue;
        }
        public StringList(string str)
        {
            selectedValue = str;
        }

        /// <summary>
        /// values is a comma-separated list with each item trimmed, so "a, b ,c" becomes a, b and
        /// c. value is stored without being checked against that list.
        /// </summary>
        public StringList(string value, string values)
        {
            var valuesArray = values.Split(',');
            for (int i = 0; i < valuesArray.Length; i++)
                valuesArray[i] = valuesArray[i].Trim();
            Values = valuesArray.ToList();
            selectedValue = value;
        }
        /// <summary>
        /// Builds a new Values list with the same entries, so changing the clone's list leaves the
        /// original alone.
        /// </summary>
        public object Clone()
        {
            StringList clone = new StringList(this.SelectedValue);
            clone.Values = new List<string>();
            clone.Values.AddRange(this.Values);
            return clone;
        }
        public static implicit operator string(StringList value)
        {
            if (value == null)
                return null;
            else
                return value.selectedValue;
        }

        /// <summary>
        /// Creates a list with no choices, so setting SelectedValue on it would throw.
        /// </summary>
        public static implicit operator StringList(string value)
        {
            return new StringList(value);
        }
    }
}
