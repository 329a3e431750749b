/*
 * Holds the key strings of Interfile headers as constants. Each value is the exact key text,
 * including any leading '!', bracketed index, unit or punctuation. A lookup must therefore compare
 * whole strings, and compare case-sensitively where two keys differ only in case. Section and
 * block start keys sit among the other keys between StartOfHeader and EndOfHeader, followed by
 * further keys; the order of const declarations has no effect at run time.
 */
namespace ValleVik.Image.Interfile {

    internal static class InterfileFieldNames {
        /// <summary>
        /// The '!' belongs to the value, so keys read from a header must keep it when compared with
        /// these constants.
        /// </summary>
        public const string StartOfHeader = "!INTERFILE" ;
        public const string ImagingModality = "!imaging modality" ;
        public const string OriginatingSystem = "!originating system" ;
        public const string VersionOfKeys = "!version of keys" ;
        /// <summary>
        /// VersionOfKeys carries a leading '!' while DateOfKeys does not; the prefix is fixed per
        /// key, not per group.
        /// </summary>
        public const string DateOfKeys = "date of keys" ;
        public const string ConversionProgram = "conversion program" ;
        public const string ProgramAuthor = "program author" ;
        public const string ProgramVersion = "program version" ;
        public const string ProgramDate = "program date" ;
        public const string GeneralDataStart = "!GENERAL DATA" ;
        public const string OriginalInstitution = "original institution" ;
        public const string ContactPerson = "contact person" ;
        public const string DataDescription = "data description" ;
        public const string DataStartingBlock = "!data starting block" ;
        public const string DataOffsetInBytes = "!data offset in bytes" ;
        public const string NameOfDataFile = "!name of data file" ;
        public const string PatientName = "patient name" ;
        public const string PatientId = "patient id" ;
        public const string PatientDateOfBirth = "patient dob" ;
        public const string PatientSex = "patient sex" ;
        public const string StudyId = "!study id" ;
        public const string ExamType = "exam type" ;
        public const string DataCompression = "data compression" ;
        public const string DataEncode = "data encode" ;
        public const string Isotope = "isotope" ;
        /// <summary>
        /// DoseValue and DoseUnit both begin with the text of Dose, so a prefix or StartsWith test
        /// on "dosage strength" also hits them; only whole-string comparison tells the three apart.
        /// </summary>
        public const string Dose = "dosage strength" ;
        public const string DoseValue = "dosage strength (value)" ;
        public const string DoseUnit = "dosage strength (unit)" ;
        public const string GeneralImageDataStart = "!GENERAL IMAGE DATA" ;
        public const string TypeOfData = "!type of data" ;
        public const string TotalNumberOfImages = "!total number of images" ;
        public const string StudyDate = "!study date" ;
        public const string StudyTime = "!study time" ;
        public const string ImagedataByteOrder = "imagedata byte order" ;
        public const string NumberOfEnergyWindows = "number of energy windows" ;
        public const string FloodCorrected = "flood corrected" ;
        public const string DecayCorrected = "decay corrected" ;
        public const string DecayCorrection = "decay correction factor" ;
        /// <summary>
        /// Likewise "decay correction factor" is a prefix of DecayCorrection2.
        /// </summary>
        public const string DecayCorrection2 = "decay correction factor2" ;
        /// <summary>
        /// StaticStudyStart and StaticFrameStart differ only in case: upper case for the study
        /// section, mixed case for the frame block. An ignore-case comparison would merge them.
        /// </summary>
        public const string StaticStudyStart = "!STATIC STUDY" ;
        public const string NumberOfImagesInEnergyWindow = "number of images/energy window" ;
        public const string StaticFrameStart = "!Static Study" ;
        public const string ImageNumber = "!image number" ;
        /// <summary>
        /// The bracketed index is one-based, [1] columns, [2] rows, [3] planes, whereas
        /// DimensionNames numbers the same axes 0, 1 and 2.
        /// </summary>
        public const string MatrixColumns = "matrix size [1]" ;
        public const string MatrixRows = "matrix size [2]" ;
        public const string MatrixPlanes = "matrix size [3]" ;
        public const string NumberFormat = "!number format" ;
        public const string BytesPerPixel = "!number of bytes per pixel" ;
        /// <summary>
        /// The unit is written inside the key text itself.
        /// </summary>
        public const string ScalingFactor1 = "scaling factor (mm/pixel) [1]" ;
        public const string ScalingFactor2 = "scaling factor (mm/pixel) [2]" ;
        public const string ScalingFactor3 = "scaling factor (mm/pixel) [3]" ;
        public const string ImageDuration = "image duration" ;
        public const string ImageStartTime = "image start time" ;
        public const string Label = "label" ;
        public const string MaximumPixelCount = "maximum pixel count" ;
        public const string TotalCounts = "total counts" ;
        /// <summary>
        /// As with the static keys, DynamicStudyStart and DynamicFrameGroupStart are told apart
        /// only by case.
        /// </summary>
        public const string DynamicStudyStart = "!DYNAMIC STUDY" ;
        public const string NumberOfFrameGroups = "!number of frame groups" ;
        public const string DynamicFrameGroupStart = "!Dynamic Study" ;
        public const string FrameGroupNumber = "!frame group number" ;
        public const string ImagesInFrameGroup = "!number of images this frame group" ;
        public const string PauseBetweenImages = "pause between images" ;
        public const string PauseBetweenFrameGroups = "pause between frame groups" ;
        /// <summary>
        /// GatedStudyStart and TimeWindowStart follow the same upper-case and mixed-case split.
        /// </summary>
        public const string GatedStudyStart = "!GATED STUDY" ;
        /// <summary>
        /// The unit sec ends the key text, after the parenthesised qualifier; AcquiredStudyDuration
        /// below has the same shape.
        /// </summary>
        public const string ElapsedStudyDuration = "study duration (elapsed) sec" ;
        public const string ObservedCardiacCycles = "number of cardiac cycles (observed)" ;
        public const string AcquiredCardiacCycled = "number of cardiac cycles (acquired)" ;
        public const string TimeWindows = "number of time windows" ;
        public const string TimeWindowStart = "!Gated Study" ;
        public const string TimeWindowNumber = "!time window number" ;
        public const string ImagesInTimeWindow = "!number of images in time window" ;
        public const string FramingMethod = "framing method" ;
        public const string TimeWindowLowerLimit = "time window lower limit (sec)" ;
        public const string TimeWindowUpperLimit = "time window upper limit (sec)" ;
        /// <summary>
        /// The leading '%' is part of the key, not a format marker.
        /// </summary>
        public const string CyclesAcquired = "% R-R cycles acquired this window" ;
        public const string AcquiredStudyDuration = "study duration (acquired) sec" ;
        public const string SpectStudyStart = "!SPECT STUDY" ;
        public const string DetectorHeads = "number of detector heads" ;
        public const string ProcessStatus = "!process status" ;
        public const string Projections = "!number of projections" ;
        public const string RotationExtent = "!extent of rotation" ;
        public const string ProjectionTime = "!time per projection" ;
        /// <summary>
        /// "study duration" is a prefix of both ElapsedStudyDuration and AcquiredStudyDuration, so
        /// these also need exact comparison.
        /// </summary>
        public const string StudyDuration = "study duration" ;
        public const string PatientOrientation = "patient orientation" ;
        public const string PatientRotation = "patient rotation" ;
        /// <summary>
        /// SpectStudyAcquiredStart and SpectStudyReconstructedStart share the prefix "!SPECT
        /// STUDY", which is also the whole of SpectStudyStart.
        /// </summary>
        public const string SpectStudyAcquiredStart = "!SPECT STUDY (acquired data)" ;
        public const string RotationDirection = "!direction of rotation" ;
        public const string StartAngle = "start angle" ;
        public const string FirstProjectionAngle = "first projection angle in data set" ;
        public const string AcquisitionMode = "acquisition mode" ;
        /// <summary>
        /// These four keys use underscores and capitals instead of spaces and lower case, and of
        /// them only XOffset starts with '!'. Each must be matched with exactly this spelling.
        /// </summary>
        public const string CentreOfRotation = "Centre_of_rotation" ;
        public const string XOffset = "!X_offset" ;
        public const string YOffset = "Y_offset" ;
        public const string Radius = "Radius" ;
        public const string Orbit = "orbit" ;
        public const string Preprocessed = "preprocessed" ;
        /// <summary>
        /// Written the same way as SpectStudyAcquiredStart, with the kind of data in brackets.
        /// </summary>
        public const string SpectStudyReconstructedStart = "!SPECT STUDY (reconstructed data)" ;
        public const string ReconstructionMethod = "method of reconstruction" ;
        public const string Slices = "!number of slices" ;
        public const string ReferenceFrame = "number of reference frame" ;
        public const string SliceOrientation = "slice orientation" ;
        public const string SliceThickness = "slice thickness" ;
        public const string SliceSeparation = "centre-centre slice separation" ;
        public const string Filter = "filter name" ;
        public const string FilterParameters = "filter parameters" ;
        public const string ZAxisFilter = "z-axis filter" ;
        /// <summary>
        /// The "/cm" unit is part of the key.
        /// </summary>
        public const string AttenuationCorrection = "attenuation correction coefficient/cm" ;
        public const string AttenuationCorrectionMethod = "method of attenuation correction" ;
        public const string ScatterCorrection = "scatter corrected" ;
        public const string ScatterCorrectionMethod = "method of scatter correction" ;
        public const string ObliqueReconstruction = "oblique reconstruction" ;
        public const string ObliqueOrientation = "oblique orientation" ;
        /// <summary>
        /// GatedSpectStudyStart is upper case while GatedSpectOuterLevel mixes case, as with the
        /// other section and block pairs.
        /// </summary>
        public const string GatedSpectStudyStart = "!GATED SPECT STUDY" ;
        public const string GatedSpectOuterLevel = "!Gated SPECT nesting outer level" ;
        public const string Histogram = "R-R histogram" ;
        public const string CurveDataStart = "!CURVE DATA" ;
        /// <summary>
        /// Curve keys use underscores, and the [1] and [2] suffixes on Label, Units, Min and Max
        /// form separate keys for index 1 and index 2.
        /// </summary>
        public const string CurveDimensions = "Curve_dimensions" ;
        public const string CurveType = "Type_of_curve" ;
        public const string Label1 = "Label[1]" ;
        public const string Label2 = "Label[2]" ;
        public const string Units1 = "Units[1]" ;
        public const string Units2 = "Units[2]" ;
        public const string Min1 = "Min[1]" ;
        public const string Min2 = "Min[2]" ;
        public const string Max1 = "Max[1]" ;
        public const string Max2 = "Max[2]" ;
        public const string EndOfHeader = "!END OF INTERFILE" ;
        /// <summary>
        /// Every key from here on lacks the '!' and is all lower case.
        /// </summary>
        public const string Radiopharmaceutical = "radiopharmaceutical" ;
        public const string Frame = "frame" ;
        public const string ImageRelativeStartTime = "image relative start time" ;
        public const string CalibrationFactor = "calibration factor" ;
        public const string IsotopeHalflife = "isotope halflife" ;
        public const string BranchingFactor = "branching factor" ;
        public const string DeadtimeCorrectionFactor = "dead time correction factor" ;
        public const string QuantificationFactor = "quantification factor" ;
        public const string QuantificationUnits = "quantification units" ;
        public const string Comment = "comment" ;
        public const string RelativeInjectionTime = "relative time of tracer injection" ;
    }
}
