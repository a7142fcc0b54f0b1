// Stand-in for the licensing library and its licence server (Cryptlex): keys are kept locally, the server always refuses, so nothing is licensed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rennovia.Licensing
{
    public static class LicenseManager
    {
        public enum LicenseFeature
        {
            AddNodePremiumFeatures, Architect, BASIC, DIFFUSION, DVIEW, Deep, Developer, EXPORT, EXPORT_SAVING, ExportMHD,
            HIPAA, ImageExtras, MATLABConnector, MICROSCOPY, ML, MiceConvert, Mission, OnPrem, PREMIUM, PREPROCESSING,
            PROMICE, Plugin, Premium, ProcessEditor, Processing, Publisher, RTStruct, RTStructIO, Recorder, ResearchFeature,
            Scripting, Server, ServiceController, Streamer, TrainingMode, UsageFeature, XPSBuilder, XPSPreMultivariateBuilder
        }

        public delegate void LicenseEventHandler(EventArgs e);
        public delegate void LicenseLogEventHandler(string sender, string message);

        public static event LicenseEventHandler AfterLicenseVerification;
        public static event LicenseLogEventHandler Log;

        const string Refused = "License could not be verified: the license server cannot be reached.";

        static string KeyFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rennovia", "Licensing", "license.key");

        // The server never grants a licence: these stay as they are.
        public static bool LicenseOk => false;
        public static string Name => "";
        public static DateTime Expires => DateTime.MinValue;
        public static string LastMessage { get; private set; } = "License has not been verified.";

        public static Version UpdateVersion { get; set; }
        public static bool UpdateAvailable { get; private set; }
        public static string UpdateChangeLog { get; private set; } = "";
        public static string UpdateUrl { get; private set; } = "";

        public static bool SetLicenseKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                ResetLicense();
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(KeyFile));
            File.WriteAllText(KeyFile, key.Trim());
            return true;
        }

        public static string GetLicenseKey() => File.Exists(KeyFile) ? File.ReadAllText(KeyFile).Trim() : null;

        public static bool IsKeySet() => !string.IsNullOrEmpty(GetLicenseKey());

        public static void ResetLicense()
        {
            if (File.Exists(KeyFile))
                File.Delete(KeyFile);
        }

        /// <summary>The key with every letter and digit after its first half (at most 21 characters) masked.</summary>
        public static string GetObfuscatedLicenseKey()
        {
            string key = GetLicenseKey() ?? "";
            int keep = Math.Min(21, key.Length / 2);
            return key.Substring(0, keep) + new string(key.Skip(keep).Select(c => c == '-' ? c : '*').ToArray());
        }

        public static bool ActivateCryptlexLicense(string key)
        {
            Refuse();
            return false;
        }

        public static bool CheckCryptlexLicenseActivation()
        {
            Refuse();
            AfterLicenseVerification?.Invoke(EventArgs.Empty);
            return false;
        }

        static void Refuse()
        {
            LastMessage = IsKeySet() ? Refused : "License could not be verified: no license key is set.";
            Log?.Invoke("License", LastMessage);
        }

        public static string GetName() => Name;

        public static IEnumerable<LicenseFeature> GetFeatures() => Enumerable.Empty<LicenseFeature>();

        public static bool HasFeature(LicenseFeature feature) => false;

        public static bool IsLicensed(HashSet<LicenseFeature> features) => false;

        public static string GetFeaturesString() => GetFeaturesString(new HashSet<LicenseFeature>(GetFeatures()));

        public static string GetFeaturesString(HashSet<LicenseFeature> features) => string.Join(", ", features.OrderBy(f => f));

        /// <summary>Parses a feature by its exact name (Premium and PREMIUM are different features).</summary>
        public static bool TryParseFeature(string name, out LicenseFeature feature)
        {
            feature = default;
            return name != null && Enum.IsDefined(typeof(LicenseFeature), name) && Enum.TryParse(name, out feature);
        }

        /// <summary>The update server cannot be reached either, so no update is found.</summary>
        public static void CheckUpdate(string channel)
        {
            UpdateAvailable = false;
            UpdateChangeLog = "";
            UpdateUrl = "";
        }
    }
}
