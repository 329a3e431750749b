/*
 * Declares header code tables as enums whose underlying types, mostly short with a few byte and
 * one uint, fix how wide each stored value is. Most are consecutive codes from 0. Patient
 * orientation instead packs two choices into bits, and the processing code is a set of single-bit
 * flags.
 */
namespace ValleVik.Image.Ecat {

    public enum EcatAcquisitionMode : short {
        Normal = 0,
        Windowed = 1,
        Windowed_and_Nonwindowed = 2,
        Dual_energy = 3,
        Upper_energy = 4,
        Emission_and_Transmission = 5,
    }

    public enum EcatAcquisitionType : short {
        Undefined = 0,
        Blank = 1,
        Transmission = 2,
        Static_emission = 3,
        Dynamic_emission = 4,
        Gated_emission = 5,
        Transmission_rectilinear = 6,
        Emission_rectilinear = 7,
    }

    /// <summary>
    /// The stored value is a code, not the factor: MashOf4 is stored as 2, just as X3 in the next
    /// enum is stored as 2.
    /// </summary>
    public enum EcatAngularCompression : short {
        NoMash = 0,
        MashOf2 = 1,
        MashOf4 = 2,
    }

    public enum EcatAxialSampleMode : short {
        Normal = 0,
        X2 = 1,
        X3 = 2,
    }

    public enum EcatCalibrationUnits : short {
        Uncalibrated = 0,
        Calibrated = 1,
        Processed = 2,
    }

    public enum EcatCompressionCode : short {
        COMP_NONE = 0,
    }

    public enum EcatDataType : short {
        UnknownMatrixDataType = 0,
        ByteData = 1,
        VaxIx2 = 2,
        VaxIx4 = 3,
        VaxRx4 = 4,
        IeeeFloat = 5,
        SunShort = 6,
        SunLong = 7,
    }

    public enum EcatFilterCode : short {
        AllPass = 0,
        Ramp = 1,
        Butterworth = 2,
        Hanning = 3,
        Hamming = 4,
        Parzen = 5,
        Shepp = 6,
        ButterworthOrder2 = 7,
        Gaussian = 8,
        Median = 9,
        Boxcar = 10,
    }

    public enum EcatImageType : short {
        ecat7_UNKNOWN = 0,
        ecat7_2DSCAN = 1,
        ecat7_IMAGE16 = 2,
        ecat7_ATTEN = 3,
        ecat7_2DNORM = 4,
        ecat7_POLARMAP = 5,
        ecat7_VOLUME8 = 6,
        ecat7_VOLUME16 = 7,
        ecat7_PROJ = 8,
        ecat7_PROJ16 = 9,
        ecat7_IMAGE8 = 10,
        ecat7_3DSCAN = 11,
        ecat7_3DSCAN8 = 12,
        ecat7_3DNORM = 13,
        ecat7_3DSCANFIT = 14,
    }

    /// <summary>
    /// EcatImagetype differs from EcatImageType above only in letter case; C# treats them as two
    /// separate enums with unrelated values.
    /// </summary>
    public enum EcatImagetype : short {
        RAW = 0,
        IMAGE = 1,
        POLARMAP = 2,
    }

    public enum EcatPatientDexterity : byte {
        DextRight = 0,
        DextLeft = 1,
        DextUnknown = 2,
    }

    /// <summary>
    /// Bit 0 is set for every head-first member and the remaining bits pick the position:
    /// Head_first_Supine is 3, Supine's 2 plus 1. Unknown, 8, lies outside that pattern.
    /// </summary>
    public enum EcatPatientOrientation : short {
        Feet_first_Prone = 0,
        Feet_first_Supine = 2,
        Feet_first_Decubitus_Right = 4,
        Feet_first_Decubitus_Left = 6,
        Head_first_Prone = 1,
        Head_first_Supine = 3,
        Head_first_Decubitus_Right = 5,
        Head_first_Decubitus_Left = 7,
        Unknown = 8,
    }

    /// <summary>
    /// Each value is the ASCII code of the first letter of its name: 77 for M, 70 for F, 85 for U.
    /// </summary>
    public enum EcatPatientSex : byte {
        SexMale = 77,
        SexFemale = 70,
        SexUnknown = 85,
    }

    /// <summary>
    /// Every member except NotProcessed is a distinct power of two, so several combine with |.
    /// Without a [Flags] attribute, ToString prints a combination such as Normalized |
    /// DecayCorrection as the number 513.
    /// </summary>
    public enum EcatProcessingCode : uint {
        NotProcessed = 0u,
        Normalized = 1u,
        MeasuredAttenuationCorrection = 2u,
        CalculatedAttenuationCorrection = 4u,
        XSmoothing = 8u,
        YSmoothing = 16u,
        ZSmoothing = 32u,
        ScatterCorrection2D = 64u,
        ScatterCorrection3D = 128u,
        ArcCorrection = 256u,
        DecayCorrection = 512u,
        OnlineCompression = 1024u,
    }

    public enum EcatReconType : short {
        FilteredBackprojection = 0,
        ForwardProjection3DPromis = 1,
        Ramp3D = 2,
        FAVOR3D = 3,
        SSRB = 4,
        MultiSliceRebinning = 5,
        FORE = 6,
    }

    /// <summary>
    /// No member has value 2, so Enum.IsDefined returns false for it.
    /// </summary>
    public enum EcatSampleMode : short {
        NetTrues = 0,
        PromptsAndDelayed = 1,
        PromptsDelayedAndMultiples = 3,
    }

    public enum EcatScatterType : short {
        None = 0,
        Deconvolution = 1,
        Simulated = 2,
        DualEnergy = 3,
    }

    public enum EcatSeptaState : short {
        SeptaExtended = 0,
        SeptaRetracted = 1,
    }

    public enum EcatTransmissionSource : short {
        SRC_NONE = 0,
        SRC_RRING = 1,
        SRC_RING = 2,
        SRC_ROD = 3,
        SRC_RROD = 4,
    }
}
