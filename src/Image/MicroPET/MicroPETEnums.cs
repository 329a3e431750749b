/*
 * Declares header code tables as int-backed enums; each name maps to a fixed stored number, so
 * values keep their numbers when converted to and from int. Most enums start at 0 with Unknown,
 * but not all of them do, and a few skip numbers.
 */
namespace ValleVik.Image.MicroPET {

    public enum MicroPETAcquisitionMode : int {
        Unknown = 0,
        Blank = 1,
        Emission = 2,
        Dynamic = 3,
        Gated = 4,
        ContinuousBedMotion = 5,
        SinglesTransmission = 6,
        WindowedCoincidenceTransmission = 7,
        NonWindowedCoincidenceTransmission = 8,
        CTProjection = 9,
        CTCalibration = 10,
        SpectPlanarProjection = 11,
        SpectMultiProjection = 12,
        SpectCalibration = 13,
        SpectNormalization = 14,
        SpectDetectorSetup = 15,
        SpectScoutView = 16,
        /// <summary>
        /// Written for acquisitions that are not dynamic.
        /// </summary>
        Normal = Emission,
    }

    public enum MicroPETArcCorrection : int {
        Unknown = 0,
        Radial = 1,
        Resampled = 2,
    }

    public enum MicroPETAttenuationCorrection : int {
        NoAttenuation = 0,
        PointSourceWindowedTX = 1,
        PointSourceSingles = 2,
        SegmentedPointSourceTX = 3,
        SegmentedPointSourceSingled = 4,
        Geometry = 5,
        NonPositron = 6,
        PointSourceNonwindowedTX = 7,
    }

    public enum MicroPETBedControl : int {
        Unknown = 0,
        DedicatedPET = 1,
        microCatII = 2,
        Multimodality = 3,
        microPET = 4,
    }

    public enum MicroPETBedMotion : int {
        StaticOrUnknown = 0,
        Continuous = 1,
        Multiple = 2,
    }

    public enum MicroPETCalibrationUnits : int {
        Unknown = 0,
        nCicc = 1,
        Bqcc = 2,
        Ccts = 3,
    }

    /// <summary>
    /// No member has value 7; Mu_map follows Blank at 8.
    /// </summary>
    public enum MicroPETDataFileType : int {
        Unknown = 0,
        ListMode = 1,
        Sinogram = 2,
        Normalization = 3,
        Attenuation = 4,
        Image = 5,
        Blank = 6,
        Mu_map = 8,
        ScatterCorrection = 9,
        CrystalEfficiency = 10,
        CrystalInterferenceCorrection = 11,
        TransaxialGeometricCorrection = 12,
        AxialGeometricCorrection = 13,
        CTProjection = 14,
        SpectRawProjection = 15,
        SpectEnergyData = 16,
        SpectNormalization = 17,
    }

    public enum MicroPETDataOrder : int {
        View = 0,
        Sinogram = 1,
    }

    /// <summary>
    /// These codes are separate from EcatDataType; converting between the two needs a mapping by
    /// meaning, not a cast.
    /// </summary>
    public enum MicroPETDataType : int {
        Unknown = 0,
        Byte = 1,
        Intel2ByteInt = 2,
        Intel4ByteInt = 3,
        Intel4ByteFloat = 4,
        Sun4ByteFloat = 5,
        Sun2ByteInt = 6,
        Sun4ByteInt = 7,
    }

    public enum MicroPETDeadtimeCorrection : int {
        NoDeadtime = 0,
        Global = 1,
        CMS = 2,
        GlobalAvg = 3,
        BlackTX = 4,
    }

    public enum MicroPETEventType : int {
        Unknown = 0,
        Singles = 1,
        Prompt = 2,
        Delay = 3,
        Trues = 4,
        Energy = 5,
    }

    public enum MicroPETRadioactivityUnits : int {
        Counts = 0,
        mCi = 1,
        MBq = 2,
    }

    /// <summary>
    /// Unknown is -1 here, so default(MicroPETScannerModality), which is 0, is PET rather than
    /// Unknown.
    /// </summary>
    public enum MicroPETScannerModality : int {
        Unknown = -1,
        PET = 0,
        CT = 1,
        SPECT = 2,
    }

    /// <summary>
    /// Unknown is 0 and the members run 1 to 8 in feet and head pairs, a different numbering from
    /// EcatPatientOrientation, where Unknown is 8.
    /// </summary>
    public enum MicroPETOrientation : int {
        Unknown = 0,
        FeetFirstProne = 1,
        HeadeFirstProne = 2,
        FeetFirstSupine = 3,
        HeadFirstSupine = 4,
        FeetFirstRight = 5,
        HeadFirstRight = 6,
        FeetFirstLeft = 7,
        HeadFirstLeft = 8,
    }

    /// <summary>
    /// The names are parsed as units by DataUnit.Parse.
    /// </summary>
    public enum MicroPETLengthUnit : int {
        Unknown = 0,
        /// <summary>
        /// The numbers are codes, not scale factors: Centimeter is 2 and Inch is 3.
        /// </summary>
        Millimeter = 1,
        Centimeter = 2,
        Inch = 3,
    }

    /// <summary>
    /// Again codes only: Kilogram is 3 and Pound is 4.
    /// </summary>
    public enum MicroPETWeightUnit : int {
        Unknown = 0,
        Gram = 1,
        Ounce = 2,
        Kilogram = 3,
        Pound = 4,
    }
}
