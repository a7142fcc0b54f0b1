using System.Collections.Generic;
using System.Management;

namespace Mice.Utility.GPU
{
    class GPUInfo
    {
        /// <summary>
        /// Returns one line per video controller, like "GPU0: name 4.0 GB ".
        /// </summary>
        public static List<string> GetInfo()
        {
            ManagementObjectSearcher myVideoObject = new System.Management.ManagementObjectSearcher("select * from Win32_VideoController");
            List<string> gpuinfo = new List<string>();
            int counter = 0;
            foreach (ManagementObject obj in myVideoObject.Get())
            {
                var name = obj["Name"].ToString();
                // Despite its name this holds megabytes. AdapterRAM is a 32-bit WMI field, so
                // cards above 4 GB may report less; a missing value is shown as 0 MB.
                double ramBytes = (((double)(long.Parse((obj["AdapterRAM"] ?? 0).ToString())) / 1024) / 1024);
                double ramGB = ramBytes / 1024;
                string gpuram = "";
                // Shows GB with one decimal from 1 GB up, otherwise whole MB.
                if (ramGB >= 1)
                {
                    gpuram = ramGB.ToString("0.0") + " GB ";
                }
                else
                {
                    gpuram = ramBytes.ToString("0") + " MB ";
                }                

                gpuinfo.Add("GPU" + counter.ToString() + ": " + name + " " + gpuram);
                counter++;
            }
            return gpuinfo;
        }
    }
}
