/*
 * Wraps a fo-dicom DicomTag for display and conversion. ToString prefers the dictionary keyword
 * and falls back to the tag's own text when the keyword is "Unknown". The string constructor
 * lowercases its input, looks it up in the given dictionary (whose keys must therefore be
 * lowercase) and otherwise tries DicomTag.Parse.
 */
using System;
using Dicom;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Types
{
    [TypeConverter(typeof(DicomTagStringConverter))]
    class DicomTagString : ICloneable
    {
        public DicomTag Tag;

        /// <summary>
        /// Measures the tag's own ToString, not this class's keyword text, so the two lengths can
        /// differ.
        /// </summary>
        public int Length
        {
            get { return Tag.ToString().Length; }
        }

        public DicomTagString()
        {
            // The parameterless constructor starts with DicomTag.AbortFlag rather than null.
            Tag = DicomTag.AbortFlag;
        }

        public override string ToString()
        {
            if (Tag != null)
            {
                if (!Tag.DictionaryEntry.Keyword.Equals("Unknown"))
                {
                    return Tag.DictionaryEntry.Keyword;
                }
                else
                {
                    return Tag.ToString();
                }
            }
            else
            {

                return "";
            }
        }

        public object Clone()
        {
            // Builds a new DicomTag from group and element rather than reusing the same instance.
            return new DicomTagString()
            {
                Tag = new DicomTag(Tag.Group, Tag.Element)
            };
        }

        public DicomTagString(string str, Dictionary<string, DicomTag> dict)
        {

            if (dict.ContainsKey(str.ToLower()))
            {
                Tag = dict[str.ToLower()];
            }
            else
            {
                // If parsing fails, the exception is swallowed and Tag stays null, so ToString
                // returns an empty string.
                try
                {
                    DicomTag newDicomTag = DicomTag.Parse(str.ToLower());
                    Tag = newDicomTag;
                }
                catch { }
            }
        }

        public static implicit operator string(DicomTagString value)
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
    }
}
