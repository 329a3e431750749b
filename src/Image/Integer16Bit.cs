using System;

using ValleVik.Image.Interface;

namespace ValleVik.Image
{
    /// <summary>
    /// Element type is Int16, range -32768..32767, two bytes per value.
    /// </summary>
    sealed class Integer16Bit : SignedInteger
    {
        public Integer16Bit(DataEncoding.SupportedTypes t) : base(t) { }

        /// <summary>
        /// Same sentinel behaviour on an empty array. The double sum of Int16 values cannot
        /// overflow for any array that fits in memory.
        /// </summary>
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;

            Int16[] vals = a as Int16[];
            foreach (Int16 v in vals)
            {
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;
            }
        }
        
        /// <summary>
        /// Hands the source over as Int16[]; t selects the destination conversion.
        /// </summary>
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            t.CopyToNative(s as Int16[], sOffset, d, dOffset, count);
        }

        #region Type Bounaries & Size
        public override ushort BytesPerValue
        {
            get { return 2; }
        }
        public override double TypeMax
        {
            get { return 32767.0; }
        }
        public override double TypeMin
        {
            get { return -32768.0; }
        }
        public override double GetValue(Array a, int i)
        {
            // Unboxing needs an Int16 element exactly, not a ushort or an int.
            return( (Int16) a.GetValue(i));
        }
        #endregion
        #region Conversion from Native
        #region Array Create Method
        public override Array CreateNativeArray(int n) 
        {
            return new Int16[n];
        }
        #endregion
        #region Integer Version
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type Int16</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(UInt16[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int16[] dd = d as Int16[];
            for (int i = 0; i < count; ++i)
            {
                UInt16 sv = s[sOffset++];
                if (sv > Int16.MaxValue)
                    dd[dOffset] = Int16.MaxValue;
                else
                    dd[dOffset] = (Int16) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type Int16</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(UInt32[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int16[] dd = d as Int16[];
            for (int i = 0; i < count; ++i)
            {
                UInt32 sv = s[sOffset++];
                if (sv > Int16.MaxValue)
                    dd[dOffset] = Int16.MaxValue;
                else
                    dd[dOffset] = (Int16) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type Int16</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(UInt64[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int16[] dd = d as Int16[];
            for (int i = 0; i < count; ++i)
            {
                UInt64 sv = s[sOffset++];
                // The cast to UInt64 keeps the comparison in unsigned arithmetic; only the upper
                // bound is checked for an unsigned source.
                if (sv > (UInt64) Int16.MaxValue)
                    dd[dOffset] = Int16.MaxValue;
                else
                    dd[dOffset] = (Int16) sv;
                ++dOffset;
            }
        }
        
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type Int16</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int32[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int16[] dd = d as Int16[];
            for (int i = 0; i < count; ++i)
            {
                Int32 sv = s[sOffset++];
                // Int32 exceeds Int16 on both sides. For example, -40000 becomes -32768 and 40000
                // becomes 32767.
                if (sv < Int16.MinValue)
                    dd[dOffset] = Int16.MinValue;
                else if (sv > Int16.MaxValue)
                    dd[dOffset] = Int16.MaxValue;
                else
                    dd[dOffset] = (Int16) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type Int16</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int64[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int16[] dd = d as Int16[];
            for (int i = 0; i < count; ++i)
            {
                Int64 sv = s[sOffset++];
                if (sv < Int16.MinValue)
                    dd[dOffset] = Int16.MinValue;
                else if (sv > Int16.MaxValue)
                    dd[dOffset] = Int16.MaxValue;
                else
                    dd[dOffset] = (Int16) sv;
                ++dOffset;
            }
        }
        #endregion
        #region Real Version
        public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int16[] dd = d as Int16[];
            for (int i = 0; i < count; ++i)
            {
                // The Int16 range and a fallback of 0 are passed per value, and the cast truncates
                // any fraction.
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (float) Int16.MinValue, (float) Int16.MaxValue, 0f);
                dd[dOffset++] = (Int16) sv;
            }
        }
        public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int16[] dd = d as Int16[];
            for (int i = 0; i < count; ++i)
            {
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (double)Int16.MinValue, (double)Int16.MaxValue, 0.0);
                dd[dOffset++] = (Int16) sv;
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
            Int16[] dd = a as Int16[];
            while (count>0)
            {
                double nv = s.Scale(dd[offset]); 
                if (nv > Int16.MaxValue)
                    dd[offset] = Int16.MaxValue;
                else if (nv < Int16.MinValue)
                    dd[offset] = Int16.MinValue;
                else
                    dd[offset] = (Int16)nv;
                --count;
                ++offset;
            }
        }
        #endregion
    }
}
