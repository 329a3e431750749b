using System;
using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// If DataEncoding were a struct-type it would be very much like an enumeration
    /// where the fields were coupled to methods and where the methods were representing
    /// arithmetic operations performed in a type-specific way. That way all calling
    /// methods are abstracted from the actual bond-width of the class which means that
    /// the class is suited for implementing a complete set of operations on all supported
    /// types.
    /// 
    /// Note that DataEncoding does not embed endinanness. It's determined on run-time
    /// and thereby is completely portable.
    /// </summary>
    public abstract class DataEncoding
    {
        #region DataEncoding instances
        /// <summary>
        /// One shared instance per type. Code can compare encodings by reference because
        /// GetDataType and the implicit conversion hand back these same objects.
        /// </summary>
        public static readonly DataEncoding Float32Bits = new Float32Bit(SupportedTypes.Float32Bits);
		public static readonly DataEncoding Float64Bits = new Float64Bit(SupportedTypes.Float64Bits);
		public static readonly DataEncoding Int8Bits = new Integer8Bit(SupportedTypes.Int8Bits);
		public static readonly DataEncoding Int16Bits = new Integer16Bit(SupportedTypes.Int16Bits);
		public static readonly DataEncoding Int32Bits = new Integer32Bit(SupportedTypes.Int32Bits);
		public static readonly DataEncoding Int64Bits = new Integer64Bit(SupportedTypes.Int64Bits);
		public static readonly DataEncoding UInt8Bits = new UInteger8Bit(SupportedTypes.UInt8Bits);
		public static readonly DataEncoding UInt16Bits = new UInteger16Bit(SupportedTypes.UInt16Bits);
		public static readonly DataEncoding UInt32Bits = new UInteger32Bit(SupportedTypes.UInt32Bits);
		public static readonly DataEncoding UInt64Bits = new UInteger64Bit(SupportedTypes.UInt64Bits);
		/// <summary>
		/// Int16Bits serves as the default here and as the fallback in GetDataType.
		/// </summary>
		public static readonly DataEncoding Default = Int16Bits;

		#endregion

		#region SupportedTypes enum

		/// <summary>
		/// Byte-sized enum, so a type code fits in a single byte.
		/// </summary>
		public enum SupportedTypes : byte
		{
			Float32Bits = 0,
			Float64Bits = 1,
			Int8Bits = 2,
			Int16Bits = 3,
			Int32Bits = 4,
			Int64Bits = 5,
			UInt8Bits = 6,
			UInt16Bits = 7,
			UInt32Bits = 8,
			UInt64Bits = 9
		}

		#endregion

		#region fields and ctor
		
        protected DataEncoding(SupportedTypes type){
			typeEnum = type;
		}
        private readonly SupportedTypes typeEnum;

        #endregion

        #region Public methods
        /// <summary>
        /// Gets the number of bytes per value
        /// </summary>
        public abstract ushort BytesPerValue{
			get;
		}

		/// <summary>
		/// Gets the number of bits per value
		/// </summary>
		public ushort BitsPerValue {
			get{
				// Checked, so a BytesPerValue above 8191 throws instead of wrapping. For example,
				// 2 bytes gives 16 bits.
				return checked ((ushort)(BytesPerValue * (ushort)8)); 
			}
		}

        /// <summary>
        /// Creates a native array of size n
        /// </summary>
        /// <param name="n">The size of the array</param>
        /// <returns>An array of native data type</returns>
        public abstract Array CreateNativeArray(int n);

		/// <summary>
		/// Gets the maximal value of the native type, represented as a double
		/// </summary>
		public abstract double TypeMax {
			get;
		}

		/// <summary>
		/// Gets the minimal value of the native type, represented as a double
		/// </summary>
		public abstract double TypeMin {
			get;
		}

        /// <summary>
        /// Copies a part of an array of native type to another array of native type, performing type conversion
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        /// <param name="t">The native type of the destination array</param>
        public abstract void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t);
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
		public virtual void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count){
            // The base versions expect a destination array of the same element type as the source.
            // Array.Copy throws when it cannot widen the values. Subclasses override these to
            // convert and clamp.
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(long[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(int[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(short[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
		public virtual void CopyToNative(sbyte[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(ulong[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(uint[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(ushort[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies a part of an array of a standard type to another array of the same type
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="sOffset">The starting index in the source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="dOffset">The starting index in the destination array</param>
        /// <param name="count">The number of elements to be copied</param>
        public virtual void CopyToNative(byte[] s, int sOffset, Array d, int dOffset, int count){
            Array.Copy(s,sOffset,d,dOffset,count);
		}
        /// <summary>
        /// Copies an array of native type to another array of native type, performing type conversion
        /// </summary>
        /// <param name="s">The source array</param>
        /// <param name="d">The destination array</param>
        /// <param name="t">The native type of the destination array</param>
		public void CopyToType(Array s, Array d, DataEncoding t){
			// Copies the whole source starting at index 0, so the destination must hold at least
			// s.Length elements.
			CopyToType(s, 0, d, 0, s.Length, t);
		}
		public void CopyToNative(double[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(float[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(long[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(int[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(short[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(sbyte[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(ulong[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(uint[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(ushort[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}
		public void CopyToNative(byte[] s, Array d) {
			CopyToNative(s, 0,d, 0, s.Length);
		}

        /// <summary>
        /// Scans an array of native type for its minimum, maximum and sum
        /// </summary>
        /// <param name="a">The array to be scanned</param>
        /// <param name="min">Variable for the minimum value</param>
        /// <param name="max">Variable for the maximum value</param>
        /// <param name="sum">Variable for the sum of all the values</param>
        public abstract void ArrayStats(Array a, out double min, out double max, out double sum);
        /// <summary>
        /// Calculates the scale factors used to transform the values of an array of floats 
        /// into an array of this type with the best possible dynamic range.
        /// </summary>
        /// <param name="values">The array of floats containing the values to be transformed</param>
        /// <param name="offset">The offset in the array to start the calculation</param>
        /// <param name="length">The number of values to use for the calculation</param>
        /// <param name="useIntercept">True if a intercept value should be returned in the scaling</param>
        /// <returns>The Scaling object calculated</returns>
        public Scaling CalculateScaleFactors(float[] values, int offset, int length, bool useIntercept){
			// The sentinels stay in place when length is 0, so the scaling is built from min =
			// Double.MaxValue and max = Double.MinValue.
			double min=Double.MaxValue,max=Double.MinValue;
			for(int i=offset; i<offset+length; i++ ){	
				double d=values[i];
				if( d>max )	max=d;
				if( d<min )	min=d;
			}
			return CalculateScaleFactors(min, max, useIntercept);
		}
        /// <summary>
        /// Calculates the scale factors used to transform the values of an array of floats 
        /// into an array of this type with the best possible dynamic range.
        /// </summary>
        /// <param name="min">The minimum value to be represented</param>
        /// <param name="max">The maximum value to be represented</param>
        /// <param name="useIntercept">True if a intercept value should be returned in the scaling</param>
        /// <returns>The Scaling object calculated</returns>
        public virtual Scaling CalculateScaleFactors(double min, double max, bool useIntercept){
			// Scaling is a struct that is assigned field by field, so both branches must set Slope
			// and Intercept.
			Scaling s;
			if( useIntercept ){
				// A constant input gets slope 0, so every stored value maps back to min. This
				// avoids dividing by a zero range. Constants outside the float range fall through
				// to the general formula.
				if( min==max && min < float.MaxValue && min > float.MinValue ){
					s.Slope=0;
					s.Intercept=min;
				}else{
					// Maps TypeMin..TypeMax onto min..max. For UInt8 (0..255), min 10 and max 265
					// give a slope of 1 and an intercept of 10.
					s.Slope=(max-min)/(TypeMax-TypeMin);
					// With TypeMin 0, this reduces to intercept = min.
					s.Intercept=(min - max*TypeMin/TypeMax)/(1-TypeMin/TypeMax);
				}
			}else{
				// Chooses whichever of min and max has the larger magnitude and keeps its sign.
				// For min -300 and max 100 it chooses -300.
				double maxi=max<-min?min:max;
				// The slope is rounded to float precision before it is stored.
				s.Slope=System.Convert.ToSingle(maxi/TypeMax);
				s.Intercept=0;				
			}
			return s;
		}
        /// <summary>
        /// Checks if this is a signed type.
        /// </summary>
        public abstract bool IsSignedType{
			get;
		}
        /// <summary>
        /// Checks if this is a integer type
        /// </summary>
        public abstract bool IsIntegerType{
			get;
		}
        /// <summary>
        /// Rescale the part of an array of native data type
        /// </summary>
        /// <param name="a">The array to be rescaled</param>
        /// <param name="offset">The starting index in the array</param>
        /// <param name="count">The number of elements to be rescaled</param>
        /// <param name="s">The scale factors to be used</param>
        public abstract void Rescale(Array a, int offset, int count, Scaling s);

        /// <summary>
        /// Gets a value from an array of native type, represented as a double
        /// </summary>
        /// <param name="a">The array to get the value from</param>
        /// <param name="i">The index of the value to get</param>
        public abstract double GetValue(Array a, int i);

        /// <summary>
        /// Scales a value from an array of native type
        /// </summary>
        /// <param name="a">The array to get the value from</param>
        /// <param name="index">The index of the value to get</param>
        /// <param name="s">The scale factors to be used</param>
        public double Scale(Array a, int index, Scaling s){
			// Reads the value as a double before applying the scaling, whatever the native type.
			return s.Scale(GetValue(a, index));
		}

        /// <summary>
        /// Scale a part of an array of native type, cast the result values to floats and write them into an other
        /// array.
        /// </summary>
        /// <param name="a">The native type array to read</param>
        /// <param name="sOffset">The starting index in the native type array</param>
        /// <param name="f">The float array to write</param>
        /// <param name="dOffset">The starting index in the float array</param>
        /// <param name="count">The number of elements to be rescaled and written</param>
        /// <param name="s">The scale factors to be used</param>
        public void Scale(Array a, int sOffset, float[] f, int dOffset, int count, Scaling s){
			// Converts into the float array first, then scales that range in place. Float
			// conversion comes before scaling, so precision is limited to float.
			CopyToType(a, sOffset, f,dOffset, count, Float32Bits);
			// dOffset acts as the running index, and i marks the end of the range.
			for(int i=dOffset+count; dOffset<i; dOffset++){
				f[dOffset] = (float)s.Scale(f[dOffset]);
			}
		}

        /// <summary>
        /// Unscales a part of an array of floats, cast the result values to this type, copying them into an array
        /// of native data type
        /// </summary>
        /// <param name="f">The array of floating point values to read from</param>
        /// <param name="fOffset">The starting index in the float array</param>
        /// <param name="a">The array of native type to write the values to</param>
        /// <param name="aOffset">The starting index in the native type array</param>
        /// <param name="count">The number of elements to be unscaled and written</param>
        /// <param name="s">The scaling factors to be used</param>
        public void UnScale(float[] f, int fOffset, Array a, int aOffset, int count, Scaling s){
			// Changes the caller's float array in place over the range fOffset to fOffset+count
			// before copying.
			for(int i=fOffset; i<fOffset+count; i++){
				f[i] = (float)((f[i] - s.Intercept) / s.Slope);
			}
			// The destination encoding's float overload decides how values are clamped and
			// truncated.
			CopyToNative(f, fOffset, a, aOffset, count);
		}
		#endregion
		
		#region Static methods
		
        /// <summary>
        /// Returns the DataEncoding instance for a certain Supported type
        /// </summary>
        /// <param name="t">The supported type</param>
        /// <returns>A DataEncoding instance</returns>
        public static DataEncoding GetDataType(SupportedTypes t)
		{
			// Unknown enum values fall back to Int16Bits rather than throwing.
			switch(t){
				case DataEncoding.SupportedTypes.Int8Bits:		return Int8Bits;
				case DataEncoding.SupportedTypes.UInt8Bits:		return UInt8Bits;
				case DataEncoding.SupportedTypes.Int16Bits:		return Int16Bits;
				case DataEncoding.SupportedTypes.UInt16Bits:	return UInt16Bits;
				case DataEncoding.SupportedTypes.Int32Bits:		return Int32Bits;
				case DataEncoding.SupportedTypes.UInt32Bits:	return UInt32Bits;
				case DataEncoding.SupportedTypes.Int64Bits:		return Int64Bits;
				case DataEncoding.SupportedTypes.UInt64Bits:	return UInt64Bits;
				case DataEncoding.SupportedTypes.Float32Bits:	return Float32Bits;
				case DataEncoding.SupportedTypes.Float64Bits:	return Float64Bits;
				default:										return Int16Bits;
			}
		}
		#endregion

		#region operators
		/// <summary>
		/// Together with the reverse conversion below, an encoding and its type code can be swapped
		/// freely. The round trip returns the shared instance.
		/// </summary>
		public static implicit operator SupportedTypes(DataEncoding t) {
			return t.typeEnum;
		}
		public static implicit operator DataEncoding(SupportedTypes t){
			return GetDataType(t);
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			return typeEnum.ToString();
		}
		#endregion
		
		#region Private helper methods

		/// <summary>
		/// NaN becomes def. Values below min become min and values above max become max, so
		/// infinities are clamped too. A checked cast of the result then cannot overflow.
		/// </summary>
		protected static double DropSpecialValues(double d, double min, double max, double def) {
			if( Double.IsNaN(d) ) return def;
			if( d<min ) return min;
			if( d>max) return max;
			return d;
		}
		protected static float DropSpecialValues(float d, float min, float max, float def) {
			if( Single.IsNaN(d) ) return def;
			if( d<min ) return min;
			if( d>max) return max;
			return d;
		}
		#endregion

    }

	/// <summary>
	/// Base for all integer encodings. Signedness is decided in the subclasses.
	/// </summary>
	internal abstract class IntegerDataType : DataEncoding {

		#region Ctor
		protected IntegerDataType(SupportedTypes t) : base(t) { }
		#endregion

		#region Properties
		public override bool IsIntegerType {
			get {
				return true;
			}
		}
		#endregion

	}

	internal abstract class UnsignedInteger : IntegerDataType {

		#region Ctor
		protected UnsignedInteger(SupportedTypes t) : base(t) {}
		#endregion

		#region Properties
		public override bool IsSignedType {
			get {
				return false;
			}
		}
		#endregion

	}

    internal sealed class UInteger8Bit : UnsignedInteger {

		#region Ctor
		public UInteger8Bit(SupportedTypes t) : base(t) {}
		#endregion

		#region Properties
		public override ushort BytesPerValue {
			get {
				return 1;
			}
		}
		public override double TypeMax {
			get {
				return 255;
			}
		}
		public override double TypeMin {
			get {
				return 0;
			}
		}
		#endregion

		#region Methods
		public override Array CreateNativeArray(int n) {
			return new byte[n];
		}

		public override double GetValue(Array a, int i) {
			// Unboxes through Array.GetValue, so a cast exception is thrown unless the array holds
			// bytes.
			return (byte)a.GetValue(i);
		}

		/// <summary>
		/// For an empty array min stays Double.MaxValue, max stays Double.MinValue and sum stays 0.
		/// The whole array is scanned, with no offset.
		/// </summary>
		public override void ArrayStats(Array a, out double min, out double max, out double sum) {
			min = Double.MaxValue;
			max = Double.MinValue;
			sum = 0;
			// A null or non-byte array makes the "as" cast return null, and the foreach then
			// throws.
			foreach( byte v in a as byte[] ){
				if( v<min ) min=v;
				if( v>max ) max=v;
				sum += v;
			}
		}

		public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t) {
			// Dispatches on the destination encoding, which does the clamping for its own type.
			t.CopyToNative(s as byte[], sOffset, d, dOffset, count);
		}

		/// <summary>
		/// Unsigned sources can only overflow upward, so only the top is clamped. For example, 300
		/// becomes 255.
		/// </summary>
		public override void CopyToNative(ushort[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				ushort v = s[sOffset++];
				if( v>255 ) b[dOffset] = 255;
				else b[dOffset] = (byte)v;
				dOffset++;
			}
		}

		public override void CopyToNative(uint[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				uint v = s[sOffset++];
				if( v>255u ) b[dOffset] = 255;
				else b[dOffset] = (byte)v;
				dOffset++;
			}
		}

		public override void CopyToNative(ulong[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				ulong v = s[sOffset++];
				if( v>255ul ) b[dOffset] = 255;
				else b[dOffset] = (byte)v;
				dOffset++;
			}
		}

		/// <summary>
		/// Signed sbyte can only go below zero here, because its maximum of 127 already fits.
		/// </summary>
		public override void CopyToNative(sbyte[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				sbyte v = s[sOffset++];
				if( v<0 ) b[dOffset] = 0;
				else b[dOffset] = (byte)v;
				dOffset++;
			}
		}

		/// <summary>
		/// Wider signed sources are clamped at both ends. For example, -5 becomes 0 and 1000
		/// becomes 255.
		/// </summary>
		public override void CopyToNative(short[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				short v = s[sOffset++];
				if( v<0 ) b[dOffset] = 0;
				else if( v>255 ) b[dOffset] = 255;
				else b[dOffset] = (byte)v;
				dOffset++;
			}
		}

		public override void CopyToNative(int[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				int v = s[sOffset++];
				if( v<0 ) b[dOffset] = 0;
				else if( v>255 ) b[dOffset] = 255;
				else b[dOffset] = (byte)v;
				dOffset++;
			}
		}

		public override void CopyToNative(long[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				long v = s[sOffset++];
				if( v<0L ) b[dOffset] = 0;
				else if( v>255L ) b[dOffset] = 255;
				else b[dOffset] = (byte)v;
				dOffset++;
			}
		}

		public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				// Fractions are truncated toward zero and NaN becomes 0. For example, 12.9 becomes
				// 12 and -3.2 becomes 0.
				b[dOffset++] = checked((byte)DropSpecialValues(s[sOffset++], 0f, 255f, 0f));
			}
		}

		public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count) {
			byte[] b = d as byte[];
			for( int i=0; i<count; i++ ){
				b[dOffset++] = checked((byte)DropSpecialValues(s[sOffset++], 0d, 255d, 0d));
			}
		}

		/// <summary>
		/// Rescales in place, clamping to 0..255. Values in range are truncated. For example, 254.7
		/// becomes 254.
		/// </summary>
		public override void Rescale(Array a, int offset, int count, Scaling s) {
			byte[] b = a as byte[];
			for( ; count>0; count--, offset++ ){
				double v = s.Scale(b[offset]);
				// Clamping before the checked cast means out-of-range results never throw.
				if( v>255 ) b[offset] = 255;
				else if( v<0 ) b[offset] = 0;
				else b[offset] = checked((byte)v);
			}
		}
		#endregion
    }

    internal sealed class UInteger16Bit : UnsignedInteger {

		#region Ctor
		public UInteger16Bit(SupportedTypes t) : base(t) {}
		#endregion

		#region Properties
		public override ushort BytesPerValue {
			get {
				return 2;
			}
		}
		public override double TypeMax {
			get {
				return 65535;
			}
		}
		public override double TypeMin {
			get {
				return 0;
			}
		}
		#endregion

		#region Methods
		public override Array CreateNativeArray(int n) {
			return new ushort[n];
		}

		public override double GetValue(Array a, int i) {
			return (ushort)a.GetValue(i);
		}

		public override void ArrayStats(Array a, out double min, out double max, out double sum) {
			min = Double.MaxValue;
			max = Double.MinValue;
			sum = 0;
			// Same empty-array behaviour as the byte version: min and max keep their sentinels and
			// sum is 0.
			foreach( ushort v in a as ushort[] ){
				if( v<min ) min=v;
				if( v>max ) max=v;
				sum += v;
			}
		}

		public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t) {
			t.CopyToNative(s as ushort[], sOffset, d, dOffset, count);
		}

		/// <summary>
		/// Only values above 65535 are clamped. For example, 70000 becomes 65535.
		/// </summary>
		public override void CopyToNative(uint[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				uint v = s[sOffset++];
				if( v>65535u ) u[dOffset] = 65535;
				else u[dOffset] = (ushort)v;
				dOffset++;
			}
		}

		public override void CopyToNative(ulong[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				ulong v = s[sOffset++];
				if( v>65535ul ) u[dOffset] = 65535;
				else u[dOffset] = (ushort)v;
				dOffset++;
			}
		}

		public override void CopyToNative(sbyte[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				sbyte v = s[sOffset++];
				if( v<0 ) u[dOffset] = 0;
				else u[dOffset] = (ushort)v;
				dOffset++;
			}
		}

		/// <summary>
		/// short tops out at 32767, so only the negative side needs clamping.
		/// </summary>
		public override void CopyToNative(short[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				short v = s[sOffset++];
				if( v<0 ) u[dOffset] = 0;
				else u[dOffset] = (ushort)v;
				dOffset++;
			}
		}

		public override void CopyToNative(int[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				int v = s[sOffset++];
				if( v<0 ) u[dOffset] = 0;
				else if( v>65535 ) u[dOffset] = 65535;
				else u[dOffset] = (ushort)v;
				dOffset++;
			}
		}

		public override void CopyToNative(long[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				long v = s[sOffset++];
				if( v<0L ) u[dOffset] = 0;
				else if( v>65535L ) u[dOffset] = 65535;
				else u[dOffset] = (ushort)v;
				dOffset++;
			}
		}

		public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				// Fractions are truncated, NaN becomes 0, and values are clamped to 0..65535
				// before the checked cast.
				u[dOffset++] = checked((ushort)DropSpecialValues(s[sOffset++], 0f, 65535f, 0f));
			}
		}

		public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count) {
			ushort[] u = d as ushort[];
			for( int i=0; i<count; i++ ){
				u[dOffset++] = checked((ushort)DropSpecialValues(s[sOffset++], 0d, 65535d, 0d));
			}
		}

		/// <summary>
		/// Rescales in place, clamping to 0..65535. Values in range are truncated toward zero.
		/// </summary>
		public override void Rescale(Array a, int offset, int count, Scaling s) {
			ushort[] u = a as ushort[];
			for( ; count>0; count--, offset++ ){
				double v = s.Scale(u[offset]);
				if( v>65535 ) u[offset] = 65535;
				else if( v<0 ) u[offset] = 0;
				else u[offset] = checked((ushort)v);
			}
		}
		#endregion
    }
}
