// Stand-in for fo-dicom 4's legacy DicomClient and DicomCStoreRequest: a C-STORE send handed on to dcmtk's storescu (Debian package dcmtk).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Dicom.Network
{
    public class DicomCStoreRequest
    {
        public DicomCStoreRequest(DicomFile file) { File = file; }
        public DicomFile File { get; }
    }

    public class DicomClient
    {
        private readonly List<DicomCStoreRequest> requests = new List<DicomCStoreRequest>();

        public void AddRequest(DicomCStoreRequest request) => requests.Add(request);

        /// <summary>Sends the queued requests in one association; throws when storescu reports a failure.</summary>
        public void Send(string host, int port, bool useTls, string callingAe, string calledAe)
        {
            if (useTls)
                throw new NotSupportedException("TLS is not supported");
            string dir = Path.Combine(Path.GetTempPath(), "cstore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var files = new List<string>();
                foreach (var request in requests)
                {
                    string f = Path.Combine(dir, files.Count + ".dcm");
                    request.File.Save(f);
                    files.Add(f);
                }
                requests.Clear();
                if (files.Count == 0)
                    return;
                var psi = new ProcessStartInfo("storescu",
                    string.Format("-R -aet \"{0}\" -aec \"{1}\" {2} {3} {4}", callingAe, calledAe, host, port, string.Join(" ", files.Select(f => "\"" + f + "\""))))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var p = Process.Start(psi))
                {
                    string output = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        throw new Exception("C-STORE to " + calledAe + "@" + host + ":" + port + " failed: " + output.Trim());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

// Namespaces the program names in using directives only.
namespace Dicom.Log
{
    internal static class NamespaceHolder { }
}

namespace Dicom.Serialization
{
    internal static class NamespaceHolder { }
}
