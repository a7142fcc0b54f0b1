// Stand-in for fo-dicom 4's DicomVR: the value representations, their codes, value types and encoding rules.
using System;
using System.Collections.Generic;

namespace Dicom
{
    public sealed class DicomVR
    {
        private static readonly Dictionary<string, DicomVR> all = new Dictionary<string, DicomVR>();

        private DicomVR(string code, Type valueType, int unitSize, bool shortLength)
        {
            Code = code;
            ValueType = valueType;
            UnitSize = unitSize;
            Is16BitLength = shortLength;
            all[code] = this;
        }

        public string Code { get; }
        public Type ValueType { get; }
        /// <summary>Bytes per value of a binary VR (0 for strings and SQ).</summary>
        internal int UnitSize { get; }
        internal bool Is16BitLength { get; }
        internal bool IsString => UnitSize == 0 && Code != "SQ";
        /// <summary>String VRs holding one text value (no backslash splitting).</summary>
        internal bool IsText => Code == "LT" || Code == "ST" || Code == "UT" || Code == "UR";
        internal byte Padding => Code == "UI" || !IsString ? (byte)0 : (byte)' ';

        public static readonly DicomVR AE = new DicomVR("AE", typeof(string), 0, true);
        public static readonly DicomVR AS = new DicomVR("AS", typeof(string), 0, true);
        public static readonly DicomVR AT = new DicomVR("AT", typeof(DicomTag), 4, true);
        public static readonly DicomVR CS = new DicomVR("CS", typeof(string), 0, true);
        public static readonly DicomVR DA = new DicomVR("DA", typeof(DateTime), 0, true);
        public static readonly DicomVR DS = new DicomVR("DS", typeof(decimal), 0, true);
        public static readonly DicomVR DT = new DicomVR("DT", typeof(DateTime), 0, true);
        public static readonly DicomVR FD = new DicomVR("FD", typeof(double), 8, true);
        public static readonly DicomVR FL = new DicomVR("FL", typeof(float), 4, true);
        public static readonly DicomVR IS = new DicomVR("IS", typeof(int), 0, true);
        public static readonly DicomVR LO = new DicomVR("LO", typeof(string), 0, true);
        public static readonly DicomVR LT = new DicomVR("LT", typeof(string), 0, true);
        public static readonly DicomVR OB = new DicomVR("OB", typeof(byte[]), 1, false);
        public static readonly DicomVR OD = new DicomVR("OD", typeof(double[]), 8, false);
        public static readonly DicomVR OF = new DicomVR("OF", typeof(float[]), 4, false);
        public static readonly DicomVR OL = new DicomVR("OL", typeof(uint[]), 4, false);
        public static readonly DicomVR OV = new DicomVR("OV", typeof(ulong[]), 8, false);
        public static readonly DicomVR OW = new DicomVR("OW", typeof(ushort[]), 2, false);
        public static readonly DicomVR PN = new DicomVR("PN", typeof(string), 0, true);
        public static readonly DicomVR SH = new DicomVR("SH", typeof(string), 0, true);
        public static readonly DicomVR SL = new DicomVR("SL", typeof(int), 4, true);
        public static readonly DicomVR SQ = new DicomVR("SQ", null, 0, false);
        public static readonly DicomVR SS = new DicomVR("SS", typeof(short), 2, true);
        public static readonly DicomVR ST = new DicomVR("ST", typeof(string), 0, true);
        public static readonly DicomVR SV = new DicomVR("SV", typeof(long), 8, false);
        public static readonly DicomVR TM = new DicomVR("TM", typeof(DateTime), 0, true);
        public static readonly DicomVR UC = new DicomVR("UC", typeof(string), 0, false);
        public static readonly DicomVR UI = new DicomVR("UI", typeof(string), 0, true);
        public static readonly DicomVR UL = new DicomVR("UL", typeof(uint), 4, true);
        public static readonly DicomVR UN = new DicomVR("UN", typeof(byte[]), 1, false);
        public static readonly DicomVR UR = new DicomVR("UR", typeof(string), 0, false);
        public static readonly DicomVR US = new DicomVR("US", typeof(ushort), 2, true);
        public static readonly DicomVR UT = new DicomVR("UT", typeof(string), 0, false);
        public static readonly DicomVR UV = new DicomVR("UV", typeof(ulong), 8, false);

        public static DicomVR Parse(string code)
        {
            if (TryParse(code, out DicomVR vr))
                return vr;
            throw new DicomDataException("Unknown VR: '" + code + "'");
        }

        internal static bool TryParse(string code, out DicomVR vr) => all.TryGetValue(code, out vr);

        public override string ToString() => Code;
    }
}
