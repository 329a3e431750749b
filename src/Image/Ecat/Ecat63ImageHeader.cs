using System;

namespace ValleVik.Image.Ecat
{
    /// <summary>
    /// The fields are read little-endian, and the floats marked VAX use the VAX float layout at the
    /// listed byte offsets.
    /// </summary>
    internal class Ecat63ImageHeader : EcatBaseHeader
    {
        public Ecat63ImageHeader(int block) : base(block, ByteOrder.LittleEndian) { }

        public Ecat63ImageHeader(byte[] bytes, int block) : base(bytes, block, ByteOrder.LittleEndian) { }

        public Ecat63ImageHeader(System.IO.FileInfo file, int block) : base(file, block, ByteOrder.LittleEndian) { }

        public float ScaleFactor
        {
            get
            {
                // The calibration factor is applied only when it is nonzero, so an empty field
                // leaves the quantisation scale as it is. For example, 0.5 times 2.0 gives 1.0,
                // and 0.5 with a factor of 0 stays 0.5.
                float retVal = QuantScale;
                if (EcatCalibrationFactor != 0) retVal *= EcatCalibrationFactor;
                return retVal;
            }
        }
        /// <summary>
        /// Unused
        /// </summary>
        [Header]
        public byte[] Fill1
        {
            get
            {
                // Covers bytes 0 to 125 as 126 single bytes, so the DataType field starts right
                // after it at 126.
                return GetArray<byte>(0, 126, 126);
            }
            set
            {
                SetArray(value, 0, 126);
            }
        }
        /// <summary>
        /// Datatype of the image            
        /// 1 = Voxel
        /// 2 = PackedBit
        /// 3 = Byte
        /// 4 = I*2
        /// 5 = I*4
        /// 6 = R*4
        /// 7 = R*8
        /// </summary>
        [Header]
        public short DataType
        {
            get
            {
                // The codes are those listed in the summary above; the value is returned raw and
                // not checked.
                return GetShort(126);
            }
            set
            {
                SetShort(126, value);
            }
        }
        /// <summary>
        /// Dimension of the image            
        /// 2D/3D
        /// </summary>
        [Header]
        public short NumDimensions
        {
            get
            {
                // There is a gap before Dimension1 at 132, so bytes 130 and 131 are not mapped by
                // this class.
                return GetShort(128);
            }
            set
            {
                SetShort(128, value);
            }
        }
        /// <summary>
        /// Dimension of the image            
        /// Width
        /// </summary>
        [Header]
        public short Dimension1
        {
            get
            {
                return GetShort(132);
            }
            set
            {
                SetShort(132, value);
            }
        }
        /// <summary>
        /// Dimension of the image            
        /// Height
        /// </summary>
        [Header]
        public short Dimension2
        {
            get
            {
                return GetShort(134);
            }
            set
            {
                SetShort(134, value);
            }
        }
        /// <summary>
        /// Center of the object in memory
        /// VAX
        /// </summary>
        [Header]
        public float XOrigin
        {
            get
            {
                // Bytes 136 to 159 between Dimension2 and XOrigin are not mapped here.
                return GetVaxFloat(160);
            }
            set
            {
                SetVaxFloat(160, value);
            }
        }
        /// <summary>
        /// Center of the object in memory
        /// VAX
        /// </summary>
        [Header]
        public float YOrigin
        {
            get
            {
                return GetVaxFloat(164);
            }
            set
            {
                SetVaxFloat(164, value);
            }
        }
        /// <summary>
        /// Scale factor applied during reconstruction processing            
        /// VAX
        /// </summary>
        [Header]
        public float ReconScale
        {
            get
            {
                return GetVaxFloat(168);
            }
            set
            {
                SetVaxFloat(168, value);
            }
        }
        /// <summary>
        /// Quantization scale factor.  
        /// Real world value equals voxel value times the scale factor            
        /// VAX
        /// </summary>
        [Header]
        public float QuantScale
        {
            get
            {
                return GetVaxFloat(172);
            }
            set
            {
                SetVaxFloat(172, value);
            }
        }
        /// <summary>
        /// The minimum voxel value            
        /// </summary>
        [Header]
        public short ImageMin
        {
            get
            {
                return GetShort(176);
            }
            set
            {
                SetShort(176, value);
            }
        }
        /// <summary>
        /// The maximum voxel value            
        /// </summary>
        [Header]
        public short ImageMax
        {
            get
            {
                return GetShort(178);
            }
            set
            {
                SetShort(178, value);
            }
        }
        /// <summary>
        /// Pixel size in mm            
        /// VAX
        /// </summary>
        [Header]
        public float PixelSize
        {
            get
            {
                return GetVaxFloat(184);
            }
            set
            {
                SetVaxFloat(184, value);
            }
        }
        /// <summary>
        /// Width of the tomographic slice            
        /// VAX
        /// </summary>
        [Header]
        public float SliceWidth
        {
            get
            {
                return GetVaxFloat(188);
            }
            set
            {
                SetVaxFloat(188, value);
            }
        }
        /// <summary>
        /// Duration of this frame in milliseconds            
        /// </summary>
        [Header]
        public int FrameDuration
        {
            get
            {
                // A 4-byte int follows right after the float fields, at 192 and 196.
                return GetInt(192);
            }
            set
            {
                SetInt(192, value);
            }
        }
        /// <summary>
        /// Start time of acquiring the frame in milliseconds            
        /// </summary>
        [Header]
        public int FrameStartTime
        {
            get
            {
                return GetInt(196);
            }
            set
            {
                SetInt(196, value);
            }
        }
        /// <summary>
        /// The location within the slice relative to
        /// a well defined reference point  (table motion)            
        /// </summary>
        [Header]
        public short SliceLocation
        {
            get
            {
                return GetShort(200);
            }
            set
            {
                SetShort(200, value);
            }
        }
        /// <summary>
        /// Start time in Hour
        /// </summary>
        [Header]
        public short ReconStartHour
        {
            get
            {
                return GetShort(202);
            }
            set
            {
                SetShort(202, value);
            }
        }
        /// <summary>
        /// Start time in Minute
        /// </summary>
        [Header]
        public short ReconStartMin
        {
            get
            {
                return GetShort(204);
            }
            set
            {
                SetShort(204, value);
            }
        }
        /// <summary>
        /// Start time in Second
        /// </summary>
        [Header]
        public short ReconStartSecond
        {
            get
            {
                return GetShort(206);
            }
            set
            {
                SetShort(206, value);
            }
        }
        /// <summary>
        /// Duration of the reconstruction
        /// </summary>
        [Header]
        public int ReconDuration
        {
            get
            {
                // Bytes 212 to 235 are not mapped here; FilterCode starts at 236.
                return GetInt(208);
            }
            set
            {
                SetInt(208, value);
            }
        }
        /// <summary>
        /// Number used to identify the filter            
        /// </summary>
        [Header]
        public short FilterCode
        {
            get
            {
                return GetShort(236);
            }
            set
            {
                SetShort(236, value);
            }
        }
        /// <summary>
        /// Points to the MatrixData of the original scan            
        /// </summary>
        [Header]
        public int ScanMatrixNum
        {
            get
            {
                // ScanMatrixNum, NormMatrixNum and AttenCorMatrixNum are 4-byte ints packed right
                // after FilterCode, at 238, 242 and 246.
                return GetInt(238);
            }
            set
            {
                SetInt(238, value);
            }
        }
        /// <summary>
        /// Points to the Normalization data            
        /// </summary>
        [Header]
        public int NormMatrixNum
        {
            get
            {
                return GetInt(242);
            }
            set
            {
                SetInt(242, value);
            }
        }
        /// <summary>
        /// Points to the attenuation corrected data            
        /// </summary>
        [Header]
        public int AttenCorMatrixNum
        {
            get
            {
                return GetInt(246);
            }
            set
            {
                SetInt(246, value);
            }
        }
        /// <summary>
        /// Display rotation in degrees            
        /// VAX
        /// </summary>
        [Header]
        public float ImageRotation
        {
            get
            {
                // There is a gap from 250 to 295 before the rotation field.
                return GetVaxFloat(296);
            }
            set
            {
                SetVaxFloat(296, value);
            }
        }
        /// <summary>
        /// Plane efficiency correction factor            
        /// VAX
        /// </summary>
        [Header]
        public float PlaneEffCorrFctr
        {
            get
            {
                return GetVaxFloat(300);
            }
            set
            {
                SetVaxFloat(300, value);
            }
        }
        /// <summary>
        /// Factor decay corrected with            
        /// VAX
        /// </summary>
        [Header]
        public float DecayCorrFctr
        {
            get
            {
                return GetVaxFloat(304);
            }
            set
            {
                SetVaxFloat(304, value);
            }
        }
        /// <summary>
        /// When rejections were corrected            
        /// VAX
        /// </summary>
        [Header]
        public float LossCorrFctr
        {
            get
            {
                return GetVaxFloat(308);
            }
            set
            {
                SetVaxFloat(308, value);
            }
        }
        /// <summary>
        /// Intrinsic tilt angle in degrees            
        /// VAX
        /// </summary>
        [Header]
        public float IntrinsicTilt
        {
            get
            {
                return GetVaxFloat(312);
            }
            set
            {
                SetVaxFloat(312, value);
            }
        }
        /// <summary>
        /// Number of processing steps            
        /// </summary>
        [Header]
        public short ProcessingCode
        {
            get
            {
                // Bytes 316 to 375 are not mapped here.
                return GetShort(376);
            }
            set
            {
                SetShort(376, value);
            }
        }
        /// <summary>
        /// Units of the values in the image            
        /// 1 = Sinogram(bld)
        /// 2 = Image(kBq/cc)
        /// 4 = Attenuation Images
        /// 5 = Normalization
        /// 6 = PolarMap(counts)
        /// 7 = Volume
        /// 9 = Projection(bld)
        /// 10 = PlaneDensity(bld/cc)
        /// </summary>
        [Header]
        public short QuantUnits
        {
            get
            {
                return GetShort(380);
            }
            set
            {
                SetShort(380, value);
            }
        }
        /// <summary>
        /// Reconstruction start date            
        /// </summary>
        [Header]
        public short ReconStartDay
        {
            get
            {
                return GetShort(382);
            }
            set
            {
                SetShort(382, value);
            }
        }
        /// <summary>
        /// Reconstruction start date            
        /// </summary>
        [Header]
        public short ReconStartMonth
        {
            get
            {
                return GetShort(384);
            }
            set
            {
                SetShort(384, value);
            }
        }
        /// <summary>
        /// Reconstruction start date            
        /// </summary>
        [Header]
        public short ReconStartYear
        {
            get
            {
                return GetShort(386);
            }
            set
            {
                SetShort(386, value);
            }
        }
        /// <summary>
        /// System calibration factor for the entire acquisition            
        /// VAX
        /// </summary>
        [Header]
        public float EcatCalibrationFactor
        {
            get
            {
                // Part of ScaleFactor; a value of zero is treated there as no calibration.
                return GetVaxFloat(388);
            }
            set
            {
                SetVaxFloat(388, value);
            }
        }
        /// <summary>
        /// Corrected normalization value            
        /// VAX
        /// </summary>
        [Header]
        public float WellCounter
        {
            get
            {
                return GetVaxFloat(392);
            }
            set
            {
                SetVaxFloat(392, value);
            }
        }
        /// <summary>
        /// Original parameters of the filter            
        /// VAX
        /// </summary>
        [Header]
        public float[] FilterParameters
        {
            get
            {
                // Six 4-byte floats fill bytes 396 to 419, right before Annotation at 420.
                return GetArray<float>(396, 6, 24);
            }
            set
            {
                SetArray(value, 396, 24);
            }
        }
        /// <summary>
        /// Annotation string to describe the image (max 39 characters)            
        /// ASCII
        /// </summary>
        [Header]
        public string Annotation
        {
            get
            {
                // The 40-byte field holds at most 39 characters of text, per the summary above.
                return GetAsciiString(420, 40);
            }
            set
            {
                SetAsciiString(420, 40, value);
            }
        }
        /// <summary>
        /// unused
        /// </summary>
        [Header]
        public short[] Fill2
        {
            get
            {
                // 26 shorts fill bytes 460 to 511, so the mapped header ends at byte 512.
                return GetArray<short>(460, 26, 52);
            }
            set
            {
                SetArray(value, 460, 52);
            }
        }
        public override string Name
        {
            get { return "Ecat 6.3 image header"; }
        }
    }
}
