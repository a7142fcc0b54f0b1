using System;
using System.Globalization;
using System.Linq;
using Dicom;

namespace Mice.Forms
{
    /// <summary>
    /// One include or exclude rule of the DICOM import: a tag, an operator symbol from
    /// ImportDicomForm's operator tables ("=", "!=", "==" contains, "!==" does not contain, "&lt;",
    /// "&gt;", "&lt;=", "&gt;=") and the value to compare with.
    /// </summary>
    internal class DicomImportFilterItem
    {
        public DicomTag Tag { get; }
        public string Condition { get; }
        public string ConditionText { get; }
        public object Value { get; }
        public string Action { get; }
        public ImportDicomForm.FieldType Type { get; }

        public DicomImportFilterItem(DicomTag tag, string condition, string conditionText, object value, string action, ImportDicomForm.FieldType type)
        {
            Tag = tag;
            Condition = condition;
            ConditionText = conditionText;
            Value = value;
            Action = action;
            Type = type;
        }

        /// <summary>
        /// Text rules compare without regard to case and, for multi-valued tags, hold when any
        /// value satisfies them ("!=" and "!==" when none matches). Dates compare by day. A file
        /// without the tag, or whose value cannot be read as the field's type, gives
        /// missingResult.
        /// </summary>
        public bool Match(DicomFile file, bool missingResult)
        {
            if (!file.Dataset.Contains(Tag))
            {
                return missingResult;
            }
            try
            {
                switch (Type)
                {
                    case ImportDicomForm.FieldType.Numeric:
                        return Compare(ReadNumber(file.Dataset).CompareTo(Convert.ToDouble(Value, CultureInfo.InvariantCulture)));

                    case ImportDicomForm.FieldType.DateTime:
                        return Compare(file.Dataset.Get<DateTime>(Tag, 0).Date.CompareTo(Convert.ToDateTime(Value).Date));

                    default:
                        string wanted = Value.ToString().Trim();
                        string[] values = file.Dataset.Get<string[]>(Tag, 0) ?? new string[0];
                        bool contains = Condition == "==" || Condition == "!==";
                        bool any = values.Any(v => contains
                            ? v.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0
                            : string.Equals(v.Trim(), wanted, StringComparison.OrdinalIgnoreCase));
                        return Condition.StartsWith("!") ? !any : any;
                }
            }
            catch (Exception)
            {
                return missingResult;
            }
        }

        /// <summary>
        /// Numbers are read as doubles; an age string such as "045Y" gives its leading number, 45.
        /// </summary>
        private double ReadNumber(DicomDataset dataset)
        {
            try
            {
                return dataset.Get<double>(Tag, 0);
            }
            catch (Exception)
            {
                string text = dataset.Get<string>(Tag, 0).Trim();
                string number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-' || c == '+').ToArray());
                return double.Parse(number, CultureInfo.InvariantCulture);
            }
        }

        private bool Compare(int order)
        {
            switch (Condition)
            {
                case "=": return order == 0;
                case "!=": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                case ">=": return order >= 0;
                default: return false;
            }
        }

        /// <summary>
        /// The list text, e.g. "Exclude: Modality Equals MR".
        /// </summary>
        public override string ToString()
        {
            string value = Value is DateTime date ? date.ToShortDateString() : Convert.ToString(Value, CultureInfo.CurrentCulture);
            return Action + ": " + Tag.DictionaryEntry.Keyword + " " + ConditionText + " " + value;
        }
    }
}
