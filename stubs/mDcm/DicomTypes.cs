// Small working replacement of the outside DICOM library that the project calls (namespaces mDcm.*),
// written from its callers, with only the members they use.
using System;
using System.Collections.Generic;
using System.Numerics;
using mDcm.IO;

namespace mDcm.IO
{
    public enum Endian { Little, Big }
}

namespace mDcm.Data
{
    /// <summary>A value representation: its code, whether it is text, and how it is encoded.</summary>
    public sealed class DicomVR
    {
        private static readonly Dictionary<string, DicomVR> byCode = new Dictionary<string, DicomVR>();

        /// <summary>Two-letter code, e.g. "DS".</summary>
        internal readonly string Code;
        internal readonly bool IsString;
        /// <summary>In explicit VR: two reserved bytes and a 4-byte length instead of a 2-byte one.</summary>
        internal readonly bool Is32BitLength;
        /// <summary>Bytes of one binary value, swapped as a unit in big endian; 0 for text and SQ.</summary>
        internal readonly int UnitSize;

        private DicomVR(string code, bool isString, bool longLength, int unitSize)
        {
            Code = code;
            IsString = isString;
            Is32BitLength = longLength;
            UnitSize = unitSize;
            byCode[code] = this;
        }

        /// <summary>Odd values are padded to even length with a space, or with NUL for UI and binary VRs.</summary>
        internal byte PadByte { get { return IsString && Code != "UI" ? (byte)' ' : (byte)0; } }

        internal static DicomVR Parse(string code)
        {
            DicomVR vr;
            return byCode.TryGetValue(code, out vr) ? vr : null;
        }

        public override string ToString() { return Code; }

        public static readonly DicomVR OW = new DicomVR("OW", false, true, 2);
        internal static readonly DicomVR AE = new DicomVR("AE", true, false, 0);
        internal static readonly DicomVR AS = new DicomVR("AS", true, false, 0);
        internal static readonly DicomVR AT = new DicomVR("AT", false, false, 2);
        internal static readonly DicomVR CS = new DicomVR("CS", true, false, 0);
        internal static readonly DicomVR DA = new DicomVR("DA", true, false, 0);
        internal static readonly DicomVR DS = new DicomVR("DS", true, false, 0);
        internal static readonly DicomVR DT = new DicomVR("DT", true, false, 0);
        internal static readonly DicomVR FD = new DicomVR("FD", false, false, 8);
        internal static readonly DicomVR FL = new DicomVR("FL", false, false, 4);
        internal static readonly DicomVR IS = new DicomVR("IS", true, false, 0);
        internal static readonly DicomVR LO = new DicomVR("LO", true, false, 0);
        internal static readonly DicomVR LT = new DicomVR("LT", true, false, 0);
        internal static readonly DicomVR OB = new DicomVR("OB", false, true, 1);
        internal static readonly DicomVR OD = new DicomVR("OD", false, true, 8);
        internal static readonly DicomVR OF = new DicomVR("OF", false, true, 4);
        internal static readonly DicomVR OL = new DicomVR("OL", false, true, 4);
        internal static readonly DicomVR OV = new DicomVR("OV", false, true, 8);
        internal static readonly DicomVR PN = new DicomVR("PN", true, false, 0);
        internal static readonly DicomVR SH = new DicomVR("SH", true, false, 0);
        internal static readonly DicomVR SL = new DicomVR("SL", false, false, 4);
        internal static readonly DicomVR SQ = new DicomVR("SQ", false, true, 0);
        internal static readonly DicomVR SS = new DicomVR("SS", false, false, 2);
        internal static readonly DicomVR ST = new DicomVR("ST", true, false, 0);
        internal static readonly DicomVR SV = new DicomVR("SV", false, true, 8);
        internal static readonly DicomVR TM = new DicomVR("TM", true, false, 0);
        internal static readonly DicomVR UC = new DicomVR("UC", true, true, 0);
        internal static readonly DicomVR UI = new DicomVR("UI", true, false, 0);
        internal static readonly DicomVR UL = new DicomVR("UL", false, false, 4);
        internal static readonly DicomVR UN = new DicomVR("UN", false, true, 1);
        internal static readonly DicomVR UR = new DicomVR("UR", true, true, 0);
        internal static readonly DicomVR US = new DicomVR("US", false, false, 2);
        internal static readonly DicomVR UT = new DicomVR("UT", true, true, 0);
        internal static readonly DicomVR UV = new DicomVR("UV", false, true, 8);
    }

    /// <summary>The three uncompressed transfer syntaxes that can be read; files are written in explicit VR little endian.</summary>
    public sealed class DicomTransferSyntax
    {
        internal readonly string UID;

        private DicomTransferSyntax(string uid, bool explicitVR, Endian endian)
        {
            UID = uid;
            IsExplicitVR = explicitVR;
            Endian = endian;
        }

        public Endian Endian { get; private set; }

        public bool IsExplicitVR { get; private set; }

        public static readonly DicomTransferSyntax ImplicitVRLittleEndian = new DicomTransferSyntax("1.2.840.10008.1.2", false, Endian.Little);
        public static readonly DicomTransferSyntax ExplicitVRLittleEndian = new DicomTransferSyntax("1.2.840.10008.1.2.1", true, Endian.Little);
        public static readonly DicomTransferSyntax ExplicitVRBigEndian = new DicomTransferSyntax("1.2.840.10008.1.2.2", true, Endian.Big);

        /// <summary>Null for the syntaxes that cannot be read (deflated, encapsulated, unknown).</summary>
        internal static DicomTransferSyntax Lookup(string uid)
        {
            foreach (DicomTransferSyntax ts in new[] { ImplicitVRLittleEndian, ExplicitVRLittleEndian, ExplicitVRBigEndian })
                if (ts.UID == uid) return ts;
            return null;
        }

        public override string ToString() { return UID; }
    }

    [Serializable]
    public sealed class DicomUID
    {
        internal DicomUID(string uid) { UID = uid; }

        internal string UID { get; private set; }

        /// <summary>A new UID under the 2.25 root: the decimal value of a random UUID (at most 44 characters).</summary>
        public static DicomUID Generate()
        {
            byte[] b = Guid.NewGuid().ToByteArray(true);
            return new DicomUID("2.25." + new BigInteger(b, true, true));
        }

        /// <summary>A UID below baseUid, e.g. "1.2.3" and 7 give "1.2.3.7".</summary>
        public static DicomUID Generate(DicomUID baseUid, long n)
        {
            return new DicomUID(baseUid.UID + "." + n);
        }

        public static readonly DicomUID PositronEmissionTomographyImageStorage = new DicomUID("1.2.840.10008.5.1.4.1.1.128");

        public override bool Equals(object obj)
        {
            DicomUID u = obj as DicomUID;
            return u != null && u.UID == UID;
        }

        public override int GetHashCode() { return UID.GetHashCode(); }

        public override string ToString() { return UID; }
    }

    [Flags]
    public enum DicomWriteOptions { Default = 0 }

    public enum DicomTrimPosition { Start, End, Both }

    public enum DatabaseType { Odbc, MsSql }

    public interface IDicomTransformRule
    {
        void Transform(DcmDataset dataset);
    }

    /// <summary>Marks a public field or property whose value SaveDicomFields puts in a dataset.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class DicomFieldAttribute : Attribute
    {
        public DicomFieldAttribute(uint tag) { Tag = new DicomTag(tag); }

        public DicomTag Tag { get; private set; }
    }
}
