using System;
using System.Collections.Generic;
using System.Text;

using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// JALTETOR Image header value class.
    /// </summary>
    public class HeaderValue : IConvertible , IEnumerable<IConvertible>
    {
        #region Static readonly members
        /// <summary>
        /// Shared instance with a zero-length array, so IsEmpty is true. Get* calls on it return
        /// their defaults, while implicit conversions and IConvertible members index element 0 and
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static readonly HeaderValue EmptyValue = new HeaderValue(); 

        /// <summary>
        /// Invariant number format, so a string element such as "1.5" reads as 1.5 whatever the
        /// thread culture is.
        /// </summary>
        private static readonly IFormatProvider format = System.Globalization.NumberFormatInfo.InvariantInfo;
        #endregion

        #region Data members
        private  IConvertible[] value;
        #endregion

        #region Conctructors
        private HeaderValue()
        {
            value = new IConvertible[0];
        }

        public HeaderValue(IConvertible ic)
        {
            value = new IConvertible[] { ic };
        }

        /// <summary>
        /// Keeps the caller's array rather than a copy, so later writes to icArr show through this
        /// value, as do writes through ToArray. An array typed IConvertible[] (or HeaderValue[])
        /// binds here, while arrays such as double[] bind to the copying Array overload.
        /// </summary>
        public HeaderValue(IConvertible[] icArr)
        {
            value = icArr;
        }

        /// <summary>
        /// Copies into a new IConvertible[], boxing value-type elements such as double. Array.Copy
        /// throws InvalidCastException for an element that isn't IConvertible.
        /// </summary>
        public HeaderValue(Array arr)
        {
            value = new IConvertible[arr.Length];
            Array.Copy(arr, value, arr.Length);
        }
        #endregion

        #region public Properties
        /// <summary>
        /// A single element counts as scalar, and an empty value is neither array nor scalar, so
        /// IsArray being false doesn't mean element 0 exists.
        /// </summary>
        public bool IsArray { get { return value.Length > 1; } }

        public bool IsEmpty { get { return value.Length == 0; } }
        #endregion

        #region public methods
        /// <summary>
        /// Another HeaderValue is compared element by element; any other obj is compared with
        /// the first element only, which throws when the value is empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            HeaderValue other = obj as HeaderValue;
            if (other != null)
            {
                if (other.value.Length != value.Length) { return false; }
                for (int i = 0; i < value.Length; ++i)
                {
                    if (!object.Equals(value[i], other.value[i])) { return false; }
                }
                return true;
            }
            return value[0].Equals(obj);
        }

        /// <summary>
        /// Combines element hashes in order with seed 17 and factor 31, so values equal under the
        /// element-wise Equals hash alike, and a null element counts as 0. For int elements 1 and 2
        /// the hash is (17*31+1)*31+2 = 16370; unchecked lets large products wrap instead of
        /// throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                foreach (IConvertible ic in value)
                {
                    hash = hash * 31 + (ic == null ? 0 : ic.GetHashCode());
                }
                return hash;
            }
        }

        /// <summary>
        /// The cast succeeds only when element i is itself a HeaderValue, as when the value was
        /// built from a HeaderValue[]. Any other element throws InvalidCastException.
        /// </summary>
        public HeaderValue this[int i]
        {
            get { return (HeaderValue)value[i]; }
        }

        /// <summary>
        /// Each element is padded with a space on both sides and the ends are trimmed, so elements
        /// 1 and 2 give "1  2" with two spaces between. Elements format with the current culture
        /// here, unlike GetString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (IConvertible ic in value)
            {
                sb.AppendFormat(" {0} ", ic.ToString());
            }

            return sb.ToString().Trim();
        }

        public IConvertible[] ToArray()
        {
            return value;
        }

        /// <summary>
        /// On an empty value returns defVal itself; otherwise returns a new array from the overload
        /// below.
        /// </summary>
        public double[] ToDoubleArray(double[] defVal)
        {
            if (IsEmpty) { return defVal; }
            else { return ToDoubleArray(); }
        }
        /// <summary>
        /// Converts every element, not only the first; a non-numeric string element throws
        /// FormatException.
        /// </summary>
        public double[] ToDoubleArray()
        {
            double[] result = new double[value.Length];
            for (int i = 0; i < value.Length; ++i)
            {
                // Uses the invariant format, like the Get* methods.
                result[i] = Convert.ToDouble(value[i], format);
            }

            return result;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return value.GetEnumerator();
        }

        IEnumerator<IConvertible> IEnumerable<IConvertible>.GetEnumerator()
        {
            return ((IEnumerable<IConvertible>)value).GetEnumerator();
        }
        #endregion

        #region IConvertible Members

        /// <summary>
        /// Returns element 0 as it stands when it is a DataQuantity or TimeQuantity. Any other
        /// element is read as a double with the given provider and wrapped with DataUnit.Unknown,
        /// so a value built from 2.5 gives a DataQuantity of 2.5 with unknown unit.
        /// </summary>
        public Quantity ToQuantity(IFormatProvider provider)
        {
            if (value[0] is DataQuantity)
            {
                return value[0] as DataQuantity;
            }
            else if (value[0] is TimeQuantity)
            {
                return value[0] as TimeQuantity;
            }
            else
            { 
                return new DataQuantity(value[0].ToDouble(provider), DataUnit.Unknown); 
            }
        }

        /// <summary>
        /// This and the conversions below forward to element 0 with the caller's provider and
        /// ignore any further elements; none of them checks IsEmpty.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            return value[0].ToBoolean(provider);
        }

        public byte ToByte(IFormatProvider provider)
        {
            return value[0].ToByte(provider);
        }

        public char ToChar(IFormatProvider provider)
        {
            return value[0].ToChar(provider);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return value[0].ToDateTime(provider);
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return value[0].ToDecimal(provider);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return value[0].ToDouble(provider);
        }

        public short ToInt16(IFormatProvider provider)
        {
            return value[0].ToInt16(provider);
        }

        public int ToInt32(IFormatProvider provider)
        {
            return value[0].ToInt32(provider);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return value[0].ToInt64(provider);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return value[0].ToSByte(provider);
        }

        public float ToSingle(IFormatProvider provider)
        {
            return value[0].ToSingle(provider);
        }

        public string ToString(IFormatProvider provider)
        {
            return value[0].ToString(provider);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return value[0].ToType(conversionType, provider);
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return value[0].ToUInt16(provider);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return value[0].ToUInt32(provider);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return value[0].ToUInt64(provider);
        }

        public TypeCode GetTypeCode()
        {
            return value[0].GetTypeCode();
        }
        #endregion

        
        #region double conversion functions
        /// <summary>
        /// The Get* methods return defVal only for an empty value. A present but unconvertible
        /// element still throws, for example FormatException when a string element isn't a number.
        /// </summary>
        public double GetDouble(double defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToDouble(format);
        }

        public float GetSingle(float defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToSingle(format);
        }

        public int GetInt32(int defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToInt32(format);
        }

        public long GetInt64(long defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToInt64(format);
        }

        public string GetString(string defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToString(format);
        }
        public DateTime GetDateTime(DateTime defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToDateTime(format);
        }

        public DateTime GetDate(DateTime defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToDateTime(format);
        }
        /// <summary>
        /// Keeps only the time of day of element 0 read as DateTime: an element at 13:45 gives a
        /// TimeSpan of 13:45:00, with the date dropped.
        /// </summary>
        public TimeSpan GetTime(TimeSpan defVal)
        {
            if (IsEmpty) { return defVal; }

            return value[0].ToDateTime(format).TimeOfDay;
        }
        #endregion

        #region Implicit operators to other types
        /// <summary>
        /// The operators in this region read element 0 with the invariant format and check neither
        /// emptiness nor null. Converting EmptyValue throws IndexOutOfRangeException, a null hv
        /// throws NullReferenceException, and a value holding 3 and 4 converts to int as 3.
        /// </summary>
        public static implicit operator double(HeaderValue hv)
        {
            return hv.value[0].ToDouble(format);
        }
        public static implicit operator float(HeaderValue hv)
        {
            return hv.value[0].ToSingle(format);
        }
        public static implicit operator short(HeaderValue hv)
        {
            return hv.value[0].ToInt16(format);
        }
        public static implicit operator int(HeaderValue hv)
        {
            return hv.value[0].ToInt32(format);
        }
        public static implicit operator long(HeaderValue hv)
        {
            return hv.value[0].ToInt64(format);
        }
        public static implicit operator ushort(HeaderValue hv)
        {
            return hv.value[0].ToUInt16(format);
        }
        public static implicit operator uint(HeaderValue hv)
        {
            return hv.value[0].ToUInt32(format);
        }
        public static implicit operator ulong(HeaderValue hv)
        {
            return hv.value[0].ToUInt64(format);
        }
        public static implicit operator byte(HeaderValue hv)
        {
            return hv.value[0].ToByte(format);
        }
        public static implicit operator sbyte(HeaderValue hv)
        {
            return hv.value[0].ToSByte(format);
        }
        public static implicit operator char(HeaderValue hv)
        {
            return hv.value[0].ToChar(format);
        }
        public static implicit operator string(HeaderValue hv)
        {
            return hv.value[0].ToString(format);
        }
        public static implicit operator bool(HeaderValue hv)
        {
            return hv.value[0].ToBoolean(format);
        }
        public static implicit operator decimal(HeaderValue hv)
        {
            return hv.value[0].ToDecimal(format);
        }    
        public static implicit operator DateTime(HeaderValue hv)
        {
            return hv.value[0].ToDateTime(format);
        }
        #endregion

        #region Implicit operators
        /// <summary>
        /// Each operator here wraps its argument as a single-element value, so neither IsArray nor
        /// IsEmpty is true.
        /// </summary>
        public static implicit operator HeaderValue(double d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(float d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(short d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(int d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(long d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(ushort d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(uint d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(ulong d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(byte b)
        {
            return new HeaderValue(b);
        }
        public static implicit operator HeaderValue(sbyte s)
        {
            return new HeaderValue(s);
        }
        /// <summary>
        /// A null string still yields one element that is null, so IsEmpty is false and later reads
        /// of element 0 throw NullReferenceException.
        /// </summary>
        public static implicit operator HeaderValue(string s)
        {
            return new HeaderValue(s);
        }
        public static implicit operator HeaderValue(char c)
        {
            return new HeaderValue(c);
        }
        public static implicit operator HeaderValue(bool b)
        {
            return new HeaderValue(b);
        }
        public static implicit operator HeaderValue(decimal d)
        {
            return new HeaderValue(d);
        }
        public static implicit operator HeaderValue(DateTime d)
        {
            return new HeaderValue(d);
        }
        /// <summary>
        /// Goes through the copying Array constructor, so the result doesn't share storage with a.
        /// </summary>
        public static implicit operator HeaderValue(Array a)
        {
            return new HeaderValue(a);
        }
        #endregion
        
        /// <summary>
        /// Members take consecutive values from Columns = 0, so Dose is 16 and PatientId 25;
        /// inserting or reordering members shifts every later number.
        /// </summary>
        public enum HeaderField : uint
        {
            Columns = 0,
            Rows,
            Planes,
            Frames,
            Gates,
            BedPositions,
            DataType,
            ImagePosition,
            VoxelSize,
            DataUnit,
            AcquisitionType,
            
            FrameStartTimes,
            FrameDurations,

            ImageOrientationX,
            ImageOrientationY,
            ImageOrientationZ,


            
            Dose,
            DoseUnit,
            Halflife,
            InjectionTime,
            ScanStartTime,
            Isotope,
            Radiopharma,

            SystemDescription,

            PatientOrientation,
            PatientId,
            PatientName,
            PatientWeight,
            PatientHeight,
            PatientSex,
            PatientBirthDate,

            StudyStartTime,
            StudyDescription,
            Modality,
            Physician,
            Operator,
            Facility
        }

        /// <summary>
        /// These literals repeat HeaderField's numbers (Dose 16, Halflife 18, InjectionTime 19,
        /// Isotope 21, Radiopharma 22) and don't follow HeaderField if its numbering shifts.
        /// </summary>
        public enum NuclearMedicineHeaders : uint
        {
            Dose = 16,
            Halflife = 18,
            InjectionTime = 19,
            Isotope = 21,
            Radiopharma = 22
        }

        /// <summary>
        /// Values are cast from HeaderField, so they follow it when its numbering shifts.
        /// </summary>
        public enum PatientHeaders : uint
        {
            PatientId = (uint)HeaderField.PatientId,
            PatientName = (uint)HeaderField.PatientName,
            PatientWeight = (uint)HeaderField.PatientWeight,
            PatientHeight = (uint)HeaderField.PatientHeight,
            PatientSex = (uint)HeaderField.PatientSex,
            PatientBirthDate = (uint)HeaderField.PatientBirthDate
        }
    }
}
