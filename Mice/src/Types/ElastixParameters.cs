/*
 * Holds named parameters, each a list of string values, kept in a text form where each line looks
 * like "(Name v1 v2 ...)". Open, ReadFrom and Parse all pass lines through GetVals into the shared
 * Parameters dictionary. ReadFrom and Parse replace that dictionary first, so earlier entries are
 * lost. WriteTo, ToString and ToStringArray rebuild one bracketed line per entry in dictionary
 * order. The typed getters parse fixed counts of values from the Size, Origin, Spacing and
 * Direction keys, and Clone copies every value list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Mice.Types
{
    internal class ElastixParameters:ICloneable
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so "size" and "Size" are separate entries;
        /// the field is public and is swapped for a new dictionary by ReadFrom and Parse.
        /// </summary>
        public Dictionary<string, List<string>> Parameters = new Dictionary<string, List<string>>();

        public List<string> this[string parameter]
        {
            get
            {
                // A missing key throws KeyNotFoundException instead of returning null.
                return Parameters[parameter];
            }
            // Adds or replaces the entry and stores the given list itself, so later changes to
            // that list show up here.
            set
            {
                if (!Parameters.ContainsKey(parameter))
                {
                    Parameters.Add(parameter, value);
                }
                else
                {
                    Parameters[parameter] = value;
                }
            }
        }


        public static ElastixParameters Open(string filename)
        {
            var elastixParameters = new ElastixParameters();
            elastixParameters.Parameters = new Dictionary<string, List<string>>();

            // A line is skipped if it is blank or contains "//" anywhere, even after a value.
            foreach (string line in File.ReadLines(filename))
            {
                if (line.Trim().Length == 0 || line.Contains("//"))
                {
                    continue;
                }

                string parameter = "";
                List<string> vals = elastixParameters.GetVals(line, out parameter);
                // Add throws ArgumentException if a name appears on two lines, so a repeated
                // parameter stops the whole read.
                elastixParameters.Parameters.Add(parameter, vals);
            }

            return elastixParameters;
        }

        public void ReadFrom(string filename)
        {
            // Starts from an empty dictionary, so parameters not in the file do not survive a
            // reload.
            Parameters = new Dictionary<string, List<string>>();

            foreach (string line in File.ReadLines(filename))
            {
                if (line.Trim().Length == 0 || line.Contains("//"))
                {
                    continue;
                }

                string parameter = "";
                List<string> vals = GetVals(line, out parameter);
                Parameters.Add(parameter, vals);
            }
        }

        public void Parse(string parameters)
        {
            Parameters = new Dictionary<string, List<string>>();

            // Splitting on both '\n' and '\r' turns each "\r\n" into an extra empty line, which
            // the blank check skips.
            foreach (string line in parameters.Split(new char[] { '\n', '\r' }))
            {
                if (line.Trim().Length == 0 || line.Contains("//"))
                {
                    continue;
                }

                string parameter = "";
                List<string> vals = GetVals(line, out parameter);
                Parameters.Add(parameter, vals);
            }
        }

        public void WriteTo(string filename)
        {
            List<string> strings = new List<string>();
            foreach (var param in Parameters)
            {
                // An entry with no values gives "(Name )", which GetVals reads back as Name with
                // one empty-string value.
                string str = "(" + param.Key + " ";
                str += String.Join(" ", param.Value);
                str += ")";

                strings.Add(str);
            }

            // Creates the missing parent folder before writing, because File.WriteAllLines does
            // not create folders.
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }
            File.WriteAllLines(filename, strings.ToArray());
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            List<string> strings = new List<string>();
            foreach (var param in Parameters)
            {
                string str = "(" + param.Key + " ";
                str += String.Join(" ", param.Value);
                str += ")";

                // AppendLine ends every entry with a newline, so the result can be fed back to
                // Parse.
                sb.AppendLine(str);
            }
            return sb.ToString();
        }

        public string[] ToStringArray()
        {
            List<string> lines = new List<string>();

            foreach (var param in Parameters)
            {
                string str = "(" + param.Key + " ";
                str += String.Join(" ", param.Value);
                str += ")";

                lines.Add(str);
            }

            return lines.ToArray();
        }

        public int[] GetSize()
        {
            if (Parameters.ContainsKey("Size") && Parameters["Size"] != null)
            {
                // Reads only the first three values; a list with fewer throws
                // ArgumentOutOfRangeException, and extra values are ignored.
                return new int[]
                {
                int.Parse(Parameters["Size"][0]),
                int.Parse(Parameters["Size"][1]),
                int.Parse(Parameters["Size"][2])
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Parsing uses the invariant culture, so "0.5" is read with a point decimal separator
        /// whatever the current culture.
        /// </summary>
        public double[] GetOrigin()
        {
            if (Parameters.ContainsKey("Origin") && Parameters["Origin"] != null)
            {
                return new double[]
                {
                double.Parse(Parameters["Origin"][0], CultureInfo.InvariantCulture),
                double.Parse(Parameters["Origin"][1], CultureInfo.InvariantCulture),
                double.Parse(Parameters["Origin"][2], CultureInfo.InvariantCulture)
                };
            }
            else
            {
                return null;
            }
        }


        public double[] GetSpacing()
        {
            if (Parameters.ContainsKey("Spacing") && Parameters["Spacing"] != null)
            {
                return new double[]
                {
                    double.Parse(Parameters["Spacing"][0], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Spacing"][1], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Spacing"][2], CultureInfo.InvariantCulture)
                };
            }
            else
            {
                return null;
            }
        }

        public double[] GetDirection()
        {
            if (Parameters.ContainsKey("Direction") && Parameters["Direction"] != null)
            {
                // Returns the nine values in the order they are stored; a list with fewer than
                // nine throws.
                return new double[] {
                    double.Parse(Parameters["Direction"][0], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][1], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][2], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][3], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][4], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][5], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][6], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][7], CultureInfo.InvariantCulture),
                    double.Parse(Parameters["Direction"][8], CultureInfo.InvariantCulture)
                };
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Prints C# statements that rebuild this object through the indexer, e.g. Size with 10 20
        /// 30 gives title["Size"] = new List&lt;string&gt;() { "10", "20", "30" };.
        /// </summary>
        public void PrintToCode(string title)
        {
            Console.WriteLine("");
            Console.WriteLine("private ElastixParameters " + title + " = new ElastixParameters();");
            foreach (var param in Parameters)
            {
                string line = title + $"[\"{param.Key}\"] = " + "new List<string>() { ";
                foreach (var val in param.Value)
                {
                    // Escapes double quotes so a value such as "abc" with quotes stays a valid
                    // string literal in the printed code.
                    line += "\"" + val.Replace("\"", "\\\"") + "\", ";
                }
                // Removes the trailing ", " after the last value; with no values the line ends as
                // "{ };".
                line = line.TrimEnd(new char[] { ' ', ',' });
                line += " };";
                Console.WriteLine(line);
            }
        }

        private List<string> GetVals(string valueString, out string parameter)
        {
            // Strips outer brackets and splits on single spaces: "(Size 10 20 30)" gives Size with
            // values 10, 20, 30, while two spaces in a row leave an empty-string value and quotes
            // around a value are kept.
            string[] vals = valueString.Trim().Trim(new char[] { ')', '(' }).Split(' ');
            var toReturn = new List<string>();
            parameter = vals[0];
            for (int ii = 1; ii < vals.Length; ii++)
            {
                toReturn.Add(vals[ii]);
            }
            return toReturn;
        }

        /// <summary>
        /// Gives the copy new lists holding the same strings, so editing a list in the clone leaves
        /// this object's lists unchanged.
        /// </summary>
        public object Clone()
        {
            var result = new ElastixParameters();
            foreach (var kvp in Parameters)
            {
                result.Parameters.Add(kvp.Key, new List<string>());
                foreach (var str in kvp.Value)
                {
                    result.Parameters[kvp.Key].Add(str);
                }
            }
            return result;
        }
    }
}
