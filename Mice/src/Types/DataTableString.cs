/*
 * Wraps a string holding Base64-encoded UTF-8 text and decodes it into a DataTable on request.
 * ToDataTable splits the decoded text into rows on "<@>" and into cells on ';'. The first row
 * supplies the column names. The first column is typed as string and every other column as double.
 * Implicit conversions to and from string, along with Clone, work on the encoded form, not the
 * decoded table.
 */
using Dicom;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;

namespace Mice.Types
{
    [TypeConverter(typeof(DataTableStringConverter))]
    class DataTableString : ICloneable
    {
        private string stringValue;

        /// <summary>
        /// Reports the length of the encoded Base64 text, not of the decoded content.
        /// </summary>
        public int Length
        {
            get { return stringValue.Length; }
        }

        public char this[int i]
        {
            get { return stringValue[i]; }
        }
        public DataTable ToDataTable()
        {
            // Convert.FromBase64String throws FormatException if the stored text is not valid
            // Base64.
            string[] lines = ConvertFromBase64().Split(new string[] { "<@>" }, StringSplitOptions.None);
            
            DataTable dataTable = new DataTable();
            string[] columns = lines[0].Split(';');

            DataColumn[] cols = new DataColumn[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                cols[i] = new DataColumn(columns[i], typeof(double));
            }

            // The columns are created as double and only the first is switched to string, which is
            // allowed here because no rows exist yet.
            cols[0].DataType = typeof(string);

            dataTable.Columns.AddRange(cols);

            for (int i = 1; i < lines.Length; i++)
            {
                string[] data = lines[i].Split(';');
                DataRow dataRow = dataTable.NewRow();

                // Loops over the row's own cell count: fewer cells than columns leave the rest
                // unset, and more cells throw an index error.
                for (int j = 0; j < data.Length; j++)
                {
                    dataRow[j] = data[j];
                }

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        public object Clone()
        {
            // Copies the encoded string only; no decoding happens.
            return new DataTableString(ToString());
        }

        public string ConvertFromBase64()
        {
            byte[] tagBytes = Convert.FromBase64String(stringValue);
            return Encoding.UTF8.GetString(tagBytes, 0, tagBytes.Length);
        }

        public override string ToString()
        {
            return stringValue;
        }

        public DataTableString(string str)
        {
            stringValue = str;
        }

        public static implicit operator string(DataTableString value)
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

        public static implicit operator DataTableString(string value)
        {
            return new DataTableString(value);
        }
    }
}
