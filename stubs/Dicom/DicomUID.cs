// Stand-in for fo-dicom 4's DicomUID, DicomUIDGenerator and DicomTransferSyntax: well-known UIDs, UID generation, transfer syntax properties.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;

namespace Dicom
{
    public sealed class DicomUID
    {
        private static readonly Dictionary<string, DicomUID> known = new Dictionary<string, DicomUID>();

        private DicomUID(string uid, string name)
        {
            UID = uid;
            Name = name;
        }

        private static DicomUID K(string uid, string name) => known[uid] = new DicomUID(uid, name);

        public string UID { get; }
        /// <summary>The name of a well-known UID, "Unknown" otherwise.</summary>
        public string Name { get; }

        public static DicomUID Parse(string s)
        {
            string uid = (s ?? "").Trim().TrimEnd('\0');
            return known.TryGetValue(uid, out DicomUID u) ? u : new DicomUID(uid, "Unknown");
        }

        public override string ToString() => UID;
        public override bool Equals(object obj) => obj is DicomUID u && u.UID == UID;
        public override int GetHashCode() => UID.GetHashCode();
        public static bool operator ==(DicomUID a, DicomUID b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(DicomUID a, DicomUID b) => !(a == b);

        internal const string Root = "1.2.840.10008.";
        public static readonly DicomUID ImplicitVRLittleEndian = K(Root + "1.2", "Implicit VR Little Endian");
        public static readonly DicomUID ExplicitVRLittleEndian = K(Root + "1.2.1", "Explicit VR Little Endian");
        public static readonly DicomUID DeflatedExplicitVRLittleEndian = K(Root + "1.2.1.99", "Deflated Explicit VR Little Endian");
        public static readonly DicomUID ExplicitVRBigEndian = K(Root + "1.2.2", "Explicit VR Big Endian");
        public static readonly DicomUID JPEGBaseline = K(Root + "1.2.4.50", "JPEG Baseline (Process 1)");
        public static readonly DicomUID JPEGExtended = K(Root + "1.2.4.51", "JPEG Extended (Process 2 & 4)");
        public static readonly DicomUID JPEGLossless = K(Root + "1.2.4.57", "JPEG Lossless, Non-Hierarchical (Process 14)");
        public static readonly DicomUID JPEGLosslessSV1 = K(Root + "1.2.4.70", "JPEG Lossless, Non-Hierarchical, First-Order Prediction (Process 14 [Selection Value 1])");
        public static readonly DicomUID JPEGLSLossless = K(Root + "1.2.4.80", "JPEG-LS Lossless Image Compression");
        public static readonly DicomUID JPEGLSNearLossless = K(Root + "1.2.4.81", "JPEG-LS Lossy (Near-Lossless) Image Compression");
        public static readonly DicomUID JPEG2000Lossless = K(Root + "1.2.4.90", "JPEG 2000 Image Compression (Lossless Only)");
        public static readonly DicomUID JPEG2000 = K(Root + "1.2.4.91", "JPEG 2000 Image Compression");
        public static readonly DicomUID MPEG2 = K(Root + "1.2.4.100", "MPEG2 Main Profile / Main Level");
        public static readonly DicomUID MPEG4 = K(Root + "1.2.4.102", "MPEG-4 AVC/H.264 High Profile / Level 4.1");
        public static readonly DicomUID RLELossless = K(Root + "1.2.5", "RLE Lossless");
        public static readonly DicomUID Verification = K(Root + "1.1", "Verification SOP Class");
        public static readonly DicomUID ComputedRadiographyImageStorage = K(Root + "5.1.4.1.1.1", "Computed Radiography Image Storage");
        public static readonly DicomUID DigitalXRayImageStorageForPresentation = K(Root + "5.1.4.1.1.1.1", "Digital X-Ray Image Storage - For Presentation");
        public static readonly DicomUID CTImageStorage = K(Root + "5.1.4.1.1.2", "CT Image Storage");
        public static readonly DicomUID EnhancedCTImageStorage = K(Root + "5.1.4.1.1.2.1", "Enhanced CT Image Storage");
        public static readonly DicomUID UltrasoundMultiFrameImageStorage = K(Root + "5.1.4.1.1.3.1", "Ultrasound Multi-frame Image Storage");
        public static readonly DicomUID MRImageStorage = K(Root + "5.1.4.1.1.4", "MR Image Storage");
        public static readonly DicomUID EnhancedMRImageStorage = K(Root + "5.1.4.1.1.4.1", "Enhanced MR Image Storage");
        public static readonly DicomUID MRSpectroscopyStorage = K(Root + "5.1.4.1.1.4.2", "MR Spectroscopy Storage");
        public static readonly DicomUID UltrasoundImageStorage = K(Root + "5.1.4.1.1.6.1", "Ultrasound Image Storage");
        public static readonly DicomUID SecondaryCaptureImageStorage = K(Root + "5.1.4.1.1.7", "Secondary Capture Image Storage");
        public static readonly DicomUID XRayAngiographicImageStorage = K(Root + "5.1.4.1.1.12.1", "X-Ray Angiographic Image Storage");
        public static readonly DicomUID NuclearMedicineImageStorage = K(Root + "5.1.4.1.1.20", "Nuclear Medicine Image Storage");
        public static readonly DicomUID ParametricMapStorage = K(Root + "5.1.4.1.1.30", "Parametric Map Storage");
        public static readonly DicomUID RawDataStorage = K(Root + "5.1.4.1.1.66", "Raw Data Storage");
        public static readonly DicomUID SpatialRegistrationStorage = K(Root + "5.1.4.1.1.66.1", "Spatial Registration Storage");
        public static readonly DicomUID DeformableSpatialRegistrationStorage = K(Root + "5.1.4.1.1.66.3", "Deformable Spatial Registration Storage");
        public static readonly DicomUID SegmentationStorage = K(Root + "5.1.4.1.1.66.4", "Segmentation Storage");
        public static readonly DicomUID BasicTextSRStorage = K(Root + "5.1.4.1.1.88.11", "Basic Text SR Storage");
        public static readonly DicomUID EnhancedSRStorage = K(Root + "5.1.4.1.1.88.22", "Enhanced SR Storage");
        public static readonly DicomUID ComprehensiveSRStorage = K(Root + "5.1.4.1.1.88.33", "Comprehensive SR Storage");
        public static readonly DicomUID EncapsulatedPDFStorage = K(Root + "5.1.4.1.1.104.1", "Encapsulated PDF Storage");
        public static readonly DicomUID PositronEmissionTomographyImageStorage = K(Root + "5.1.4.1.1.128", "Positron Emission Tomography Image Storage");
        public static readonly DicomUID EnhancedPETImageStorage = K(Root + "5.1.4.1.1.130", "Enhanced PET Image Storage");
        public static readonly DicomUID RTImageStorage = K(Root + "5.1.4.1.1.481.1", "RT Image Storage");
        public static readonly DicomUID RTDoseStorage = K(Root + "5.1.4.1.1.481.2", "RT Dose Storage");
        public static readonly DicomUID RTStructureSetStorage = K(Root + "5.1.4.1.1.481.3", "RT Structure Set Storage");
        public static readonly DicomUID RTPlanStorage = K(Root + "5.1.4.1.1.481.5", "RT Plan Storage");
        public static readonly DicomUID RTIonPlanStorage = K(Root + "5.1.4.1.1.481.8", "RT Ion Plan Storage");
    }

    public class DicomUIDGenerator
    {
        /// <summary>A new UID under the 2.25 root: a random 128-bit UUID written as a decimal number.</summary>
        public static DicomUID GenerateDerivedFromUUID()
        {
            var bytes = new byte[17];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes, 0, 16);
            bytes[7] = (byte)((bytes[7] & 0x0F) | 0x40); // version 4
            bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80); // RFC 4122 variant
            return DicomUID.Parse("2.25." + new BigInteger(bytes).ToString());
        }

        public DicomUID Generate() => GenerateDerivedFromUUID();
    }

    public sealed class DicomTransferSyntax
    {
        private static readonly Dictionary<DicomUID, DicomTransferSyntax> known = new Dictionary<DicomUID, DicomTransferSyntax>();

        private DicomTransferSyntax(DicomUID uid, bool explicitVR, bool bigEndian, bool encapsulated, bool lossy, bool deflate = false)
        {
            UID = uid;
            IsExplicitVR = explicitVR;
            IsBigEndian = bigEndian;
            IsEncapsulated = encapsulated;
            IsLossy = lossy;
            IsDeflate = deflate;
        }

        private static DicomTransferSyntax K(DicomUID uid, bool explicitVR, bool bigEndian, bool encapsulated, bool lossy, bool deflate = false)
            => known[uid] = new DicomTransferSyntax(uid, explicitVR, bigEndian, encapsulated, lossy, deflate);

        public DicomUID UID { get; }
        public bool IsExplicitVR { get; }
        public bool IsEncapsulated { get; }
        public bool IsLossy { get; }
        internal bool IsBigEndian { get; }
        internal bool IsDeflate { get; }

        public static readonly DicomTransferSyntax ImplicitVRLittleEndian = K(DicomUID.ImplicitVRLittleEndian, false, false, false, false);
        public static readonly DicomTransferSyntax ExplicitVRLittleEndian = K(DicomUID.ExplicitVRLittleEndian, true, false, false, false);
        public static readonly DicomTransferSyntax ExplicitVRBigEndian = K(DicomUID.ExplicitVRBigEndian, true, true, false, false);
        public static readonly DicomTransferSyntax DeflatedExplicitVRLittleEndian = K(DicomUID.DeflatedExplicitVRLittleEndian, true, false, false, false, true);
        public static readonly DicomTransferSyntax JPEGProcess1 = K(DicomUID.JPEGBaseline, true, false, true, true);
        public static readonly DicomTransferSyntax JPEGProcess2_4 = K(DicomUID.JPEGExtended, true, false, true, true);
        public static readonly DicomTransferSyntax JPEGProcess14 = K(DicomUID.JPEGLossless, true, false, true, false);
        public static readonly DicomTransferSyntax JPEGProcess14SV1 = K(DicomUID.JPEGLosslessSV1, true, false, true, false);
        public static readonly DicomTransferSyntax JPEGLSLossless = K(DicomUID.JPEGLSLossless, true, false, true, false);
        public static readonly DicomTransferSyntax JPEGLSNearLossless = K(DicomUID.JPEGLSNearLossless, true, false, true, true);
        public static readonly DicomTransferSyntax JPEG2000Lossless = K(DicomUID.JPEG2000Lossless, true, false, true, false);
        public static readonly DicomTransferSyntax JPEG2000Lossy = K(DicomUID.JPEG2000, true, false, true, true);
        public static readonly DicomTransferSyntax MPEG2 = K(DicomUID.MPEG2, true, false, true, true);
        public static readonly DicomTransferSyntax MPEG4AVCH264HighProfileLevel41 = K(DicomUID.MPEG4, true, false, true, true);
        public static readonly DicomTransferSyntax RLELossless = K(DicomUID.RLELossless, true, false, true, false);

        /// <summary>A known syntax, or for an unknown UID an encapsulated explicit little endian one.</summary>
        public static DicomTransferSyntax Parse(string uid)
        {
            DicomUID u = DicomUID.Parse(uid);
            return known.TryGetValue(u, out var ts) ? ts : new DicomTransferSyntax(u, true, false, true, false);
        }

        public override string ToString() => UID.Name;
    }
}
