using System;

using ValleVik.Image.Interface;

namespace ValleVik.Image
{
    sealed class UInteger32Bit : UnsignedInteger
    {
        public UInteger32Bit(DataEncoding.SupportedTypes t) : base(t) { }

        /// <summary>
        /// Scans the whole array, not an offset range. An empty array leaves min at
        /// Double.MaxValue, max at Double.MinValue and sum at 0, so callers must check for that
        /// case. The array must really be uint[]; any other type gives null here and the foreach
        /// throws.
        /// </summary>
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;

            uint[] vals = a as uint[];
            foreach (uint v in vals)
            {
                // The two tests are independent rather than else-if, so the first element sets
                // both min and max.
                if (v < min) min = v;
                if (v > max) max = v;
                // The sum is kept in double, so it cannot wrap the way a uint total would. Very
                // large totals lose low-order precision instead.
                sum += v;
            }
        }
        
        /// <summary>
        /// Double dispatch: this class fixes the source element type as uint[], and the overload
        /// chosen on t decides the destination format and its clamping.
        /// </summary>
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            t.CopyToNative(s as uint[], sOffset, d, dOffset, count);
        }

        #region Type Bounaries & Size
        public override ushort BytesPerValue
        {
            get { return 4; }
        }
        public override double TypeMax
        {
            // Multiplying by 1.0 makes this a double constant, 4294967295.0.
            get { return (1.0 * UInt32.MaxValue); }
        }
        public override double TypeMin
        {
            get { return (double) UInt32.MinValue; }
        }
        /// <summary>
        /// Unboxing needs the element to be exactly uint. Any other element type throws
        /// InvalidCastException instead of converting.
        /// </summary>
        public override double GetValue(Array a, int i)
        {
            return((uint) a.GetValue(i));
        }
        #endregion
        #region Conversion from Native
        #region Array Create Method
        /// <summary>
        /// n is the element count, not a byte count; the byte size is n * BytesPerValue.
        /// </summary>
        public override Array CreateNativeArray(int n) 
        {
            return new uint[n];
        }
        #endregion
        #region Integer Version
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt32</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(UInt64[] s, int sOffset, Array d, int dOffset, int count)
        {
            uint[] dd = d as uint[];
            for (int i = 0; i < count; ++i)
            {
                UInt64 sv = s[sOffset++];
                // An unsigned source can never be below zero, so only the upper bound needs a
                // clamp. For example, 5000000000 is stored as 4294967295.
                if (sv > UInt32.MaxValue)
                    dd[dOffset] = UInt32.MaxValue;
                else
                    dd[dOffset] = (uint) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt32</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(SByte[] s, int sOffset, Array d, int dOffset, int count)
        {
            uint[] dd = d as uint[];
            for (int i = 0; i < count; ++i)
            {
                SByte sv = s[sOffset++];
                // Negative values clamp to 0. Non-negative sbyte values always fit, so no upper
                // check is needed.
                if (sv < 0)
                    dd[dOffset] = UInt32.MinValue;
                else
                    dd[dOffset] = (uint) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt32</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int16[] s, int sOffset, Array d, int dOffset, int count)
        {
            uint[] dd = d as uint[];
            for (int i = 0; i < count; ++i)
            {
                Int16 sv = s[sOffset++];
                if (sv < 0)
                    dd[dOffset] = UInt32.MinValue;
                else
                    dd[dOffset] = (uint) sv;
                ++dOffset;
            }
        }
        
        
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt32</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int32[] s, int sOffset, Array d, int dOffset, int count)
        {
            uint[] dd = d as uint[];
            for (int i = 0; i < count; ++i)
            {
                Int32 sv = s[sOffset++];
                // Only the lower bound is checked because Int32.MaxValue fits in uint; -7 becomes
                // 0.
                if (sv < 0)
                    dd[dOffset] = UInt32.MinValue;
                else
                    dd[dOffset] = (uint) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt32</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int64[] s, int sOffset, Array d, int dOffset, int count)
        {
            uint[] dd = d as uint[];
            for (int i = 0; i < count; ++i)
            {
                Int64 sv = s[sOffset++];
                // Int64 can exceed the uint range on both sides, so both bounds are clamped. For
                // example, 4294967296 is stored as 4294967295.
                if (sv < 0)
                    dd[dOffset] = UInt32.MinValue;
                else if (sv > UInt32.MaxValue)
                    dd[dOffset] = UInt32.MaxValue;
                else
                    dd[dOffset] = (uint) sv;
                ++dOffset;
            }
        }

        #endregion
        #region Real Version
        public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count)
        {
            uint[] dd = d as uint[];
            for (int i = 0; i < count; ++i)
            {
                // The uint range and a fallback of 0 are passed in with each value. The cast below
                // truncates toward zero, so 3.7 is stored as 3.
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (float) UInt32.MinValue, (float) UInt32.MaxValue, (float) UInt32.MinValue);
                dd[dOffset++] = (uint) sv;
            }
        }
        public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count)
        {
            uint[] dd = d as uint[];
            for (int i = 0; i < count; ++i)
            {
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (double)UInt32.MinValue, (double)UInt32.MaxValue, (double)UInt32.MinValue);
                dd[dOffset++] = (uint) sv;
            }
        }
        #endregion
        #endregion
        #region Scale
        /// <summary>
        /// Rescales, and then truncates into the 
        /// native data format
        /// </summary>
        /// <param name="a">array of native values</param>
        /// <param name="s">Scaling information</param>
        public override void Rescale(Array a, int offset, int count, Scaling s)
        {
            uint[] dd = a as uint[];
            while (count>0)
            {
                double nv = s.Scale(dd[offset]); 
                if (nv > UInt32.MaxValue)
                    dd[offset] = UInt32.MaxValue;
                else if (nv < UInt32.MinValue)
                    dd[offset] = UInt32.MinValue;
                else
                    dd[offset] = (uint)nv;
                --count;
                ++offset;
            }
        }
        #endregion
    }
}
