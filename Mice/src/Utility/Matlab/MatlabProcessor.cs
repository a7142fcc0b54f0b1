/*
 * Runs a MATLAB plugin for a node by building a temporary work directory of generated .m scripts
 * and data files, running them, and loading the results back into the node's outputs. RunPlugin
 * exports each connected input through CreateInputVariable, and declares outputs and settings
 * through CreateOutputVariable and CreateSetting, collecting the code into readinputs.m and
 * writeoutputs.m. In normal mode a job queued on MatlabServer runs miceplugin.m, and marker files
 * report success or a MATLAB error. In debug mode MATLAB.exe is started as a process, finish.m
 * writes outputs when MATLAB quits, and edited scripts are saved back to the plugin definition.
 * ReadOutputVariable then fills the outputs, and the directory is deleted.
 */
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.MHD;
using Mice.Utility.Plugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Globalization;

namespace Mice.Utility.Matlab
{
    static class MatlabProcessor
    {
        /// <summary>
        /// Per-user root under the application data folder; each plugin run works in its own
        /// GUID-named subfolder below it.
        /// </summary>
        public static string WorkDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MICE Toolkit\\", "matlab\\");
        /// <summary>
        /// Path found by the static constructor; it is used only to start MATLAB as a process in
        /// debug mode.
        /// </summary>
        private static string matlabExe = "";
        private static bool matlabExeAvailable = false;
        /// <summary>
        /// Looks for MATLAB.exe once per process. It first checks each PATH entry whose lower-cased
        /// text contains both "matlab" and "bin", trying a win64 subfolder before win32. The first
        /// hit wins, so a PATH entry ending in \matlab\bin yields \matlab\bin\win64\MATLAB.exe when
        /// that file exists.
        /// </summary>
        static MatlabProcessor()
        {
            string [] paths =  Environment.ExpandEnvironmentVariables("%Path%").Split(';');
            foreach (string dir in paths)
            {
                if (dir.ToLower().Contains("matlab") && dir.ToLower().Contains("bin"))
                {
                    if (File.Exists(Path.Combine(dir, "win64" ,"MATLAB.exe")))
                    {
                        matlabExe = Path.Combine(dir, "win64", "MATLAB.exe");
                        matlabExeAvailable = true;
                        break;
                    }
                    else if (File.Exists(Path.Combine(dir, "win32", "MATLAB.exe")))
                    {
                        matlabExe = Path.Combine(dir, "win32", "MATLAB.exe");
                        matlabExeAvailable = true;
                        break;
                    }
                }
            }

            // PATH gave no match, so the program folders are scanned for a MATLAB install folder
            // instead.
            if(!matlabExeAvailable)
            {
                DirectoryInfo ProgramFiles = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                DirectoryInfo ProgramFilesX86 = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                DirectoryInfo Programs = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Programs));

                List<DirectoryInfo> infList = new List<DirectoryInfo>() { ProgramFiles, ProgramFilesX86, Programs };
                GetMatlab(infList);
            }
        }

        /// <summary>
        /// Runs a matlab plugin
        /// </summary>
        /// <param name="node">Node to run</param>
        /// <param name="definition">Plugin definition</param>
        public static void RunPlugin(NodePlugin node, PluginDefinition definition)
        {
            // All generated scripts and the copied plugin scripts are written as ISO-8859-1
            // (Latin-1) text.
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            // This one node setting chooses between the queued automation run and the interactive
            // debug run below.
            bool debug = node.GetSetting<bool>("Debug");
            Dictionary<string, string> scripts = definition.Scripts;
            //Create new temp plugin dir
            string currentWorkDirectory = Path.Combine(WorkDirectory, Guid.NewGuid().ToString() + "\\");
            // Folder next to the executing assembly that holds the MATLAB helper library; debug
            // mode adds it to the MATLAB path in readinputs.m and removes it again in finish.m.
            string includeDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\External\\Matlab Library\\";
            string readInputsScript = Path.Combine(currentWorkDirectory, "readinputs.m");
            string writeOutputsScript = Path.Combine(currentWorkDirectory, "writeoutputs.m");
            string runScript = Path.Combine(currentWorkDirectory, "miceplugin.m");
            string mainFinishScript = Path.Combine(currentWorkDirectory, "finish.m");
            // Header put in front of each plugin script in debug mode. When edits are read back it
            // is removed by an exact Replace, so the same text must be used in both places or it
            // stays in the saved scripts.
            string commentCode = "% NOTE: To run your plugin please run 'main.m'.\r\n% NOTE: Any changes made to this file will be imported back into the MATLAB-node.\r\n% NOTE: MICE Toolkit will continue execution of the process when MATLAB is closed.\r\n\r\n";
            StringBuilder inputSB = new StringBuilder();
            StringBuilder outputSB = new StringBuilder();
            StringBuilder finishSB = new StringBuilder();
            StringBuilder runSB = new StringBuilder();

            // Clears any existing folder at this path first, so old .runok or .runerror markers
            // cannot be read as this run's result.
            DeleteWorkDir(currentWorkDirectory);
            Directory.CreateDirectory(currentWorkDirectory);

            // The external MATLAB process started in debug mode does not get the addpath that
            // MatlabServer runs for its own session, so readinputs.m adds the library path itself.
            if (debug)
            {
                inputSB.AppendLine("% NOTE: This is the script that handles reading of the inputs from mice. To run the plugin please run 'main.m'.");
                inputSB.AppendLine("addpath('" + includeDirectory + "');");
                outputSB.AppendLine("% NOTE: This is the script that handles writing of the outputs from matlab. To run the plugin please run 'main.m'.");
                finishSB.AppendLine("% NOTE: Do not change or delete this script, it ensures that the data is imported back into MICE when you exit MATLAB.");
            }

            //Prepare inputs
            foreach (PluginInputSetting inputSetting in definition.Inputs)
            {
                string inputName = inputSetting.VariableName;
                NodeIO io = node.Inputs[inputSetting.Name];

                // A multi-input becomes a 1-based MATLAB array with one element per connection.
                // For example, three connected nodes give inputs.x(1) to inputs.x(3), with data in
                // the folders inputs_x\1 to inputs_x\3.
                if (io.IsMultiInput)
                {
                    //Create array
                    int index = 1;
                    foreach (var connected in io.ConnectedNodes)
                    {
                        CreateInputVariable(inputSB, inputName, connected, currentWorkDirectory, true, index);
                        index++;
                    }
                }
                else
                {
                    // A single input uses only its first connection; an unconnected input produces
                    // no variable at all.
                    if (io.ConnectedNodes.Count > 0)
                    {
                        CreateInputVariable(inputSB, inputName, io.ConnectedNodes[0], currentWorkDirectory, false, 0);
                    }
                }
            }

            //Outputs
            foreach (PluginOutputSetting outputSetting in definition.Outputs)
            {
                string outputName = outputSetting.VariableName;
                NodeIO io = node.Outputs[outputSetting.Name];
                // Each output gets a placeholder value in readinputs.m, so main.m can assign
                // outputs.<name>, and export code in writeoutputs.m.
                CreateOutputVariable(inputSB, outputSB, outputName, io, currentWorkDirectory);
            }

            //Settings
            foreach (PluginParameterSetting setting in definition.Settings)
            {
                CreateSetting(inputSB, setting, node);
            }

			// Marker files: .runok is written only after readinputs, main and writeoutputs all
			// finish; .runerror receives the getReport text of any MATLAB error caught in the
			// generated try block.
			string matlabRunFile = Path.Combine(currentWorkDirectory, ".runok");
			string matlabErrorFile = Path.Combine(currentWorkDirectory, ".runerror");

			if (!debug)
            {
                // The script cds into the work directory so the relative run() names resolve, then
                // runs the three scripts in order: inputs, plugin, outputs. Writing outputs before
                // the inputs exist, or before main.m, would export only the placeholders.
                runSB.AppendLine("cd('" + currentWorkDirectory + "');");
                runSB.AppendLine("try");
                runSB.AppendLine("    run('readinputs.m')");
                runSB.AppendLine("    run('main.m');");
                runSB.AppendLine("    run('writeoutputs.m');");
                runSB.AppendLine("    fileID = fopen('" + matlabRunFile + "', 'w');");
                runSB.AppendLine("    fprintf(fileID, 'OK');");
                runSB.AppendLine("    fclose('all');");
                runSB.AppendLine("    clear fileID;");
                runSB.AppendLine("catch e");
                runSB.AppendLine("    fileID = fopen('" + matlabErrorFile + "', 'w');");
                runSB.AppendLine("    fprintf(fileID, '%s', getReport(e));");
                runSB.AppendLine("    fclose('all');");
                runSB.AppendLine("end");
                File.WriteAllText(runScript, runSB.ToString(), encoding);
            }
            else
            {
                // In debug mode the same output-and-marker logic goes into finish.m, which MATLAB
                // runs when it quits, so outputs are written when the user closes MATLAB.
                finishSB.AppendLine("try");
                finishSB.AppendLine("    run('writeoutputs.m');");
                finishSB.AppendLine("    fileID = fopen('" + matlabRunFile + "', 'w');");
                finishSB.AppendLine("    fprintf(fileID, 'OK');");
                finishSB.AppendLine("    fclose('all');");
                finishSB.AppendLine("catch e");
                finishSB.AppendLine("    fileID = fopen('" + matlabErrorFile + "', 'w');");
                finishSB.AppendLine("    fprintf(fileID, '%s', getReport(e));");
                finishSB.AppendLine("    fclose('all');");
                finishSB.AppendLine("end");
                finishSB.AppendLine("rmpath('" + includeDirectory + "');");
                File.WriteAllText(mainFinishScript, finishSB.ToString(), encoding);
            }

            // These two scripts are written in both modes.
            File.WriteAllText(readInputsScript, inputSB.ToString(), encoding);
            File.WriteAllText(writeOutputsScript, outputSB.ToString(), encoding);


            // Every plugin script is written under its dictionary key as the file name; only debug
            // mode adds the header.
            foreach (KeyValuePair<string, string> entry in scripts)
            {
                if (!debug)
                {
                    File.WriteAllText(Path.Combine(currentWorkDirectory, entry.Key), entry.Value, encoding);
                }
                else
                {
                    File.WriteAllText(Path.Combine(currentWorkDirectory, entry.Key), entry.Value.Insert(0, commentCode), encoding);
                }
            }
            

            //Run script
            if (!debug)
            {
                // The job runs miceplugin.m on MatlabServer's timer thread, while this thread
                // blocks and polls the job's Status every 100 ms until it is Done or Error.
                MatlabJob job = new MatlabJob("run('" + runScript + "');");
                MatlabServer.AddJob(job);
                while(job.Status == MatlabJob.JobStatus.Wait || job.Status == MatlabJob.JobStatus.Running)
				{
                    Thread.Sleep(100);
                }

                // The checks run in this order because a MATLAB error is caught inside
                // miceplugin.m. The COM call then still succeeds, so only .runerror shows it. A
                // job Error means the automation call itself failed. A missing .runok covers any
                // other way the script ended early.
                if (File.Exists(matlabErrorFile)) // use file to detect error in matlab
                {
                    throw new Exception(File.ReadAllText(matlabErrorFile));
                }//Check job status
                else if (job.Status == MatlabJob.JobStatus.Error)
                {
                    throw new Exception(job.Error);
                }
                else if (!File.Exists(matlabRunFile))
                {
                    throw new Exception("Could not find .ok file.");
                }
                // Console output under 10000 characters is logged whole. Longer output is logged
                // as a notice plus the first 9999 characters; for example, 15000 characters log
                // the notice and then 9999 characters.
                if (job.Output != null && job.Output.Length > 0)
				{
					if( job.Output.Length < 10000 )
						node.Log(job.Output);
					else
					{
						node.Log("*** Console output cropped due to excessive length ***");
						node.Log(job.Output.Substring(0, 9999));
					}
				}

            }
            else
            {
                // Debug mode needs the MATLAB.exe found by the static constructor; without it, the
                // exception below is thrown.
                if (matlabExeAvailable)
                {
                    Process MATLAB = new Process();
                    MATLAB.StartInfo.FileName = matlabExe;
                    // The -r command cds into the work directory, loads the inputs and opens
                    // main.m in the editor, leaving the user to run it; quitting MATLAB then
                    // triggers finish.m.
                    string scriptRun = "cd('" + currentWorkDirectory + "');" + "run('readinputs.m');" + "open('main.m');";
                    MATLAB.StartInfo.Arguments = " -r \"" + scriptRun + "\"";
                    MATLAB.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    MATLAB.Start();
                    int i = 0;
                    // Waits for MATLAB to exit, checking every 100 ms. If the node aborts during
                    // the wait, MATLAB is killed, the work directory is removed and the method
                    // returns without reading outputs or marking them ready.
                    while (!MATLAB.HasExited && !node.Aborting)
                    {
                        Thread.Sleep(100);
                        i++;
                        if (node.Aborting)
                        {
                            MATLAB.Kill();
                            DeleteWorkDir(currentWorkDirectory);
                            return;
                        }
                    }
                    bool updateDefinition = false;

                    // Update edited scripts
                    foreach (var entry in scripts.ToList()) 
                    {
                        try
                        { 
                            // The header is removed and the text trimmed before the comparison, so
                            // a difference in whitespace alone also counts as an edit. For
                            // example, a stored script ending in a newline compares unequal and is
                            // saved in its trimmed form.
                            string scriptText = File.ReadAllText(Path.Combine(currentWorkDirectory, entry.Key)).Replace(commentCode, "").Trim();
                            if (scriptText != entry.Value)
                            {
                                definition.Scripts[entry.Key] = scriptText;
                                updateDefinition = true;
                            }
                        }
                        catch
                        {
                            node.Log("Could not read script: " + entry.Key);
                        }
                    }

                    if (updateDefinition)
                    {
                        // The definition is saved at most once per run, and only if at least one
                        // script changed.
                        PluginManager.SavePlugin(definition);
                    }
                }
                else
                {
                    throw new Exception("Could not find MATLAB.exe.");
                }
                
            }

            //Read outputs if current node is not to be stopped
            foreach (PluginOutputSetting outputSetting in definition.Outputs)
            {
                if (node.Aborting)
                {
                    break;
                }

                string outputName = outputSetting.VariableName;
                NodeIO io = node.Outputs[outputSetting.Name];
                ReadOutputVariable(outputName, io, currentWorkDirectory);
            }

            //Clean up
            DeleteWorkDir(currentWorkDirectory);

            //Set all output ready
            if(!node.Aborting)
                node.SetAllOutputsReady();
        }

        /// <summary>
        /// Reads a matlab variable
        /// </summary>
        /// <param name="variable">Variable name</param>
        /// <param name="io">Output</param>
        /// <param name="directory">Work directory</param>
        private static void ReadOutputVariable(string variable, NodeIO io, string directory)
        {
            // Reads the file that the writeoutputs.m code from CreateOutputVariable left in
            // outputs_<name>. Images are matched by base type here, while CreateOutputVariable
            // matches each image type exactly. A type that matches no branch leaves the output
            // unset.
            string outputDataDirectory = Path.Combine(directory, "outputs_" + variable);
           
            if (io.IsBaseType<Image4D>())
            {
                io.SetValue(MHDParser.Read(Path.Combine(outputDataDirectory, "image.mhd")));
            }
            else if (io.IsType<DataCollection>())
            {
                io.SetValue(DataCollection.ReadCSV(Path.Combine(outputDataDirectory, "data.csv"), ";"));
            }
            else if (io.ValueType == typeof(double))
            {
                // MATLAB wrote the number with '%.14e', for example 1.50000000000000e+00. The
                // invariant culture parses it to 1.5 whatever the system's decimal separator is.
                io.SetValue(double.Parse(File.ReadAllText(Path.Combine(outputDataDirectory, "number.txt")), CultureInfo.InvariantCulture));
            }
            else if (io.ValueType == typeof(bool))
            {
                // MATLAB's '%i' writes a logical as 1 or 0; only the trimmed text "1" gives true.
                io.SetValue(File.ReadAllText(Path.Combine(outputDataDirectory, "bool.txt")).Trim() == "1");
            }
            else if (io.ValueType == typeof(string))
            {
                // The text is kept exactly as fprintf wrote it, without trimming.
                io.SetValue(File.ReadAllText(Path.Combine(outputDataDirectory, "string.txt")));
            }
        }
        /// <summary>
        /// Scans the direct subfolders of each root whose name contains "matlab",
        /// case-insensitively, then each of their subfolders for bin\win64 or bin\win32 MATLAB.exe,
        /// as in ProgramFiles\MATLAB\&lt;release&gt;\bin\win64\MATLAB.exe. It sets the static
        /// fields and returns on the first match.
        /// </summary>
        private static void GetMatlab(List<DirectoryInfo> infList)
        {
            foreach (DirectoryInfo dirInfo in infList)
            {
                foreach (DirectoryInfo dir in dirInfo.EnumerateDirectories())
                {
                    if (dir.Name.ToLower().Contains("matlab"))
                    {
                        foreach (DirectoryInfo info in dir.EnumerateDirectories())
                        {
                            if (File.Exists(Path.Combine(info.FullName, "bin", "win64", "MATLAB.exe")))
                            {
                                matlabExe = Path.Combine(info.FullName, "bin", "win64", "MATLAB.exe");
                                matlabExeAvailable = true;
                                return;
                            }
                            else if (File.Exists(Path.Combine(info.FullName, "bin", "win32", "MATLAB.exe")))
                            {
                                matlabExe = Path.Combine(info.FullName, "bin", "win32", "MATLAB.exe");
                                matlabExeAvailable = true;
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Create output variable 
        /// </summary>
        /// <param name="ioScript">Input script</param>
        /// <param name="finishScript">Finish script</param>
        /// <param name="variable">Variable name</param>
        /// <param name="io">IO</param>
        /// <param name="directory">Work directory</param>
        private static void CreateOutputVariable(StringBuilder ioScript, StringBuilder finishScript, string variable, NodeIO io, string directory)
        {
            // Each branch writes a placeholder assignment, export code for writeoutputs.m, and the
            // target folder. The folder is created here so that MATLAB's fopen or writetable has a
            // directory to write into. The image placeholders are 10x10x10 arrays of zeros in the
            // matching MATLAB class.
            string outputDataDirectory = Path.Combine(directory, "outputs_" + variable);

            if (io.IsType<Image4DFloat>())
            {
                ioScript.AppendLine("outputs." + variable + " = Image4D(zeros(10,10,10,'single'));");
                finishScript.AppendLine("ExportNamedMHD(outputs." + variable + " , '" + Path.Combine(outputDataDirectory, "image.mhd") + "', false);");
                Directory.CreateDirectory(outputDataDirectory);
            }
            else if (io.IsType<Image4DBool>())
            {
                ioScript.AppendLine("outputs." + variable + " = Image4D(zeros(10,10,10,'logical'));");
                finishScript.AppendLine("ExportNamedMHD(outputs." + variable + " , '" + Path.Combine(outputDataDirectory, "image.mhd") + "', false);");
                Directory.CreateDirectory(outputDataDirectory);
            }
            else if (io.IsType<Image4DComplex>())
            {
                ioScript.AppendLine("outputs." + variable + " = Image4D(complex(zeros(10,10,10)));");
                finishScript.AppendLine("ExportNamedMHD(outputs." + variable + " , '" + Path.Combine(outputDataDirectory, "image.mhd") + "', false);");
                Directory.CreateDirectory(outputDataDirectory);
            }
            else if (io.IsType<Image4DVector3>())
            {
                ioScript.AppendLine("outputs." + variable + " = Image4D(zeros(10,10,10,'double'));");
                finishScript.AppendLine("ExportNamedMHD(outputs." + variable + " , '" + Path.Combine(outputDataDirectory, "image.mhd") + "', false);");
                Directory.CreateDirectory(outputDataDirectory);
            }
            else if (io.IsType<DataCollection>())
            {
                // The table is written with ';' as delimiter to match the ";" separator that
                // ReadOutputVariable passes to DataCollection.ReadCSV.
                ioScript.AppendLine("outputs." + variable + " = table({'Column1'},{'Column2'});");
                finishScript.AppendLine("writetable(outputs." + variable + " , '" + Path.Combine(outputDataDirectory, "data.csv") + "', 'Delimiter', ';');");
                Directory.CreateDirectory(outputDataDirectory);
            }
            else if (io.ValueType == typeof(double))
            {
                ioScript.AppendLine("outputs." + variable+" = 1;");
                finishScript.AppendLine("fileID = fopen('" + Path.Combine(outputDataDirectory, "number.txt") + "','w');");
				// '%.14e' keeps 15 significant digits in exponent form, which double.Parse in
				// ReadOutputVariable reads back with the invariant culture.
				finishScript.AppendLine("fprintf(fileID, '%.14e', outputs."+variable+");");
                finishScript.AppendLine("fclose(fileID);");
                Directory.CreateDirectory(outputDataDirectory);
            }
            else if (io.ValueType == typeof(bool))
            {
                ioScript.AppendLine("outputs." + variable + " = false;");
                finishScript.AppendLine("fileID = fopen('" + Path.Combine(outputDataDirectory, "bool.txt") + "','w');");
                // A logical prints as 1 or 0 under '%i', matching the "1" test in
                // ReadOutputVariable.
                finishScript.AppendLine("fprintf(fileID, '%i', outputs."+variable+");");
                finishScript.AppendLine("fclose(fileID);");
                Directory.CreateDirectory(outputDataDirectory);
            }
            else if (io.ValueType == typeof(string))
            {
                ioScript.AppendLine("outputs." + variable + " = '';");
                finishScript.AppendLine("fileID = fopen('" + Path.Combine(outputDataDirectory, "string.txt") + "','w');");
                // The string is passed as data under a '%s' format, so '%' and backslash
                // sequences in it are written literally.
                finishScript.AppendLine("fprintf(fileID, '%s', outputs."+variable+");");
                finishScript.AppendLine("fclose(fileID);");
                Directory.CreateDirectory(outputDataDirectory);
            }
        }
        /// <summary>
        /// Create input variable from node io
        /// </summary>
        /// <param name="ioScript">Input script</param>
        /// <param name="variable">Variable name</param>
        /// <param name="io">IO</param>
        /// <param name="directory">Work directory</param>
        /// <param name="append">Whether the value is an element of an array</param>
        /// <param name="index">Array index</param>
        private static void CreateInputVariable(StringBuilder ioScript,string variable, NodeIO io, string directory, bool append, int index)
        {
            // Exports one connected node's value under inputs_<name>, in an index subfolder when
            // append is set, and adds the MATLAB code that loads it. Images and tables also record
            // their file path under inputs.inputPaths. Types other than images, DataCollection,
            // double, bool and string produce no code.
            string inputDataDirectory = Path.Combine(directory, "inputs_" + variable);
            if (append)
                inputDataDirectory = Path.Combine(inputDataDirectory, index.ToString());

            if (io.IsBaseType<Image4D>())
            {
                string imageOutput = Path.Combine(inputDataDirectory, "image.mhd");
                // The image is written to disk here, in C#, so that the ImportMHD line generated
                // next has a file to load.
                MHDParser.Write(io.GetValue<Image4D>(), imageOutput, false, true);
                if(append)
				{
                    ioScript.AppendLine("inputs." + variable + "(" + index.ToString() + ") = Image4D.ImportMHD('" + imageOutput + "');");
                    ioScript.AppendLine("inputs.inputPaths." + variable + "(" + index.ToString() + ") = {'" + imageOutput + "'};");
                }
                else
				{
                    ioScript.AppendLine("inputs." + variable + " = Image4D.ImportMHD('" + imageOutput + "');");
                    ioScript.AppendLine("inputs.inputPaths." + variable + " = '" + imageOutput + "';");
                }
            }
            else if(io.IsType<DataCollection>())
            {
                string outputCSV = Path.Combine(inputDataDirectory, "data.csv");
                io.GetValue<DataCollection>().WriteCSV(outputCSV, ";");
                if(append)
				{
                    // readtable is tried with 'PreserveVariableNames' first; if that call errors,
                    // it is retried without the option. Table elements use {} because tables are
                    // collected in a cell array.
                    ioScript.AppendLine("try");
                    ioScript.AppendLine("    inputs." + variable + "{" + index.ToString() + "} = readtable('" + outputCSV + "', 'Delimiter', ';', 'PreserveVariableNames', true);");
                    ioScript.AppendLine("catch");
                    ioScript.AppendLine("    inputs." + variable + "{" + index.ToString() + "} = readtable('" + outputCSV + "', 'Delimiter', ';');");
                    ioScript.AppendLine("end");
                    ioScript.AppendLine("inputs.inputPaths." + variable + "{" + index.ToString() + "} = {'" + outputCSV + "'};");
                }
                else
				{
                    ioScript.AppendLine("try");
                    ioScript.AppendLine("    inputs." + variable + " = readtable('" + outputCSV + "', 'Delimiter', ';', 'PreserveVariableNames', true);");
                    ioScript.AppendLine("catch");
                    ioScript.AppendLine("    inputs." + variable + " = readtable('" + outputCSV + "', 'Delimiter', ';');");
                    ioScript.AppendLine("end");
                    ioScript.AppendLine("inputs.inputPaths." + variable + " = '" + outputCSV + "';");
                }
            }
            else if (io.ValueType == typeof(double) || io.ValueType == typeof(bool) || io.ValueType == typeof(string))
            {

                string setString = "";

                if (io.ValueType == typeof(double))
                {
                    // The invariant culture keeps '.' as the decimal point, so 0.5 becomes "0.5"
                    // and never "0,5", which MATLAB would not read as one number.
                    setString = io.GetValue<double>().ToString(CultureInfo.InvariantCulture);
                }
                else if (io.ValueType == typeof(bool))
                {
                    setString = io.GetValue<bool>() ? "true" : "false";
                }
                else if (io.ValueType == typeof(string))
                {
                    // Single quotes are doubled to escape them inside a MATLAB char literal, e.g.
                    // it's becomes 'it''s'; null becomes ''. Line breaks are joined in as char(13)
                    // and char(10), since a literal cannot span lines.
                    setString = "['" + (io.GetValue<string>() ?? "").Replace("'", "''").Replace("\r", "' char(13) '").Replace("\n", "' char(10) '") + "']";
                }

                if (append)
                {
                    if (io.ValueType == typeof(string))
                    {
                        // Strings of different lengths cannot share a plain char array, so
                        // multi-input strings go into a cell array with {}; doubles and bools use
                        // () indexing.
                        ioScript.AppendLine("inputs." + variable + "{" + index.ToString() + "} = " + setString + ";");
                    }
                    else 
					{
                        ioScript.AppendLine("inputs." + variable + "(" + index.ToString() + ") = " + setString + ";");
                    }
                }
                else
				{
                    ioScript.AppendLine("inputs." + variable + " = " + setString + ";");
                }
            }
        }
        /// <summary>
        /// Create setting variable
        /// </summary>
        /// <param name="sb">Input script</param>
        /// <param name="setting">Plugin setting</param>
        /// <param name="node">node</param>
        public static void CreateSetting(StringBuilder sb, PluginParameterSetting setting, Node node)
        {
            // Produces one line, settings.<VariableName> = <literal>;, in readinputs.m. Path and
            // file settings collapse doubled backslashes and double single quotes, so
            // C:\\data\\it's becomes 'C:\data\it''s'. Other types are quoted after their quotes
            // are doubled.
            string settingString = "";
            switch (setting.VarType)
            {
                case PluginHelper.PluginSettingsTypeList.Bool:
                    settingString = node.GetSetting<bool>(setting.Name) ? "true" : "false";
                    break;
                case PluginHelper.PluginSettingsTypeList.Double:
                    // The MATLAB literal is whatever text the PythonDouble setting's ToString
                    // returns.
                    settingString = node.GetSetting<PythonDouble>(setting.Name).ToString();
                    break;
                case PluginHelper.PluginSettingsTypeList.PathString:
                    settingString = "'" + node.GetSetting<object>(setting.Name).ToString().Replace("\\\\", "\\").Replace("'","''") + "'";
                    break;
                case PluginHelper.PluginSettingsTypeList.FileString:
                    settingString = "'" + node.GetSetting<object>(setting.Name).ToString().Replace("\\\\", "\\").Replace("'", "''") + "'";
                    break;
                default:
                    settingString = "'" + node.GetSetting<object>(setting.Name).ToString().Replace("'", "''") + "'";
                    break;
            }

            sb.AppendLine("settings." + setting.VariableName + " = " + settingString + ";");
        }
        /// <summary>
        /// Delete work directory
        /// </summary>
        /// <param name="workDirectory">Directory path</param>
        private static void DeleteWorkDir(string workDirectory)
        {
            // A missing directory is a no-op. Otherwise a recursive delete is retried, sleeping
            // 300 ms after each failure, and the fifth failure throws. The inner Exists check
            // covers a directory that disappears between attempts.
            if (Directory.Exists(workDirectory))
            {
                int numTries = 0;
                bool success = false;
                while (numTries < 10 && !success)
                {
                    try
                    {
                        if (Directory.Exists(workDirectory))
                        {
                            Directory.Delete(workDirectory, true);
                        }
                        success = true;
                    }
                    catch
                    {
                        Thread.Sleep(300);
                        numTries++;
                        if(numTries == 5)
                        {
                            throw new Exception("Could not delete work directory");
                        }
                    }
                }
            }
        }
    }
}
