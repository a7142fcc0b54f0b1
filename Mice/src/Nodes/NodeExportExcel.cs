/*
 * Writes each connected data collection to its own .xlsx workbook using EPPlus. Evaluate resets
 * exportedData and then calls WriteExcel once per collection, advancing progress after each one.
 * WriteExcel builds the file name from prefix, collection name and suffix, deletes any existing
 * file with that name, writes a header row and the table rows, and records a copy of the table
 * under that name. A second collection that yields the same name makes the evaluation throw.
 */
using Mice.Types;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;

namespace Mice.Nodes
{
	/// <summary>
	/// A Node for exporting data collections to Excel (.xlsx) files.
	/// </summary>
	internal class NodeExportExcel : AbstractNodeExport
	{
		/// <summary>
		/// Sets the file prefix, this string will be added to beginning of the filename.
		/// </summary>
		[DisplayName("File Prefix")]
		[Category("Export")]
		[Browsable(true)]
		[Description("Sets the file prefix, this string will be added to beginning of the filename.")]
		public string Prefix
		{
			get
			{
				return this.prefix;
			}
			set
			{
				this.prefix = value.Trim();
				this.Invalidate();
			}
		}

        [DisplayName("File Suffix")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Sets the file suffix, this string will be added to the end of the filename.")]
        public string Suffix
        {
            get
            {
                return this.suffix;
            }
            set
            {
                this.suffix = value.Trim();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Holds a copy of each exported table, keyed by the file name without its extension; it is
        /// hidden from the property grid.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public Dictionary<string, DataTable> exportedData;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeExportExcel"/> class.
        /// </summary>
        public NodeExportExcel()
        {
            this.Name = "Excel";
            this.NodeVersion = "0.1";
            this.ToolTip = "Converts and exports all connected data collections to excel files.";

            this.AddInputMulti<Mice.Types.DataCollection>("In");
        }

        private string prefix = "";
        private string suffix = "";

        /// <summary>
        /// Evaluates the node.
        /// </summary>
        public override void Evaluate()
        {
            // A new dictionary per evaluation means the duplicate check only compares collections
            // within the current run.
            this.exportedData = new Dictionary<string, DataTable>();
            List<DataCollection> colls = Inputs["In"].GetValues<Mice.Types.DataCollection>();
            this.SetMaxProgressSteps(colls.Count);

            foreach (DataCollection dc in colls)
            {
                WriteExcel(dc);
                this.ProgressStep();
            }
        }

        private void WriteExcel(DataCollection dataToExcel)
        {
            if (!Directory.Exists(this.OutPath))
            {
                Directory.CreateDirectory(this.OutPath);
            }

            // The outer Trim removes the separator spaces when the prefix or suffix is empty; for
            // example an empty prefix, name "Stats" and suffix "v2" give "Stats v2.xlsx".
            string path = Path.Combine(this.OutPath, (prefix.Trim() +" "+ dataToExcel.Name+" "+suffix.Trim()).Trim() + ".xlsx");
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            ExcelPackage excel = new ExcelPackage(new FileInfo(path));
            var worksheet = excel.Workbook.Worksheets.Add(dataToExcel.Name);

            DataTable dt = dataToExcel.Data;
            // The key is the same string used for the file name, so two collections with the same
            // name and affixes would target the same file.
            if (this.exportedData.ContainsKey((prefix.Trim() + " " + dataToExcel.Name + " " + suffix.Trim()).Trim()))
            {
                throw new Exception("Duplicate file names, if two data collections have the same name the previous output files will be overwritten. Change the name of your data collections.");
            }
            this.exportedData.Add((prefix.Trim() + " " + dataToExcel.Name + " " + suffix.Trim()).Trim(), dataToExcel.Data.Copy());

            //Header of table 
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // EPPlus cells are 1-based, so row 1 holds the column names and column i goes to
                // column i + 1.
                worksheet.SetValue(1, i + 1, dt.Columns[i].ColumnName);
                worksheet.Column(i + 1).AutoFit();
            }

            //Body of table 
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                for (int j = 0; j < dt.Rows[i].ItemArray.Length; j++)
                {
                    // Data starts at row 2, directly below the header row.
                    worksheet.SetValue(i + 2, j + 1, dt.Rows[i].ItemArray[j]);
                }
            }

            // AutoFit runs again now that the body is filled, so column widths also account for
            // the data values and not only the headers.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                worksheet.Column(i + 1).AutoFit();
            }

            excel.Save();
        }
    }
}
