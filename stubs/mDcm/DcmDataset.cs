// Small working replacement of the outside DICOM library that the project calls (namespaces mDcm.*),
// written from its callers, with only the members they use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace mDcm.Data
{
    /// <summary>The elements and sequences of a file or sequence item, kept in ascending tag order.</summary>
    public class DcmDataset
    {
        private readonly SortedList<DicomTag, DcmItem> items = new SortedList<DicomTag, DcmItem>();

        public DcmDataset() : this(DicomTransferSyntax.ExplicitVRLittleEndian) { }

        internal DcmDataset(DicomTransferSyntax syntax) { InternalTransferSyntax = syntax; }

        /// <summary>The syntax the dataset was read in; explicit VR little endian for new ones.</summary>
        public DicomTransferSyntax InternalTransferSyntax { get; private set; }

        public IEnumerable<DcmItem> Elements { get { return items.Values; } }

        public bool Contains(DicomTag tag) { return items.ContainsKey(tag); }

        /// <summary>Adds the item, replacing one with the same tag.</summary>
        public void AddItem(DcmItem item) { items[item.Tag] = item; }

        /// <summary>Adds an empty element (or sequence) of the tag's dictionary VR.</summary>
        public bool AddElement(DicomTag tag)
        {
            DicomVR vr = tag.Entry.DefaultVR;
            AddItem(vr == DicomVR.SQ ? new DcmItemSequence(tag) : (DcmItem)DcmElement.Create(tag, vr));
            return true;
        }

        /// <summary>Replaces the element by one of the same VR (else the dictionary VR) holding the
        /// text parsed; false, with the dataset unchanged, for a sequence or text the VR can't hold.</summary>
        public bool AddElementWithValueString(DicomTag tag, string value)
        {
            DcmItem old;
            DicomVR vr = items.TryGetValue(tag, out old) ? old.VR : tag.Entry.DefaultVR;
            if (vr == DicomVR.SQ) return false;
            DcmElement e = DcmElement.Create(tag, vr);
            try
            {
                e.SetValueString(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return false;
            }
            AddItem(e);
            return true;
        }

        private DcmItem GetItem(DicomTag tag)
        {
            DcmItem item;
            return items.TryGetValue(tag, out item) ? item : null;
        }

        /// <summary>Null when absent or a sequence; likewise the typed getters below when absent or of another VR.</summary>
        public DcmElement GetElement(DicomTag tag) { return GetItem(tag) as DcmElement; }

        public DcmItemSequence GetSQ(DicomTag tag) { return GetItem(tag) as DcmItemSequence; }

        public DcmCodeString GetCS(DicomTag tag) { return GetItem(tag) as DcmCodeString; }

        public DcmDate GetDA(DicomTag tag) { return GetItem(tag) as DcmDate; }

        public DcmDecimalString GetDS(DicomTag tag) { return GetItem(tag) as DcmDecimalString; }

        public DcmDateTime GetDT(DicomTag tag) { return GetItem(tag) as DcmDateTime; }

        public DcmIntegerString GetIS(DicomTag tag) { return GetItem(tag) as DcmIntegerString; }

        public DcmLongString GetLO(DicomTag tag) { return GetItem(tag) as DcmLongString; }

        public DcmLongText GetLT(DicomTag tag) { return GetItem(tag) as DcmLongText; }

        public DcmPersonName GetPN(DicomTag tag) { return GetItem(tag) as DcmPersonName; }

        public DcmShortString GetSH(DicomTag tag) { return GetItem(tag) as DcmShortString; }

        public DcmTime GetTM(DicomTag tag) { return GetItem(tag) as DcmTime; }

        public DcmUniqueIdentifier GetUI(DicomTag tag) { return GetItem(tag) as DcmUniqueIdentifier; }

        public DcmUnsignedShort GetUS(DicomTag tag) { return GetItem(tag) as DcmUnsignedShort; }

        /// <summary>The whole value as text; "" when absent.</summary>
        public string GetValueString(DicomTag tag)
        {
            DcmElement e = GetElement(tag);
            return e == null ? string.Empty : e.GetValueString();
        }

        /// <summary>The trimmed value; def when absent or empty.</summary>
        public string GetString(DicomTag tag, string def)
        {
            string s = GetValueString(tag).Trim();
            return s.Length == 0 ? def : s;
        }

        /// <summary>The values split on '\'; def when absent or empty.</summary>
        public string[] GetStringArray(DicomTag tag, string[] def)
        {
            string s = GetString(tag, null);
            return s == null ? def : s.Split('\\').Select(v => v.Trim()).ToArray();
        }

        /// <summary>The first value as a number, from a text (DS, IS) or binary (US, FD, …) element.</summary>
        private bool TryGetNumber(DicomTag tag, out double d)
        {
            d = 0;
            DcmElement e = GetElement(tag);
            if (e is DcmBinaryElement) return ((DcmBinaryElement)e).TryGetFirstNumber(out d);
            if (e == null) return false;
            string s = e.GetValueString().Split('\\')[0].Trim();
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        public double GetDouble(DicomTag tag, double def)
        {
            double d;
            return TryGetNumber(tag, out d) ? d : def;
        }

        public float GetFloat(DicomTag tag, float def)
        {
            double d;
            return TryGetNumber(tag, out d) ? (float)d : def;
        }

        public int GetInt32(DicomTag tag, int def)
        {
            double d;
            return TryGetNumber(tag, out d) && d >= int.MinValue && d <= int.MaxValue ? (int)Math.Round(d) : def;
        }

        public ushort GetUInt16(DicomTag tag, ushort def)
        {
            double d;
            return TryGetNumber(tag, out d) && d >= 0 && d <= ushort.MaxValue ? (ushort)Math.Round(d) : def;
        }

        /// <summary>The value of a DA, TM or DT element; def when absent, empty or unparsable.</summary>
        public DateTime GetDateTime(DicomTag tag, DateTime def)
        {
            DcmDateTimeBase e = GetItem(tag) as DcmDateTimeBase;
            DateTime dt;
            return e != null && e.TryGetDateTime(out dt) ? dt : def;
        }

        /// <summary>Null when absent.</summary>
        public DicomUID GetUID(DicomTag tag)
        {
            DcmUniqueIdentifier e = GetUI(tag);
            return e == null ? null : e.GetUID();
        }

        /// <summary>A deep copy: elements and sequence items are copied too.</summary>
        public DcmDataset Clone()
        {
            DcmDataset ds = new DcmDataset(InternalTransferSyntax);
            foreach (DcmItem item in items.Values)
                ds.AddItem(item.Clone());
            return ds;
        }

        /// <summary>Adds the public fields and properties of o marked [DicomField]: an item as it is,
        /// a plain value (text, UID, number, date) as an element of the tag's dictionary VR; null ones are skipped.</summary>
        public void SaveDicomFields(object o)
        {
            foreach (MemberInfo m in o.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                DicomFieldAttribute attr = m.GetCustomAttribute<DicomFieldAttribute>(true);
                if (attr == null) continue;
                object value = m is FieldInfo ? ((FieldInfo)m).GetValue(o) : m is PropertyInfo ? ((PropertyInfo)m).GetValue(o) : null;
                if (value == null) continue;
                if (value is DcmItem)
                {
                    AddItem((DcmItem)value);
                    continue;
                }
                DcmElement e = DcmElement.Create(attr.Tag);
                if (value is DateTime && e is DcmDateTimeBase)
                    ((DcmDateTimeBase)e).SetDateTime((DateTime)value);
                else if (e is DcmDecimalString && !(value is string) && value is IConvertible)
                    ((DcmDecimalString)e).SetDouble(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                else
                    e.SetValueString(Convert.ToString(value, CultureInfo.InvariantCulture));
                AddItem(e);
            }
        }
    }
}
