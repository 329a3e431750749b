/*
 * Declares the image-side contracts: header interfaces, each covering one group of fields such as
 * data layout, study, system, nuclear-medicine timing and reconstruction; array interfaces built
 * on the common value-type arrays; and enums for acquisition, modality, scaling and sex. The
 * internal interfaces and dimension indices are visible only inside this assembly.
 */
using System ;
using System.Collections ;
using System.Collections.Generic ;

namespace ValleVik.Image {

    public enum AcquisitionType : byte {
        Gated = 0,
        Dynamic = 1,
        Static = 2,
        Other = 3,
    }

    internal interface ByteArray : ValleVik.Common.IArray<byte>, ValleVik.Common.IReadable<byte> {
        long PackedLength { get ; }
        /// <summary>
        /// Adds a Read overload with an extra step argument next to the four-argument one inherited
        /// from IArray&lt;byte&gt;.
        /// </summary>
        int Read ( byte[] buffer, int index, long position, int count, int step ) ;
    }

    /// <summary>
    /// Fixed dimension positions: columns 0, rows 1, planes 2, frames 3. As const values they are
    /// compiled into each use.
    /// </summary>
    internal static class DimensionNames {
        public const int Columns = 0 ;
        public const int Rows = 1 ;
        public const int Planes = 2 ;
        public const int Frames = 3 ;
    }

    public interface IDataHeader {
        Dimensions Dimensions { get ; set ; }
        DataType Datatype { get ; set ; }
        ValleVik.Common.Point Origin { get ; set ; }
        Voxel VoxelSize { get ; set ; }
        ValleVik.Common.DataUnit Dataunit { get ; set ; }
        AcquisitionType AcquisitionType { get ; set ; }
        ValleVik.Common.Point XDirection { get ; set ; }
        ValleVik.Common.Point YDirection { get ; set ; }
        ValleVik.Common.Point ZDirection { get ; set ; }
    }

    public interface IImageHeader {
        /// <summary>
        /// Fields are looked up by HeaderValue.HeaderField, a type nested in HeaderValue.
        /// </summary>
        HeaderValue this[HeaderValue.HeaderField hf] { get ; }
    }

    public interface IImageScaling {
        Scaling ScalingForPlane ( int p ) ;
    }

    public interface INativeHeader {
        ValleVik.Common.ITreeNode NativeHeaders { get ; }
    }

    public interface INuclearMedicineHeader {
        ValleVik.Common.IStartEndTimeSeries FrameTimes { get ; set ; }
        DateTime DoseStartTime { get ; set ; }
        DateTime ScanStartTime { get ; set ; }
        ValleVik.Common.DataQuantity InjectedDose { get ; set ; }
        string Radiopharma { get ; set ; }
        Isotope Isotope { get ; set ; }
    }

    public interface IReconstructionHeader {
        IEnumerable<ImageCorrection> Corrections { get ; set ; }
    }

    /// <summary>
    /// An array that can be read in blocks and enumerated.
    /// </summary>
    public interface IEnumerableArray<T> : ValleVik.Common.IArray<T>, ValleVik.Common.IReadable<T>, IEnumerable<T>, IEnumerable where T : struct, IConvertible, IComparable {
    }

    /// <summary>
    /// Internal extension of the public IEnumerableArray that adds its Scale.
    /// </summary>
    internal interface IScalableArray<T> : IEnumerableArray<T>, ValleVik.Common.IArray<T>, ValleVik.Common.IReadable<T>, IEnumerable<T>, IEnumerable where T : struct, IConvertible, IComparable {
        Scaling Scale { get ; }
    }

    public interface IStudyHeader {
        DateTime StudyStartTime { get ; set ; }
        string StudyDescription { get ; set ; }
        ImageModality Modality { get ; set ; }
        PersonName Physician { get ; set ; }
        PersonName Operator { get ; set ; }
        string Facility { get ; set ; }
        PersonInfo PatientInfo { get ; set ; }
    }

    public interface ISystemHeader {
        string SystemDescription { get ; set ; }
        PatientOrientation PatientOrientation { get ; set ; }
    }

    /// <summary>
    /// Unknown is 0, so a default ImageModality is Unknown.
    /// </summary>
    public enum ImageModality : byte {
        Unknown = 0,
        Angioscopy = 1,
        ComputedTomography = 2,
        PositronEmissionTomography = 3,
        SinglePhotonEmissionComputedTomography = 4,
        Ultrasound = 5,
        NuclearMedicine = 6,
        MagneticResonance = 7,
        Other = 8,
    }

    public enum ScalingType : byte {
        None = 0,
        PlaneScaling = 1,
        FrameScaling = 2,
        ImageScaling = 3,
    }

    /// <summary>
    /// Codes 0 to 2 here differ from EcatPatientSex's 77, 70 and 85, so converting between them
    /// needs a mapping rather than a cast.
    /// </summary>
    public enum Sex : byte {
        Male = 0,
        Female = 1,
        Unknown = 2,
    }
}
namespace ValleVik.Image.Interface {
}
