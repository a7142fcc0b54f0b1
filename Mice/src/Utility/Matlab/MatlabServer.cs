/*
 * Hosts one MATLAB COM automation session and runs queued MatlabJob objects against it one at a
 * time. The static constructor creates a 100 ms timer and starts the session. AddJob enqueues a
 * job and starts the timer, and each tick drains the queue on a timer thread, clearing workspace
 * variables before every job. Execute and Feval call the COM object by late binding; Execute
 * reconnects after failures, up to three times. The lock on JobQueue guards both the queue and the
 * running flag.
 */
using Mice.Nodes;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Mice.Utility.Matlab
{
    static class MatlabServer
    {

        [System.Runtime.InteropServices.DllImport("User32", EntryPoint = "ShowWindow")]
        extern static int ShowWindow(int hwnd, int nCmdShow);
        const int SW_HIDE = 0, SW_SHOW = 5;

        /// <summary>
        /// This folder is added to the MATLAB path each time InitializeMatlab creates a session.
        /// </summary>
        static string includeDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\External\\Matlab Library\\";
        /// <summary>
        /// Set by InitializeMatlab; Execute and Feval throw at once while it is false.
        /// </summary>
        public static bool MatlabAvailable;
        static Queue<MatlabJob> JobQueue = new Queue<MatlabJob>();

        static Type matlab;
        static object matlabObject;
        static System.Timers.Timer jobTimer;
        /// <summary>
        /// True while one timer tick is draining the queue. System.Timers.Timer can raise Elapsed
        /// again before a long job ends, and this flag keeps a second tick from processing jobs at
        /// the same time.
        /// </summary>
        static bool running;
        /// <summary>
        /// True while a session is being created; Execute waits on it instead of starting a second
        /// initialization.
        /// </summary>
        public static bool Initializing = false;

        static MatlabServer()
        {
            jobTimer = new System.Timers.Timer();
            jobTimer.Interval = 100;
            jobTimer.Elapsed += JobTimer_Elapsed;
            InitializeMatlab();
        }

        /// <summary>
        /// Runs on a thread-pool thread. A tick that finds the queue empty stops the timer, and
        /// AddJob starts it again. The queue is locked only around checks and Dequeue, so jobs can
        /// be added while a job runs.
        /// </summary>
        private static void JobTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (JobQueue)
            {
                if (running)
                    return;
                if (JobQueue.Count == 0)
                {
                    jobTimer.Stop();
                    return;
                }
                running = true;
            }
            try
            {
                while (true)
                {
                    MatlabJob job;
                    lock (JobQueue)
                    {
                        if (JobQueue.Count == 0)
                            break;
                        job = JobQueue.Dequeue();
                    }
                    // Variables are cleared before each job so state from a previous plugin
                    // run cannot leak into the next one. If that fails, the job ends in Error so
                    // its caller, polling Status, does not wait forever.
                    try
                    {
                        Execute("clearvars;");
                    }
                    catch (Exception err)
                    {
                        job.Status = MatlabJob.JobStatus.Error;
                        job.Error = err.Message;
                        continue;
                    }
                    // Run sets the job's Status to Done or Error, which ends the polling loop in
                    // MatlabProcessor.RunPlugin.
                    job.Run();
                }
            }
            finally
            {
                lock (JobQueue)
                {
                    running = false;
                }
            }
        }

        public static void InitializeMatlab()
        {
            if (!Initializing)
            {
                Initializing = true;
                try
                {
                    // Resolves the COM class from its ProgID and creates an instance. If either
                    // step throws, the catch marks MATLAB as unavailable.
                    matlab = Type.GetTypeFromProgID("matlab.application.single");
                    matlabObject = Activator.CreateInstance(matlab);
                    // This is set before the addpath call; if that call throws, the catch sets it
                    // back to false.
                    MatlabAvailable = true;
                    matlab.InvokeMember("Execute", BindingFlags.InvokeMethod, null, matlabObject, new object[] { "addpath('" + includeDirectory + "');" });
                }
                catch
                {
                    MatlabAvailable = false;
                }
                Initializing = false;
            }
            else
            {
                // A call that arrives during another initialization only sleeps 300 ms and
                // returns; it does not wait for that initialization to finish.
                Thread.Sleep(300);
            }
        }

        public static void AddJob(MatlabJob job)
        {
            lock (JobQueue)
            {
                JobQueue.Enqueue(job);
                jobTimer.Start();
            }
        }

        public static object Execute(string command)
        {
            if (MatlabAvailable)
            {
                object[] args = new object[1];
                int i = 0;
                int maxRetries = 3;
                // A failure during another initialization waits for it to end and retries without
                // counting the attempt. Any other failure starts a new session and counts one
                // attempt, so three such failures in a row end in the exception below.
                while (i < maxRetries)
                {
                    try
                    {
                        args[0] = command;
                        return matlab.InvokeMember("Execute", BindingFlags.InvokeMethod, null, matlabObject, args);
                    }
                    catch
                    {
                        if (Initializing)
                        {
                            while (Initializing)
                            {
                                Thread.Sleep(100);
                            }
                        }
                        else
                        {
                            InitializeMatlab();
                            i++;
                        }
                    }
                }

                if (i >= maxRetries)
                {
                    throw new Exception("Could not start MATLAB automation server.");
                }
            }
            else
            {
                throw new Exception("MATLAB not available");
            }

            return null;
        }

        /// <summary>
        /// Makes one attempt, with no reconnect, and rethrows any failure with the command text
        /// added to the message.
        /// </summary>
        public static void Feval(string command)
        {
            if (MatlabAvailable)
            {
                object[] args = new object[1];
                try
                {
                    args[0] = command;
                    matlab.InvokeMember("Feval", BindingFlags.InvokeMethod, null, matlabObject, args);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error when executing MATLAB command: '" + command + "' Error: " + ex.Message);
                }
            }
            else
            {
                throw new Exception("MATLAB not available");
            }
        }
    }
}
