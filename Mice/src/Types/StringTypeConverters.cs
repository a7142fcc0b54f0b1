using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Dicom;

namespace Mice.Types
{
    /// <summary>
    /// Like PathStringConverter: strings convert to the wrapped type through FromString, and the
    /// value goes back to text through its ToString, the form node settings are saved in.
    /// </summary>
    internal abstract class StringBackedConverter : TypeConverter
    {
        protected abstract object FromString(string s);

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return FromString((string)value);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A null value becomes a null string, as the implicit string operators do.
            if (destinationType == typeof(string))
                return value?.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    internal class FileStringConverter : StringBackedConverter
    {
        protected override object FromString(string s) => new FileString(s);
    }

    internal class ElastixStringConverter : StringBackedConverter
    {
        protected override object FromString(string s) => new ElastixString(s);
    }

    internal class DatabaseStringConverter : StringBackedConverter
    {
        protected override object FromString(string s) => new DatabaseString(s);
    }

    internal class DataTableStringConverter : StringBackedConverter
    {
        protected override object FromString(string s) => new DataTableString(s);
    }

    /// <summary>
    /// A tag is written as its dictionary keyword (any case) or as "(gggg,eeee)".
    /// </summary>
    internal class DicomTagStringConverter : StringBackedConverter
    {
        private static Dictionary<string, DicomTag> keywords;

        private static Dictionary<string, DicomTag> Keywords
        {
            get
            {
                if (keywords == null)
                {
                    var dict = new Dictionary<string, DicomTag>();
                    foreach (DicomDictionaryEntry entry in DicomDictionary.Default)
                    {
                        if (!string.IsNullOrEmpty(entry.Keyword))
                            dict[entry.Keyword.ToLower()] = entry.Tag;
                    }
                    keywords = dict;
                }
                return keywords;
            }
        }

        protected override object FromString(string s) => new DicomTagString(s, Keywords);
    }
}
