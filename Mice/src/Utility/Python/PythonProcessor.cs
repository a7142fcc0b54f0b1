/*
 * Runs Python code for graph nodes by generating scripts in a per-node work directory, exchanging
 * data through files and either starting an interpreter or passing lines to PythonManager. For a
 * plugin, RunPlugin expands the plugin template into miceplugin.py and the main template plus the
 * user script into main.py. miceplugin.py gets Inputs, InputPaths, Settings and Outputs classes
 * and a closing block that saves each output and writes a .runok flag. The input helpers write
 * connected values into inputs_<name> folders, and after the process ends ReadOutput loads the
 * outputs_<name> folders back into the node. RunNetwork does the same for images through a network
 * job, and both remove the work directory before building it and again once outputs are read or
 * the run is aborted.
 */
using Mice.Types;
using Mice.Utility.MHD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mice.Nodes;

namespace Mice.Utility.Python
{
    internal static class PythonProcessor
    {
        /// <summary>
        /// Emits the Python assignment of an input's file path without writing the file, so the
        /// path must match the one CreateInputVariable writes to. Only images and data collections
        /// have files; other types return false and emit nothing. Example: variable "img",
        /// directory "C:\w\7\", append and index 2 give
        /// img.append('C:\\w\\7\\inputs_img\\2\\image.mhd').
        /// </summary>
        private static bool CreateInputVariablePath(StringBuilder sb, string prefix, string postfix, string variable,
            NodeIO io, string directory, bool append, int index)
        {
            var dir = Path.Combine(directory, "inputs_" + variable);
            var filename = "";
            if (io.IsBaseType<Image4D>()) filename = "image.mhd";
            else if (io.IsType<DataCollection>()) filename = "data.csv";
            else
            {
                return false;
            }

            // Backslashes are doubled because the path is placed inside a Python string literal.
            // When appending, this value is recomputed below for the numbered subfolder.
            var imageFileName = Path.Combine(dir, filename).Replace("\\", "\\\\");
            if (append)
            {
                dir = Path.Combine(dir, index.ToString());
                imageFileName = Path.Combine(dir, filename).Replace("\\", "\\\\");
                sb.AppendLine(prefix + variable + ".append('" + imageFileName + "')" + postfix);
            }
            else
                sb.AppendLine(prefix + variable + " = '" + imageFileName + "'" + postfix);

            return true;
        }

        /// <summary>
        /// Writes one connected value into the work directory and emits the Python line that loads
        /// it into Inputs; io is the upstream connection, not this node's own input. With append,
        /// the value goes to a numbered subfolder and is appended to a list emitted earlier, so
        /// index must match the one used for CreateInputVariablePath. Types other than images, data
        /// collections, double, bool and string emit nothing.
        /// </summary>
        private static void CreateInputVariable(StringBuilder sb, string prefix, string postfix, string variable,
            NodeIO io, string directory, bool append, int index)
        {
            var dir = Path.Combine(directory, "inputs_" + variable);
            if (append)
                dir = Path.Combine(dir, index.ToString());
            if (io.IsBaseType<Image4D>())
            {
                var imageFileName = Path.Combine(dir, "image.mhd").Replace("\\", "\\\\");

                MHDParser.Write(io.GetValue<Image4D>(), imageFileName, false, true);
                if (append)
                    sb.AppendLine(prefix + variable + ".append(rennovia.utils.read_mhd('" + imageFileName + "'))" + postfix);
                else
                    sb.AppendLine(prefix + variable + " = rennovia.utils.read_mhd('" + imageFileName + "')" + postfix);
            }
            else if (io.IsType<DataCollection>())
            {
                var fileName = Path.Combine(dir, "data.csv").Replace("\\", "\\\\");
                // The ';' separator matches the one ReadOutput passes to DataCollection.ReadCSV.
                io.GetValue<DataCollection>().WriteCSV(fileName, ";");

                if (append)
                    sb.AppendLine(prefix + variable + ".append(rennovia.utils.read_csv('" + fileName + "'))" + postfix);
                else
                    sb.AppendLine(prefix + variable + " = rennovia.utils.read_csv('" + fileName + "')" + postfix);
            }
            else if (io.ValueType == typeof(double) || io.ValueType == typeof(bool) || io.ValueType == typeof(string))
            {
                string value = "";
                // The invariant culture keeps '.' as the decimal mark whatever the machine locale,
                // so 1.5 is never written as 1,5 and Python reads it as a float. Bools become
                // Python's True/False literals.
                if (io.ValueType == typeof(double)) value = io.GetValue<double>()
                    .ToString(System.Globalization.CultureInfo.InvariantCulture);
                else if (io.ValueType == typeof(bool)) value = io.GetValue<bool>() ? "True" : "False";
                else if (io.ValueType == typeof(string))
                {
                    // Backslashes are escaped first so the backslashes added for the quotes are
                    // not doubled again. Newlines are escaped here, as in
                    // ToPythonStringLiteral.
                    value = "'" + io.GetValue<string>().Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") +
                            "'";
                }

                if (append)
                    sb.AppendLine(prefix + variable + ".append(" + value + ")" + postfix);
                else
                    sb.AppendLine(prefix + variable + " = " + value + postfix);
            }
        }

        /// <summary>
        /// Gives every output a placeholder of the right kind in the Outputs class, so the closing
        /// block that saves Outputs.&lt;variable&gt; finds a value even if the user script never
        /// assigns one. Images are 10x10x10x1, with dtype bool, complex or vector for those image
        /// types and float otherwise.
        /// </summary>
        private static void CreateOutputVariable(StringBuilder sb, string prefix, string postfix, string variable,
            NodeIO io)
        {
            if (io.IsBaseType<Image4D>())
            {
                var outType = "float";
                if (io.ValueType == typeof(Image4DBool))
                    outType = "bool";
                if (io.ValueType == typeof(Image4DComplex))
                    outType = "complex";
                if (io.ValueType == typeof(Image4DVector3))
                    outType = "vector";
                var imgstring = "rennovia.image.Image4D([10, 10, 10, 1], name='Empty', dtype='" + outType + "')";

                sb.AppendLine(prefix + variable + " = " + imgstring + postfix);
            }
            else if (io.IsType<DataCollection>())
            {
                // A data collection defaults to a header row A,B and one data row 1,2.
                sb.AppendLine(prefix + variable + " = [['A','B'],[1,2]]" + postfix);
            }
            else if (io.ValueType == typeof(double) || io.ValueType == typeof(bool) || io.ValueType == typeof(string))
            {
                string res = "";
                if (io.ValueType == typeof(double)) res = "0.0";
                else if (io.ValueType == typeof(bool)) res = "False";
                else if (io.ValueType == typeof(string)) res = "''";

                sb.AppendLine(prefix + variable + " = " + res + postfix);
            }
        }

        /// <summary>
        /// Creates the output folder now, before the script runs, and emits Python that saves
        /// Outputs.&lt;variable&gt; into it. RunPlugin empties the work directory first, so an
        /// existing folder means two outputs share a variable name, and this throws. Scalars are
        /// written with str(), so a bool becomes True or False, the form ReadOutput checks for.
        /// </summary>
        private static void WriteOutputVariable(StringBuilder sb, string prefix, string postfix, string variable,
            NodeIO io, string directory)
        {
            var dir = Path.Combine(directory, "outputs_" + variable);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            else throw new Exception("Duplicate output directory '" + dir + "'");

            if (io.IsBaseType<Image4D>())
            {
                sb.AppendLine(prefix + "rennovia.utils.write_mhd(filename='" + Path.Combine(dir, "image.mhd").Replace("\\", "\\\\") + "', image=Outputs." + variable + ")");
            }
            else if (io.IsType<DataCollection>())
            {
                sb.AppendLine(prefix + "rennovia.utils.write_csv(Outputs." + variable + ", '" + Path.Combine(dir, "data.csv").Replace("\\", "\\\\") + "')");
            }
            else if (io.ValueType == typeof(double) || io.ValueType == typeof(bool) || io.ValueType == typeof(string))
            {
                sb.AppendLine(prefix + "with open('" + Path.Combine(dir, "out.txt").Replace("\\", "\\\\") + "', 'w') as outfile:");
                sb.AppendLine(prefix + "    outfile.write(str(Outputs." + variable + "))");
            }
        }

        /// <summary>
        /// Loads the files written by the generated closing block back into the node's output. An
        /// image is recognised by its direct base type, and the concrete image class comes from
        /// MHDParser.Read. A missing out.txt makes File.ReadAllText throw.
        /// </summary>
        private static void ReadOutput(string variable, NodeIO io, string directory)
        {
            var dir = Path.Combine(directory, "outputs_" + variable);
            if (io.ValueType.BaseType == typeof(Image4D))
            {
                io.SetValue(MHDParser.Read(Path.Combine(dir, "image.mhd")));
            }
            else if (io.IsType<DataCollection>())
            {
                io.SetValue(DataCollection.ReadCSV(Path.Combine(dir, "data.csv"), ";"));
            }
            else if (io.ValueType == typeof(double) || io.ValueType == typeof(bool) || io.ValueType == typeof(string))
            {
                var value = File.ReadAllText(Path.Combine(dir, "out.txt"));

                // Invariant parsing matches Python's str() of a float, such as 0.25. A bool is
                // true only for the trimmed text True; any other text reads as false. Strings are
                // kept untrimmed.
                if (io.ValueType == typeof(double)) io.SetValue(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                else if (io.ValueType == typeof(bool)) io.SetValue(value.Trim() == "True");
                else if (io.ValueType == typeof(string)) io.SetValue(value);
            }
        }


        /// <summary>
        /// Emits one Settings attribute from the node's current value for the parameter. Bool
        /// becomes True/False and Double uses PythonDouble's own text. Every other kind, including
        /// String and StringList, is turned into text with ToString and quoted as a Python string
        /// literal.
        /// </summary>
        public static void CreateSetting(StringBuilder sb, string prefix, string postfix,
            Utility.Plugin.PluginParameterSetting setting, Mice.Nodes.Node node)
        {
            string line = "";
            switch (setting.VarType)
            {
                case Plugin.PluginHelper.PluginSettingsTypeList.Bool:
                    line = node.GetSetting<bool>(setting.Name) ? "True" : "False"; break;
                case Plugin.PluginHelper.PluginSettingsTypeList.Double:
                    line = node.GetSetting<PythonDouble>(setting.Name).ToString(); break;
                case Plugin.PluginHelper.PluginSettingsTypeList.PathString:
                    line = ToPythonStringLiteral(node.GetSetting<object>(setting.Name).ToString()); break;
                case Plugin.PluginHelper.PluginSettingsTypeList.FileString:
                    line = ToPythonStringLiteral(node.GetSetting<object>(setting.Name).ToString()); break;
                default: line = ToPythonStringLiteral(node.GetSetting<object>(setting.Name).ToString()); break;
            }

            sb.AppendLine(prefix + setting.VariableName + " = " + line + postfix);
        }

        /// <summary>
        /// Backslashes are escaped first so that the backslashes added for quotes and line breaks
        /// are not doubled again. Example: a\b'c gives 'a\\b\'c', and a newline becomes the two
        /// characters \n.
        /// </summary>
        private static string ToPythonStringLiteral(string value)
        {
            return "'" + value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
                       .Replace("\r", "\\r").Replace("\n", "\\n") + "'";
        }
        /// <summary>
        /// Runs one plugin node from start to finish. The wrapper is checked only for abort in the
        /// non-debug wait loop. The node's outputs are set only when the run finishes without a
        /// thrown error or an abort.
        /// </summary>
        public static void RunPlugin(Node wrapper, NodePlugin node, Utility.Plugin.PluginDefinition definition, bool forceInternalInterpreter = false)
        {
            // The Debug setting switches the launch to the configured debugger and allows edited
            // scripts to be read back afterwards.
            var debug = node.GetSetting<bool>("Debug");

            Dictionary<string, string> scripts = definition.Scripts;
            // The full path has the system's separators (under Mono the backslashes become '/'),
            // as the interpreter needs them.
            var directory = Path.GetFullPath(System.IO.Path.Combine(PythonManager.WorkDirectory, node.ID + "\\"));
            // Leftovers must go: the presence of .runok later decides whether stderr is fatal, and
            // WriteOutputVariable throws on an existing output folder.
            DeleteWorkDir(directory);
            StringBuilder errorStringBuilder = new StringBuilder();
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, "main.py");
            var pathPiCode = Path.Combine(directory, "miceplugin.py");
            StringBuilder mainBuilder = new StringBuilder();
            StringBuilder picodeBuilder = new StringBuilder();
            // Expands the plugin template line by line. Lines without '@' are copied, lines
            // holding a known marker are replaced by generated code indented like the marker, and
            // any other line containing '@' is dropped.
            foreach (var mainLine in PythonManager.MicePluginTemplate)
            {
                if (!mainLine.Contains("@")) picodeBuilder.AppendLine(mainLine);
                else
                {
                    // Backslashes in the whole line are doubled after substitution, including any
                    // the template line already had.
                    if (mainLine.Contains("@INCLUDE_DIR")) picodeBuilder.AppendLine(mainLine.Replace("@INCLUDE_DIR", PythonManager.PythonHome).Replace("\\", "\\\\"));
                    else if (mainLine.Contains("@INPUTS"))
                    {
                        // The text before the marker becomes the indentation of the class line,
                        // and members get four more spaces.
                        var prefix = mainLine.Substring(0, mainLine.IndexOf("@INPUTS"));
                        picodeBuilder.AppendLine(prefix + "class Inputs:");
                        prefix += "    ";
                        if (definition.Inputs.Count > 0)
                        {
                            foreach (var it in definition.Inputs)
                            {
                                var variable = it.VariableName;
                                var io = node.Inputs[it.Name];
                                // A multi-input becomes a list with one appended item per
                                // connection, in connection order; i names the subfolder, so three
                                // connections use folders 0, 1 and 2.
                                if (io.IsMultiInput)
                                {
                                    var i = 0;
                                    picodeBuilder.AppendLine(prefix + variable + " = []");
                                    foreach (var con in io.ConnectedNodes)
                                    {
                                        CreateInputVariable(picodeBuilder, prefix, "", variable, con, directory, true, i);
                                        i++;
                                    }
                                }
                                else
                                {
                                    // An unconnected single input gets no attribute, so reading it
                                    // in Python raises AttributeError.
                                    if (io.ConnectedNodes.Count > 0)
                                    {
                                        CreateInputVariable(picodeBuilder, prefix, "", variable,
                                            io.ConnectedNodes[0], directory, false, 0);
                                    }
                                }
                            }

                            // Python evaluates this class-body line when the class is defined, so
                            // the template must place @INPUTPATHS above @INPUTS, or the module
                            // fails with NameError.
                            picodeBuilder.AppendLine(prefix + "input_paths = InputPaths");
                        }
                        else picodeBuilder.AppendLine(prefix + "pass");
                    }
                    else if (mainLine.Contains("@INPUTPATHS"))
                    {
                        var prefix = mainLine.Substring(0, mainLine.IndexOf("@INPUTPATHS"));
                        picodeBuilder.AppendLine(prefix + "class InputPaths:");
                        prefix += "    ";
                        bool hasInputs = false;
                        if (definition.Inputs.Count > 0)
                        {
                            foreach (var it in definition.Inputs)
                            {
                                var variable = it.VariableName;
                                var io = node.Inputs[it.Name];
                                // Only file-backed kinds get a path entry; scalar inputs are
                                // skipped here.
                                if (io.IsBaseType<Image4D>() || io.IsType<DataCollection>())
                                {
                                    if (io.IsMultiInput)
                                    {
                                        var i = 0;
                                        picodeBuilder.AppendLine(prefix + variable + " = []");
                                        foreach (var con in io.ConnectedNodes)
                                        {
                                            if (CreateInputVariablePath(picodeBuilder, prefix, "", variable, con, directory, true, i)) hasInputs = true;
                                            i++;
                                        }
                                    }
                                    else
                                    {
                                        if (io.ConnectedNodes.Count > 0)
                                        {
                                            if (CreateInputVariablePath(picodeBuilder, prefix, "", variable, io.ConnectedNodes[0], directory, false, 0)) hasInputs = true;
                                        }
                                    }
                                }
                            }

                            // A Python class body cannot be empty, so pass is added when no path
                            // line was emitted.
                            if (!hasInputs) picodeBuilder.AppendLine(prefix + "pass");
                        }
                        else picodeBuilder.AppendLine(prefix + "pass");
                    }
                    else if (mainLine.Contains("@SETTINGS"))
                    {
                        var prefix = mainLine.Substring(0, mainLine.IndexOf("@SETTINGS"));
                        picodeBuilder.AppendLine(prefix + "class Settings:");
                        prefix += "    ";

                        if (definition.Settings.Count > 0)
                        {
                            // Settings are emitted in definition order, one line each, from the
                            // node's current values.
                            foreach (var setting in definition.Settings) CreateSetting(picodeBuilder, prefix, "", setting, node);
                        }
                        else picodeBuilder.AppendLine(prefix + "pass");

                    }
                    else if (mainLine.Contains("@OUTPUTS"))
                    {
                        var prefix = mainLine.Substring(0, mainLine.IndexOf("@OUTPUTS"));
                        picodeBuilder.AppendLine(prefix + "class Outputs:");
                        prefix += "    ";
                        if (definition.Outputs.Count > 0)
                        {
                            foreach (var it in definition.Outputs)
                            {
                                var variable = it.VariableName;
                                var io = node.Outputs[it.Name];
                                CreateOutputVariable(picodeBuilder, prefix, "", variable, io);
                            }
                        }
                        else picodeBuilder.AppendLine(prefix + "pass");
                    }
                    else if (mainLine.Contains("@RETURN"))
                    {
                        // Saves each output and writes .runok last, so the flag exists only if
                        // every save line ran without raising.
                        var prefix = mainLine.Substring(0, mainLine.IndexOf("@RETURN"));
                        if (definition.Outputs.Count > 0)
                        {
                            foreach (var it in definition.Outputs)
                            {
                                var variable = it.VariableName;
                                var io = node.Outputs[it.Name];
                                WriteOutputVariable(picodeBuilder, prefix, "", variable, io, directory);
                            }
                        }
                        picodeBuilder.AppendLine(prefix + "with open('" + Path.Combine(directory, ".runok").Replace("\\", "\\\\") + "', 'w') as outfile:");
                        picodeBuilder.AppendLine(prefix + "    outfile.write('ok')");
                    }
                }
            }

            // Copies the main template, splicing the user's main.py in at @USER_SCRIPT and the job
            // directory in at @JOB_DIR.
            bool isEmpty = true;
            foreach (string line in PythonManager.MainTemplate)
            {
                if (line.Contains("@USER_SCRIPT"))
                {
                    if (!scripts.ContainsKey("main.py")) throw new Exception("No main script 'main.py'");
                    // Splitting on '\n' and removing '\r' turns CRLF text into plain lines. A
                    // script made only of whitespace lines counts as empty; the work directory is
                    // deleted and an exception is thrown.
                    foreach (var l in scripts["main.py"].Split('\n'))
                    {
                        mainBuilder.AppendLine(l.Replace("\n", "").Replace("\r", ""));
                        if (isEmpty && l.Trim().Length > 0)
                        {
                            isEmpty = false;
                        }
                    }

                    if (isEmpty == true)
                    {
                        DeleteWorkDir(directory);
                        throw new Exception("Main script 'main.py' is empty.");
                    }


                }
                else if (line.Contains("@JOB_DIR"))
                    mainBuilder.AppendLine(line.Replace("@JOB_DIR", directory)
                        .Replace("\\", "\\\\"));
                else if (line.Contains("@DEPENDENT_IMPORTS"))
                {
                    if (Settings.PythonSettings.UseExternalInterpreter | debug) continue;
                }

                else mainBuilder.AppendLine(line);
            }

            // Extra scripts are written under their own names beside main.py, so main.py can
            // import them from its own directory.
            foreach (var script in scripts)
            {
                if (script.Key != "main.py") File.WriteAllText(Path.Combine(directory, script.Key), script.Value);
            }

            File.WriteAllText(path, mainBuilder.ToString());
            File.WriteAllText(pathPiCode, picodeBuilder.ToString());

            var res = new System.Diagnostics.Process();

            if (!debug)
            {
                // The bundled interpreter is chosen when no external one is enabled or when the
                // caller forces it.
                if (!Settings.PythonSettings.UseExternalInterpreter | forceInternalInterpreter) res.StartInfo.FileName = PythonManager.PythonExe;
                else res.StartInfo.FileName = Settings.PythonSettings.PythonInterpreter;

                // Configured arguments come first, then the quoted script path, so a path
                // containing spaces stays one argument.
                if (Settings.PythonSettings.Arguments.Trim().Length > 0)
                    res.StartInfo.Arguments = Settings.PythonSettings.Arguments.Trim() + " \"" + path + "\"";
                else res.StartInfo.Arguments = "\"" + path + "\"";
            }
            else
            {
                res.StartInfo.FileName = Settings.PythonSettings.Debugger;
                if (Settings.PythonSettings.DebuggerArguments.Trim().Length > 0)
                    res.StartInfo.Arguments = Settings.PythonSettings.DebuggerArguments.Trim() + " \"" + path + "\"";
                else res.StartInfo.Arguments = "\"" + path + "\"";
            }

            res.StartInfo.CreateNoWindow = true;
            res.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // Redirecting both streams requires UseShellExecute to be false.
            res.StartInfo.RedirectStandardOutput = true;
            res.StartInfo.RedirectStandardError = true;
            res.StartInfo.UseShellExecute = false;

            // Standard output lines go to the node log as they arrive. Standard error is collected
            // and examined after the run.
            if (node != null)
                res.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler((sender, args) =>
                {
                    node.Log(args.Data);
                });




            res.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler((sender, args) =>
            {
                errorStringBuilder.AppendLine(args.Data);
                });

            res.Start();
            // The asynchronous reads must start after Start; calling them before Start throws.
            res.BeginOutputReadLine();
            res.BeginErrorReadLine();

            // Polls every 100 ms. An abort on the node or its wrapper kills the process, removes
            // the work directory and returns without touching outputs.
            int tries = 0;
            if (!debug)
            {
                while (!res.HasExited && (node == null || !node.Aborting))
                {
                    System.Threading.Thread.Sleep(100);
                    tries++;
                    if ((node != null && node.Aborting) || (wrapper != null && wrapper.Aborting))
                    {
                        res.Kill();
                        DeleteWorkDir(directory);
                        return;
                    }
                }
            }
            else
            {
                // In debug mode with ContinueWhenClosed, the run waits for the debugger process to
                // exit. Otherwise it shows a message and continues once that call returns, whether
                // or not the debugger has exited.
                if (Settings.PythonSettings.ContinueWhenClosed)
                {
                    while (!res.HasExited && (node == null || !node.Aborting))
                    {
                        System.Threading.Thread.Sleep(100);
                        tries++;
                        if (node != null && node.Aborting)
                        {
                            res.Kill();
                            DeleteWorkDir(directory);
                            return;
                        }
                    }
                }
                else UI.Dialog.Message("External IDE", "Launching external IDE. Please close this message when you are ready to continue execution of the plugin.");
            }

            // WaitForExit without a timeout also waits for the redirected streams to reach their
            // end, so every output and error line is handled before stderr is checked.
            if (res.HasExited) res.WaitForExit();

            // Edits made in the debugger are read back into the definition and saved. Other
            // scripts are copied whole. For main.py, only the lines between the first two lines
            // starting with the marker are kept; example: header, marker, a, b, marker, footer
            // gives a\nb.
            if (debug && Settings.PythonSettings.SaveDebuggerChanges && !node.Aborting)
            {
                foreach (var script in scripts.ToList())
                {
                    if (script.Key != "main.py")
                    {
                        var scriptCode = File.ReadAllText(Path.Combine(directory, script.Key));
                        definition.Scripts[script.Key] = scriptCode;
                    }
                    else
                    {
                        var scriptCode = "";
                        var scriptLines = File.ReadAllLines(Path.Combine(directory, script.Key));
                        bool passedStart = false;
                        bool passedEnd = false;
                        foreach (var line in scriptLines)
                        {
                            if (line.StartsWith("##### main.py #####"))
                            {
                                if (passedStart)
                                {
                                    passedEnd = true;
                                    break;
                                }
                                else passedStart = true;
                            }
                            else if (passedStart) scriptCode += line.Replace("\n", "").Replace("\r", "") + "\n";
                        }

                        // Trailing newlines are trimmed. Without a closing marker an exception is
                        // thrown and SavePlugin is never reached.
                        if (passedEnd) definition.Scripts[script.Key] = scriptCode.TrimEnd('\n');
                        else throw new Exception(
                            "Error while parsing main.py, can't find main section, please dont edit or remove the lines that starts with '##### main.py #####'.");
                    }
                }

                Plugin.PluginManager.SavePlugin(definition);
            }

            if (errorStringBuilder.ToString().Trim().Length > 0)
            {
                // The work directory path is cut out, so messages show bare file names.
                var err = errorStringBuilder.ToString().Replace(directory, "");
                if (err.Contains("\"micescript.py\", line "))
                {
                    var lineNums = err.Split(new[] { "\"micescript.py\", line " }, StringSplitOptions.None)[1].Split(',')[0].Trim();
                    var lineNum = int.Parse(lineNums) - 26;
                    err = err.Replace("\"micescript.py\", line " + lineNums, "\"micescript.py\", line " + lineNum.ToString());
                }
                // .runok exists only if the closing block finished, so stderr text after a
                // finished run is logged instead of failing the node.
                if (!File.Exists(Path.Combine(directory, ".runok")))
                {
                    throw new Exception(err);
                }
                else if (node != null) node.Log(err);
            }

            // An abort seen after the process ended discards all results.
            if (node != null && node.Aborting)
            {
                DeleteWorkDir(directory);
                return;
            }

            // Outputs are read in definition order from the folders the closing block wrote.
            foreach (var it in definition.Outputs)
            {
                var variable = it.VariableName;
                var io = node.Outputs[it.Name];
                ReadOutput(variable, io, directory);
            }
            DeleteWorkDir(directory);
        }

        public struct PythonIODefinition
        {
            public int NumFloatImages { get; set; }
            public int NumMaskImages { get; set; }
            public int NumComplexImages { get; set; }
            public int NumVectorImages { get; set; }
            public int NumNumbers { get; set; }
            public int NumBits { get; set; }
            public int NumText { get; set; }

            public int NumFloatImagesOut { get; set; }
            public int NumMaskImagesOut { get; set; }
            public int NumComplexImagesOut { get; set; }
            public int NumVectorImagesOut { get; set; }
            public int NumNumbersOut { get; set; }
            public int NumBitsOut { get; set; }
            public int NumOutText { get; set; }
        }

        /// <summary>
        /// Runs a network script through PythonManager.CallNetwork rather than a separate process.
        /// Each input image is saved in a folder named after its lowercased name and bound to a
        /// variable of that name, and then the user lines follow. Each name in outputs is saved
        /// back and returned as an Image4DFloat carrying that name. Returns null if the node is
        /// aborted once the job ends.
        /// </summary>
        internal static List<Image4DFloat> RunNetwork(string[] script, string networkId, string id, List<Image4DFloat> images, List<string> outputs, Node node)
        {
            // The full paths have the system's separators, as the interpreter needs them.
            var directory = Path.GetFullPath(System.IO.Path.Combine(PythonManager.WorkDirectory, id + "\\"));
            DeleteWorkDir(directory);
            StringBuilder mainBuilder = new StringBuilder();
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, "micescript.py");

            var lines = new List<string>();

            lines.Add("import os");
            lines.Add("import sys");
            lines.Add("import numpy as np");
            lines.Add("sys.path.append('" + Path.GetFullPath(PythonManager.IncludeDirectory).Replace("\\", "\\\\") + "')");
            lines.Add("import image4d");
            lines.Add("import tensorflow as tf");
            lines.Add("import keras");
            lines.Add("import keras.backend as K");
            lines.Add("tf.logging.set_verbosity(tf.logging.ERROR)");

            foreach (var image in images)
            {
                // Images whose names differ only by case share one folder and one variable.
                var name = image.Name.ToLower();
                MHDParser.Write(image, Path.Combine(directory, name, "image.mhd"), false, false);
                lines.Add(name + "= rennovia.utils.read_mhd('" + Path.Combine(directory, name, "image.mhd").Replace("\\", "\\\\") + "')");
            }
            lines.Add("##### MICE SCRIPT START #####");
            foreach (var line in script)
                lines.Add(line.Replace("\n", "").Replace("\r", ""));

            lines.Add("##### MICE SCRIPT END #####");

            foreach (var output in outputs)
            {
                lines.Add("rennovia.utils.write_mhd('" + Path.Combine(directory, output, "image.mhd").Replace("\\", "\\\\") + "',+" + output + ")");
                // Output folders are created before the job runs, so the generated save calls have
                // a directory to write into.
                if (!Directory.Exists(Path.Combine(directory, output))) Directory.CreateDirectory(Path.Combine(directory, output));
            }

            var job = PythonManager.CallNetwork(networkId, lines);

            // Polls every 100 ms with no time limit; only Done or Error ends the wait, so an abort
            // is noticed only afterwards.
            while (job.Status != PythonJob.PythonJobStatus.Done && job.Status != PythonJob.PythonJobStatus.Error)
                System.Threading.Thread.Sleep(100);

            if (job.Status == PythonJob.PythonJobStatus.Error)
            {
                DeleteWorkDir(directory);
                throw new Exception(job.Error);
            }

            if (node != null && node.Aborting)
            {
                DeleteWorkDir(directory);
                return null;
            }

            var ret = new List<Image4DFloat>();
            foreach (var output in outputs)
            {
                // The cast throws if the saved image is read back as another image type.
                var img = (Image4DFloat)MHDParser.Read((Path.Combine(directory, output, "image.mhd")));
                img.Name = output;
                ret.Add(img);
            }

            DeleteWorkDir(directory);
            return ret;
        }

        /// <summary>
        /// Retries deletion, which can fail while files are still held open, sleeping 20 ms between
        /// tries. The fifth failure throws, so at most five attempts run. A missing directory is
        /// left alone.
        /// </summary>
        private static void DeleteWorkDir(string workDirectory)
        {
            if (Directory.Exists(workDirectory))
            {
                int tries = 0;
                bool success = false;
                while (tries < 10 && !success)
                {
                    try
                    {
                        Directory.Delete(workDirectory, true);
                        success = true;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(20);
                        tries++;
                        if (tries == 5) throw new System.Exception("Could not delete work directory");
                    }
                }
            }
        }
    }
}
