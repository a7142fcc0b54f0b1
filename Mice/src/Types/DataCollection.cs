using Mice.Nodes;
using Mice.Utility.Settings;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;

namespace Mice.Types
{
    /// <summary>
    /// Tells the node editor how to color and label DataCollection ports.
    /// </summary>
    class DataCollectionIODescriptior : NodeIOColorDescriptor
    {
        public DataCollectionIODescriptior()
        {
            IOColor = Color.FromArgb(245, 222, 0);
            IOType = typeof(DataCollection);
            Name = "Data Collection";
        }
    }

    /// <summary>
    /// Every cell read from CSV or bytes is a string, because NewDataTable creates columns with no
    /// type.
    /// </summary>
    class DataCollection : IDisposable
    {
        public DataTable Data;
        public String Name = "DataCollection";

        /// <summary>
        /// Data collection for data storage in tabular format. CSVs may be read / written on demand.
        /// </summary>
        public DataCollection()
        {
            this.Data = new DataTable();
        }

        /// <summary>
        /// Create In-Memory data collection from CSV on disk.
        /// </summary>
        /// <param name="fileName">Full path of CSV.</param>
        /// <param name="separator">Cell separator in CSV.</param>
        /// <returns></returns>
        public static DataCollection ReadCSV(string fileName, string separator)
        {
            FileInfo file = new FileInfo(fileName);
            DataCollection output = new DataCollection();

            //parse
            string[] lines = File.ReadAllLines(fileName);
            // Each character of separator splits on its own, so ";," splits on either ';' or ','.
            char[] separators = separator.ToCharArray();

            // ignore empty csv
            if(lines.Length == 0)
            {
                return output;
            }

            // The first line becomes the header. A data line with more fields than there are
            // headers throws in AddRow.
            List<string> columnNames = lines[0].Split(separators).ToList();
            output.NewDataTable("Data", columnNames);

            for (int i = 1; i < lines.Length; i++)
            {
                output.AddRow(lines[i].Split(separators));
            }

            return output;
        }

        /// <summary>
        /// Create In-Memory data collection from Byte Array.
        /// </summary>
        /// <param name="bytes">UTF-8 encoded CSV content.</param>
        /// <param name="separator">Cell separator in CSV.</param>
        /// <returns></returns>
        public static DataCollection ReadBytes(Byte[] bytes, string separator)
        {
            DataCollection output = new DataCollection();

            //parse
            string[] lines = Regex.Split(Encoding.UTF8.GetString(bytes), "\r\n|\r|\n");
            // Unlike ReadCSV, the whole separator string is one delimiter here.
            string[] sep = { separator };

            // ignore empty csv
            if (lines.Length == 0)
            {
                return output;
            }

            List<string> columnNames = lines[0].Split(sep, StringSplitOptions.None).ToList();
            output.NewDataTable("Data", columnNames);

            for (int i = 1; i < lines.Length; i++)
            {
                output.AddRow(lines[i].Split(sep, StringSplitOptions.None));
            }

            return output;
        }

        /// <summary>
        /// Place data into a single cell, adding rows as necessary.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="data"></param>
        public void AddData(int column, int row, object data)
        {
            // Adding rows as necessary
            while(row >= Data.Rows.Count)
            {
                Data.Rows.Add(Data.NewRow());
            }

            // Add Data to table
            Data.Rows[row][column] = data;
        }

        /// <summary>
        /// Write the Data Table to CSV.
        /// </summary>
        /// <param name="fileName">Destination full file path.</param>
        /// <param name="separator">Cell separator.</param>
        public void WriteCSV(string fileName, string separator)
        {
            FileInfo file = new FileInfo(fileName);

            //make directory if needs be
            string directory = file.DirectoryName;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Remove existing file
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // attempt to write file
            int attempts = 10;
            int tries = 0;

            Random rand = new Random();

            string exceptionMessage = "";
            bool written = false;

            while (tries < attempts) {
                tries++;
                try {
                    // GenerateCSV runs again on every attempt.
                    File.WriteAllLines(fileName, GenerateCSV(separator).ToArray());
                    written = true;
                }
                catch (Exception e)
                {
                    exceptionMessage = e.Message;
                    Thread.Sleep(100 + rand.Next(300));
                    continue;
                }
                break;
            }

            if(!written)
            {
                throw new Exception(exceptionMessage);
            }
        }

        /// <summary>
        /// Get checksum for data.
        /// </summary>
        /// <returns></returns>
        public string GetChecksum()
        {
            // Generate checksum off value to 5 decimal places
            return CryptoHelper.ComputeSha256Hash(ToBytes("",5));
        }

        /// <summary>
        /// Serialize data to separated byte array.
        /// </summary>
        /// <returns>Data as byte array.</returns>
        public byte[] ToBytes(string separator)
        {

            // Generate content lines
            List<string> content = GenerateCSV(separator);

            // Concat and convert to bytes
            StringBuilder sb = new StringBuilder();
            foreach (string line in content)
            {
                sb.AppendLine(line);
            }
            string csvString = sb.ToString();
            // Removes the final line break that AppendLine adds (two characters on Windows, one
            // under Mono on Linux). An empty line list makes the length negative and throws.
            return Encoding.UTF8.GetBytes(csvString.Substring(0,csvString.Length - Environment.NewLine.Length));
        }

        /// <summary>
        /// Serialize rounded cell values, one per line, to byte array.
        /// </summary>
        /// <returns>Data as byte array.</returns>
        public byte[] ToBytes(string separator, int precision)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Data.Rows.Count; i++)
            {
                for (int j = 0; j < Data.Columns.Count; j++)
                {
                    // Field<string> assumes string columns. Cells that fail to parse become empty
                    // lines, so they all hash the same.
                    string val = Data.Rows[i].Field<string>(Data.Columns[j].ColumnName);

                    // Round data to the given number of decimal places
                    string csvVal;
                    try
                    {
                        double doubleVal;
                        doubleVal = Math.Round(double.Parse(val, System.Globalization.CultureInfo.InvariantCulture), precision);
                        // Formats with the invariant culture, as parsing did, so the checksum
                        // does not depend on machine locale.
                        csvVal = doubleVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        csvVal = "";
                    }

                    sb.AppendLine(csvVal);
                }
            }

            string csvString = sb.ToString();
            return Encoding.UTF8.GetBytes(csvString.Substring(0, csvString.Length - Environment.NewLine.Length));
        }

        /// <summary>
        /// Generate CSV Representation of data.
        /// </summary>
        /// <param name="separator">Cell separator.</param>
        public List<string> GenerateCSV(string separator)
        {
            // output
            List<string> contentLines = new List<string>();
            string content = "";

            // Write column names
            for (int j = 0; j < Data.Columns.Count; j++) { content += this.Data.Columns[j].ColumnName + separator; }
            // Only the one separator after the last cell is removed, so trailing empty cells are
            // kept. Values containing the separator are not quoted.
            content = content.Substring(0, Math.Max(0, content.Length - separator.Length));
            contentLines.Add(content);

            // Add each row
            for (int i = 0; i < Data.Rows.Count; i++)
            {
                content = "";

                for (int j = 0; j < Data.Rows[i].ItemArray.Length; j++)
                {
                    content += Data.Rows[i].ItemArray[j].ToString() + separator;
                }
                content = content.Substring(0, Math.Max(0, content.Length - separator.Length));
                contentLines.Add(content);
            }

            return contentLines;
        }

        /// <summary>
        /// Get a sub-table of the input data table.
        /// </summary>
        /// <param name="columnLimit"></param>
        public DataTable GetTable(int columnLimit)
        {
            // A table with exactly columnLimit columns still takes the copy path and gets a marker
            // column reading "<+0 Columns>".
            if (Data.Columns.Count < columnLimit)
            {
                return Data;
            }

            // Copy columns up to limit
            DataTable subset = new DataTable();
            for (int j = 0; j < columnLimit; j++) { subset.Columns.Add(Data.Columns[j].ColumnName); }
            
            // Indicate dropped columns
            string colName = "<+" + (Data.Columns.Count - columnLimit).ToString() + " Columns>";
            subset.Columns.Add(colName);

            for (int i = 0; i < Data.Rows.Count; i++)
            {
                string[] rowData = new string[columnLimit + 1];
                for (int j = 0; j < columnLimit; j++)
                {
                    rowData[j] = Data.Rows[i].ItemArray[j].ToString();
                }
                // Every row repeats the marker text in the extra column so the dropped columns
                // stay visible in the preview.
                rowData[columnLimit] = colName;
                subset.Rows.Add(rowData);
            }

            return subset;
        }

        /// <summary>
        /// Override stored Data Table, no protection from read-only exception.
        /// </summary>
        public void NewDataTable(string name, List<string> columnNames)
        {
            DataTable data = new DataTable();

            foreach (string col in columnNames)
            {
                data.Columns.Add(col);
            }
            
            this.Data = data;
        }

        /// <summary>
        /// Add New Column to DataTable
        /// </summary>
        /// <param name="name"></param>
        public void AddColumn(string name)
        {
            this.Data.Columns.Add(name);
        }

        /// <summary>
        /// Add row to DataTable.
        /// </summary>
        /// <param name="values">Row content.</param>
        public void AddRow(string[] values)
        {
            Data.Rows.Add(values);
        }

        public void AddRow(List<string> values)
        {
            Data.Rows.Add(values.ToArray());
        }

        /// <summary>
        /// Add Row to DataColumn.
        /// </summary>
        /// <param name="dataTableName">DataColumn name.</param>
        /// <param name="values">Row content.</param>
        public void AddRow(string dataTableName, object[] values)
        {
            Data.Rows.Add(values);
        }

        /// <summary>
        /// Create Clone of this DataCollection.
        /// </summary>
        /// <param name="name">Name of new DataCollection.</param>
        public DataCollection Clone(String name)
        {
            DataCollection newDataCollection = new DataCollection();
            newDataCollection.Name = name;

            // Create Data Table
            newDataCollection.Data = this.Data.Clone();

            // Add Data Table Rows
            foreach (System.Data.DataRow dataRow in this.Data.Rows)
            {
                // get new row 
                DataRow newRow = newDataCollection.Data.NewRow();

                for (int j = 0; j < this.Data.Columns.Count; j++)
                {
                    // Values are copied through their string form, which fails on columns typed
                    // other than string or object.
                    newRow[j] = dataRow[j].ToString();
                }
                newDataCollection.Data.Rows.Add(newRow);
            }

            return newDataCollection;
        }

        /// <summary>
        /// Create Clone of this DataCollection.
        /// </summary>
        public DataCollection Clone()
        {
            return Clone(Name);
        }

        /// <summary>
        /// Dispose of the Data Table.
        /// </summary>
        public void Dispose()
        {
            Data.Dispose();
        }
    }
}
