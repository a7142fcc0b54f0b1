/*
 * Wraps a path or file-name string, converting implicitly to and from plain strings, and offers
 * static helpers that check or strip characters the platform rejects in paths and file names. The
 * four regexes are built once from Path.GetInvalidPathChars and Path.GetInvalidFileNameChars, so
 * the allowed set depends on the platform the code runs on.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mice.Types
{
    [System.ComponentModel.TypeConverter(typeof(FileStringConverter))]
    class FileString : ICloneable
    {
        /// <summary>
        /// Starts empty so the parameterless constructor yields "" rather than null.
        /// </summary>
        private string stringValue = "";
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

        public override string ToString()
        {
            return stringValue;
        }

        public object Clone()
        {
            return new FileString(this.stringValue);
        }
        public FileString()
        {
        }
        public FileString(string str)
        {
            stringValue = str;
        }

        public static implicit operator string(FileString value)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString();
        }

        public static implicit operator FileString(string value)
        {
            return new FileString(value);
        }

        /// <summary>
        /// A negated character class anchored at both ends with "+", so the whole string must be
        /// made of allowed characters and an empty string fails.
        /// </summary>
        private static string pathValidatorExpression = "^[^" + string.Join("", Array.ConvertAll(System.IO.Path.GetInvalidPathChars(), delegate (char x) { return Regex.Escape(x.ToString()); })) + "]+$";
        private static Regex pathValidator = new Regex(pathValidatorExpression, RegexOptions.Compiled);

        private static string fileNameValidatorExpression = "^[^" + string.Join("", Array.ConvertAll(System.IO.Path.GetInvalidFileNameChars(), delegate (char x) { return Regex.Escape(x.ToString()); })) + "]+$";
        private static Regex fileNameValidator = new Regex(fileNameValidatorExpression, RegexOptions.Compiled);

        /// <summary>
        /// Matches any single invalid character; each character is passed through Regex.Escape
        /// first so a character with special meaning in a regex cannot change the class.
        /// </summary>
        private static string pathCleanerExpression = "[" + string.Join("", Array.ConvertAll(System.IO.Path.GetInvalidPathChars(), delegate (char x) { return Regex.Escape(x.ToString()); })) + "]";
        private static Regex pathCleaner = new Regex(pathCleanerExpression, RegexOptions.Compiled);

        private static string fileNameCleanerExpression = "[" + string.Join("", Array.ConvertAll(System.IO.Path.GetInvalidFileNameChars(), delegate (char x) { return Regex.Escape(x.ToString()); })) + "]";
        private static Regex fileNameCleaner = new Regex(fileNameCleanerExpression, RegexOptions.Compiled);

        public static bool ValidatePath(string path)
        {
            return pathValidator.IsMatch(path);
        }

        public static bool ValidateFileName(string fileName)
        {
            return fileNameValidator.IsMatch(fileName);
        }

        /// <summary>
        /// Deletes every invalid character rather than replacing it, e.g. "a:b" becomes "ab" where
        /// ':' is in the invalid set.
        /// </summary>
        public static string CleanPath(string path)
        {
            return pathCleaner.Replace(path, "");
        }

        public static string CleanFileName(string fileName)
        {
            return fileNameCleaner.Replace(fileName, "");
        }

        /// <summary>
        /// Returns a new instance and leaves this one unchanged.
        /// </summary>
        public FileString Replace(string v1, string v2)
        {
            return new FileString(this.stringValue.Replace(v1, v2));
        }
    }
}
