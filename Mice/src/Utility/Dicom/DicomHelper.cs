/*
 * Reads values from DICOM datasets and builds UIDs and timestamps from them. Diffusion b-values
 * are found by mapping the Manufacturer string to a vendor-specific tag in GetBValueTag. Every tag
 * lookup goes through GetPrivateTag, which matches on group and element alone and returns trimmed
 * text or an empty string. The typed getters and ContainsPrivateTag are thin layers over that
 * text. GetDateTime tries exact formats chosen by string length, then looser fallbacks, and throws
 * when none fits.
 */
using Dicom;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mice.Utility.Dicom
{
    internal static class DicomHelper
    {
        private static Random rand = new Random();
        private static DicomUIDGenerator uidGenerator = new DicomUIDGenerator();


        private static CultureInfo enUS = new CultureInfo("en-US");

        /// <summary>
        /// Keys are total string lengths, so a 19-character value with eight date digits, a space,
        /// six time digits and three fraction digits matches "yyyyMMdd HHmmss.fff". Lengths 7 and
        /// 16 are absent because a dot followed by no fraction digits has no format.
        /// </summary>
        private static IDictionary<int, string> dateStrings = new Dictionary<int, string>
        {
            {6 , "HHmmss"},
            {8 , "HHmmss.f"},
            {9 , "HHmmss.ff"},
            {10, "HHmmss.fff"},
            {11, "HHmmss.ffff"},
            {12, "HHmmss.fffff"},
            {13, "HHmmss.ffffff"},
            {14, "HHmmss.fffffff"},


            {15, "yyyyMMdd HHmmss"},
            {17, "yyyyMMdd HHmmss.f"},
            {18, "yyyyMMdd HHmmss.ff"},
            {19, "yyyyMMdd HHmmss.fff"},
            {20, "yyyyMMdd HHmmss.ffff"},
            {21, "yyyyMMdd HHmmss.fffff"},
            {22, "yyyyMMdd HHmmss.ffffff"},
            {23, "yyyyMMdd HHmmss.fffffff"},
            {24, "yyyyMMdd HHmmss.ffffffff"},
            {25, "yyyyMMdd HHmmss.fffffffff"},
            {26, "yyyyMMdd HHmmss.ffffffffff"},
        };

        private static string GetDateFormat(int length)
            => dateStrings.TryGetValue(length, out var format) ? format : string.Empty;


        /// <summary>
        /// Exact upper-cased names are tried first, and differently worded names fall to the
        /// substring checks below. An unrecognised or missing Manufacturer gives null. Only three
        /// tags can come back: 0019,100C, 0018,9087 or 0043,1039.
        /// </summary>
        private static DicomTag GetBValueTag(DicomDataset dataset)
        {
            string manufacturer = dataset.GetSingleValueOrDefault(DicomTag.Manufacturer, "").ToUpper().Trim();

            switch (manufacturer)
            {
                case "SIEMENS":
                    return DicomTag.Parse("0019,100C");
                case "UMU":
                    return DicomTag.Parse("0019,100C");
                case "ALSALIO MEDICAL AB":
                    return DicomTag.Parse("0019,100C");

                case "PHILIPS MEDICAL SYSTEMS":
                    return DicomTag.Parse("0018,9087");
                case "PHILIPS":
                    return DicomTag.Parse("0018,9087");
                case "PHILIPS HEALTHCARE":
                    return DicomTag.Parse("0018,9087");

                case "GE MEDICAL SYSTEMS":
                    return DicomTag.Parse("0043,1039");
            }

            //Check for key word
            if (manufacturer.ToLower().Contains("philips"))
                return DicomTag.Parse("0018,9087");

            if (manufacturer.ToLower().Contains("siemens"))
                return DicomTag.Parse("0019,100C");

            // The trailing space is required, so a name that merely begins with those two letters
            // inside a longer word is not matched.
            if (manufacturer.ToLower().StartsWith("ge "))
                return DicomTag.Parse("0043,1039");

            return null;
        }

        public static bool IsBValueSeries(DicomDataset dataset)
        {
            DicomTag tag = GetBValueTag(dataset);

            // The null check comes first, so unknown vendors return false instead of reaching the
            // lookup.
            return !(tag == null) && ContainsPrivateTag(dataset, tag);
        }

        public static bool IsPhilipsXYTZ(DicomDataset dataset)
        {
            DicomTag tag = DicomTag.Parse("2005,1014"); // Dynamic scan

            // The flag counts only when its trimmed text is "y", in either case.
            return !(tag == null) && ContainsPrivateTag(dataset, tag) && GetPrivateTagAsString(dataset, tag).ToLower() == "y";
        }

        public static string GetModality(DicomFile file)
            => file.Dataset.Get<string>(DicomTag.Modality, 0);


        public static double GetPrivateTagAsDouble(DicomDataset dataset, DicomTag tag)
            => double.Parse(GetPrivateTag(dataset, tag).Trim());

        /// <summary>
        /// The text is split on backslash, the DICOM multi-value separator. An index past the last
        /// value throws IndexOutOfRangeException.
        /// </summary>
        public static double GetPrivateTagAsDouble(DicomDataset dataset, DicomTag tag, int index)
            => double.Parse(GetPrivateTag(dataset, tag).Trim().Split(new char[] { '\\' })[index]);

        public static string GetPrivateTagAsString(DicomDataset dataset, DicomTag tag)
            => GetPrivateTag(dataset, tag).Trim();

        public static string GetPrivateTagAsString(DicomDataset dataset, DicomTag tag, int index)
            => GetPrivateTag(dataset, tag).Trim().Split(new char[] { '\\' })[index];


        /// <summary>
        /// Throws when the vendor's tag is empty or absent. For the exact GE name, the result is
        /// the first value of the tag minus the value of 0043,107F, so a first value of 1000 and a
        /// second tag of 50 give 950.
        /// </summary>
        public static double GetBValue(DicomDataset dataset)
        {
            DicomTag bValueTag = GetBValueTag(dataset);

            if (!ContainsPrivateTag(dataset, bValueTag))
                throw new Exception("Missing B-Value information.");

            // Only this exact string takes the subtraction path. Vendor names matched by keyword
            // are parsed as a single number in the else branch.
            if (dataset.Get<string>(DicomTag.Manufacturer, 0).ToUpper().Trim() == "GE MEDICAL SYSTEMS")
            {
                //Double check b1 b2
                double b1 = 0;
                // A first value that does not parse leaves b1 at 0 instead of throwing.
                double.TryParse(GetPrivateTag(dataset, bValueTag).Trim().Split(new char[] { '\\' })[0], out b1);

                double b2 = 0;

                // A missing or unparsable second tag leaves b2 at 0, so the result is then just
                // b1.
                try { b2 = GetPrivateTagAsDouble(dataset, DicomTag.Parse("0043,107F")); } catch { }

                return b1 - b2;
            }
            else
                return double.Parse(GetPrivateTag(dataset, bValueTag).Trim());
        }

        /// <summary>
        /// Group and element are compared directly, so any private creator block is ignored. More
        /// than one match makes SingleOrDefault throw. An item that is not a DicomElement, such as
        /// a sequence, becomes null and yields an empty string.
        /// </summary>
        public static string GetPrivateTag(DicomDataset dataset, DicomTag tag) =>
            (dataset.Where(dicomItem => dicomItem.Tag.Group == tag.Group && dicomItem.Tag.Element == tag.Element)
                .Select(dicomItem => dicomItem as DicomElement).SingleOrDefault()
            ?.Get<string>() ?? string.Empty).Trim();

        /// <summary>
        /// Whitespace-only values count as absent, since GetPrivateTag trims before this test.
        /// </summary>
        public static bool ContainsPrivateTag(DicomDataset dataset, DicomTag tag) => !string.IsNullOrEmpty(GetPrivateTag(dataset, tag));

        /// <summary>
        /// Each call creates a fresh UUID-derived UID and returns its string form; GetUIDTag
        /// returns the DicomUID itself.
        /// </summary>
        public static string GetUID()
        {
            DicomUID uid = DicomUIDGenerator.GenerateDerivedFromUUID();
            return uid.UID;

        }

        public static DicomUID GetUIDTag()
        {

            DicomUID uid = DicomUIDGenerator.GenerateDerivedFromUUID();
            return uid;

        }


        /// <summary>
        /// dateStrings is indexed by length; an input whose length has no entry skips the exact
        /// format and goes on to the fallbacks.
        /// </summary>
        public static DateTime GetDateTime(string input)
        {
            if (DateTime.TryParseExact(input, GetDateFormat(input.Length), enUS, DateTimeStyles.None, out var DateTimeValue))
                return DateTimeValue;

            //Sometimes the date contains double spaces, awkward
            if (DateTime.TryParseExact(input.Replace("  ", " "), GetDateFormat(input.Replace("  ", " ").Length), enUS, DateTimeStyles.None, out DateTimeValue))
                return DateTimeValue;

            // The format is chosen from the length after the spaces are collapsed.
            if (DateTime.TryParseExact(input.Replace("   ", " "), GetDateFormat(input.Replace("   ", " ").Length), enUS, DateTimeStyles.None, out DateTimeValue))
                return DateTimeValue;


            // A date with minutes but no seconds is 13 characters long, which the first attempt
            // pairs with a time-only format. This explicit format is what catches it.
            if (DateTime.TryParseExact(input, "yyyyMMdd HHmm", enUS, DateTimeStyles.None, out DateTimeValue))
                return DateTimeValue;

            // Longer inputs are cut to 23 characters, the length whose format has seven fraction
            // digits, and parsed again. The shorter string cannot recurse further, so a failure
            // there throws from the inner call.
            if (input.Length > 23)
            {
                return GetDateTime(input.Substring(0, 23));
            }
            // Only the part before the first space is kept, so a valid date with an unreadable
            // time still yields midnight of that date.
            if (DateTime.TryParseExact(input.Split(' ')[0], "yyyyMMdd", enUS, DateTimeStyles.None, out DateTimeValue))
                return DateTimeValue;


            // This last attempt uses the current culture rather than enUS.
            if (DateTime.TryParse(input, out DateTimeValue))
                return DateTimeValue;

            throw new Exception("Could not parse datetime " + input);


        }
    }
}
