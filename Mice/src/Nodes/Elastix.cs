/*
 * Builds and runs one elastix registration as a hidden child process, then judges the result by
 * reading the elastix.log it writes. ElastixJobParameter holds the file paths for one fixed/moving
 * image pair. An ElastixJob constructor turns one pair, or a list of numbered pairs, into a quoted
 * argument string and runs the process in the output directory. Callers call Start once, poll
 * Update until finished is set, may read ErrorMessage or GetLog, and then call Dispose.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Mice.Nodes
{
    /// <summary>
    /// Paths for one image pair. Null or empty mask and initial-transform paths leave their options
    /// out. Index numbers the options only in the list constructor, so Index 2 gives -f2 and -m2.
    /// </summary>
    class ElastixJobParameter
    {
        public String FixedFilename { get; set; }
        public String MovingFilename { get; set; }
        public String InitialTransformFilename { get; set; }
        public String FixedMaskFilename { get; set; }
        public String MovingMaskFilename { get; set; }
        public String ParameterFilename { get; set; }

        public String OutputDirectory { get; set; }

        public int Index { get; set; }
    }

    class ElastixJob : IDisposable
    {
        /// <summary>
        /// Start sets started. Update sets finished and clears started when it sees the exit, so a
        /// finished job is not started again.
        /// </summary>
        public bool finished = false;
        public bool started = false;
        public bool complete = false;
        private Process pProcess;

        String outDir;

        /// <summary>
        /// Update sets this to every line of elastix.log when it judges the run failed. It stays
        /// null when the log could not be read.
        /// </summary>
        public String[] ErrorMessage;

        /// <summary>
        /// Wraps a value in double quotes so that the usual Windows argument parsing gives it back
        /// unchanged. Backslashes are literal unless they come before a quote, so those before an
        /// embedded quote are doubled plus one, and trailing ones are doubled before the closing
        /// quote. Examples: C:\a\ becomes "C:\a\\", a\"b becomes "a\\\"b", and null becomes "".
        /// </summary>
        private static String Quote(String value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;

            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }

                backslashes = 0;
                sb.Append(c);
            }

            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Builds one run over several pairs and tags each pair's options with its Index. Only the
        /// first entry's ParameterFilename and OutputDirectory are used, and an empty list throws
        /// when parameters[0] is read. The thread count is the logical processor count, so 8
        /// processors give -threads 8.
        /// </summary>
        public ElastixJob(List<ElastixJobParameter> parameters, String elastixExe, bool multipleFixed)
        {
            String arguments = "-threads " + Environment.ProcessorCount;

            if (multipleFixed == false)
            {
                foreach (ElastixJobParameter p in parameters)
                {
                    arguments = arguments + " -f" + p.Index + " " + Quote(p.FixedFilename) + " -m" + p.Index + " " + Quote(p.MovingFilename);

                    if (p.FixedMaskFilename != null && p.FixedMaskFilename.Length > 0)
                    {
                        arguments = arguments + " -fMask" + p.Index + " " + Quote(p.FixedMaskFilename);
                    }

                    if (p.MovingMaskFilename != null && p.MovingMaskFilename.Length > 0)
                    {
                        arguments = arguments + " -mMask" + p.Index + " " + Quote(p.MovingMaskFilename);
                    }

                    if (p.InitialTransformFilename != null && p.InitialTransformFilename.Length > 0)
                    {
                        arguments = arguments + " -t" + p.Index + " " + Quote(p.InitialTransformFilename);
                    }
                }
            }
            else
            {
                // Passes the same options as the branch above, but each mask follows its own
                // image: -fN, -fMaskN, -mN, -mMaskN, -tN instead of both images first.
                foreach (ElastixJobParameter p in parameters)
                {

                    arguments = arguments + " -f" + p.Index + " " + Quote(p.FixedFilename);

                    if (p.FixedMaskFilename != null && p.FixedMaskFilename.Length > 0)
                    {
                        arguments = arguments + " -fMask" + p.Index + " " + Quote(p.FixedMaskFilename);
                    }

                    arguments = arguments + " -m" + p.Index + " " + Quote(p.MovingFilename);

                    if (p.MovingMaskFilename != null && p.MovingMaskFilename.Length > 0)
                    {
                        arguments = arguments + " -mMask" + p.Index + " " + Quote(p.MovingMaskFilename);
                    }

                    if (p.InitialTransformFilename != null && p.InitialTransformFilename.Length > 0)
                    {
                        arguments = arguments + " -t" + p.Index + " " + Quote(p.InitialTransformFilename);
                    }
                }
            }

            // Every pair in this job shares a single output directory and parameter file. elastix
            // runs in the output directory, given as ".": off Windows it escapes a space in an -out
            // path with a backslash and then finds no such folder.
            arguments = arguments + " -out . -p " + Quote(parameters[0].ParameterFilename);

            pProcess = new Process();
            pProcess.StartInfo.FileName = elastixExe;
            pProcess.StartInfo.Arguments = arguments;
            pProcess.StartInfo.WorkingDirectory = parameters[0].OutputDirectory;
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;


            outDir = parameters[0].OutputDirectory;
        }


        /// <summary>
        /// Builds a run for one pair with unnumbered -f and -m options. An initial transform is
        /// passed as -t0.
        /// </summary>
        public ElastixJob(ElastixJobParameter parameter, String elastixExe)
        {
            String arguments = "-threads " + Environment.ProcessorCount;
            arguments = arguments + " -f " + Quote(parameter.FixedFilename) + " -m " + Quote(parameter.MovingFilename);

            if (parameter.FixedMaskFilename != null && parameter.FixedMaskFilename.Length > 0)
            {
                arguments = arguments + " -fMask " + Quote(parameter.FixedMaskFilename);
            }

            if (parameter.MovingMaskFilename != null && parameter.MovingMaskFilename.Length > 0)
            {
                arguments = arguments + " -mMask " + Quote(parameter.MovingMaskFilename);
            }

            if (parameter.InitialTransformFilename != null && parameter.InitialTransformFilename.Length > 0)
            {
                arguments = arguments + " -t0 " + Quote(parameter.InitialTransformFilename);
            }

            // The output directory is the working directory, as in the other form.
            arguments = arguments + " -out . -p " + Quote(parameter.ParameterFilename);

            pProcess = new Process();
            pProcess.StartInfo.FileName = elastixExe;
            pProcess.StartInfo.Arguments = arguments;
            pProcess.StartInfo.WorkingDirectory = parameter.OutputDirectory;
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            outDir = parameter.OutputDirectory;
        }

        public void Dispose()
        {
            pProcess.Dispose();
        }

        /// <summary>
        /// Launches the process once and lowers it to idle priority. Setting PriorityClass can fail
        /// right after launch, so it retries every 5 ms up to 50 times, about 250 ms in all. If
        /// every attempt fails, the process keeps its default priority. Returns true in all cases,
        /// including when the job is already started or finished.
        /// </summary>
        public bool Start()
        {
            if (!started && !finished)
            {
                int l = 0;
                bool s = false;
                pProcess.Start();

                while (l < 50 && !s)
                {
                    try
                    {
                        pProcess.PriorityClass = ProcessPriorityClass.Idle;
                        s = true;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(5);
                        l++;
                    }
                }

                started = true;
            }

            return true;
        }

        /// <summary>
        /// Polls the process without blocking. Returns false only on the call that first sees the
        /// exit and finds a failed run. Later calls find finished set and return true, so callers
        /// must act on that one false.
        /// </summary>
        public bool Update()
        {
            if (started && !finished && pProcess.HasExited)
            {
                pProcess.WaitForExit();
                finished = true;
                started = false;
                pProcess.Dispose();

                try
                {
                    IEnumerable<String> data = File.ReadLines(Path.Combine(outDir, "elastix.log"));

                    // Success means the second-to-last log line starts with Total; in a 10-line
                    // log that is the line at index 8. A missing file or a log with fewer than two
                    // lines throws, and the catch below turns that into false without setting
                    // ErrorMessage.
                    if (!data.ElementAt(data.Count() - 2).StartsWith("Total"))
                    {
                        ErrorMessage = data.ToArray();
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the whole elastix.log from the output directory, or an empty string if the file
        /// cannot be read.
        /// </summary>
        public String GetLog()
        {
            String data = "";
            try
            {
                data = File.ReadAllText(Path.Combine(outDir, "elastix.log"));
            }
            catch
            {

            }

            return data;
        }
    }
}
