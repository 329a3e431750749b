using System;

using ValleVik.Common;

namespace ValleVik.Image.Analyze
{
    // The nifti data layout is discussed fully at the following url
    // http://nifti.nimh.nih.gov/pub/dist/src/niftilib/nifti1.h
    // ( abridged version of header struct only )
    //
    // struct nifti_1_header
    // {
    //     char  dim_info;                /* MRI slice ordering       (offset = 39)  */
    //     float intent_p1;               /* 1st intent parameter     (offset = 56)  */
    //     float intent_p2;               /* 2nd intent parameter     (offset = 60)  */
    //     float intent_p3;               /* 3rd intent parameter     (offset = 64)  */
    //     short intent_code;             /* NIFTI_INTENT_* code      (offset = 68)  */
    //     short slice_start;             /* first slice index        (offset = 74)  */
    //     short slice_end;               /* last slice index         (offset = 120) */
    //     unsigned char slice_code;      /* slice timing order       (offset = 122) */
    //     unsigned char xyzt_units;      /* units of pixdim[1..4]    (offset = 123) */
    //     float slice_duration;          /* time for 1 slice         (offset = 132) */
    //     float toffset;                 /* time axis shift          (offset = 136) */
    //     short qform_code;              /* NIFTI_XFORM_* code       (offset = 252) */
    //     short sform_code;              /* NIFTI_XFORM_* code       (offset = 254) */
    //     float quatern_b;               /* quaternion b param       (offset = 256) */
    //     float quatern_c;               /* quaternion c param       (offset = 260) */
    //     float quatern_d;               /* quaternion d param       (offset = 264) */
    //     float qoffset_x;               /* quaternion x shift       (offset = 268) */
    //     float qoffset_y;               /* quaternion y shift       (offset = 272) */
    //     float qoffset_z;               /* quaternion z shift       (offset = 276) */
    //     float srow_x[4];               /* 1st row affine transform (offset = 280) */
    //     float srow_y[4];               /* 2nd row affine transform (offset = 296) */
    //     float srow_z[4];               /* 3rd row affine transform (offset = 312) */
    //     char intent_name[16];          /* name or meaning of data  (offset = 328) */
    //     char magic[4];                 /* MUST be "ni1\0" or "n+1\0" (offset = 344) */
    // }
    internal class NiftiHeader : AnalyzeHeader
    {
		//origin-related
		Point xVector;
		Point yVector;
		Point zVector;
		Point origin;

        #region Nifti defines
        public enum NiftiUnits : byte
        {
            Unknown = 0,
            Metre = 1,
            Millimetre = 2,
            Micrometre = 3,

            Second = 8,
            Millisecond = 16,
            Microsecond = 24,

            Hertz = 32,
            PartPerMillion = 40,
            RadiansPerSecond = 48
        }
        #endregion

        #region Unit-conversion functions
        static NiftiUnits DataUnitToNifti(DataUnit u)
        {
            if (u == DataUnit.Metre)
                return NiftiUnits.Metre;
            else if (u == DataUnit.Millimetre)
                return NiftiUnits.Millimetre;
            else if (u == DataUnit.Micrometre)
                return NiftiUnits.Micrometre;

            // Any other unit is written as Unknown, which CalculateOrigin later reads as
            // millimetres.
            return NiftiUnits.Unknown;
        }
        static TimeUnit NiftiToTimeUnit(NiftiUnits u)
        {
            // Bits 3-5 of xyzt_units hold the time unit, so 0x38 masks out the spatial bits; e.g.
            // 0x0A (mm + s) gives 8, Second.
            switch ((NiftiUnits)((byte)u & 0x38))
            {
			case NiftiUnits.Millisecond:
                return TimeUnit.Millisecond;
			case NiftiUnits.Second:
                return TimeUnit.Second;
            case NiftiUnits.Microsecond:
                return TimeUnit.Microsecond;
            }

            return TimeUnit.Unknown;
        }
        static DataUnit NiftiToDataUnit(NiftiUnits u)
        {
            // Bits 0-2 hold the spatial unit, so 0x07 drops the time bits; e.g. 0x12 (mm + ms)
            // gives 2, Millimetre.
            switch ((NiftiUnits)((byte)u & 0x07))
            {
			case NiftiUnits.Metre:
                return DataUnit.Metre;
			case NiftiUnits.Millimetre:
                return DataUnit.Millimetre;
			case NiftiUnits.Micrometre:
                return DataUnit.Micrometre;
            }

            return DataUnit.Unknown;
        }
        #endregion

		/// <summary>
		/// Priority is qform, then sform, then the Analyze origin from the base header; the result
		/// is cached in origin until the header changes.
		/// </summary>
		void CalculateOrigin()
		{
			if(this.QFormCode > 0)
			{
				//quaternion origin. See:
				//http://articles.sysmo.com/de/?/e/e001_Nifti
				//http://nifti.nimh.nih.gov/pub/dist/src/niftilib/nifti1.h
				DataUnit unit = NiftiToDataUnit(this.XyztUnits);

				// An unset spatial unit is taken as millimetres so the conversion below is an
				// identity.
				if(unit == DataUnit.Unknown)
					unit = DataUnit.Millimetre;

				// Convert the units
				double x = Unit.ConvertValue(unit, DataUnit.Millimetre, this.QOffsetX);
				double y = Unit.ConvertValue(unit, DataUnit.Millimetre, this.QOffsetY);
				double z = Unit.ConvertValue(unit, DataUnit.Millimetre, this.QOffsetZ);
				
				//Origin points from the different direction (right to left etc),
				//so we have to flip the sign of the x and y dimensions. In the Y-dimension
				//this has the effect to move the origin from lower left to upper left position,
				//which then corresponds to the other file formats (Analyze etc).
				origin = new Point(-x, -y, z);
			}
			else
				if(this.SFormCode > 0)
			{
				//Origin points from the different direction (right to left etc),
				//so we have to flip the sign of the x and y dimensions. In the Y-dimension
				//this has the effect to move the origin from lower left to upper left position,
				//which then corresponds to the other file formats (Analyze etc).
                origin = new Point(-this.SrowX[3], -this.SrowY[3], this.SrowZ[3]);
			}
			else
				origin = base.Origin;
		}

		/// <summary>
		/// Only the qform offsets are written, so the origin read back comes from qform only while
		/// QFormCode &gt; 0 (Init sets it to 1).
		/// </summary>
		void SetOrigin(Point p)
		{
			// Keeps the time bits (0x38) and forces the spatial unit to millimetres, matching the
			// unconverted values written below.
			this.XyztUnits = (NiftiHeader.NiftiUnits)(((byte)this.XyztUnits & 0x38) | (byte)NiftiUnits.Millimetre);
			
			//Origin points from the different direction (right to left etc),
			//so we have to flip the sign of the x and y dimensions. In the Y-dimension
			//this has the effect to move the origin from lower left to upper left position,
			//which then corresponds to the other file formats (Analyze etc).
			this.QOffsetX = -(float)p.X;
			this.QOffsetY = -(float)p.Y;
			this.QOffsetZ = (float)p.Z;
			// The cached origin is read anew from the fields just written.
			this.origin = null;
		}

		/// <summary>
		/// Same qform, sform, identity priority as CalculateOrigin; each vector is normalised at
		/// the end, so scaling in srow columns is dropped.
		/// </summary>
		void CalculateTransformation()
		{
			if (QFormCode > 0)
			{
				//quaternion transformation. See:
				//http://articles.sysmo.com/de/?/e/e001_Nifti
				//http://nifti.nimh.nih.gov/pub/dist/src/niftilib/nifti1.h

				double b = this.QuaternB;
				double c = this.QuaternC;
				double d = this.QuaternD;
				double b_2 = b * b;
				double c_2 = c * c;
				double d_2 = d * d;
				// a follows from the unit-quaternion rule a² + b² + c² + d² = 1; clamping keeps
				// Sqrt real when float rounding pushes the sum of squares past 1.
				double a_2 = 1 - b_2 - c_2 - d_2;
				if (a_2 < 0)
					a_2 = 0;
				if (a_2 > 1)
					a_2 = 1;
				double a = System.Math.Sqrt(a_2);

				// These are the nifti quaternion rotation columns with x and y negated, the same
				// flip applied to the origin.
				xVector = new Point(c_2 + d_2 - a_2 - b_2, -2.0 * (a * d + b * c), (2.0 * (b * d - a * c)));
				yVector = new Point(2.0 * (a * d - b * c), (b_2 + d_2 - a_2 - c_2), 2.0 * (c * d + a * b));
				// QFac (-1 or 1) flips only the z column, giving a left-handed frame when
				// pixdim[0] is negative.
				zVector = new Point(-2.0 * (b * d + a * c), 2.0 * (a * b - c * d), a_2 + d_2 - c_2 - b_2) * (double)QFac;
			}
			else
				if(this.SFormCode > 0)
			{
				//affine transformation matrix. See:
				//http://articles.sysmo.com/de/?/e/e001_Nifti
				//http://nifti.nimh.nih.gov/pub/dist/src/niftilib/nifti1.h

				//Transformation vectors...
				xVector = new Point(SrowX[0], SrowY[0], SrowZ[0]);
				yVector = new Point(SrowX[1], SrowY[1], SrowZ[1]);
				zVector = new Point(SrowX[2], SrowY[2], SrowZ[2]);

                // The axes are the columns of the affine. Negating their x and y parts applies the
                // same sign flip used for the origin.
                xVector.X = -xVector.X;
                xVector.Y = -xVector.Y;
                yVector.X = -yVector.X;
                yVector.Y = -yVector.Y;
                zVector.X = -zVector.X;
                zVector.Y = -zVector.Y;

			}
			else
			{
				// With no qform or sform the y axis points down, matching the upper-left origin of
				// the other formats.
				xVector = new Point(1, 0, 0);
				yVector = new Point(0, -1, 0);
				zVector = new Point(0, 0, 1);
			}

			xVector = Point.Normalize(xVector);
			yVector = Point.Normalize(yVector);
			zVector = Point.Normalize(zVector);
		}
		
		/// <summary>
		/// Does nothing until all three vectors are set, so setting one direction alone leaves the
		/// header quaternion unchanged.
		/// </summary>
		void StoreDirectionVectors()
		{
			if(xVector == null || yVector == null || zVector == null)
				return;

			//Calculate the quaternion parameters from the direction vectors...
			//See matlab calculations in:
			//http://no.mathworks.com/matlabcentral/fx_files/1951/1/nifti_quatern.m
			
			//Try to identify cases where isinf(r22), isinf(r12), isinf(r21)...
			//	Becomes nan in: r11=0, r22=0,r33=0, r23=0, r32=0
			//	r22 and r23 is vector y, times origo/second time origo (4D?) - all values equals zero => nan.
			//	must make sure the directions don't contain any nan-values

			double r11 = -xVector[0];
			double r12 = -xVector[1];
			double r13 = xVector[2];

			double r21 = -yVector[0];
			double r22 = -yVector[1];
			double r23 = yVector[2];

			double r31 = -zVector[0];
			double r32 = -zVector[1];
			double r33 = zVector[2];

			//determine if coordinate system is right- or left-handed...
			double det = r11 * (r22 * r33 - r23 * r32) - r12 * (r21 * r33 - r23 * r31) + r13 * (r21 * r32 - r22 * r31);

			// A non-positive determinant marks a left-handed frame; z is negated so the matrix
			// becomes a proper rotation, and pixdim[0] = -1 records the flip.
			if(det > 0)
				this.QFac = 1;
			else
			{
				//flip the z-direction to make it a right-handed system. Values inserted in the quaternions
				//this will effectively change the data...
				this.QFac = -1;
				
				r31 = -r31;
				r32 = -r32;
				r33 = -r33;
			}

			//See http://www.j3d.org/matrix_faq/matrfaq_latest.html#Q55
			double qx, qy, qz;
			// tr is 4a² for a rotation; when it is not positive the largest diagonal element is
			// used instead to avoid dividing by a value near zero.
			double tr = r11 + r22 + r33 + 1.0;

			//This happens quite a lot with MNI WDU transform...
			if( tr > 0.0 )
			{
				tr = 0.5 * System.Math.Sqrt(tr);
				qx = (r23 - r32) / (4.0*tr);
				qy = (r31 - r13) / (4.0*tr);
				qz = (r12 - r21) / (4.0*tr);
			}
			else if (r11 > r22 && r11 > r33)
			{
				//Q_1 = 0.5*Mat(1,1,1);
				qx = 0.5 * System.Math.Sqrt(1.0 + r11 - r22 - r33);
				qy = (r21+r12)/(4.0*qx);
				qz = (r13+r31)/(4.0*qx);
				tr = (r23-r32)/(4.0*qx); 
			}
			else if (r22 > r33)
			{
				//Q_2 = 0.5*Mat(2,2,2);
				qy = 0.5 * System.Math.Sqrt(1.0 + r22 - r11 - r33);
				qx = (r21+r12) / (4.0*qy);
				qz = (r32+r23) / (4.0*qy);
				tr = (r31-r13) / (4.0*qy); 
			}
			else
			{
				//Q_3 = 0.5*Mat(3,3,3);
				qz = 0.5 * System.Math.Sqrt(1.0 + r33 - r11 - r22);
				qx = (r13+r31) / (4.0*qz);
				qy = (r32+r23) / (4.0*qz);
				tr = (r12-r21) / (4.0*qz); 
			}
			
			// q and -q give the same rotation; the sign is chosen so a ≥ 0, because only b, c, d
			// are stored and a is rebuilt as a positive root.
			if( tr < 0.0 )
			{
				qx = -qx;
				qy = -qy;
				qz = -qz;
				tr = -tr;
			}
			
			this.QuaternB = (float)qx;
			this.QuaternC = (float)qy;
			this.QuaternD = (float)qz;
		}
		
		/// <summary>
		/// 348 is the nifti-1 header size in bytes.
		/// </summary>
		public NiftiHeader() : base(HeaderSize) {}
        public NiftiHeader(System.IO.FileInfo f) : base(f, HeaderSize) { }
        public NiftiHeader(ImageHeader h) : base(h, HeaderSize) { }

        protected override void Init()
        {
            base.Init();
            // "ni1" marks a header stored apart from the image data; CombinedFile is true only for
            // "n+1".
            Magic = "ni1";
            // Makes new headers use the quaternion path for origin and directions.
            QFormCode = 1;
        }

        #region Header field readers/writers
        public byte DimInfo
        {
            get { return headerBytes.GetByte(39); }
            set { headerBytes.SetByte(39, value); }
        }

        public float IntentP1
        {
            get { return headerBytes.GetFloat(56); }
            set { headerBytes.SetFloat(56, value); }
        }

        public float IntentP2
        {
            get { return headerBytes.GetFloat(60); }
            set { headerBytes.SetFloat(60, value); }
        }

        public float IntentP3
        {
            get { return headerBytes.GetFloat(64); }
            set { headerBytes.SetFloat(64, value); }
        }

        public short IntentCode
        {
            get { return headerBytes.GetShort(68); }
            set { headerBytes.SetShort(68, value); }
        }

        public short SliceStart
        {
            get { return headerBytes.GetShort(74); }
            set { headerBytes.SetShort(74, value); }
        }

        public short SliceEnd
        {
            get { return headerBytes.GetShort(120); }
            set { headerBytes.SetShort(120, value); }
        }

        public byte SliceCode
        {
            get { return headerBytes.GetByte(122); }
            set { headerBytes.SetByte(122, value); }
        }

        public NiftiUnits XyztUnits
        {
            get { return (NiftiUnits)headerBytes.GetByte(123); }
            set { headerBytes.SetByte(123, (byte)value); }
        }

        public float SliceDuration
        {
            get { return headerBytes.GetFloat(132); }
            set { headerBytes.SetFloat(132, value); }
        }

        public float TOffset
        {
            get { return headerBytes.GetFloat(136); }
            set { headerBytes.SetFloat(136, value); }
        }

        public short QFormCode
        {
            get { return headerBytes.GetShort(252); }
            set { headerBytes.SetShort(252, value); }
        }

        public short SFormCode
        {
            get { return headerBytes.GetShort(254); }
            set { headerBytes.SetShort(254, value); }
        }

        public float QuaternB
        {
            get { return headerBytes.GetFloat(256); }
            set { headerBytes.SetFloat(256, value); }
        }

        public float QuaternC
        {
            get { return headerBytes.GetFloat(260); }
            set { headerBytes.SetFloat(260, value); }
        }

        public float QuaternD
        {
            get { return headerBytes.GetFloat(264); }
            set { headerBytes.SetFloat(264, value); }
        }

        public float QOffsetX
        {
            get { return headerBytes.GetFloat(268); }
            set { headerBytes.SetFloat(268, value); }
        }

        public float QOffsetY
        {
            get { return headerBytes.GetFloat(272); }
            set { headerBytes.SetFloat(272, value); }
        }

        public float QOffsetZ
        {
            get { return headerBytes.GetFloat(276); }
            set { headerBytes.SetFloat(276, value); }
        }

        public float[] SrowX 
        {
            // Each row is 4 floats, 16 bytes.
            get { return headerBytes.GetArray<float>(280, 4, 16); }
            set { headerBytes.SetArray(value, 280, 16); }
        }

        public float[] SrowY 
        {
            get { return headerBytes.GetArray<float>(296, 4, 16); }
            set { headerBytes.SetArray(value, 296, 16); }
        }

        public float[] SrowZ 
        {
            get { return headerBytes.GetArray<float>(312, 4, 16); }
            set { headerBytes.SetArray(value, 312, 16); }
        }

        public string IntentName
        {
            get { return headerBytes.GetAsciiString(328, 16); }
            set { headerBytes.SetAsciiString(328, 16, value); }
        }

        public string Magic
        {
            get { return headerBytes.GetAsciiString(344, 4); }
            set { headerBytes.SetAsciiString(344, 4, value); }
        }
        #endregion

        #region Header utility fields
        public bool CombinedFile
        {
            get { return this.Magic == "n+1"; }
        }

        float QFac
        {
            get
            {
                // Only the sign of pixdim[0] counts; zero and positive both give 1.
                float v = PixDim[0];
                return v < 0 ? -1 : 1;
            }
            set
            {
                // Copies PixDim, changes element 0 and writes the whole array back.
                float[] p = this.PixDim;

                p[0] = value;

                this.PixDim = p;
            }
        }
		#endregion
        
        #region Overridden
		#region Origin, X/Y/Z-direction
		public override Point Origin
        {
            get
            {
                // Lazy and cached: a later change to qoffset or sform fields does not refresh it.
                if(this.origin == null)
					this.CalculateOrigin();
				
                return this.origin;
            }
            set { this.SetOrigin(value); }
        }
        public override Point XDirection
        {
            get
            {
                if(this.xVector == null)
					this.CalculateTransformation();

                return this.xVector;
            }
            set
            {
				// The cached vector is taken as given, not normalised, before being folded into
				// the quaternion.
				this.xVector = value;
				this.StoreDirectionVectors();
            }
        }
        public override Point YDirection
        {
            get
            {
                if(this.yVector == null)
					this.CalculateTransformation();

                return this.yVector;
            }
            set
            {
				this.yVector = value;
				this.StoreDirectionVectors();
            }
		}
        public override Point ZDirection
        {
            get
            {
                if(this.zVector == null)
					this.CalculateTransformation();

                return this.zVector;
            }
            set
            {
				this.zVector = value;
				this.StoreDirectionVectors();
            }
		}
		#endregion
		#endregion
    }
}
