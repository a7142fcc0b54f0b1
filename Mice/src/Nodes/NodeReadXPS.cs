/*
 * Reads a MAT file into a flat DataCollection table for the node's single output. Evaluate reads
 * every variable with MatFileHandler and passes each to ProcessArray with the variable name as
 * prefix. ProcessArray recurses through structure fields and cell items, writes a char array as
 * one text cell, and sends everything else to AddNumericArray, which stores real or complex values
 * column by column and names the extra columns from the array shape.
 */
using MatFileHandler;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;

namespace Mice.Nodes
{
    class NodeReadXPS : Node
    {
        private string file;
        [Category("MAT File")]
        [Browsable(true)]
        [ReadOnly(false)]

        public FileString File
        {
            // Backed by a plain string; the setter shows the last path segment as the node
            // description.
            get { return (FileString)file; }
            set
            {
                file = (string)value;
                Description = file.Split(Path.DirectorySeparatorChar).Last();
                Redraw();
                Invalidate();
            }
        }
        public NodeReadXPS()
        {
            Name = "XPS";
            NodeVersion = "1.0";

            AllowInMenu = false;
            NodeType = NodeTypes.Import;

            FillColor = Color.FromArgb(78, 94, 53);

            AddOutput<DataCollection>("Data");
            Redraw();
        }
        public override void Evaluate()
        {
            DataCollection XPSData = new DataCollection();

            IMatFile matfile;
            // The stream is opened read-only and closed once Read returns, before any variable is
            // processed.
            using(FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                var matFileReader = new MatFileReader(fileStream);
                matfile = matFileReader.Read();
            }
            foreach (var variable in matfile.Variables)
            {
                ProcessArray(variable.Name, XPSData, variable.Value);
            }
            Outputs["Data"].SetValue(XPSData);
            SetAllOutputsReady();
        }

        private void ProcessArray(string prefix, DataCollection result, IArray array)
        {
            if (array is IStructureArray)
            {
                foreach (var fieldName in ((IStructureArray)array).FieldNames)
                {
                    // Each field is processed with its own name as prefix, so the struct or
                    // variable name is not part of the resulting column names.
                    ProcessArray(fieldName, result, ((IStructureArray)array)[fieldName]);
                }
            }
            else if (array is ICellArray)
            {
                // Cell items get 1-based suffixes, e.g. a cell variable "c" with two items yields
                // prefixes "c.1" and "c.2".
                int n = 1;
                foreach (var item in ((ICellArray)array).Data)
                {
                    ProcessArray(prefix + "." + n.ToString(), result, item);
                    n++;
                }
            }
            else if (array is ICharArray)
            {
                string s = new string(((ICharArray)array).Data);

                // A char array becomes one new column with the whole string in row 0.
                result.AddColumn(prefix);
                result.AddData(result.Data.Columns.Count - 1, 0, s);
            }
            else
            {
                AddNumericArray(prefix, result, array);
            }
        }

        private void AddNumericArray(string prefix, DataCollection result, IArray array)
        {
            object[] data = new object[array.Count];

            var realData = array.ConvertToDoubleArray();
            // Becomes true when any dimension after the first exceeds 1, meaning the array has
            // more than one column; only then are suffixes added to column names.
            bool y = false;

            for (int i = 1;i<array.Dimensions.Length;i++)
            {
                if(array.Dimensions[i] > 1)
                {
                    y = true;
                }
            }
            if (realData != null)
            {
                for (int i = 0; i < realData.Length; i++)
                {
                    data[i] = realData[i];
                }
            }
            else
            {
                var complexData = array.ConvertToComplexArray();
                if (complexData != null)
                {
                    for (int i = 0; i < complexData.Length; i++)
                    {
                        data[i] = complexData[i];
                    }
                }
                else
                {
                    // Arrays that convert to neither real nor complex values add no column.
                    return;
                }
            }
            List<string> Xdims = new List<string>();
            // For three or more columns the first three get the suffixes x, y and z, and exactly
            // six columns add xy, xz and yz for the rest.
            if (array.Dimensions[1] >= 3)
                         {
                             Xdims.Add("x");
                             Xdims.Add("y");
                             Xdims.Add("z");
                         }
                         if (array.Dimensions[1] == 6)
                         {
                             Xdims.Add("xy");
                             Xdims.Add("xz");
                             Xdims.Add("yz");
                         }
            string X = "";
            if(array.Dimensions[1] >= 3)
            {
                X = "_" + Xdims[0];
            }
            result.AddColumn(prefix + (y? X : ""));

            int[] currDimension = new int[array.Dimensions.Length];

            // Values are walked in MAT column-major order: currDimension[0] is the row within the
            // current column, and each time it reaches the row count a new column is started,
            // unless this was the last value.
            for (int i = 0; i < data.Length; i++)
            {
                result.AddData(result.Data.Columns.Count - 1, currDimension[0], data[i]);
                currDimension[0]++;

                if (currDimension[0] == array.Dimensions[0] && i < data.Length - 1)
                {
                    X = ":";
                    // Carries overflowing indices into the next dimension like an odometer; e.g.
                    // for a 4×3 array, after the fourth value the row resets to 0 and the column
                    // index becomes 1.
                    for(int j = 1; j < array.Dimensions.Length; j++)
                    {
                        if (currDimension[j-1] == array.Dimensions[j-1])
                        {
                            currDimension[j-1] = 0;
                            currDimension[j]++;
                        }
                    }
                    // The default suffix lists the 1-based indices of the higher dimensions, e.g.
                    // ":,2" for the second column, and is replaced by the axis name when one
                    // exists; so a 4×3 array gives prefix_x, prefix_y and prefix_z, while a 4×2
                    // array gives prefix and prefix:,2.
                    for (int j = 1;j < array.Dimensions.Length; j++)
                    {
                        X = X + ","+ (currDimension[j]+1);
                    }
                    if (currDimension[1] > 0 && currDimension[1] < Xdims.Count)
                    {
                        X = "_" + Xdims[currDimension[1]];
                    }
                    result.AddColumn(prefix + (y ? X : ""));
                }
            }
        }
    }
}
