/*
 * Imports a delimited text file into a DataCollection holding one table named "CSV File". The File
 * setter shows the file's last path segment as the node description, and Evaluate passes the
 * stored path, separator and header flag to the static ReadCSV, whose result becomes the single
 * "Data" output.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Mice.Nodes
{
	class NodeReadCSV : Node
	{
		private string file;
		private string sep = ";";
		private bool flcn = false;
		[Category("CSV File"), Browsable(true), ReadOnly(false)]
		public FileString File
		{
			get => file;
			set
			{
				file = value;
				Description = file.Split(Path.DirectorySeparatorChar).Last();
				Redraw();
				Invalidate();
			}
		}
        [DisplayName("Separator"), Browsable(true)]
        public string SEP { get => sep; set { sep = value; Invalidate(); } }

		[DisplayName("First Line Column Names"), Browsable(true), Description("If checked the first line of the csv-file will be used to set the column names.")]
		public bool FLCN { get => flcn; set { flcn = value; Invalidate(); Redraw(); } }
		public NodeReadCSV()
		{
			Name = "CSV";

			AllowInMenu = false;

			NodeVersion = "0.1";
			NodeType = NodeTypes.Import;
			FillColor = Color.FromArgb(78, 94, 53);


			this.AddOutput<DataCollection>("Data");
			Redraw();

		}
		public override void Evaluate()
		{
			Outputs["Data"].SetValue(ReadCSV(file, FLCN, sep));
			SetAllOutputsReady();
		}

		public static DataCollection ReadCSV(string fileName, bool firstLineColumnNames = false, string separator = ";")
		{
			DataCollection dc = new DataCollection();
			var lines = System.IO.File.ReadAllLines(fileName).ToList();
			var columnNames = new List<string>();
			// With a header, the first line's fields become the column names and that line is
			// removed from the data rows.
			if (firstLineColumnNames)
			{
				columnNames = lines.First().Split(new string[] { separator }, StringSplitOptions.None).ToList();
				lines.RemoveAt(0);
			}
			else
			{
				// Without a header, names are generated from the field count of the first line,
				// e.g. "a;b;c" gives Column 1, Column 2 and Column 3; an empty file makes First()
				// throw.
				for (int i = 0; i < lines.First().Split(new string[] { separator }, StringSplitOptions.None).ToList().Count; i++)
				{
					columnNames.Add("Column " + (i + 1).ToString());
				}
			}
			dc.NewDataTable("CSV File", columnNames);
			foreach (string line in lines)
			{
				// StringSplitOptions.None keeps empty fields, so "1;;3" adds a row of three values
				// with an empty middle one.
				dc.AddRow(line.Split(new string[] { separator }, StringSplitOptions.None));
			}
			return dc;

		}
	}
}
