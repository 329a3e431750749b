/*
 * Exposes the Analyze 7.5 specific fields of an image header as typed properties over a header
 * byte buffer that AnalyzeHeader owns, sized by HeaderSize. Each getter decodes and each setter
 * encodes in place at a fixed byte offset, so changing an offset or a length moves where a field
 * is read and written. Two float fields alias the base scale slope and intercept. Origin and
 * YDirection are fixed geometry computed on read, and PatientInfo maps only the patient id field.
 */
using ValleVik.Common;

namespace ValleVik.Image.Analyze
{
	/// <summary> Analyze75Header is the specific abstraction for an Analyze 7.5 header 
	/// object. This allows all fields within the header to be read and written to.
	/// </summary>
	internal class Analyze75Header : AnalyzeHeader
	{
		
		// ////////////////////////////////////////////////////////////////////////////
		//
		// Constructor Methods
		//
		// ////////////////////////////////////////////////////////////////////////////
		
		/// <summary> Constructs a new Analyze75Header from scratch, from a file
		/// or from another image header.
		/// </summary>
		
		public Analyze75Header() : base(HeaderSize)
		{
		}
		
		/// <summary>
		/// Every constructor passes HeaderSize to the base, which decides how the bytes are filled.
		/// </summary>
		public Analyze75Header(System.IO.FileInfo f) : base(f, HeaderSize)
		{
		}
		
		public Analyze75Header(ImageHeader h) : base(h, HeaderSize)
		{
		}
		
		
		// ////////////////////////////////////////////////////////////////////////////
		//
		// AnalyzeHeader
		//
		// ////////////////////////////////////////////////////////////////////////////
		
		#region AnalyzeHeader Overridden Members
		
		public byte HKeyUn0
		{
			get { return headerBytes.GetByte(39); }
			set { headerBytes.SetByte(39, value); }
		}
		
		public short[] Unused
		{
			// The count and the byte length agree for two-byte shorts: 7 values × 2 = 14 bytes
			// starting at offset 56.
			get { return headerBytes.GetArray<short>(56, 7, 14); }
			set { headerBytes.SetArray(value, 56, 14); }
		}
		
		public short DimUn0
		{
			get { return headerBytes.GetShort(74); }
			set { headerBytes.SetShort(74, value); }
		}
		
		public float FUnused1
		{
			// Shares storage with the base SclSlope, so writing either property changes both.
			get { return SclSlope; }
			set { SclSlope = value; }
		}
		
		public float FUnused2
		{
			// Shares storage with the base SclInter.
			get { return SclInter; }
			set { SclInter = value; }
		}
		
		public float FUnused3
		{
			get { return headerBytes.GetFloat(120); }
			set { headerBytes.SetFloat(120, value); }
		}
		
		public float Compressed
		{
			get { return headerBytes.GetFloat(132); }
			set { headerBytes.SetFloat(132, value); }
		}
		
		public float Verified
		{
			get { return headerBytes.GetFloat(136); }
			set { headerBytes.SetFloat(136, value); }
		}
		
		public byte Orient
		{
			get { return headerBytes.GetByte(252); }
			set { headerBytes.SetByte(252, value); }
		}
		
		public short[] Originator
		{
			// 5 shorts over 10 bytes starting at 253.
			get { return headerBytes.GetArray<short>(253, 5, 10); }
			set { headerBytes.SetArray(value, 253, 10); }
		}
		
		public string Generated
		{
			// The text fields are fixed 10-byte ASCII runs that follow each other from 263 to 312.
			get { return headerBytes.GetAsciiString(263, 10); }
			set { headerBytes.SetAsciiString(263, 10, value); }
		}
		
		public string ScanNum
		{
			get { return headerBytes.GetAsciiString(273, 10); }
			set { headerBytes.SetAsciiString(273, 10, value); }
		}
		
		public string PatientId
		{
			get { return headerBytes.GetAsciiString(283, 10); }
			set { headerBytes.SetAsciiString(283, 10, value); }
		}
		
		public string ExpDate
		{
			get { return headerBytes.GetAsciiString(293, 10); }
			set { headerBytes.SetAsciiString(293, 10, value); }
		}
		
		public string ExpTime
		{
			get { return headerBytes.GetAsciiString(303, 10); }
			set { headerBytes.SetAsciiString(303, 10, value); }
		}
		
		public byte[] HistUn0									// other historical information
		{
			// 3 single bytes at 313–315, just before the four-byte integers that start at 316.
			get { return headerBytes.GetArray<byte>(313, 3, 3); }
			set { headerBytes.SetArray(value, 313, 3); }
		}
		
		public int Views
		{
			// The integer fields sit 4 bytes apart from 316 through 344.
			get { return headerBytes.GetInt(316); }
			set { headerBytes.SetInt(316, value); }
		}
		
		public int VolsAdded
		{
			get { return headerBytes.GetInt(320); }
			set { headerBytes.SetInt(320, value); }
		}
		
		public int StartField
		{
			get { return headerBytes.GetInt(324); }
			set { headerBytes.SetInt(324, value); }
		}
		
		public int FieldSkip
		{
			get { return headerBytes.GetInt(328); }
			set { headerBytes.SetInt(328, value); }
		}
		
		public int OMax
		{
			get { return headerBytes.GetInt(332); }
			set { headerBytes.SetInt(332, value); }
		}
		
		public int OMin
		{
			get { return headerBytes.GetInt(336); }
			set { headerBytes.SetInt(336, value); }
		}
		
		public int SMax
		{
			get { return headerBytes.GetInt(340); }
			set { headerBytes.SetInt(340, value); }
		}
		
		public int SMin
		{
			get { return headerBytes.GetInt(344); }
			set { headerBytes.SetInt(344, value); }
		}
		
		
		public override ValleVik.Common.Point Origin
		{
			// The origin lies at the far end of the y axis and pairs with the downward YDirection.
			// With 128 rows and a SizeY of 2 it is (0, 254, 0).
			get { return new Point(0, (Dimensions.Rows - 1) * VoxelSize.SizeY, 0); }
			// Geometry is derived from the header, so assignments are ignored.
			set { }
		}
		
		public override ValleVik.Common.Point YDirection
		{
			get { return new Point(0, -1, 0); }
			set { }
		}
		
		public override PersonInfo PatientInfo
		{
			get
			{
				// Only the id comes from the header; the other PersonInfo fields are empty.
				return new PersonInfo(string.Empty, PatientId, string.Empty);
			}
			
			set
			{
				// Only value.Id is kept, and a null value throws NullReferenceException.
				PatientId = value.Id;
			}
		}
		
		#endregion
		
	}
}
