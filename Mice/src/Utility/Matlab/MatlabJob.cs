/*
 * Wraps one MATLAB command as a job whose Status moves from Wait to Running, then to Done or
 * Error. MatlabServer's queue calls Run, which executes the command through MatlabServer.Execute
 * and keeps a string result in Output or the exception message in Error.
 */
using System;

namespace Mice.Utility.Matlab
{
    class MatlabJob
    {
        public enum JobStatus { Wait, Running, Done, Error}

        public string Error { get; set; }
        public JobStatus Status { get; set; }
        public string Command { get; set; }
        public string Output { get; set; }

        public MatlabJob(string command)
        {
            Command = command;
            Status = JobStatus.Wait;
        }

        public void Run()
        {
            try
            {
                Status = JobStatus.Running;
                var output = MatlabServer.Execute(Command);
                if(output.GetType() == typeof(string))
                {
                    Output = output as string;
                }
                Status = JobStatus.Done;
            }
            catch(Exception err)
            {
                Status = JobStatus.Error;
                Error = err.Message;
            }
        }
    }
}
