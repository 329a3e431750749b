// Small working replacement of the outside DICOM library that the project calls (namespaces mDcm.*),
// written from its callers, with only the members they use.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace mDcm.Data
{
    /// <summary>An entry of a dataset: an element or a sequence.</summary>
    public abstract class DcmItem
    {
        internal DcmItem(DicomTag tag, DicomVR vr)
        {
            Tag = tag;
            VR = vr;
        }

        public DicomTag Tag { get; private set; }

        internal DicomVR VR { get; private set; }

        /// <summary>File offset of the element's tag (preamble counted); 0 for elements made in memory.</summary>
        public long StreamPosition { get; internal set; }

        internal abstract DcmItem Clone();
    }

    public abstract class DcmElement : DcmItem
    {
        internal DcmElement(DicomTag tag, DicomVR vr) : base(tag, vr) { }

        /// <summary>The value as text; multiple values are joined by '\'.</summary>
        public abstract string GetValueString();

        public abstract void SetValueString(string value);

        /// <summary>The value bytes as written in little endian, without padding.</summary>
        internal abstract byte[] GetBytes(Encoding enc);

        internal abstract void SetBytes(byte[] data, Encoding enc);

        public static DcmElement Create(DicomTag tag)
        {
            return Create(tag, tag.Entry.DefaultVR);
        }

        public static DcmElement Create(DicomTag tag, DicomVR vr)
        {
            switch (vr.Code)
            {
                case "CS": return new DcmCodeString(tag);
                case "LO": return new DcmLongString(tag);
                case "SH": return new DcmShortString(tag);
                case "LT": return new DcmLongText(tag);
                case "PN": return new DcmPersonName(tag);
                case "UI": return new DcmUniqueIdentifier(tag);
                case "DS": return new DcmDecimalString(tag);
                case "IS": return new DcmIntegerString(tag);
                case "DA": return new DcmDate(tag);
                case "TM": return new DcmTime(tag);
                case "DT": return new DcmDateTime(tag);
                case "US": return new DcmUnsignedShort(tag);
                case "OW": return new DcmOtherWord(tag);
                case "SQ": throw new ArgumentException("A sequence is not an element: " + tag);
            }
            return vr.IsString ? new DcmStringElement(tag, vr) : new DcmBinaryElement(tag, vr);
        }
    }

    /// <summary>A text element; also the one used for text VRs that have no class of their own.</summary>
    public class DcmStringElement : DcmElement
    {
        private string value = string.Empty;

        internal DcmStringElement(DicomTag tag, DicomVR vr) : base(tag, vr) { }

        public override string GetValueString() { return value; }

        /// <summary>Trailing padding (spaces, NULs) is not part of the value.</summary>
        public override void SetValueString(string v) { value = (v ?? string.Empty).TrimEnd(' ', '\0'); }

        public void SetValue(string v) { SetValueString(v); }

        public string[] GetValues()
        {
            if (value.Length == 0) return new string[0];
            return value.Split('\\').Select(s => s.Trim()).ToArray();
        }

        public void SetValues(string[] values) { SetValueString(string.Join("\\", values)); }

        internal override byte[] GetBytes(Encoding enc) { return enc.GetBytes(value); }

        internal override void SetBytes(byte[] data, Encoding enc) { SetValueString(enc.GetString(data)); }

        internal override DcmItem Clone()
        {
            DcmStringElement e = (DcmStringElement)Create(Tag, VR);
            e.value = value;
            e.StreamPosition = StreamPosition;
            return e;
        }
    }

    public class DcmCodeString : DcmStringElement { public DcmCodeString(DicomTag tag) : base(tag, DicomVR.CS) { } }

    public class DcmLongString : DcmStringElement { public DcmLongString(DicomTag tag) : base(tag, DicomVR.LO) { } }

    public class DcmShortString : DcmStringElement { public DcmShortString(DicomTag tag) : base(tag, DicomVR.SH) { } }

    public class DcmLongText : DcmStringElement { public DcmLongText(DicomTag tag) : base(tag, DicomVR.LT) { } }

    public class DcmPersonName : DcmStringElement { public DcmPersonName(DicomTag tag) : base(tag, DicomVR.PN) { } }

    public class DcmUniqueIdentifier : DcmStringElement
    {
        public DcmUniqueIdentifier(DicomTag tag) : base(tag, DicomVR.UI) { }

        public void SetUID(DicomUID uid) { SetValueString(uid.UID); }

        public DicomUID GetUID() { return new DicomUID(GetValueString().Trim()); }
    }

    public class DcmDecimalString : DcmStringElement
    {
        public DcmDecimalString(DicomTag tag) : base(tag, DicomVR.DS) { }

        public void SetDouble(double v) { SetDoubles(new[] { v }); }

        public void SetDoubles(double[] values) { SetValueString(string.Join("\\", values.Select(Format))); }

        /// <summary>The first value; 0 when empty.</summary>
        public double GetDouble()
        {
            double[] d = GetDoubles();
            return d.Length > 0 ? d[0] : 0;
        }

        public double[] GetDoubles()
        {
            return GetValues().Select(v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        public float[] GetFloats() { return GetDoubles().Select(d => (float)d).ToArray(); }

        /// <summary>The shortest text that gives the value back, cut to DS's 16 characters if longer.</summary>
        private static string Format(double d)
        {
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            for (int p = 15; s.Length > 16 && p > 0; p--)
                s = d.ToString("G" + p, CultureInfo.InvariantCulture);
            return s;
        }
    }

    public class DcmIntegerString : DcmStringElement
    {
        public DcmIntegerString(DicomTag tag) : base(tag, DicomVR.IS) { }

        public void SetInt32(int v) { SetValueString(v.ToString(CultureInfo.InvariantCulture)); }
    }

    /// <summary>Shared part of DA, TM and DT: written in the standard form, read in the standard and older forms.</summary>
    public abstract class DcmDateTimeBase : DcmStringElement
    {
        private readonly string format;

        internal DcmDateTimeBase(DicomTag tag, DicomVR vr, string format) : base(tag, vr) { this.format = format; }

        public void SetDateTime(DateTime dt) { SetValueString(dt.ToString(format, CultureInfo.InvariantCulture)); }

        /// <summary>DA: yyyyMMdd or yyyy.MM.dd. TM: HH[mm[ss[.f…]]] or HH:mm:ss, on day 0001-01-01.
        /// DT: yyyy[MM[dd[time]]] with an optional &amp;ZZXX offset, which is left out.</summary>
        internal bool TryGetDateTime(out DateTime dt)
        {
            dt = DateTime.MinValue;
            string s = GetValueString().Trim();
            string date = s, time = string.Empty;
            if (VR == DicomVR.TM)
            {
                date = string.Empty;
                time = s;
            }
            else if (VR == DicomVR.DT)
            {
                int z = s.IndexOfAny(new[] { '+', '-' }, Math.Min(4, s.Length));
                if (z >= 0) s = s.Substring(0, z);
                date = s.Length > 8 ? s.Substring(0, 8) : s;
                time = s.Length > 8 ? s.Substring(8) : string.Empty;
            }
            else if (s.Length == 10 && s[4] == '.' && s[7] == '.')
            {
                date = s.Remove(7, 1).Remove(4, 1);
            }

            if (date.Length > 0)
            {
                if (!(date.Length == 4 || date.Length == 6 || date.Length == 8) || !date.All(char.IsAsciiDigit)) return false;
                int y = int.Parse(date.Substring(0, 4));
                int m = date.Length >= 6 ? int.Parse(date.Substring(4, 2)) : 1;
                int d = date.Length == 8 ? int.Parse(date.Substring(6, 2)) : 1;
                if (y < 1 || m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(y, m)) return false;
                dt = new DateTime(y, m, d);
            }
            else if (time.Length == 0)
            {
                return false;
            }

            if (time.Length > 0)
            {
                TimeSpan t;
                if (!TryParseTime(time, out t)) return false;
                dt += t;
            }
            return true;
        }

        private static bool TryParseTime(string s, out TimeSpan t)
        {
            t = TimeSpan.Zero;
            s = s.Replace(":", string.Empty);
            int dot = s.IndexOf('.');
            string main = dot >= 0 ? s.Substring(0, dot) : s;
            string frac = dot >= 0 ? s.Substring(dot + 1) : string.Empty;
            if (main.Length < 2 || main.Length > 6 || main.Length % 2 == 1 || frac.Length > 6) return false;
            if (!main.All(char.IsAsciiDigit) || !frac.All(char.IsAsciiDigit)) return false;
            int h = int.Parse(main.Substring(0, 2));
            int m = main.Length >= 4 ? int.Parse(main.Substring(2, 2)) : 0;
            int sec = main.Length == 6 ? Math.Min(59, int.Parse(main.Substring(4, 2))) : 0;
            if (h > 23 || m > 59) return false;
            long ticks = frac.Length > 0 ? long.Parse(frac.PadRight(7, '0')) : 0;
            t = new TimeSpan(h, m, sec) + TimeSpan.FromTicks(ticks);
            return true;
        }
    }

    public class DcmDate : DcmDateTimeBase { public DcmDate(DicomTag tag) : base(tag, DicomVR.DA, "yyyyMMdd") { } }

    public class DcmTime : DcmDateTimeBase { public DcmTime(DicomTag tag) : base(tag, DicomVR.TM, "HHmmss.ffffff") { } }

    public class DcmDateTime : DcmDateTimeBase { public DcmDateTime(DicomTag tag) : base(tag, DicomVR.DT, "yyyyMMddHHmmss.ffffff") { } }

    /// <summary>A binary element, its value kept in little endian; also the one used for binary VRs that
    /// have no class of their own. As text, its values are numbers joined by '\' (AT as gggg eeee in hex).</summary>
    public class DcmBinaryElement : DcmElement
    {
        internal byte[] Data = new byte[0];

        internal DcmBinaryElement(DicomTag tag, DicomVR vr) : base(tag, vr) { }

        private int Size { get { return VR == DicomVR.AT ? 4 : VR.UnitSize; } }

        private object ValueAt(int i)
        {
            ReadOnlySpan<byte> b = Data.AsSpan(i * Size);
            switch (VR.Code)
            {
                case "US": case "OW": return BinaryPrimitives.ReadUInt16LittleEndian(b);
                case "SS": return BinaryPrimitives.ReadInt16LittleEndian(b);
                case "UL": case "OL": return BinaryPrimitives.ReadUInt32LittleEndian(b);
                case "SL": return BinaryPrimitives.ReadInt32LittleEndian(b);
                case "FL": case "OF": return BinaryPrimitives.ReadSingleLittleEndian(b);
                case "FD": case "OD": return BinaryPrimitives.ReadDoubleLittleEndian(b);
                case "SV": return BinaryPrimitives.ReadInt64LittleEndian(b);
                case "UV": case "OV": return BinaryPrimitives.ReadUInt64LittleEndian(b);
                case "AT": return BinaryPrimitives.ReadUInt16LittleEndian(b).ToString("X4") + BinaryPrimitives.ReadUInt16LittleEndian(b.Slice(2)).ToString("X4");
                default: return b[0];
            }
        }

        private void SetValueAt(Span<byte> b, string s)
        {
            IFormatProvider f = CultureInfo.InvariantCulture;
            switch (VR.Code)
            {
                case "US": case "OW": BinaryPrimitives.WriteUInt16LittleEndian(b, ushort.Parse(s, f)); break;
                case "SS": BinaryPrimitives.WriteInt16LittleEndian(b, short.Parse(s, f)); break;
                case "UL": case "OL": BinaryPrimitives.WriteUInt32LittleEndian(b, uint.Parse(s, f)); break;
                case "SL": BinaryPrimitives.WriteInt32LittleEndian(b, int.Parse(s, f)); break;
                case "FL": case "OF": BinaryPrimitives.WriteSingleLittleEndian(b, float.Parse(s, NumberStyles.Float, f)); break;
                case "FD": case "OD": BinaryPrimitives.WriteDoubleLittleEndian(b, double.Parse(s, NumberStyles.Float, f)); break;
                case "SV": BinaryPrimitives.WriteInt64LittleEndian(b, long.Parse(s, f)); break;
                case "UV": case "OV": BinaryPrimitives.WriteUInt64LittleEndian(b, ulong.Parse(s, f)); break;
                case "AT":
                    uint tag = uint.Parse(s, NumberStyles.HexNumber, f);
                    BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)(tag >> 16));
                    BinaryPrimitives.WriteUInt16LittleEndian(b.Slice(2), (ushort)tag);
                    break;
                default: b[0] = byte.Parse(s, f); break;
            }
        }

        public override string GetValueString()
        {
            IEnumerable<object> values = Enumerable.Range(0, Data.Length / Size).Select(ValueAt);
            return string.Join("\\", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        /// <summary>Throws FormatException or OverflowException for text that is not a list of values of the VR.</summary>
        public override void SetValueString(string s)
        {
            string[] parts = string.IsNullOrEmpty(s) ? new string[0] : s.Split('\\');
            byte[] d = new byte[parts.Length * Size];
            for (int i = 0; i < parts.Length; i++)
                SetValueAt(d.AsSpan(i * Size), parts[i].Trim());
            Data = d;
        }

        /// <summary>The first value as a number; false when there is none.</summary>
        internal bool TryGetFirstNumber(out double d)
        {
            d = 0;
            if (Data.Length < Size || VR == DicomVR.AT) return false;
            d = Convert.ToDouble(ValueAt(0), CultureInfo.InvariantCulture);
            return true;
        }

        internal override byte[] GetBytes(Encoding enc) { return Data; }

        internal override void SetBytes(byte[] data, Encoding enc) { Data = data; }

        internal override DcmItem Clone()
        {
            DcmBinaryElement e = (DcmBinaryElement)Create(Tag, VR);
            e.Data = (byte[])Data.Clone();
            e.StreamPosition = StreamPosition;
            return e;
        }
    }

    public class DcmUnsignedShort : DcmBinaryElement
    {
        public DcmUnsignedShort(DicomTag tag) : base(tag, DicomVR.US) { }

        public void SetValue(ushort v)
        {
            Data = new byte[2];
            BinaryPrimitives.WriteUInt16LittleEndian(Data, v);
        }

        /// <summary>The first value; 0 when empty.</summary>
        public ushort GetValue() { return Data.Length >= 2 ? BinaryPrimitives.ReadUInt16LittleEndian(Data) : (ushort)0; }
    }

    public class DcmOtherWord : DcmBinaryElement { public DcmOtherWord(DicomTag tag) : base(tag, DicomVR.OW) { } }

    public class DcmItemSequence : DcmItem
    {
        private readonly List<DcmItemSequenceItem> items = new List<DcmItemSequenceItem>();

        public DcmItemSequence(DicomTag tag) : base(tag, DicomVR.SQ) { }

        public IList<DcmItemSequenceItem> SequenceItems { get { return items; } }

        public void AddSequenceItem(DcmDataset dataset) { items.Add(new DcmItemSequenceItem(dataset)); }

        internal override DcmItem Clone()
        {
            DcmItemSequence s = new DcmItemSequence(Tag) { StreamPosition = StreamPosition };
            foreach (DcmItemSequenceItem i in items)
                s.AddSequenceItem(i.Dataset.Clone());
            return s;
        }
    }

    public class DcmItemSequenceItem
    {
        internal DcmItemSequenceItem(DcmDataset dataset) { Dataset = dataset; }

        public DcmDataset Dataset { get; private set; }
    }
}
