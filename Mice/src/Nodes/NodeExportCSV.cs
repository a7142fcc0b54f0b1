/*
 * Writes each connected data collection to its own delimited text file in the output folder, one
 * line per table row. Evaluate resets exportedData, then calls WriteExcel once per collection and
 * advances progress after each one. WriteExcel builds the file name, records a copy of the table
 * under that name, gathers all lines in memory and writes them in one call. The separator, header
 * flag, append flag, prefix and suffix are read on every run, and each setter calls Invalidate.
 * QuoteCsv quotes any value that contains the separator, a quote or a line break.
 */
using Mice;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

namespace Mice.Nodes
{
	internal class NodeExportCSV : AbstractNodeExport
	{
		/// <summary>
		/// Keyed by the trimmed file name without extension, each entry holding a copy of that
		/// exported table; it is rebuilt on every Evaluate and used there to reject two collections
		/// that map to the same name.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.ReadOnly(true)]
		public Dictionary<string, DataTable> exportedData;

		private string prefix = "";
		[System.ComponentModel.DisplayName("File Prefix")]
		[System.ComponentModel.Category("Export")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Set the file prefix. This string will be added to beginning of the filename.")]
		public string Prefix
		{
			get
			{
				return prefix;
			}
			set
			{
				// Trimmed on set, so surrounding spaces never reach the file name; a null value
				// would throw on Trim here.
				prefix = value.Trim();
				Invalidate();
			}
		}

		private string suffix = "";
		[System.ComponentModel.DisplayName("File Suffix")]
		[System.ComponentModel.Category("Export")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Set the file suffix. This string will be added to the end of the filename.")]
		public string Suffix
		{
			get
			{
				return suffix;
			}
			set
			{
				suffix = value.Trim();
				Invalidate();
			}
		}

		private string sep;
		[System.ComponentModel.DisplayName("Separator")]
		[System.ComponentModel.Category("Export")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Define the separator character. Default value is a semicolon. (;).")]
		public string SEP
		{
			get
			{
				return sep;
			}
			set
			{
				// Not trimmed, so whitespace such as a tab works as a separator; a multi-character
				// string is written whole between values.
				sep = value;
				Invalidate();
			}
		}

		private bool wCH;
		[System.ComponentModel.DisplayName("Write Column Headers")]
		[System.ComponentModel.Category("Export")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Writes the column headers as the first line in the file, if Append to End of File setting is used this setting will be ignored.")]
		public bool WCH
		{
			get
			{
				return wCH;
			}
			set
			{
				// Only used when App is false; appended files never get a header row.
				wCH = value;
				Invalidate();
			}
		}

		private bool app;
		[System.ComponentModel.DisplayName("Append to End of File")]
		[System.ComponentModel.Category("Export")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("If set the node will append the data to the end of an existing .csv-file.")]
		public bool App
		{
			get
			{
				return app;
			}
			set
			{
				app = value;
				Invalidate();
			}
		}

		public NodeExportCSV()
        {
			Name = "CSV";
			NodeVersion = "0.1";
			ToolTip = "Converts and exports all connected data collections to csv files.";

			AddInputMulti<DataCollection>("In");

			// Defaults are a header row, a semicolon separator and overwrite rather than append.
			wCH = true;

			sep = ";";
		}

		public override void Evaluate()
		{
			exportedData = new Dictionary<string, DataTable>();

			List<DataCollection> dataC = Inputs["In"].GetValues<DataCollection>();

			SetMaxProgressSteps(dataC.Count);

            foreach(DataCollection dC in dataC)
			{
				WriteExcel(dC);
				ProgressStep();
			}
		}

        void WriteExcel(DataCollection dataToCSV)
        {
			if (!Directory.Exists(OutPath))
				Directory.CreateDirectory(OutPath);

			// Example: prefix "Run", name "Liver" and an empty suffix give "Run Liver ", and the
			// outer Trim makes it "Run Liver.csv"; with prefix and suffix both empty only the name
			// remains.
			string fileName = Path.Combine(OutPath, (prefix.Trim() + " " + dataToCSV.Name + " " + suffix.Trim()).Trim()
							+ ".csv");

			// In overwrite mode any earlier file of that name is removed first, ahead of the
			// duplicate check below.
			if(!App)
			{
				if (File.Exists(fileName))
					File.Delete(fileName);
			}


			var currentData = dataToCSV.Data;

            // Names are compared within one Evaluate call only, since exportedData is recreated
            // there.
            if (exportedData.ContainsKey((prefix.Trim() + " " + dataToCSV.Name + " " + suffix.Trim()).Trim()))
                throw new Exception("Duplicate file names, if two data collections have the same name the previous output files will be overwritten. Change the name of your data collections.");

			exportedData.Add((prefix.Trim() + " " + dataToCSV.Name + " " + suffix.Trim()).Trim(), dataToCSV.Data.Copy());

			List<string> csvData = new List<string>();
			string toCSV = "";
			

			if (!App)
			{
				if (WCH)
				{
					for (int i = 0; i < currentData.Columns.Count; i++)
					{
						toCSV += QuoteCsv(currentData.Columns[i].ColumnName) + sep;
					}

					// TrimEnd removes any trailing separator characters, not just one copy of sep;
					// a column name containing the separator is quoted, so it keeps its own.
					toCSV = toCSV.TrimEnd(sep.ToCharArray());
					csvData.Add(toCSV);
				}
			}
			

			for (int i = 0; i < currentData.Rows.Count; i++)
			{
				toCSV = "";
				for (int j = 0; j < currentData.Rows[i].ItemArray.Length; j++)
				{
					// Values are written with ToString() and quoted when they contain
					// the separator, a quote or a line break.
					toCSV += QuoteCsv(currentData.Rows[i].ItemArray[j].ToString()) + sep;
				}

				// Drops exactly the one separator appended after the last value of the row.
				toCSV = toCSV.Remove(toCSV.Length - sep.Length, sep.Length);
				csvData.Add(toCSV);
			}

			
			// The write is tried up to ten times, with a random pause of 100 to 399 ms between
			// attempts, so a transient IO failure can pass; only the last exception message is
			// kept.
			int maxTries = 10;
			int a = 0;
			System.Random rng = new System.Random();
			string errorMessage = "";
			while (a < maxTries)
			{
				a++;
				try
				{
					if (!App)
						File.WriteAllLines(fileName, csvData.ToArray());
					else
						File.AppendAllLines(fileName, csvData.ToArray());

					return;
				}
				catch (Exception e)
				{
					errorMessage = e.Message;
				}
				Thread.Sleep(100 + rng.Next(300));
			}

			// Reached only after every attempt has failed; the last error is rethrown with its
			// message only.
			if (a == maxTries)
			{
				throw new Exception(errorMessage);
			}
		}

		/// <summary>
		/// Doubles embedded quotes and wraps the whole value in quotes when needed; with sep ";"
		/// the value a;b becomes "a;b" and say "hi" becomes "say ""hi""". An empty separator turns
		/// off the separator test.
		/// </summary>
		private string QuoteCsv(string value)
		{
			if ((sep.Length > 0 && value.Contains(sep)) || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
				return "\"" + value.Replace("\"", "\"\"") + "\"";
			return value;
		}
    }
}
